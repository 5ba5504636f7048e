using System;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using Layer.Client.WpfControls;
using LAYER.Common;

namespace LAYER.RevitUI
{
    /// <summary>
    /// The dockable pane that shows the Layer web app in the embedded browser. The pane is
    /// registered once, here; the browser inside it can be disposed and initialized again.
    /// </summary>
    public class BrowserPanel
    {
        private readonly UIControlledApplication _application;
        private readonly DockablePaneId _paneId;
        private readonly MainPage _mainPage;

        public BrowserPanel(UIControlledApplication application)
        {
            _application = application;
            _paneId = new DockablePaneId(new Guid(Configuration.DockablePanelId));
            _mainPage = new MainPage();
            _application.RegisterDockablePane(_paneId, Configuration.AppName, _mainPage);
        }

        public void InitializeBrowser()
        {
            _mainPage.Initialize(Configuration.DotNetBrowserKey, Configuration.AppName);
        }

        public void HidePanel()
        {
            _application.GetDockablePane(_paneId).Hide();
        }

        /// <summary>
        /// Shows the pane when asked, then loads the url. The task gives the url that starts with
        /// waitForUrl once the browser is redirected there, or null when nothing is awaited.
        /// </summary>
        public Task<string> LoadUrl(string url, string waitForUrl, bool show = true)
        {
            if (show)
            {
                _application.GetDockablePane(_paneId).Show();
            }

            return _mainPage.LoadUrl(url, waitForUrl);
        }

        /// <summary>
        /// Opens the web app's page where the user attaches the models of this upload.
        /// </summary>
        public void ShowModelAttachScreen(Guid uploadGroupId)
        {
            LoadUrl(Configuration.FirebaseSiteUrl + "models/attach/" + uploadGroupId, null);
        }

        public void dispose()
        {
            _mainPage.dispose();
        }
    }
}
