/*
 * Runs a modal WinForms dialog that links the open Revit document to a project and chooses which
 * built-in categories to keep in sync, each with phase, workset and design option filters. When
 * the form is shown, PopulateForm runs under a LoadingForm and makes blocking service calls for
 * projects, category IDs and any already linked project. LoadCategories then merges the document's
 * phases, worksets and design options with the saved state into CategoryViewModel rows. Every
 * control change is queued through InvokeUI, so the order of those calls is the order the UI
 * updates. Grid clicks edit the filter arrays in place, and UpdateSyncCounts keeps a running
 * element total. Attach validates the input, then SaveModel builds Category contracts and sends
 * them through AttachCategoriesToProject, optionally saving the document afterwards.
 */
using Layer.Common.DataContracts;
using Layer.Common.DataContracts.Enums;
using LAYER.Common;
using LAYER.Common.Logger;
using LAYER.Contracts;
using LAYER.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Unity;

namespace LAYER
{
    /// <summary>
    /// The form works on one document and its ID, both fixed in the constructor, and keeps the
    /// saved categories, the row view models and the chosen project ID as state shared by the load,
    /// edit and save paths.
    /// </summary>
    public class AttachForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Read for phases, worksets, design options and element counts while rows are built, and
        /// passed unchanged to AttachCategoriesToProject.
        /// </summary>
        private Document _doc;
        /// <summary>
        /// Used to look up the linked project, to pick this document's model inside each saved
        /// category, as the Id of every CategoryModel sent, and in the failure log.
        /// </summary>
        private string _documentId;
        /// <summary>
        /// Written only by the SelectedIndexChanged handler; a null or whitespace value stops
        /// attach_button_click before anything is sent.
        /// </summary>
        private string _selectedProjectId;
        /// <summary>
        /// Holds the categories saved on the project at the last load. It drives the initial check
        /// states and is also excluded from the sync total. Because it starts as an empty array,
        /// lookups made before any load simply find nothing.
        /// </summary>
        private Layer.Common.DataContracts.Category[] _currentCategories = Array.Empty<Layer.Common.DataContracts.Category>();
        /// <summary>
        /// Stays null until the grid-building lambda queued by LoadCategories runs; after that its
        /// order matches the grid rows one to one.
        /// </summary>
        private CategoryViewModel[] _categoriesVm;
        /// <summary>
        /// True between a click that shows the help balloon and the next click that hides it.
        /// </summary>
        private bool categoriesToolTipShowing;

        /// <summary>
        /// COLUMN_NAME_COUNT is used only to align a header. The other three names also decide, in
        /// CellClick, which columns open the filter dialog.
        /// </summary>
        private const string COLUMN_NAME_COUNT = "Elements";
        private const string COLUMN_NAME_PHASE = "Phase";
        private const string COLUMN_NAME_WORKSET = "Workset";
        private const string COLUMN_NAME_DESIGN_OPTION = "DesignOption";

        /// <summary>
        /// The constructor only builds controls and stores its arguments; all data loading waits
        /// for the Shown event.
        /// </summary>
        public AttachForm(Document document, string documentId)
        {
            InitializeComponent();
            // The designer texts hold a {0} placeholder, which is filled here with the product
            // name.
            Text = string.Format(Text, "Layer");
            categoriesLabel.Text = string.Format(categoriesLabel.Text, "Layer");
            projectLabel.Text = string.Format(projectLabel.Text, "Layer");
            attachButton.BackColor = Configuration.LayerBgPrimaryColor;
            attachButton.FlatAppearance.BorderColor = Configuration.LayerPrimaryColor;
            attachButton.ForeColor = Configuration.LayerPrimaryColor;
            // Columns are looked up by name, so these constants have to stay in step with the
            // column names set in InitializeComponent.
            categoriesGrid.Columns[COLUMN_NAME_COUNT].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            categoriesGrid.Columns[COLUMN_NAME_PHASE].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            categoriesGrid.Columns[COLUMN_NAME_WORKSET].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            categoriesGrid.Columns[COLUMN_NAME_DESIGN_OPTION].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter; 

            _doc = document;
            _documentId = documentId;
        }

        /// <summary>
        /// Shown fires after the window exists, so the form already has the handle that BeginInvoke
        /// in InvokeUI requires.
        /// </summary>
        private void AttachForm_Shown(object sender, EventArgs e)
        {
            // PopulateForm runs inside the modal LoadingForm, so the grid and project list are
            // filled before the user can interact with this form. Every control change in it goes
            // through InvokeUI.
            using (var splash = new LoadingForm(PopulateForm))
            {
                splash.StartPosition = FormStartPosition.CenterParent;
                splash.ShowDialog(this);
            }
        }

        private void attach_button_click(object sender, EventArgs e)
        {
            // The project is required first, then at least one checked category. Either check
            // failing stops the attach before any request is sent.
            if (string.IsNullOrWhiteSpace(_selectedProjectId))
            {
                MessageBox.Show("Project is required.");
                return;
            }

            // If the grid loaded with no rows, Any returns false and the category message is
            // shown.
            if (!_categoriesVm.Any(a => a.Checked))
            {
                MessageBox.Show("One or more categories are required.");
                return;
            }

            // SaveModel runs while this modal splash is shown, and the form closes only if
            // SaveModel sets DialogResult.
            using (var splash = new LoadingForm("Please wait while we attach your model!", SaveModel))
            {
                splash.StartPosition = FormStartPosition.CenterParent;
                splash.ShowDialog(this);
            }
        }

