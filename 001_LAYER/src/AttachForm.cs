/*
 * Runs a modal dialog that attaches the open Revit document to a remote project and chooses which
 * element categories, and which phases, worksets and design options within them, are synced. When
 * the form is shown it runs PopulateForm inside a LoadingForm. PopulateForm asks IProjectManager
 * for the projects, the category id list and any project this document is already attached to. It
 * then builds one CategoryViewModel per category and binds them to the grid. All control changes
 * from the loaders go through InvokeUI, which queues them on the form's message loop in call
 * order; the attach button validates the choices and runs SaveModel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LAYER.Common;
using LAYER.Common.CustomEventArgs;
using LAYER.Common.Logger;
using LAYER.Contracts;
using LAYER.Forms;
using Layer.Common.DataContracts.Enums;
using Unity;
using Category = Layer.Common.DataContracts.Category;
using CategoryModel = Layer.Common.DataContracts.CategoryModel;
using Filter = Layer.Common.DataContracts.Filter;
using Project = Layer.Common.DataContracts.Project;

namespace LAYER {
    public partial class AttachForm : Form {
        /// <summary>
        /// Revit document that supplies phases, worksets, design options, category lookups and
        /// element counts; SaveModel also passes it to AttachCategoriesToProject.
        /// </summary>
        private Document _doc;
        /// <summary>
        /// Used three ways: to look up the already attached project, to pick this document's entry
        /// among each saved category's Models, and as the model Id sent on save.
        /// </summary>
        private string _documentId;
        /// <summary>
        /// Written only by the drop-down's SelectedIndexChanged handler; a null or blank value
        /// blocks attaching.
        /// </summary>
        private string _selectedProjectId;
        /// <summary>
        /// Holds the grid's rows in the same order, so a grid RowIndex is also an index into this
        /// array; null until the action queued by LoadCategories has run.
        /// </summary>
        private CategoryViewModel[] _categoriesVm;
        /// <summary>
        /// Lets one click handler toggle the help balloon, since the label's click doesn't know
        /// whether the balloon is open.
        /// </summary>
        private bool categoriesToolTipShowing;

        /// <summary>
        /// Categories already saved for the attached project; stays empty when the document isn't
        /// attached, so every checked category then counts toward the sync total.
        /// </summary>
        private Category[] _currentCategories = {};

        /// <summary>
        /// Looked up through the grid's column-name indexer, which ignores case, so these resolve
        /// to the designer columns elements, phase, workset and designOption.
        /// </summary>
        private const string COLUMN_NAME_COUNT = "Elements";
        private const string COLUMN_NAME_PHASE = "Phase";
        private const string COLUMN_NAME_WORKSET = "Workset";
        private const string COLUMN_NAME_DESIGN_OPTION = "DesignOption";

        public AttachForm(Document document, string documentId) {
            InitializeComponent();

            // Fills the {0} placeholder left in the designer text; text without a placeholder
            // comes back unchanged.
            this.Text = string.Format(this.Text, "Layer");
            categoriesLabel.Text = string.Format(categoriesLabel.Text, "Layer");
            projectLabel.Text = string.Format(projectLabel.Text, "Layer");

            // Replaces the designer's hard-coded button colours with the configured ones.
            attachButton.BackColor = Configuration.LayerBgPrimaryColor;
            attachButton.FlatAppearance.BorderColor = Configuration.LayerPrimaryColor;
            attachButton.ForeColor = Configuration.LayerPrimaryColor;

            // Centres only the header cells here; the body cells are already centred by their
            // designer styles.
            categoriesGrid.Columns[COLUMN_NAME_COUNT].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            categoriesGrid.Columns[COLUMN_NAME_PHASE].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            categoriesGrid.Columns[COLUMN_NAME_WORKSET].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            categoriesGrid.Columns[COLUMN_NAME_DESIGN_OPTION].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;

            _doc = document;
            _documentId = documentId;
        }

        /// <summary>
        /// Shown fires after the window handle exists, which the BeginInvoke calls made during
        /// population require.
        /// </summary>
        private void AttachForm_Shown(object sender, EventArgs e) {
            using (var loadingForm = new LoadingForm(PopulateForm)) {
                loadingForm.StartPosition = FormStartPosition.CenterParent;
                
                loadingForm.ShowDialog(this);
            }
        }

        private void attach_button_click(object sender, EventArgs e) {
            // Order matters: the project check comes first, so a user with no project selected
            // hears about that even when no categories are checked either.
            if (string.IsNullOrWhiteSpace(_selectedProjectId)) {
                MessageBox.Show("Project is required.");
                return;
            }

            // Requires at least one checked category row; the filters inside a category may all be
            // unchecked.
            if (!_categoriesVm.Any(a => a.Checked)) {
                MessageBox.Show("One or more categories are required.");
                return;
            }

            using (var loadingForm = new LoadingForm("Please wait while we attach your model!", SaveModel)) {
                loadingForm.StartPosition = FormStartPosition.CenterParent;

                loadingForm.ShowDialog(this);
            }
        }

        /// <summary>
        /// The balloon appears 20 pixels below the clicked label and is hidden again on the next
        /// click.
        /// </summary>
        private void categoriesHelp_click(object sender, EventArgs e) {
            if (!categoriesToolTipShowing) {
                string text = "Try categories such as Rooms, Doors, Windows, and Sheets. You can always come back to the Attach Model dialog to select additional categories later.";

                categoriesToolTip.Show(text, (Label)sender, 0, 20);
                categoriesToolTipShowing = true;
            }
            else {
                categoriesToolTip.Hide((Label)sender);
                categoriesToolTipShowing = false;
            }
        }

        private void cancelButton_Click(object sender, System.EventArgs e) {
            // Assigning DialogResult on a modal form closes it.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Stores only the project's Id; any case with no selected item, such as the list being
        /// cleared, resets it to null.
        /// </summary>
        private void projectsDropDownList_SelectedIndexChanged(object sender, EventArgs e) {
            if (projectsDropDownList.SelectedItem != null) {
                Project project = (Project)projectsDropDownList.SelectedItem;
                _selectedProjectId = project.Id;
            }
            else {
                _selectedProjectId = null;
            }
        }

        /// <summary>
        /// Opens the project-creation page in the default browser through the shell.
        /// </summary>
        private void addProjectLink_LinkClicked(object sender, EventArgs e) {
            System.Diagnostics.Process.Start("https://app.example/dashboard?modal=create-project");
        }

        /// <summary>
        /// Reloads the project list; LoadProjects clears the items, which also drops any earlier
        /// selection.
        /// </summary>
        private void refreshButton_Click(object sender, EventArgs e) {
            using (var loadingForm = new LoadingForm(LoadProjects)) {
                loadingForm.StartPosition = FormStartPosition.CenterParent;

                loadingForm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Asks for items 20 pixels high that span the full width of the combo box.
        /// </summary>
        private void projectsDropDownList_MeasureItem(object sender, MeasureItemEventArgs e) {
            e.ItemHeight = 20;
            e.ItemWidth = this.projectsDropDownList.Width;
        }

        private void projectsDropDownList_DrawItem(object sender, DrawItemEventArgs e) {
            e.DrawBackground();
            // Index is -1 when the control draws with no item, so only the background and focus
            // rectangle are painted then.
            if (e.Index >= 0) {
                var g = e.Graphics;
                Brush backgroundColor = new SolidBrush(e.BackColor);
                Brush foreColor = new SolidBrush(e.ForeColor);
                // Assumes every item is a Project, which holds for the lists filled in
                // PopulateForm and LoadProjects.
                var item = (Project)projectsDropDownList.Items[e.Index];
                g.FillRectangle(backgroundColor, e.Bounds);

                // Draws the item's Name itself, so DisplayMember plays no part in the text shown
                // here.
                e.Graphics.DrawString(item.Name, e.Font, foreColor, e.Bounds, StringFormat.GenericDefault);

                // The brushes are created for each item drawn and disposed right after use.
                backgroundColor.Dispose();
                foreColor.Dispose();
            }
            e.DrawFocusRectangle();
        }

        private void categoriesGrid_CellContentClick(object sender, DataGridViewCellEventArgs e) {
            // Commits a checkbox toggle immediately; without this the value only changes when the
            // cell leaves edit mode, and the sync count would lag one click behind.
            categoriesGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        private void categoriesGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e) {
            // UpdateSyncCounts uses BeginInvoke, which needs a window handle; binding can raise
            // this event before the handle is created.
            if (IsHandleCreated) {
                UpdateSyncCounts();
            }
        }

        private void categoriesGrid_CellClick(object sender, DataGridViewCellEventArgs e) {
            // RowIndex -1 is the header row.
            if (e.RowIndex < 0) {
                return;
            }

            if (e.ColumnIndex == categoriesGrid.Columns[COLUMN_NAME_PHASE].Index
                || e.ColumnIndex == categoriesGrid.Columns[COLUMN_NAME_WORKSET].Index
                || e.ColumnIndex == categoriesGrid.Columns[COLUMN_NAME_DESIGN_OPTION].Index) {
                // Clicking a phase, workset or design option cell opens a picker built from the
                // current filter states of that row's CategoryItem.
                var category = _categoriesVm[e.RowIndex].GetCategoryItem();
                FilterItem[] selectItemOptions = { };
                var filterName = string.Empty;

                if (e.ColumnIndex == categoriesGrid.Columns[COLUMN_NAME_PHASE].Index) {
                    filterName = "Phases";
                    selectItemOptions = category.Phases.Select(a => new FilterItem() {
                        Id = a.Id.ToString(),
                        Name = a.Name,
                        Checked = a.Checked
                    }).ToArray();
                }

                if (e.ColumnIndex == categoriesGrid.Columns[COLUMN_NAME_WORKSET].Index) {
                    filterName = "Worksets";
                    selectItemOptions = category.Worksets.Select(a => new FilterItem() {
                        Id = a.Id.ToString(),
                        Name = a.Name,
                        Checked = a.Checked
                    }).ToArray();
                }

                if (e.ColumnIndex == categoriesGrid.Columns[COLUMN_NAME_DESIGN_OPTION].Index) {
                    filterName = "Design Options";
                    selectItemOptions = category.DesignOptions.Select(a => new FilterItem() {
                        Id = a.Id.ToString(),
                        Name = a.Name,
                        Checked = a.Checked
                    }).ToList().ToArray();
                }

                // Design options always contain the synthetic "Main Model" entry, so this message
                // can only appear for phases or worksets.
                if (selectItemOptions.Length == 0) {
                    MessageBox.Show("No " + filterName + " Exist");
                    return;
                }

                using (var filterDialog = new SelectFilterDialog(selectItemOptions, filterName)) {
                    if (filterDialog.ShowDialog() == DialogResult.OK) {

                        // The switch keys must match the filterName strings assigned above; any
                        // other value leaves the filters untouched.
                        switch (filterName) {
                            case "Phases":
                                CheckCategoryFilters(filterDialog.SelectedItems, category.Phases);
                                break;
                            case "Worksets":
                                CheckCategoryFilters(filterDialog.SelectedItems, category.Worksets);
                                break;
                            case "Design Options":
                                CheckCategoryFilters(filterDialog.SelectedItems, category.DesignOptions);
                                break;
                        }
                    }
                }
                // The filter objects were changed in place, not through the grid, so the cell is
                // refreshed by hand.
                categoriesGrid.UpdateCellValue(e.ColumnIndex, e.RowIndex);
            }
        }

        /// <summary>
        /// Runs inside the LoadingForm and blocks on each service call through .Result; an
        /// exception from those calls is not caught here.
        /// </summary>
        private void PopulateForm() {
            var projects = App.Instance.Container.Resolve<IProjectManager>().GetProjects(App.UserContext).Result;
            var categories = App.Instance.Container.Resolve<IProjectManager>().GetCategories(App.UserContext).Result;

            //get current project if model is attached to a project
            var currentProjectResponse = App.Instance.Container.Resolve<IProjectManager>().GetProjectByRevitDocumentId(App.UserContext, _documentId).Result;
            // Any response other than Success is treated the same as "not attached".
            var currentProject = currentProjectResponse.ResponseCode == ResponseCodeType.Success ? currentProjectResponse.Project : null;
            // LoadCategories uses the attached project's id to fetch that project's saved
            // categories, and a null id leaves _currentCategories empty.
            var projectId = currentProject?.Id;

            // LoadCategories queues its grid rebuild before the drop-down and count updates below,
            // so _categoriesVm is set before UpdateSyncCounts' queued action reads it.
            LoadCategories(projectId, categories);

            // An attached document is locked to its project: the list shows only that project, and
            // both the drop-down and refresh are disabled.
            if (currentProject != null) {

                InvokeUI(() => {
                    projectsDropDownList.Items.Clear();
                    projectsDropDownList.Items.Add(currentProject);
                    projectsDropDownList.DisplayMember = "Name";
                    // Selecting index 0 raises SelectedIndexChanged, which fills
                    // _selectedProjectId so attach can proceed.
                    projectsDropDownList.SelectedIndex = 0;
                    projectsDropDownList.Enabled = false;
                    refreshButton.Enabled = false;
                });
            }
            else {

                // An unattached document gets the full project list with nothing selected, and the
                // create-project link is shown.
                InvokeUI(() => {
                    addProjectLink.Visible = true;
                    projectsDropDownList.Items.Clear();
                    projectsDropDownList.Items.AddRange(projects);
                    projectsDropDownList.DisplayMember = "Name";
                });
            }

            UpdateSyncCounts();
        }

        private void LoadProjects() {
            var projects = App.Instance.Container.Resolve<IProjectManager>().GetProjects(App.UserContext).Result;

            InvokeUI(() => {
                projectsDropDownList.Items.Clear();
                projectsDropDownList.Items.AddRange(projects);
                projectsDropDownList.DisplayMember = "Name";
            });
        }

        /// <summary>
        /// categoryIds are strings holding BuiltInCategory integer values; int.Parse throws on any
        /// entry that isn't a number.
        /// </summary>
        private void LoadCategories(string projectId, string[] categoryIds) {
            // A null or empty id keeps the current _currentCategories, which is the empty array on
            // first load.
            if (!string.IsNullOrEmpty(projectId)) {
                var result = App.Instance.Container.Resolve<IProjectManager>().GetProjectCategories(App.UserContext, projectId).Result;
                _currentCategories = result.RevitCategories;
            }

            // The whole build runs inside the UI action because it reads _doc and fills the grid.
            InvokeUI(() => {
                categoriesGrid.Rows.Clear();
                var categoryViewModels = new List<CategoryViewModel>();

                var revitPhases = _doc.GetPhases();
                var revitWorksets = _doc.GetWorksets();
                var revitDesignOptions = _doc.GetDesignOptions();

                foreach (var catid in categoryIds) {
                    var builtInCategory = (BuiltInCategory)int.Parse(catid);
                    var revitCategory = Autodesk.Revit.DB.Category.GetCategory(_doc, builtInCategory);
                    // Saved categories are matched by their numeric value, so "-5" and "-05" would
                    // still match.
                    var currentCategory = _currentCategories.FirstOrDefault(a => int.Parse(a.RevitId) == int.Parse(catid));
                    // This document's own saved selection within that category; when it is null,
                    // every filter defaults to unchecked and the row starts unchecked.
                    var currentModelSelection = currentCategory?.Models.FirstOrDefault(b => b.Id == _documentId);
                    var filter = new ElementCategoryFilter(builtInCategory);

                    var orFilter = new LogicalOrFilter(new List<ElementFilter> { filter });
                    // Counts only instance elements that are not view-specific, so types and
                    // view-owned elements such as annotations are left out.
                    int elementCount = new FilteredElementCollector(_doc).WhereElementIsNotElementType().WhereElementIsViewIndependent().WherePasses(orFilter).GetElementCount();

                    var categoryPhases = new List<Filter>();
                    foreach (var p in revitPhases) {
                        // Restores each phase's saved Checked flag by matching the id string;
                        // phases missing from the saved data come out unchecked.
                        bool isChecked = currentModelSelection?.Phases?.FirstOrDefault(a => a.Id == (p.Id.ToString()))?.Checked ?? false;

                        categoryPhases.Add(new Filter() {
                            Id = p.Id.ToString(),
                            Name = p.Name,
                            Checked = isChecked
                        });
                    }

                    var categoryWorksets = new List<Filter>();
                    foreach (var w in revitWorksets) {
                        bool isChecked = currentModelSelection?.Worksets?.FirstOrDefault(a => a.Id == (w.Id.ToString()))?.Checked ?? false;

                        categoryWorksets.Add(new Filter() {
                            Id = w.Id.ToString(),
                            Name = w.Name,
                            Checked = isChecked
                        });
                    }

                    var categoryDesignOptions = new List<Filter> {
                        new Filter() {
                            // "Main Model" is a synthetic entry with Id "0", placed first, so
                            // elements outside any design option can be chosen as well.
                            Id = "0",
                            Name = "Main Model",
                            Checked = currentModelSelection?.DesignOptions?.FirstOrDefault(a => a.Id == "0")?.Checked ?? false
                        },
                    };

                    foreach (var d in revitDesignOptions) {
                        bool isChecked = currentModelSelection?.DesignOptions?.FirstOrDefault(a => a.Id == (d.Id.ToString()))?.Checked ?? false;

                        categoryDesignOptions.Add(new Filter() {
                            Id = d.Id.ToString(),
                            Name = d.Name,
                            Checked = isChecked
                        });
                    }

                    var categoryItem = new CategoryItem() {
                        Category = revitCategory.Name,
                        CategoryType = (BuiltInCategory)revitCategory.Id.IntegerValue,
                        Count = elementCount,
                        DesignOptions = categoryDesignOptions.ToArray(),
                        Phases = categoryPhases.ToArray(),
                        Worksets = categoryWorksets.ToArray()
                    };

                    // A row starts checked only when this document already has a saved selection
                    // for the category.
                    categoryViewModels.Add(new CategoryViewModel(categoryItem) {
                        Checked = currentModelSelection != null
                    });
                }

                // Sorting by name here fixes the row order that CellClick relies on when it
                // indexes _categoriesVm by RowIndex.
                _categoriesVm = categoryViewModels.OrderBy(a => a.Category).ToArray();

                var bind = new BindingSource(new BindingList<CategoryViewModel>(_categoriesVm), null);

                categoriesGrid.DataSource = bind;
            });
        }

        private void SaveModel() {
            try {
                // Each checked category is sent with one CategoryModel for this document, holding
                // copies of every filter, checked or not.
                var selectedCategories = _categoriesVm.Where(a => a.Checked).Select(a => new Category() {
                    IsRevit = true,
                    Models = new[] {
                        new CategoryModel() {
                            Id = _documentId,
                            DesignOptions = a.GetCategoryItem().DesignOptions.Select(d => new Filter() {
                                Checked = d.Checked,
                                Id = d.Id,
                                Name = d.Name
                            }).ToArray(),
                            Phases = a.GetCategoryItem().Phases.Select(p => new Filter() {
                                Checked = p.Checked,
                                Id = p.Id,
                                Name = p.Name
                            }).ToArray(),
                            Worksets = a.GetCategoryItem().Worksets.Select(w => new Filter() {
                                Checked = w.Checked,
                                Id = w.Id,
                                Name = w.Name
                            }).ToArray()
                        }
                    },
                    Name = a.GetCategoryItem().Category,
                    RevitId = ((int)a.GetCategoryItem().CategoryType).ToString()
                }).ToArray();

                // The user chooses whether to attach only or to attach and save; any result other
                // than OK sends nothing.
                using (var saveAndAttachDialog = new SaveAndAttachDialog()) {
                    if (saveAndAttachDialog.ShowDialog() == DialogResult.OK) {
                        var fileSaved = false;
                        // Sends both App.Instance.ProjectId and the project chosen in the
                        // drop-down, and blocks on the reply.
                        var response = App.Instance.Container.Resolve<IProjectManager>().AttachCategoriesToProject(App.UserContext, _doc, App.Instance.ProjectId, selectedCategories, _selectedProjectId).Result;

                        InvokeUI(() => {
                            switch (response.ResponseCode) {
                                case ResponseCodeType.Success:
                                    // Setting OK closes this form after the LoadingForm returns.
                                    DialogResult = DialogResult.OK;
                                    if (saveAndAttachDialog.CustomDialogResult == SaveAndAttachResult.AttachAndSave) {
                                        // fileSaved is assigned inside the same queued action,
                                        // before the message reads it, so the message reflects the
                                        // save outcome.
                                        fileSaved = App.Instance.SaveCurrentDoc();
                                    }

                                    MessageBox.Show("Model was successfully attached to Layer " + (fileSaved ? "and your model is saved." : "but your model was not saved. If you do not save your model, Layer will lose its connection to your model. Please save now."));
                                    break;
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
            catch (Exception ex) {

                // Exceptions here include failures of the blocking .Result calls, for example a
                // failed AttachCategoriesToProject call; they are logged locally and to the event
                // log.
                Logger.Log("Attach to Model failed", System.Diagnostics.TraceEventType.Critical, ex);
                Logger.IntercomLog("Attach to Model failed", _documentId, IntercomEvent.AttachModelException, ex);

                InvokeUI(() => {
                    MessageBox.Show("An unexpected error has occured.");
                });
            }
        }

        /// <summary>
        /// Checks every item when areAllChecked is false, and otherwise unchecks every item.
        /// </summary>
        private void checkUncheckBoxes(CheckedListBox currentCheckList, bool areAllChecked) {
            if (!areAllChecked) {
                // Check them all
                for (var x = 0; (x < currentCheckList.Items.Count); x++) {
                    currentCheckList.SetItemCheckState(x, CheckState.Checked);
                }
            }
            else {
                // Clear the checkmarks
                for (var x = 0; (x <= (currentCheckList.Items.Count - 1)); x++) {
                    currentCheckList.SetItemCheckState(x, CheckState.Unchecked);
                }
            }
        }

        /// <summary>
        /// BeginInvoke returns immediately and runs queued actions on the form's thread in the
        /// order they were posted; it throws if the handle doesn't exist yet.
        /// </summary>
        private void InvokeUI(Action action) {
            this.BeginInvoke(new MethodInvoker(action));
        }

        /// <summary>
        /// Every filter absent from the picker's selection becomes unchecked. Example: filters
        /// {1,2,3} with selection {2} leave only 2 checked.
        /// </summary>
        private void CheckCategoryFilters(FilterItem[] filterItems, Filter[] filters) {
            foreach (var filter in filters) {
                filter.Checked = filterItems.Any(a => a.Id == filter.Id);
            }
        }

        private void UpdateSyncCounts() {
            InvokeUI(() => {
                // Categories already on the project are skipped, because only new categories add
                // elements to sync.
                var catIds = _currentCategories.Select(a => a.RevitId).ToArray();

                // Example: checked A (120 elements, already saved) and B (30), with C (5)
                // unchecked, gives 30; a null _categoriesVm gives 0.
                var count = _categoriesVm?
                    .Where(a => a.Checked)
                    .Where(a => !catIds.Contains(((int) a.GetCategoryItem().CategoryType).ToString()))
                    .Sum(a => a.Count) ?? 0;

                lblElementsToSync.Text = string.Format("ELEMENTS TO BE SYNCED: {0}", count);
                // The panel starts hidden and is shown once the first count is set.
                syncPanel.Visible = true;
            });
        }

        private void syncPanel_Paint(object sender, PaintEventArgs e) {

        }

        /// <summary>
        /// Opens the help article on choosing categories in the default browser.
        /// </summary>
        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            System.Diagnostics.Process.Start("http://help.example/en/articles/3312178-what-categories-should-i-sync-from-revit");
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            System.Diagnostics.Process.Start("http://help.example/en/articles/3312178-what-categories-should-i-sync-from-revit");
        }
    }
}
