/*
 * Hosts a DotNetBrowser Chromium view inside a Revit dockable pane. Initialize must run first: it
 * creates the engine and browser and places a view in mainLayout, or keeps the exception. LoadUrl
 * then rebuilds the view and navigates, optionally finishing its task only when a redirect reaches
 * a given URL prefix. clearCahceAndCookies and dispose work on that same browser and engine.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using DotNetBrowser;
using DotNetBrowser.Browser;
using DotNetBrowser.Engine;
using DotNetBrowser.Logging;
using DotNetBrowser.Navigation.Events;
using DotNetBrowser.Net;
using DotNetBrowser.Wpf;
using LAYER.Common.Logger;

namespace Layer.Client.WpfControls
{
    public partial class MainPage : IDockablePaneProvider
    {
        /// <summary>
        /// Set only by Initialize, and null while creation fails; LoadUrl then reports the cause.
        /// </summary>
        private IBrowser _browser;
        private IEngine _engine;
        /// <summary>
        /// Kept so that LoadUrl can attach it as the inner exception of the error it throws.
        /// </summary>
        private Exception _initializeError;

        public MainPage()
        {
            InitializeComponent();
        }

        [STAThread]
        public void Initialize(string licenseKey, string appName)
        {

            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Two GetDirectoryName calls give the parent of the assembly's folder, e.g. an
            // assembly at ...\Addin\bin\x.dll gives ...\Addin.
            var dotNetBrowserBaseDir = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            // The data folder is split by app name and by the DotNetBrowser assembly version, so
            // each library version gets its own profile data.
            var dataDir = Path.Combine(appDataPath, appName, "DotNetBrowserData", typeof(IBrowser).Assembly.GetName().Version.ToString());
            var extractOptions = new BinariesExtractionOptions(false, dotNetBrowserBaseDir);
            extractOptions.Chromium64BitPreferred = true;

            try
            {
                // A failure in engine creation, browser creation or view setup ends in the catch
                // below, leaving _browser null.
                _engine = EngineFactory.Create(new EngineOptions.Builder
                {
                    LicenseKey = licenseKey,
                    RenderingMode = RenderingMode.OffScreen,
                    UserDataDirectory = dataDir,
                    BinariesExtractionOptions = extractOptions
                }.Build());

                _browser = _engine.CreateBrowser();
                var browserView = new BrowserView();
                browserView.InitializeFrom(_browser);
                this.mainLayout.Children.Add(browserView);
            }
            catch (Exception e)
            {
                // The pane stays empty; the cause is logged and kept for LoadUrl.
                _browser = null;
                _initializeError = e;
                Logger.Log("The browser could not be created", TraceEventType.Error, e);
            }
        }

        /// <summary>
        /// Revit calls this when the pane is registered: the pane docks on the right and starts
        /// hidden.
        /// </summary>
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            data.InitialState = new DockablePaneState();
            data.InitialState.DockPosition = DockPosition.Right;
            data.VisibleByDefault = false;
        }

        /// <summary>
        /// With waitForUrl null the task completes at once with null; otherwise it completes with
        /// the full redirected URL, e.g. prefix /done matches /done?ok=1. If no matching redirect
        /// arrives, the task stays pending.
        /// </summary>
        public Task<string> LoadUrl(string url, string waitForUrl = null)
        {
            if (_browser == null)
            {
                throw new InvalidOperationException("The browser could not be created.", _initializeError);
            }

            var tcs = new TaskCompletionSource<string>();
            // An existing child is swapped for a fresh view on the same browser; when the layout
            // is empty, no view is added here.
            if (this.mainLayout.Children.Count >= 1)
            {
                this.mainLayout.Children.Clear();
                var browserView = new BrowserView();
                browserView.InitializeFrom(_browser);
                this.mainLayout.Children.Add(browserView);
            }
            if (waitForUrl != null)
            {
                // The handler is added before the load starts, so an early redirect is not missed,
                // and removes itself at the awaited URL.
                EventHandler<NavigationRedirectedEventArgs> onRedirected = null;
                onRedirected = (sender, e) => 
                {
                    var redirectedToUrl = e.Url;
                    if (redirectedToUrl.StartsWith(waitForUrl))
                    {
                        _browser.Navigation.NavigationRedirected -= onRedirected;
                        // TrySetResult does not throw if the task has already been completed.
                        tcs.TrySetResult(redirectedToUrl);
                    }
                };
                _browser.Navigation.NavigationRedirected += onRedirected;
            }
            else {
                // Completed before navigation starts, so the caller does not wait for the page to
                // load.
                tcs.SetResult(null);
            }
            _browser.Navigation.LoadUrl(url);
            return tcs.Task;
        }

        /// <summary>
        /// Does nothing if the browser was never created; otherwise it clears the profile's HTTP
        /// cache and then deletes all of its cookies, in that order.
        /// </summary>
        public async Task clearCahceAndCookies()
        {
            if (_browser == null)
            {
                return;
            }

            await _browser.Profile.HttpCache.Clear();
            await _browser.Profile.CookieStore.DeleteAllCookies();
        }

        /// <summary>
        /// The browser is released before the engine that created it; the null checks cover an
        /// Initialize that failed.
        /// </summary>
        public void dispose()
        {
            _browser?.Dispose();
            _engine?.Dispose();
        }
    }

}