        /// <summary>
        /// Expects categoryIds to hold the integer text of built-in categories and projectId to be
        /// the linked project or null. The service call runs on the caller's thread; only the grid
        /// work inside InvokeUI runs on the UI thread.
        /// </summary>
        private void LoadCategories(string projectId, string[] categoryIds)
        {
            if (!string.IsNullOrEmpty(projectId))
            {
                // This blocks on the task's Result. When there is no project ID,
                // _currentCategories keeps its previous value, which starts as an empty array, so
                // no row starts checked and every filter starts fully checked.
                var response = App.Instance.Container.Resolve<IProjectManager>().GetProjectCategories(App.UserContext, projectId).Result;
                _currentCategories = response.RevitCategories;
            }

            // The grid rebuild is queued with BeginInvoke. Anything queued after this call, such
            // as UpdateSyncCounts, runs only after _categoriesVm has been assigned.
            InvokeUI(() =>
            {
                // Everything in this lambda, including the Revit API reads and element counts,
                // runs on the UI thread.
                categoriesGrid.Rows.Clear();

                var categories = new List<CategoryViewModel>();
                // These three lists are read once and reused for every category, so every row gets
                // the same entries and the rows differ only in which entries are checked.
                var phases = _doc.GetPhases();
                var worksets = _doc.GetWorksets();
                var designOptions = _doc.GetDesignOptions();
                foreach (var catid in categoryIds)
                {
                    // Each category ID must be the integer text of a BuiltInCategory. int.Parse
                    // throws on anything else, and so does the same parse of a.RevitId on the next
                    // lines.
                    var builtInCategory = (BuiltInCategory)int.Parse(catid);
                    var category = Autodesk.Revit.DB.Category.GetCategory(_doc, builtInCategory);
                    // The IDs are compared as parsed integers, not as text. When the saved list
                    // holds duplicates, the first match wins.
                    var currentCategory = _currentCategories.FirstOrDefault(a => int.Parse(a.RevitId) == int.Parse(catid));
                    // This is null when the category was never saved, or was saved only for other
                    // documents. In that case every filter starts checked and the row starts
                    // unchecked.
                    var currentCategoryModel = currentCategory?.Models.FirstOrDefault(b => b.Id == _documentId);

                    // This counts only placed instances, meaning no types and no view-specific
                    // elements such as annotations. The Count column shows this number, and the
                    // sync total adds it up.
                    var categoryFilter = new LogicalOrFilter(new List<ElementFilter> { new ElementCategoryFilter(builtInCategory) });
                    var elementCount = new FilteredElementCollector(_doc).WhereElementIsNotElementType().WhereElementIsViewIndependent().WherePasses(categoryFilter).GetElementCount();
                    var phaseFilters = new List<Layer.Common.DataContracts.Filter>();
                    // Phase items
                    foreach (var p in phases)
                    {
                        // A saved model with no phase list means every phase is checked. When a
                        // list exists, a phase is checked only if it appears in that list with
                        // Checked true, so a phase added to the model since the last attach starts
                        // unchecked.
                        var checkState = currentCategoryModel?.Phases == null || currentCategoryModel.Phases.FirstOrDefault(a => a.Id == p.Id.ToString())?.Checked == true;
                        // Example: with a saved list of [{Id "101", Checked false}], phase 101
                        // starts unchecked, phase 202 is missing from the list and also starts
                        // unchecked, and if the saved Phases were null both would start checked.
                        phaseFilters.Add(new Layer.Common.DataContracts.Filter { Id = p.Id.ToString(), Name = p.Name, Checked = checkState });
                    }

                    var worksetFilters = new List<Layer.Common.DataContracts.Filter>();
                    // Workset items
                    foreach (var w in worksets)
                    {
                        // Worksets follow the same rule as phases, matching the saved Id text
                        // against the workset's Id text.
                        var checkState = currentCategoryModel?.Worksets == null || currentCategoryModel.Worksets.FirstOrDefault(a => a.Id == w.Id.ToString())?.Checked == true;
                        worksetFilters.Add(new Layer.Common.DataContracts.Filter { Id = w.Id.ToString(), Name = w.Name, Checked = checkState });
                    }

                    var designOptionFilters = new List<Layer.Common.DataContracts.Filter>();
                    // Design option "0" is a synthetic "Main Model" entry for elements outside any
                    // option. It is always the first item and follows the same null-means-all rule
                    // as real options.
                    var mainModelChecked = currentCategoryModel?.DesignOptions == null || currentCategoryModel.DesignOptions.FirstOrDefault(a => $"{a.Id}" == "0")?.Checked == true;
                    designOptionFilters.Add(new Layer.Common.DataContracts.Filter { Id = "0", Name = "Main Model", Checked = mainModelChecked });
                    // DesignOptions items 
                    foreach (var d in designOptions)
                    {
                        var checkState = currentCategoryModel?.DesignOptions == null || currentCategoryModel.DesignOptions.FirstOrDefault(a => a.Id == d.Id.ToString())?.Checked == true;
                        designOptionFilters.Add(new Layer.Common.DataContracts.Filter { Id = d.Id.ToString(), Name = d.Name, Checked = checkState });
                    }
                    // The displayed name comes from the document's own category rather than the
                    // saved name, and CategoryType is rebuilt from the category's Id value.
                    var categoryItem = new CategoryItem
                    {
                        Category = category.Name,
                        CategoryType = (BuiltInCategory)(int)category.Id.Value,
                        Count = elementCount,
                        DesignOptions = designOptionFilters.ToArray(),
                        Phases = phaseFilters.ToArray(),
                        Worksets = worksetFilters.ToArray()
                    };
                    // A row starts checked only if the project already holds a model entry for
                    // this document in that category.
                    categories.Add(new CategoryViewModel(categoryItem) { Checked = currentCategoryModel != null });
                }

                // The rows are sorted by name, and the grid columns are NotSortable. Because of
                // this, a grid row index is also an index into _categoriesVm, and CellClick relies
                // on that.
                _categoriesVm = categories.OrderBy(a => a.Category).ToArray();
                // The checkbox column is bound to Checked, so toggling a row writes straight into
                // the view model objects in _categoriesVm, which SaveModel and UpdateSyncCounts
                // read.
                var bindingSource1 = new BindingSource(new BindingList<CategoryViewModel>(_categoriesVm), null);
                categoriesGrid.DataSource = bindingSource1;
            });
        }

