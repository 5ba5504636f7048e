/*
 * Hosts a DotNetBrowser Chromium view inside a Revit dockable pane. Initialize must run before
 * LoadUrl. It creates the engine and browser and adds a view to mainLayout. If that fails,
 * _browser stays null and the exception is kept, and LoadUrl later throws it as the inner
 * exception. SetupDockablePane hands the page itself to Revit as the pane's content. LoadUrl
 * navigates and returns a task that can wait for a redirect to a URL prefix, while
 * clearCahceAndCookies and dispose work on the same browser and engine fields.
 */
using DotNetBrowser.Browser;
using DotNetBrowser.Engine;
using DotNetBrowser.Navigation.Events;
using DotNetBrowser.Wpf;
using LAYER.Common.Logger;
using System;
using System.Diagnostics;
using System.Windows.Controls;
using Autodesk.Revit.UI;
using System.Reflection;
using System.Threading.Tasks;
using System.IO;
using static System.Environment;

namespace Layer.Client.WpfControls
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Page, IDockablePaneProvider
    {
        private IBrowser _browser;
        private IEngine _engine;
        private Exception _initializeError;

        public MainPage()
        {
            InitializeComponent();
        }

        [STAThread]
        public void Initialize(string key, string appName)
        {
            var path = Environment.GetFolderPath(SpecialFolder.ApplicationData);
            // Goes two levels up from the executing assembly's file: the first GetDirectoryName
            // gives its folder, the second that folder's parent, where the References folder for
            // the Chromium binaries is expected.
            var directory = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            // Each app name and each DotNetBrowser assembly version gets its own profile folder
            // under the roaming application data folder, in the form
            // AppData\appName\DotNetBrowserData\version.
            var dataPath = Path.Combine(path, appName, "DotNetBrowserData", typeof(IBrowser).Assembly.GetName().Version.ToString());
            var binariesPath = Path.Combine(directory, "References");

            // Binary extraction is pointed at binariesPath, with the 64-bit Chromium build
            // preferred.
            var extractionOptions = new BinariesExtractionOptions(false, binariesPath);
            extractionOptions.Chromium64BitPreferred = true;

            try
            {
                _engine = EngineFactory.Create(new EngineOptions.Builder()
                {
                    LicenseKey = key,
                    RenderingMode = RenderingMode.OffScreen,
                    UserDataDirectory = dataPath,
                    BinariesExtractionOptions = extractionOptions,
                }.Build());

                _browser = _engine.CreateBrowser();

                var view = new BrowserView();
                view.InitializeFrom(_browser);

                mainLayout.Children.Add(view);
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
        /// Revit calls this to build the pane: the page is its content, docked on the right and
        /// hidden until shown.
        /// </summary>
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            data.InitialState = new DockablePaneState();
            data.InitialState.DockPosition = DockPosition.Right;
            data.VisibleByDefault = false;
        }

        public Task<string> LoadUrl(string url, string waitForUrl = null)
        {
            if (_browser == null)
            {
                throw new InvalidOperationException("The browser could not be created.", _initializeError);
            }

            var tcs = new TaskCompletionSource<string>();

            // If a view is already in the layout, it is swapped for a new view bound to the same
            // browser; with an empty layout no view is added here.
            if (mainLayout.Children.Count >= 1)
            {
                mainLayout.Children.Clear();

                var view = new BrowserView();
                view.InitializeFrom(_browser);
                mainLayout.Children.Add(view);
            }

            // The task completes only when a redirect's URL starts with waitForUrl. The handler is
            // added before the load starts, so an early redirect is not missed, and removes itself
            // at the awaited URL.
            if(waitForUrl != null)
            {
                // onRedirected is declared as null first so that the lambda can refer to itself
                // when it unsubscribes.
                EventHandler<NavigationRedirectedEventArgs> onRedirected = null;
                onRedirected = (s, e) =>
                {
                    var redirectedUrl = e.Url;

                    // StartsWith uses a culture-sensitive comparison here, and a redirect to the
                    // prefix followed by a query string also matches.
                    if (redirectedUrl.StartsWith(waitForUrl)) { _browser.Navigation.NavigationRedirected -= onRedirected; tcs.TrySetResult(redirectedUrl); }
                };
                _browser.Navigation.NavigationRedirected += onRedirected;
            }
            else { tcs.SetResult(null); }

            // Without waitForUrl the task has already completed with null before the load starts,
            // so awaiting it does not wait for the page.
            _browser.Navigation.LoadUrl(url);

            return tcs.Task;
        }

        /// <summary>
        /// Returns at once when the browser was not created; otherwise it clears the profile's HTTP
        /// cache and then deletes all its cookies, awaiting each in turn.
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
        /// Disposes the browser before the engine that created it; the null-conditional calls cover
        /// a page whose Initialize failed or never ran.
        /// </summary>
        public void dispose()
        {
            _browser?.Dispose();
            _engine?.Dispose();
        }
    }
}
