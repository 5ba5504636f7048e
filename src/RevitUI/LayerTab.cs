/*
 * Builds a "Layer" tab in the Revit ribbon with one TOOLS panel, then switches which controls are
 * visible and enabled to match the add-in's state. The constructor creates the tab and panel
 * through the Revit UI API and finds the same objects in the Autodesk.Windows ribbon tree, because
 * combos, labels, rows and separators can only be added there. Show is the entry point callers
 * use: it sets the visible controls for a RibbonMode and, when projects exist, fills the project
 * and model selectors. It writes the chosen ids into App.Instance.ProjectId and
 * App.Instance.ModelRevitId. Combo change handlers keep those two values in step with later user
 * picks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using LAYER.Common.Logger;
using LAYER.Properties;
using RibbonItem = Autodesk.Windows.RibbonItem;
using RibbonButton = Autodesk.Windows.RibbonButton;

namespace LAYER.RevitUI
{
    /// <summary>
    /// Owns every control on the Layer tab and is built once from the add-in's
    /// UIControlledApplication, since creating the tab and panel again under the same names would
    /// not reuse them.
    /// </summary>
    public class LayerTab
    {
        #region Ribbon Items

        public PushButton liveLinkButton;
        private PushButton _receiveDataButton;
        private PushButton _sendDataButton;

        /// <summary>
        /// Row shown only in NoProjects mode: a prompt, an empty spacer row, and the "already
        /// connected" button stacked beneath each other.
        /// </summary>
        private RibbonRowPanel _noProjectsPanel;

        /// <summary>
        /// Each selector pairs a label and a combo in one row; Show and setModelRibbonForProject
        /// make exactly one of the pair visible, the label when there is a single choice and the
        /// combo when there are several.
        /// </summary>
        private RibbonLabel _projectRibbonLabel;
        private RibbonLabel _modelRibbonLabel;

        private RibbonCombo _projectRibbonCombo;
        private RibbonCombo _modelRibbonCombo;

        /// <summary>
        /// Outer row holding the project row and the model row stacked; hiding it hides both
        /// selectors together.
        /// </summary>
        private RibbonRowPanel _projectRibbonRow;

        private RibbonSeparator _firstSeparator;
        private PulldownButton _publishPullButton;
        private RibbonSeparator _secondSeparator;
        private PushButton _dashboardButton;
        private PulldownButton _settingsPullButton;

        private PushButton _signinButton;
        private PushButton _signOutButton;

        private PushButton _syncAllButton;
        private PushButton _disconnectModelButton;

        private PushButton _publishModelOnlyButton;
        private PushButton _publishModelWithLinksButton;
        #endregion

        private UIControlledApplication _application;
        private string _assemblyPath;

        /// <summary>
        /// The same tab and panel seen through two APIs: the Revit panel takes push and pulldown
        /// buttons, the Windows panel takes the row panels and separators.
        /// </summary>
        private RibbonTab _ribbonTab;
        private Autodesk.Revit.UI.RibbonPanel _revitRibbonPanel;
        private Autodesk.Windows.RibbonPanel _windowsRibbonPanel;

        private const string _tabName = "Layer";
        private const string _panelName = "TOOLS";
        /// <summary>
        /// Model choices for each project id, filled by AddModelOptions during Show and read by
        /// setModelRibbonForProject when a project becomes current. Entries are overwritten per id
        /// and the dictionary is never cleared, so projects from an earlier Show call stay cached.
        /// </summary>
        private Dictionary<string, List<RibbonItem>> _modelOptionsByProjectId = new Dictionary<string, List<RibbonItem>>();

        public LayerTab(UIControlledApplication application)
        {
            this._application = application;
            _assemblyPath = Assembly.GetExecutingAssembly().Location;

            // The tab must exist before the ComponentManager lookup on the next line, which finds
            // it by the same name.
            _application.CreateRibbonTab(_tabName);

            _ribbonTab = ComponentManager.Ribbon.Tabs.FirstOrDefault(t => t.Name == _tabName);
            _revitRibbonPanel = _application.CreateRibbonPanel(_tabName, _panelName);
            // Finds the Windows-side view of the panel just created by matching its source name;
            // PopulateToolsPanel adds rows and separators through this object.
            _windowsRibbonPanel = _ribbonTab.Panels.FirstOrDefault(p => p.Source.Name == _panelName);

            PopulateToolsPanel();
        }

        /// <summary>
        /// Sets visibility and enabled state for every control according to mode. For
        /// ProjectsExist, projects must be a non-empty array whose items expose name, id and
        /// connectedRevitModels, and fileName becomes the text of the model label. Other modes
        /// ignore both arguments.
        /// </summary>
        public void Show(RibbonMode mode, dynamic[] projects = null, string fileName = null)
        {
            switch (mode)
            {
                // Everything is shown but disabled and sign-in is hidden, so the layout stays
                // stable while state is still unknown.
                case RibbonMode.Default:
                    liveLinkButton.Visible = true;
                    liveLinkButton.Enabled = false;

                    _receiveDataButton.Visible = true;
                    _receiveDataButton.Enabled = false;
                    _sendDataButton.Visible = false;
                    _sendDataButton.Enabled = false;

                    _projectRibbonRow.IsVisible = false;

                    _firstSeparator.IsVisible = true;
                    _noProjectsPanel.IsVisible = false;
                    _secondSeparator.IsVisible = true;

                    _dashboardButton.Enabled = false;
                    _settingsPullButton.Enabled = false;

                    _publishPullButton.Enabled = false;

                    _signinButton.Visible = false;
                    break;

                // The signed-out layout keeps the data buttons visible but disabled, removes the
                // account-only pulldowns and dashboard, and shows only Sign-In as an active
                // control.
                case RibbonMode.SignedOut:
                    liveLinkButton.Visible = true;
                    liveLinkButton.Enabled = false;

                    _receiveDataButton.Visible = true;
                    _receiveDataButton.Enabled = false;
                    _sendDataButton.Visible = false;
                    _sendDataButton.Enabled = false;

                    _projectRibbonRow.IsVisible = false;

                    _firstSeparator.IsVisible = true;
                    _noProjectsPanel.IsVisible = false;
                    _secondSeparator.IsVisible = true;

                    _dashboardButton.Visible = false;
                    _settingsPullButton.Visible = false;
                    _publishPullButton.Visible = false;

                    _signinButton.Visible = true;
                    break;

                // With no connected projects, the data buttons and selectors are hidden and the
                // prompt row appears between the separators. Publish stays enabled so the model
                // can be published for the first time.
                case RibbonMode.NoProjects:
                    liveLinkButton.Visible = false;

                    _receiveDataButton.Visible = false;
                    _sendDataButton.Visible = false;

                    _projectRibbonRow.IsVisible = false;

                    _firstSeparator.IsVisible = false;
                    _noProjectsPanel.IsVisible = true;
                    _secondSeparator.IsVisible = true;

                    _dashboardButton.Visible = false;

                    _publishPullButton.Visible = true;
                    _publishPullButton.Enabled = true;
                    _settingsPullButton.Visible = true;
                    _settingsPullButton.Enabled = true;

                    _signinButton.Visible = false;
                    break;

                // Enables every project action and fills the selectors. Example: with one project
                // the label shows its name; with three, the combo lists all three and the first is
                // selected.
                case RibbonMode.ProjectsExist:
                    liveLinkButton.Visible = true;
                    liveLinkButton.Enabled = true;

                    _receiveDataButton.Enabled = true;
                    _receiveDataButton.Visible = true;
                    _sendDataButton.Enabled = true;
                    _sendDataButton.Visible = true;

                    _projectRibbonRow.IsVisible = true;

                    _firstSeparator.IsVisible = true;
                    _noProjectsPanel.IsVisible = false;
                    _secondSeparator.IsVisible = true;

                    _dashboardButton.Visible = true;
                    _dashboardButton.Enabled = true;

                    _publishPullButton.Visible = true;
                    _publishPullButton.Enabled = true;
                    _settingsPullButton.Visible = true;
                    _settingsPullButton.Enabled = true;

                    _signinButton.Visible = false;

                    // The model label shows the file name supplied by the caller and not a model
                    // name from the project data, so in the single-model case the visible text
                    // comes from here.
                    _modelRibbonLabel.Text = fileName;

                    // A single project needs no choice, so its id goes straight to
                    // App.Instance.ProjectId and the combo stays hidden.
                    if (projects.Length == 1)
                    {
                        var project = projects[0];

                        _projectRibbonCombo.IsVisible = false;
                        _projectRibbonLabel.IsVisible = true;
                        _projectRibbonLabel.Text = project?.name;
                        _projectRibbonLabel.Name = project?.name;
                        _projectRibbonLabel.Id = project?.id;
                        App.Instance.ProjectId = project?.id;

                        // Model choices are cached for each project, including those not selected,
                        // so a later combo change can switch models without another call to Show.
                        AddModelOptions(project);
                    }
                    else
                    {
                        _projectRibbonCombo.IsVisible = true;
                        _projectRibbonLabel.IsVisible = false;

                        // Clearing first keeps repeated Show calls from adding duplicate projects
                        // to the combo.
                        _projectRibbonCombo.Items.Clear();

                        foreach (dynamic project in projects)
                        {
                            _projectRibbonCombo.Items.Add(new RibbonItem() { Text = project?.name, Name = project?.name, Id = project?.id });
                            AddModelOptions(project);
                        }

                        // Selects the first project by default; an empty projects array reaches
                        // this branch and First() throws, so callers must supply at least one
                        // project.
                        _projectRibbonCombo.Current = _projectRibbonCombo.Items.First();
                        // Current is typed as object here, so the Id property is read by
                        // reflection and converted to a string for App.Instance.ProjectId.
                        App.Instance.ProjectId = _projectRibbonCombo.Current.GetType().GetProperty("Id").GetValue(_projectRibbonCombo.Current, null).ToString();
                    }
                    // Runs for both branches so the model selector always reflects the project
                    // just stored in App.Instance.ProjectId.
                    setModelRibbonForProject(App.Instance.ProjectId);
                    break;
                default:
                    break;
            }

            Logger.Log($"{nameof(Show)} called with mode {mode}, projects {projects}, and filename {fileName}", TraceEventType.Verbose);
        }

        /// <summary>
        /// Rebuilds the model selector for projectId from the cached options and stores the chosen
        /// model id in App.Instance.ModelRevitId. The id must have been cached by AddModelOptions,
        /// or the dictionary lookup throws. Example: one model hides the combo and uses that
        /// model's id; two models show the combo with the first selected.
        /// </summary>
        private void setModelRibbonForProject(string projectId)
        {
            // Clearing first lets this run on every project change without piling up models from
            // previously selected projects.
            _modelRibbonCombo.Items.Clear();

            var modelOptions = _modelOptionsByProjectId[projectId];
            if (modelOptions.Count == 1)
            {
                _modelRibbonCombo.IsVisible = false;
                _modelRibbonLabel.IsVisible = true;

                App.Instance.ModelRevitId = modelOptions[0].Id;
            }
            else if (modelOptions.Count > 1)
            {
                _modelRibbonCombo.IsVisible = true;
                _modelRibbonLabel.IsVisible = false;

                foreach (var model in modelOptions)
                {
                    _modelRibbonCombo.Items.Add(model);
                }

                _modelRibbonCombo.Current = _modelRibbonCombo.Items.First();
                App.Instance.ModelRevitId = _modelRibbonCombo.Current.GetType().GetProperty("Id").GetValue(_modelRibbonCombo.Current, null).ToString();
            }
            else if (modelOptions.Count == 0)
            {
                // A project with no models stops Show or the combo handler with an exception,
                // leaving both selectors as they were set before this call.
                throw new Exception("Project has no models");
            }
        }

        /// <summary>
        /// Runs when the user picks another project in the combo: it stores the new id and rebuilds
        /// the model choices for that project. An item that is not a RibbonItem yields a null id.
        /// </summary>
        private void ProjectRibbonCombo_CurrentChanged(object sender, RibbonPropertyChangedEventArgs e)
        {
            var value = (e.NewValue as RibbonItem);

            App.Instance.ProjectId = value?.Id;

            setModelRibbonForProject(App.Instance.ProjectId);
        }

        /// <summary>
        /// Keeps App.Instance.ModelRevitId in step with the model the user picks; the project stays
        /// unchanged.
        /// </summary>
        private void ModelRibbonCombo_CurrentChanged(object sender, RibbonPropertyChangedEventArgs e)
        {
            var value = (e.NewValue as RibbonItem);

            App.Instance.ModelRevitId = value?.Id;
        }

        /// <summary>
        /// Creates every control once, in display order. Revit AddItem calls and Windows
        /// Source.Items.Add calls both append to the same panel, so moving a block here moves its
        /// control on the ribbon. All controls are shown until Show hides some of them.
        /// </summary>
        private void PopulateToolsPanel()
        {
            #region Live Link

            // Each command button is bound to a command class by its full type name inside this
            // assembly's file; Revit loads and runs that class when the button is clicked.
            liveLinkButton = _revitRibbonPanel.AddItem(new PushButtonData("Live Link",
                "Live Link",
                _assemblyPath,
                typeof(CmdLiveLink).FullName)) as PushButton;

            liveLinkButton.ToolTip = "Track elements between Revit and Layer";
            liveLinkButton.LargeImage = Resources.stop_live_link_icon_32.BitmapToBitmapSource();
            liveLinkButton.Image = Resources.stop_live_link_icon_16.BitmapToBitmapSource();

            #endregion

            #region Project and Model Combo

            _projectRibbonCombo = new RibbonCombo
            {

            };
            // Handlers are attached before any items exist, so the selections that Show makes
            // later also run through them.
            _projectRibbonCombo.CurrentChanged += ProjectRibbonCombo_CurrentChanged;

            _modelRibbonCombo = new RibbonCombo();
            _modelRibbonCombo.CurrentChanged += ModelRibbonCombo_CurrentChanged;

            var projectRibbonSource = new RibbonSubPanelSource();
            _projectRibbonLabel = new RibbonLabel();
            // A fixed caption label comes first in the row, followed by the single-choice label
            // and the combo; only the last two are switched by Show.
            projectRibbonSource.Items.Add(new RibbonLabel { Text = "LAYER Project: ", Name = "LayerProject", });
            projectRibbonSource.Items.Add(_projectRibbonLabel);
            projectRibbonSource.Items.Add(_projectRibbonCombo);

            var modelRibbonSource = new RibbonSubPanelSource();
            _modelRibbonLabel = new RibbonLabel();
            modelRibbonSource.Items.Add(new RibbonLabel { Text = "LAYER Model:  " });
            modelRibbonSource.Items.Add(_modelRibbonLabel);
            modelRibbonSource.Items.Add(_modelRibbonCombo);



            var projectRow = new RibbonRowPanel { Source = projectRibbonSource };
            var modelRow = new RibbonRowPanel { Source = modelRibbonSource };

            var ribbonSource = new RibbonSubPanelSource();
            ribbonSource.Items.Add(projectRow);
            // The row break puts the model row under the project row inside the outer row panel.
            ribbonSource.Items.Add(new RibbonRowBreak());
            ribbonSource.Items.Add(modelRow);

            _projectRibbonRow = new RibbonRowPanel { Source = ribbonSource };

            // Added through the Windows panel because the Revit API has no row-panel or combo
            // item; it lands after Live Link because it is appended after it.
            _windowsRibbonPanel.Source.Items.Add(_projectRibbonRow);


            #endregion

            #region First Separator

            _firstSeparator = new RibbonSeparator();
            _windowsRibbonPanel.Source.Items.Add(_firstSeparator);

            #endregion

            #region Data Transfer
            _sendDataButton = _revitRibbonPanel.AddItem(new PushButtonData("Send Data",
                "Send Data",
                _assemblyPath,
                typeof(CmdSendData).FullName)) as PushButton;

            _sendDataButton.ToolTip = "Send model parameter data to Layer";
            _sendDataButton.LargeImage = Resources.send_data_icon_32.BitmapToBitmapSource();
            _sendDataButton.Image = Resources.send_data_icon_16.BitmapToBitmapSource();

            _receiveDataButton = _revitRibbonPanel.AddItem(new PushButtonData("Receive Data",
                "Receive Data",
                _assemblyPath,
                typeof(CmdReceiveData).FullName)) as PushButton;

            _receiveDataButton.ToolTip = "Receive model parameter data from Layer";
            _receiveDataButton.LargeImage = Resources.receive_data_icon_32.BitmapToBitmapSource();
            _receiveDataButton.Image = Resources.receive_data_icon_16.BitmapToBitmapSource();

            #endregion

            #region Publish

            // A pulldown without an assembly or class has no command of its own; clicking it only
            // opens the two publish choices added below.
            _publishPullButton = _revitRibbonPanel.AddItem(new PulldownButtonData("Publish Model",
                "Publish Model")) as PulldownButton;

            _publishPullButton.LargeImage = Resources.publish_model_icon_32.BitmapToBitmapSource();
            _publishPullButton.Image = Resources.publish_model_icon_16.BitmapToBitmapSource();

            _publishModelOnlyButton = _publishPullButton.AddPushButton(new PushButtonData("Publish Host Model",
                "Publish Model",
                _assemblyPath,
                typeof(CmdPublishModel).FullName));

            _publishModelOnlyButton.ToolTip = "Only publishes this model without publishing any of the models or drawings linked to it";
            _publishModelOnlyButton.LargeImage = Resources.publish_model_icon_32.BitmapToBitmapSource();
            _publishModelOnlyButton.Image = Resources.publish_model_icon_16.BitmapToBitmapSource();

            _publishPullButton.AddSeparator();

            _publishModelWithLinksButton = _publishPullButton.AddPushButton(new PushButtonData("Publish Model with Links",
                "Publish Model with Links",
                _assemblyPath,
                typeof(CmdPublishModelWithLinks).FullName));

            _publishModelWithLinksButton.ToolTip = "Publishes this model, along with it's linked models or drawings";
            _publishModelWithLinksButton.LargeImage = Resources.publish_model_with_links_icon_32.BitmapToBitmapSource();
            _publishModelWithLinksButton.Image = Resources.publish_model_with_links_icon_16.BitmapToBitmapSource();

            #endregion

            #region No Projects Panel

            // A plain Windows ribbon button has no Revit command binding, so a command handler
            // built from the assembly path and command type name is attached instead.
            RibbonButton alreadyConnectedButton = new RibbonButton
            {
                Text = "Is this model already connected?",
                ShowText = true,
                CommandHandler = new AdskCommandHandler(_assemblyPath, typeof(CmdAlreadyConnected).FullName),
            };


            var noProjectsSource = new RibbonSubPanelSource();
            noProjectsSource.Items.Add(new RibbonLabel
            {
                Text = "Get started here by Publishing\r\nthis model for the first time",
                Image = Resources.left_arrowx16.BitmapToBitmapSource(),
                LargeImage = Resources.left_arrow.BitmapToBitmapSource(),
            });
            noProjectsSource.Items.Add(new RibbonRowBreak());
            // The empty label together with the row breaks on either side acts as a spacer between
            // the prompt and the button.
            noProjectsSource.Items.Add(new RibbonLabel
            {
                Text = string.Empty,
            });
            noProjectsSource.Items.Add(new RibbonRowBreak());
            noProjectsSource.Items.Add(alreadyConnectedButton);

            // Built once and only toggled by Show; in every mode except NoProjects it is hidden.
            _noProjectsPanel = new RibbonRowPanel { Source = noProjectsSource };

            _windowsRibbonPanel.Source.Items.Add(_noProjectsPanel);

            #endregion

            #region Second Separator

            _secondSeparator = new RibbonSeparator();
            _windowsRibbonPanel.Source.Items.Add(_secondSeparator);

            #endregion

            #region Web Dashboard

            _dashboardButton = _revitRibbonPanel.AddItem(new PushButtonData("Web Dashboard",
                "Open\nDashboard",
                _assemblyPath,
                typeof(CmdDashboard).FullName)) as PushButton;

            _dashboardButton.ToolTip = "Open the Layer Dashboard";
            _dashboardButton.LargeImage = Resources.open_dashboard_icon_32.BitmapToBitmapSource();
            _dashboardButton.Image = Resources.open_dashboard_icon_16.BitmapToBitmapSource();

            #endregion

            #region Utilities

            // Groups sync, disconnect and sign-out under one pulldown; the separator keeps
            // sign-out apart from the model actions.
            _settingsPullButton = _revitRibbonPanel.AddItem(new PulldownButtonData("Settings",
                "Settings")) as PulldownButton;

            _settingsPullButton.LargeImage = Resources.settings_icon_32.BitmapToBitmapSource();
            _settingsPullButton.Image = Resources.settings_icon_16.BitmapToBitmapSource();

            _syncAllButton = _settingsPullButton.AddPushButton(new PushButtonData("Sync All",
                "Sync All",
                _assemblyPath,
                typeof(CmdSyncAll).FullName));

            _syncAllButton.ToolTip = "Sync every attached element of this model with Layer";
            _syncAllButton.LargeImage = Resources.settings_icon_32.BitmapToBitmapSource();
            _syncAllButton.Image = Resources.settings_icon_16.BitmapToBitmapSource();

            _disconnectModelButton = _settingsPullButton.AddPushButton(new PushButtonData("Disconnect Model",
                "Disconnect this Model",
                _assemblyPath,
                typeof(CmdDisconnect).FullName));

            _disconnectModelButton.ToolTip = "Use this action to disconnect this model from Layer. This cannot be undone";
            _disconnectModelButton.LargeImage = Resources.disconnect_model_icon_32.BitmapToBitmapSource();
            _disconnectModelButton.Image = Resources.disconnect_model_icon_32.BitmapToBitmapSource();

            _settingsPullButton.AddSeparator();

            _signOutButton = _settingsPullButton.AddPushButton(new PushButtonData("SignOut",
                "Sign-Out",
                _assemblyPath,
                typeof(CmdSignOut).FullName));

            _signOutButton.ToolTip = "Sign out of your Layer Account";
            _signOutButton.LargeImage = Resources.sign_out_icon_32.BitmapToBitmapSource();
            _signOutButton.Image = Resources.sign_out_icon_16.BitmapToBitmapSource();

            #endregion

            #region Account

            // Added last, so it sits at the right end of the panel; Show makes it visible only
            // when signed out.
            _signinButton = _revitRibbonPanel.AddItem(new PushButtonData("SignIn",
                "Sign-In",
                _assemblyPath,
                typeof(CmdSignIn).FullName)) as PushButton;

            _signinButton.ToolTip = "Sign into your Layer Account";
            _signinButton.LargeImage = Resources.sign_in_icon_32.BitmapToBitmapSource();
            _signinButton.Image = Resources.sign_in_icon_16.BitmapToBitmapSource();

            #endregion
        }

        /// <summary>
        /// Turns the project's connectedRevitModels into combo items and caches them under the
        /// project id. Each entry is read through its Value, whose name and id fill the item.
        /// Projects without an id are converted but not stored, and a repeated id replaces the
        /// earlier list.
        /// </summary>
        private void AddModelOptions(dynamic project)
        {
            var modelOptions = new List<RibbonItem>();

            // The cast lets foreach enumerate the dynamic collection; if connectedRevitModels is
            // null, the foreach throws before any options are stored.
            foreach (dynamic model in (IEnumerable<object>)project?.connectedRevitModels)
            {
                modelOptions.Add(new RibbonItem()
                {
                    Text = model.Value?.name,
                    Name = model.Value?.name,
                    Id = model.Value?.id,
                });
            }

            if (project?.id != null)
            {
                // The cast makes the id a string key, the same form setModelRibbonForProject looks
                // up from App.Instance.ProjectId.
                _modelOptionsByProjectId[(string)project.id] = modelOptions;
            }
        }
    }
}