        private void categoriesHelp_click(object sender, EventArgs e)
        {
            if (!categoriesToolTipShowing)
            {
                // The same text is set as the hover tooltip in InitializeComponent, so the two
                // strings have to be changed together.
                string toolTipText = "Try categories such as Rooms, Doors, Windows, and Sheets. You can always come back to the Attach Model dialog to select additional categories later.";
                // Both branches cast sender to Label, so this handler may only be wired to Label
                // controls. The flag tracks the manual Show and Hide, separately from the hover
                // tooltip set in InitializeComponent.
                categoriesToolTip.Show(toolTipText, (Label)sender, 0, 20);
                categoriesToolTipShowing = true;
            }
            else
            {
                categoriesToolTip.Hide((Label)sender);
                categoriesToolTipShowing = false;
            }
        }

        /// <summary>
        /// Setting DialogResult closes the modal form. The button's own DialogResult property is
        /// also Cancel, and it is the form's CancelButton, so Esc ends here as well.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// When PopulateForm sets SelectedIndex to 0 for an already linked project, this handler
        /// also fires. That way the locked project still fills _selectedProjectId.
        /// </summary>
        private void projectsDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The cast relies on every item being a Project, and both fill paths add only Project
            // objects.
            if (projectsDropDownList.SelectedItem != null)
            {
                var project = (Project)projectsDropDownList.SelectedItem;
                _selectedProjectId = project.Id;
            }
            else
            {
                _selectedProjectId = null;
            }
        }

        /// <summary>
        /// The page opens through the shell's default handler. A project created there appears in
        /// the list only after Refresh.
        /// </summary>
        private void addProjectLink_LinkClicked(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://app.example/dashboard?modal=create-project");
        }

        /// <summary>
        /// Runs inside the LoadingForm. Only checked rows are sent, each as one CategoryModel keyed
        /// by this document's ID. Each model carries copies of its phase, workset and design option
        /// filters.
        /// </summary>
        private void SaveModel()
        {
            // The try covers building the payload, both dialogs and the blocking call, so a
            // service fault, which .Result rethrows wrapped in an AggregateException, lands in the
            // catch below.
            try
            {
                // The payload is built before the confirmation dialog appears. Example: with five
                // rows of which two are checked, the payload holds two Category entries, each with
                // exactly one model for this document.
                var categories =
                     _categoriesVm.Where(a => a.Checked).Select(a =>
                    {
                        return new Layer.Common.DataContracts.Category
                        {
                            IsRevit = true,
                            Models = new[] {
                                new CategoryModel
                                {
                                    // The filters are copied field by field, so later edits to the
                                    // grid's filter objects do not reach the payload.
                                    Id = _documentId,
                                    DesignOptions=  a.GetCategoryItem().DesignOptions.Select(d => new Layer.Common.DataContracts.Filter { Checked = d.Checked, Id = d.Id, Name = d.Name }).ToArray(),
                                    Phases = a.GetCategoryItem().Phases.Select(p => new Layer.Common.DataContracts.Filter { Checked = p.Checked, Id = p.Id, Name = p.Name }).ToArray(),
                                    Worksets = a.GetCategoryItem().Worksets.Select(w => new Layer.Common.DataContracts.Filter { Checked = w.Checked, Id = w.Id, Name = w.Name }).ToArray()
                                }
                            },
                            Name = a.GetCategoryItem().Category,
                            RevitId = ((int)a.GetCategoryItem().CategoryType).ToString()
                        };
                    }).ToArray();

                // If the user leaves this dialog with anything other than OK, no request is sent
                // and AttachForm stays open.
                using (var saveAndAttachDialog = new SaveAndAttachDialog())
                {
                    if (saveAndAttachDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // This stays false unless the user picked AttachAndSave and SaveCurrentDoc
                        // returned true.
                        bool fileSaved = false;
                        // This call blocks on Result. The UI reaction is queued with InvokeUI, and
                        // fileSaved is set and read inside that queued lambda.
                        var response = App.Instance.Container.Resolve<IProjectManager>().AttachCategoriesToProject(App.UserContext, _doc, _documentId, categories, _selectedProjectId).Result;
                        InvokeUI(() =>
                        {
                            switch (response.ResponseCode)
                            {
                                case ResponseCodeType.Success:
                                    // DialogResult becomes OK on success even when the save is
                                    // skipped or fails. The message then warns the user to save by
                                    // hand.
                                    this.DialogResult = System.Windows.Forms.DialogResult.OK;
                                    // The model is saved only when the user chose AttachAndSave in
                                    // SaveAndAttachDialog.
                                    if (saveAndAttachDialog.CustomDialogResult == SaveAndAttachResult.AttachAndSave)
                                    {
                                        fileSaved = App.Instance.SaveCurrentDoc();
                                    }
                                    MessageBox.Show($"Model was successfully attached to Layer {(fileSaved ? "and your model is saved." : "but your model was not saved. If you do not save your model, Layer will lose its connection to your model. Please save now.")}");
                                    break;
                                // On Unauthorized or any other non-success code, DialogResult is
                                // left unchanged, so the form stays open and the user can try
                                // again.
                                case ResponseCodeType.Unauthorized:
                                    MessageBox.Show("You do not have permission to do this.");
                                    break;
                                default:
                                    MessageBox.Show("An unexpected error has occured.");
                                    break;
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Both logs get the exception, and the second also gets the document ID.
                // DialogResult is not set, so the form stays open.
                Logger.Log("Attach to Model failed", TraceEventType.Critical, ex);
                Logger.IntercomLog("Attach to Model failed", _documentId, IntercomEvent.AttachModelException, ex);
                InvokeUI(() => MessageBox.Show("An unexpected error has occured."));
            }
        }

        /// <summary>
        /// BeginInvoke needs the form's window handle and returns without waiting, so callers must
        /// not assume the UI has changed when it returns.
        /// </summary>
        private void InvokeUI(Action action)
        {
            // BeginInvoke calls are run in the order they were queued, and PopulateForm relies on
            // that ordering to sequence the grid, the project list and the total.
            this.BeginInvoke(new MethodInvoker(action));
        }

        /// <summary>
        /// Only the Refresh button runs this. It fetches the project list again and replaces the
        /// items with it, without touching the category grid.
        /// </summary>
        private void LoadProjects()
        {
            // Refresh replaces the list but does not change the selection state, so
            // _selectedProjectId is cleared through SelectedIndexChanged only if the selection
            // actually changes.
            var projects = App.Instance.Container.Resolve<IProjectManager>().GetProjects(App.UserContext).Result;
            InvokeUI(() =>
            {
                projectsDropDownList.Items.Clear();
                projectsDropDownList.Items.AddRange(projects);
                projectsDropDownList.DisplayMember = "Name";
            });
        }

        /// <summary>
        /// This makes four blocking service calls on the LoadingForm's worker. Example: if
        /// GetProjectByRevitDocumentId returns Unauthorized, the document is treated as unlinked,
        /// projectId is null and every row starts unchecked.
        /// </summary>
        private void PopulateForm()
        {
            Project[] projects = App.Instance.Container.Resolve<IProjectManager>().GetProjects(App.UserContext).Result;
            string[] categories = App.Instance.Container.Resolve<IProjectManager>().GetCategories(App.UserContext).Result;

            var projectResponse = App.Instance.Container.Resolve<IProjectManager>().GetProjectByRevitDocumentId(App.UserContext, _documentId).Result;
            // Any response code other than Success is treated as having no linked project.
            var currentProject = projectResponse.ResponseCode == ResponseCodeType.Success ? projectResponse.Project : null;
            var projectId = currentProject?.Id;

            // This is called before the project list is filled, so its grid lambda is queued ahead
            // of the list changes.
            LoadCategories(projectId, categories);

            // A document already linked to a project is locked to that project: the list holds
            // only that project, and both the list and Refresh are disabled. Otherwise the user
            // picks from all projects and sees the create-project link.
            if (currentProject != null)
            {
                InvokeUI(() => {
                    projectsDropDownList.Items.Clear();
                    projectsDropDownList.Items.Add(currentProject);
                    projectsDropDownList.DisplayMember = nameof(Project.Name);
                    projectsDropDownList.SelectedIndex = 0;
                    projectsDropDownList.Enabled = false;
                    refreshButton.Enabled = false;
                });
            }
            else
            {
                InvokeUI(() => {
                    addProjectLink.Visible = true;
                    projectsDropDownList.Items.Clear();
                    projectsDropDownList.Items.AddRange(projects);
                    projectsDropDownList.DisplayMember = nameof(Project.Name);
                });
            }

            // This is queued after the grid rebuild and the project list, so the total reflects
            // the freshly bound rows.
            UpdateSyncCounts();
        }

        /// <summary>
        /// Refresh is disabled when the document is already linked, so it can only change the list
        /// in the unlinked state.
        /// </summary>
        private void refreshButton_Click(object sender, EventArgs e)
        {
            using (var splash = new LoadingForm(LoadProjects))
            {
                splash.StartPosition = FormStartPosition.CenterParent;
                splash.ShowDialog(this);
            }
        }

        private void projectsDropDownList_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            e.ItemHeight = 20;
            e.ItemWidth = projectsDropDownList.Width;
        }

        /// <summary>
        /// With DrawMode set to OwnerDrawFixed the combo box does not paint item text itself, so
        /// each Project's Name is painted here.
        /// </summary>
        private void projectsDropDownList_DrawItem(Object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            // The index is -1 when the combo box has no item to draw, so only the background and
            // the focus rectangle are painted.
            if (e.Index >= 0)
            {
                Graphics g = e.Graphics;
                // e.BackColor and e.ForeColor already reflect the highlight state, so the selected
                // item is drawn highlighted. Both brushes are created and disposed for every item.
                Brush backgroundColor = new SolidBrush(e.BackColor);
                Brush fontColor = new SolidBrush(e.ForeColor);
                var item = (Project)projectsDropDownList.Items[e.Index];
                g.FillRectangle(backgroundColor, e.Bounds);
                e.Graphics.DrawString(item.Name, e.Font, fontColor, e.Bounds, StringFormat.GenericDefault);
                backgroundColor.Dispose();
                fontColor.Dispose();
            }
            e.DrawFocusRectangle();
        }

        private void categoriesGrid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Committing on content click makes a checkbox toggle raise CellValueChanged at once,
            // instead of waiting until the cell loses focus, so the sync total follows each click.
            this.categoriesGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        private void categoriesGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // CellValueChanged can fire while the grid is being bound before the form has a
            // handle. UpdateSyncCounts calls BeginInvoke, and that needs a handle.
            if (this.IsHandleCreated)
            {
                UpdateSyncCounts();
            }
        }

        private void categoriesGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A row index below zero means the header row. Only the three filter columns open the
            // selection dialog.
            if (e.RowIndex < 0 || !(e.ColumnIndex == categoriesGrid.Columns[COLUMN_NAME_PHASE].Index || e.ColumnIndex == categoriesGrid.Columns[COLUMN_NAME_WORKSET].Index || e.ColumnIndex == categoriesGrid.Columns[COLUMN_NAME_DESIGN_OPTION].Index))
            {
                return;
            }
            // The dialog receives FilterItem copies, so cancelling it leaves the row's filters as
            // they were.
            var cat = _categoriesVm[e.RowIndex].GetCategoryItem();
            var currentItems = Array.Empty<FilterItem>();
            var title = string.Empty;

            if (e.ColumnIndex == categoriesGrid.Columns[COLUMN_NAME_PHASE].Index)
            {
                title = "Phases";
                // Display Phases
                currentItems = cat.Phases.Select(a => new FilterItem { Id = a.Id, Name = a.Name, Checked = a.Checked }).ToArray();
            }

            if (e.ColumnIndex == categoriesGrid.Columns[COLUMN_NAME_WORKSET].Index)
            {
                title = "Worksets";
                currentItems = cat.Worksets.Select(a => new FilterItem { Id = a.Id, Name = a.Name, Checked = a.Checked }).ToArray();
            }

            if (e.ColumnIndex == categoriesGrid.Columns[COLUMN_NAME_DESIGN_OPTION].Index)
            {
                title = "Design Options";
                currentItems = cat.DesignOptions.Select(a => new FilterItem { Id = a.Id, Name = a.Name, Checked = a.Checked }).ToList().ToArray();
            }          

            // Design options always hold at least the Main Model entry, so this message appears
            // only for phases or worksets.
            if (currentItems.Length == 0)
            {
                MessageBox.Show("No " + title + " Exist");
                return;
            }

            using (var filterDialog = new SelectFilterDialog(currentItems, title))
            {
                if (filterDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    
                    // The title was set by whichever column branch matched, and these case labels
                    // must spell it exactly the same way.
                    switch (title)
                    {
                        case "Phases":
                            // Check Phases                   
                            CheckCategoryFilters(filterDialog.SelectedItems, cat.Phases);
                            break;
                        case "Worksets":
                            // Check Worksets
                            CheckCategoryFilters(filterDialog.SelectedItems, cat.Worksets);
                            break;
                        case "Design Options": 
                            CheckCategoryFilters(filterDialog.SelectedItems, cat.DesignOptions);
                            break;
                    }
                }
            }
            // The filter arrays were changed in place, so the cell is redrawn to show the new
            // selection.
            categoriesGrid.UpdateCellValue(e.ColumnIndex, e.RowIndex);
        }

        /// <summary>
        /// The dialog's selection replaces the old state. Items matched by Id become checked, and
        /// every other item becomes unchecked, including when the selection is empty.
        /// </summary>
        private void CheckCategoryFilters(FilterItem[] filterItems, Layer.Common.DataContracts.Filter[] filters)
        {
            // Example: given filters A, B and C and a selection of [B], A becomes false, B true
            // and C false. Selected Ids that match no filter are ignored.
            foreach (var filter in filters)
            {               
                filter.Checked = filterItems.Any(a => a.Id == filter.Id);
            }
        }

        /// <summary>
        /// The total counts only checked categories that are not yet on the project. For example,
        /// with Doors (120) newly checked and Walls (300) already attached, the label shows 120.
        /// </summary>
        private void UpdateSyncCounts()
        {
            // The lambda reads _categoriesVm when it runs, not when it is queued, so it sees
            // whatever rows exist at that moment.
            InvokeUI(() =>
            {
                // Sync panel
                var catIds = _currentCategories.Select(a => a.RevitId).ToArray();
                var toSync = _categoriesVm
                    ?.Where(a => a.Checked)
                    .Where(a => !catIds.Contains(((int)a.GetCategoryItem().CategoryType).ToString()))
                    .ToArray();
                var sum = toSync.Sum(a => a.Count);

                lblElementsToSync.Text = string.Format("ELEMENTS TO BE SYNCED: {0}", sum);
                // syncPanel starts hidden and appears on the first update; nothing here hides it
                // again.
                syncPanel.Visible = true;
            });
        }

        private void syncPanel_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// components owns the tooltip. Child controls are disposed by the base Form through its
        /// Controls collection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out all controls and wires every event handler, so a handler in this
        /// class runs only if it is hooked up here. The grid columns bind through DataPropertyName
        /// to the view model properties Checked, Category, Count, Phase, Workset and DesignOption.
        /// The title and the two labels keep a {0} placeholder that the constructor fills in.
        /// AcceptButton and CancelButton map Enter and Esc to attach and cancel, and with
        /// ControlBox off there is no title-bar close button.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle headerStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle defaultStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle checkboxStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle categoryStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle phaseStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle worksetStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle designOptionStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AttachForm));
            this.attachButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.categoriesLabel = new System.Windows.Forms.Label();
            this.projectsDropDownList = new System.Windows.Forms.ComboBox();
            this.projectLabel = new System.Windows.Forms.Label();
            this.orLabel = new System.Windows.Forms.Label();
            this.categoriesGrid = new System.Windows.Forms.DataGridView();
            this.checkbox = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.category = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.elements = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.phase = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.workset = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.designOption = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.refreshButton = new System.Windows.Forms.Button();
            this.lblElementsToSync = new System.Windows.Forms.Label();
            this.syncPanel = new System.Windows.Forms.Panel();
            this.categoriesHelp = new System.Windows.Forms.Label();
            this.components = new System.ComponentModel.Container();
            this.categoriesToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.addProjectLink = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.categoriesGrid)).BeginInit();
            this.syncPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // attachButton
            // 
            this.attachButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.attachButton.AutoSize = true;
            this.attachButton.BackColor = Configuration.LayerBgPrimaryColor;
            this.attachButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.attachButton.FlatAppearance.BorderColor = Configuration.LayerPrimaryColor;
            this.attachButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.attachButton.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.attachButton.ForeColor = Configuration.LayerPrimaryColor;
            this.attachButton.Location = new System.Drawing.Point(590, 553);
            this.attachButton.Margin = new System.Windows.Forms.Padding(8);
            this.attachButton.Name = "attachButton";
            this.attachButton.Size = new System.Drawing.Size(151, 44);
            this.attachButton.TabIndex = 4;
            this.attachButton.Text = "ATTACH";
            this.attachButton.UseVisualStyleBackColor = false;
            this.attachButton.Click += new System.EventHandler(this.attach_button_click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cancelButton.AutoSize = true;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cancelButton.Font = new System.Drawing.Font("Arial", 12F);
            this.cancelButton.Location = new System.Drawing.Point(18, 553);
            this.cancelButton.Margin = new System.Windows.Forms.Padding(8);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(145, 44);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "CANCEL";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // categoriesLabel
            // 
            this.categoriesLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.categoriesLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.categoriesLabel.Location = new System.Drawing.Point(15, 85);
            this.categoriesLabel.Margin = new System.Windows.Forms.Padding(3);
            this.categoriesLabel.Name = "categoriesLabel";
            this.categoriesLabel.Size = new System.Drawing.Size(647, 25);
            this.categoriesLabel.TabIndex = 7;
            this.categoriesLabel.Text = "2. SELECT CATEGORIES OF ELEMENTS TO KEEP IN SYNC WITH {0}";
            this.categoriesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // projectsDropDownList
            // 
            this.projectsDropDownList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.projectsDropDownList.BackColor = System.Drawing.Color.White;
            this.projectsDropDownList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.projectsDropDownList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.projectsDropDownList.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.projectsDropDownList.FormattingEnabled = true;
            this.projectsDropDownList.Location = new System.Drawing.Point(17, 55);
            this.projectsDropDownList.Margin = new System.Windows.Forms.Padding(8);
            this.projectsDropDownList.Name = "projectsDropDownList";
            this.projectsDropDownList.Size = new System.Drawing.Size(619, 21);
            this.projectsDropDownList.TabIndex = 1;
            this.projectsDropDownList.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.projectsDropDownList_DrawItem);
            this.projectsDropDownList.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.projectsDropDownList_MeasureItem);
            this.projectsDropDownList.SelectedIndexChanged += new System.EventHandler(this.projectsDropDownList_SelectedIndexChanged);
            // 
            // projectLabel
            // 
            this.projectLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.projectLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.projectLabel.Location = new System.Drawing.Point(15, 10);
            this.projectLabel.Margin = new System.Windows.Forms.Padding(3);
            this.projectLabel.Name = "projectLabel";
            this.projectLabel.Size = new System.Drawing.Size(647, 21);
            this.projectLabel.TabIndex = 10;
            this.projectLabel.Text = "1. SELECT A PROJECT TO ATTACH THIS MODEL TO:";
            this.projectLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // orLabel
            // 
            this.orLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.orLabel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.orLabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.orLabel.Location = new System.Drawing.Point(408, -202);
            this.orLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.orLabel.Name = "orLabel";
            this.orLabel.Size = new System.Drawing.Size(41, 22);
            this.orLabel.TabIndex = 12;
            this.orLabel.Text = "OR";
            this.orLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // categoriesGrid
            // 
            this.categoriesGrid.AllowUserToAddRows = false;
            this.categoriesGrid.AllowUserToDeleteRows = false;
            this.categoriesGrid.AllowUserToResizeRows = false;
            this.categoriesGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.categoriesGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.categoriesGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            headerStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            headerStyle.BackColor = System.Drawing.SystemColors.Control;
            headerStyle.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            headerStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            headerStyle.Padding = new System.Windows.Forms.Padding(5);
            headerStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            headerStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            headerStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.categoriesGrid.ColumnHeadersDefaultCellStyle = headerStyle;
            this.categoriesGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.categoriesGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.checkbox,
            this.category,
            this.elements,
            this.phase,
            this.workset,
            this.designOption});
            defaultStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            defaultStyle.BackColor = System.Drawing.SystemColors.Window;
            defaultStyle.Font = new System.Drawing.Font("Arial", 9F);
            defaultStyle.ForeColor = System.Drawing.SystemColors.ControlText;
            defaultStyle.Padding = new System.Windows.Forms.Padding(5);
            defaultStyle.SelectionBackColor = System.Drawing.SystemColors.Window;
            defaultStyle.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            defaultStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.categoriesGrid.DefaultCellStyle = defaultStyle;
            this.categoriesGrid.Location = new System.Drawing.Point(17, 133);
            this.categoriesGrid.Margin = new System.Windows.Forms.Padding(8);
            this.categoriesGrid.MultiSelect = false;
            this.categoriesGrid.Name = "categoriesGrid";
            this.categoriesGrid.RowHeadersVisible = false;
            this.categoriesGrid.RowHeadersWidth = 102;
            this.categoriesGrid.RowTemplate.Height = 36;
            this.categoriesGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.categoriesGrid.Size = new System.Drawing.Size(724, 364);
            this.categoriesGrid.TabIndex = 3;
            this.categoriesGrid.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.categoriesGrid_CellClick);
            this.categoriesGrid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.categoriesGrid_CellContentClick);
            this.categoriesGrid.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.categoriesGrid_CellValueChanged);
            // 
            // checkbox
            // 
            this.checkbox.DataPropertyName = "Checked";
            checkboxStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            checkboxStyle.NullValue = false;
            checkboxStyle.SelectionBackColor = System.Drawing.SystemColors.Window;
            this.checkbox.DefaultCellStyle = checkboxStyle;
            this.checkbox.FalseValue = "False";
            this.checkbox.HeaderText = "";
            this.checkbox.MinimumWidth = 50;
            this.checkbox.Name = "checkbox";
            this.checkbox.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.checkbox.TrueValue = "True";
            this.checkbox.Width = 50;
            // 
            // category
            // 
            this.category.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.category.DataPropertyName = "Category";
            categoryStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            categoryStyle.BackColor = System.Drawing.SystemColors.Window;
            categoryStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            categoryStyle.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            categoryStyle.SelectionBackColor = System.Drawing.SystemColors.Window;
            categoryStyle.SelectionForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.category.DefaultCellStyle = categoryStyle;
            this.category.HeaderText = "CATEGORY";
            this.category.MinimumWidth = 12;
            this.category.Name = "category";
            this.category.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.category.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.category.Width = 300;
            // 
            // elements
            // 
            this.elements.DataPropertyName = "Count";
            this.elements.DefaultCellStyle = categoryStyle;
            this.elements.HeaderText = "ELEMENTS";
            this.elements.MinimumWidth = 12;
            this.elements.Name = "elements";
            this.elements.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.elements.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.elements.Width = 87;
            // 
            // phase
            // 
            this.phase.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.phase.DataPropertyName = "Phase";
            phaseStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            phaseStyle.BackColor = System.Drawing.SystemColors.Window;
            phaseStyle.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            phaseStyle.SelectionBackColor = System.Drawing.SystemColors.Window;
            phaseStyle.SelectionForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.phase.DefaultCellStyle = phaseStyle;
            this.phase.HeaderText = "FILTER BY PHASE";
            this.phase.MinimumWidth = 12;
            this.phase.Name = "phase";
            this.phase.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.phase.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // workset
            // 
            this.workset.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.workset.DataPropertyName = "Workset";
            worksetStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            worksetStyle.BackColor = System.Drawing.SystemColors.Window;
            worksetStyle.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            worksetStyle.SelectionBackColor = System.Drawing.SystemColors.Window;
            worksetStyle.SelectionForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.workset.DefaultCellStyle = worksetStyle;
            this.workset.HeaderText = "FILTER BY WORKSET";
            this.workset.MinimumWidth = 12;
            this.workset.Name = "workset";
            this.workset.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.workset.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // designOption
            // 
            this.designOption.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.designOption.DataPropertyName = "DesignOption";
            designOptionStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            designOptionStyle.BackColor = System.Drawing.SystemColors.Window;
            designOptionStyle.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            designOptionStyle.SelectionBackColor = System.Drawing.SystemColors.Window;
            designOptionStyle.SelectionForeColor = System.Drawing.SystemColors.ControlDarkDark;
            designOptionStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.designOption.DefaultCellStyle = designOptionStyle;
            this.designOption.HeaderText = "FILTER BY DESIGN OPTIONS";
            this.designOption.MinimumWidth = 12;
            this.designOption.Name = "designOption";
            this.designOption.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.designOption.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // refreshButton
            // 
            this.refreshButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.refreshButton.BackColor = System.Drawing.Color.White;
            this.refreshButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.refreshButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.refreshButton.Location = new System.Drawing.Point(653, 51);
            this.refreshButton.Margin = new System.Windows.Forms.Padding(8);
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new System.Drawing.Size(88, 27);
            this.refreshButton.TabIndex = 2;
            this.refreshButton.Text = "REFRESH";
            this.refreshButton.UseVisualStyleBackColor = false;
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // lblElementsToSync
            // 
            this.lblElementsToSync.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblElementsToSync.Location = new System.Drawing.Point(425, 519);
            this.lblElementsToSync.Name = "lblElementsToSync";
            this.lblElementsToSync.Size = new System.Drawing.Size(316, 14);
            this.lblElementsToSync.TabIndex = 15;
            this.lblElementsToSync.Text = "ELEMENTS TO BE SYNCED: {0}";
            this.lblElementsToSync.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // syncPanel
            // 
            this.syncPanel.Controls.Add(this.lblElementsToSync);
            this.syncPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.syncPanel.Location = new System.Drawing.Point(0, 0);
            this.syncPanel.Margin = new System.Windows.Forms.Padding(8);
            this.syncPanel.Name = "syncPanel";
            this.syncPanel.Size = new System.Drawing.Size(758, 614);
            this.syncPanel.TabIndex = 19;
            this.syncPanel.Visible = false;
            this.syncPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.syncPanel_Paint);
            // 
            // categoriesHelp
            // 
            this.categoriesHelp.AutoSize = true;
            this.categoriesHelp.Location = new System.Drawing.Point(15, 112);
            this.categoriesHelp.Name = "categoriesHelp";
            this.categoriesHelp.Size = new System.Drawing.Size(185, 18);
            this.categoriesHelp.Text = "What categories should I choose?";
            this.categoriesHelp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.categoriesHelp.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            string categoriesToolTipText = "Try categories such as Rooms, Doors, Windows, and Sheets. You can always come back to the Attach Model dialog to select additional categories later.";
            this.categoriesToolTip.ToolTipTitle = "What categories should I choose?";
            this.categoriesToolTip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.categoriesToolTip.IsBalloon = true;
            this.categoriesToolTip.SetToolTip(this.categoriesHelp, categoriesToolTipText);
            this.categoriesHelp.Click += new System.EventHandler(this.categoriesHelp_click);
            // 
            // addProjectLink
            // 
            this.addProjectLink.AutoSize = true;
            this.addProjectLink.LinkColor = System.Drawing.Color.FromArgb(64, 63, 68);
            this.addProjectLink.Location = new System.Drawing.Point(15, 34);
            this.addProjectLink.Margin = new System.Windows.Forms.Padding(0);
            this.addProjectLink.Name = "addProjectLink";
            this.addProjectLink.Size = new System.Drawing.Size(317, 13);
            this.addProjectLink.TabIndex = 22;
            this.addProjectLink.TabStop = true;
            this.addProjectLink.Text = "Don't yet have a project? Create one in Layer first by clicking here";
            this.addProjectLink.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.addProjectLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.addProjectLink_LinkClicked);
            // 
            // AttachForm
            // 
            this.AcceptButton = this.attachButton;
            this.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(758, 614);
            this.ControlBox = false;
            this.Controls.Add(this.addProjectLink);
            this.Controls.Add(this.categoriesGrid);
            this.Controls.Add(this.refreshButton);
            this.Controls.Add(this.orLabel);
            this.Controls.Add(this.categoriesHelp);
            this.Controls.Add(this.projectLabel);
            this.Controls.Add(this.projectsDropDownList);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.attachButton);
            this.Controls.Add(this.categoriesLabel);
            this.Controls.Add(this.syncPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(956, 1069);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(596, 403);
            this.Name = "AttachForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Attach To {0}";
            this.Shown += new System.EventHandler(this.AttachForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.categoriesGrid)).EndInit();
            this.syncPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Created in InitializeComponent as the owner of the tooltip, and disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button attachButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label categoriesLabel;
        /// <summary>
        /// Owner-drawn and holding only Project objects; when the document is already linked it
        /// holds just that project and is disabled.
        /// </summary>
        private System.Windows.Forms.ComboBox projectsDropDownList;
        private System.Windows.Forms.Label projectLabel;
        private System.Windows.Forms.Label orLabel;
        private System.Windows.Forms.Button refreshButton;
        /// <summary>
        /// Bound through a BindingSource to _categoriesVm, with no sorting, adding or deleting of
        /// rows.
        /// </summary>
        private System.Windows.Forms.DataGridView categoriesGrid;
        private System.Windows.Forms.Label lblElementsToSync;
        /// <summary>
        /// Hosts the sync total label and stays hidden until UpdateSyncCounts first runs.
        /// </summary>
        private System.Windows.Forms.Panel syncPanel;
        private System.Windows.Forms.DataGridViewCheckBoxColumn checkbox;
        private System.Windows.Forms.DataGridViewTextBoxColumn category;
        private System.Windows.Forms.DataGridViewTextBoxColumn elements;
        private System.Windows.Forms.DataGridViewTextBoxColumn phase;
        private System.Windows.Forms.DataGridViewTextBoxColumn workset;
        private System.Windows.Forms.DataGridViewTextBoxColumn designOption;
        private System.Windows.Forms.Label categoriesHelp;
        /// <summary>
        /// Serves both the hover balloon on categoriesHelp and the manual Show and Hide calls in
        /// the click handler.
        /// </summary>
        private System.Windows.Forms.ToolTip categoriesToolTip;
        private System.Windows.Forms.LinkLabel addProjectLink;
    }
}
