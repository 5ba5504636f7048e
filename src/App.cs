/*
 * Hosts the add-in inside Revit: OnStartup subscribes to document and view events, builds the
 * ribbon tab, bootstraps the Unity container, loads the config and user settings, and when a
 * usable token exists enables commands, starts the token timer and starts the user listener.
 * Document changes become SyncElement items in an ElementQueue, and the queue is snapshotted after
 * each change event, on clear, on sign-out and on shutdown. The first Idling event provides the
 * UIApplication that the LiveLink and element selection need. Token refreshes from the timer, the
 * network watcher, startup and ConnectionClosed share one static semaphore. The static UserContext
 * and Instance are the shared state the rest of the add-in reads.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using LAYER.Common;
using LAYER.Common.DI;
using LAYER.Common.Logger;
using LAYER.Contracts;
using LAYER.DataContracts;
using LAYER.Forms;
using LAYER.RevitUI;
using LAYER.Utils;
using Layer.Common.DataContracts;
using Layer.Common.DataContracts.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Unity;

namespace LAYER
{
    /// <summary>
    /// Revit creates one instance of this class and calls OnStartup and OnShutdown on it.
    /// StartUserListener registers the instance as the listener's callback target.
    /// </summary>
    public class App : IExternalApplication, IDisposable, ILiveLinkListener
    {
        /// <summary>
        /// Assigned in OnStartup after the tab is built and before the container is bootstrapped,
        /// so Instance returns null until then.
        /// </summary>
        private static App _app = null;
        /// <summary>
        /// Each StartUserListener call replaces this with a new listener and disposes the previous
        /// one first.
        /// </summary>
        private UserListener _userListener;
        /// <summary>
        /// Created only in EnableCommands. It stays null while no user has signed in, which is why
        /// DocumentChanged reaches it through null-conditional calls.
        /// </summary>
        private ElementQueue _queue;
        private IUnityContainer _container;
        private UIControlledApplication _controlledApp;
        private bool _disposed = false;
        /// <summary>
        /// StopTimer disposes the timer but keeps the reference, so each StartTokenTimer call
        /// builds a new one.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Milliseconds, so the token expiry check runs every 10 seconds.
        /// </summary>
        private const long TOKEN_CHECK_INTERVAL = 10000L;
        /// <summary>
        /// Static with initial and maximum count 1, so only one RefreshToken body runs at a time
        /// across all callers.
        /// </summary>
        private static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Revit creates the add-in on its UI thread; the ribbon and the panel are changed there.
        /// </summary>
        private readonly SynchronizationContext _uiContext = SynchronizationContext.Current ?? new SynchronizationContext();

        public AppConfig AppConfig { get; private set; }
        /// <summary>
        /// While this is true, DocumentChanged returns before queueing anything.
        /// </summary>
        private bool pauseDocumentChange = false;
        /// <summary>
        /// Built on the first Idling event, because it needs the UIApplication. Before that,
        /// StartLiveLink and StopLiveLink do nothing.
        /// </summary>
        private LiveLink _liveLink = null;
        /// <summary>
        /// Taken from the Idling sender, because OnStartup receives only a UIControlledApplication.
        /// </summary>
        private UIApplication _uiApp = null;
        public LayerTab Tab
        {
            get
            {
                return _tab;
            }
        }
        private LayerTab _tab = null;
        /// <summary>
        /// Cleared when the last document closes, or when the project lookup returns no content or
        /// fails.
        /// </summary>
        private string _projectId = null;
        /// <summary>
        /// Gates both DocumentChanged (nothing is queued while it is empty) and SelectElement (the
        /// target must belong to this model).
        /// </summary>
        private string _modelRevitId = null;

        /// <summary>
        /// Set when a document opens and when a view from a different document is activated.
        /// Cleared only when no documents remain open.
        /// </summary>
        private Document _current_active_doc;

        public string ProjectId { get => _projectId; set => _projectId = value; }
        public string ModelRevitId { get => _modelRevitId; set => _modelRevitId = value; }
        public Document CurrentDocument { get => _current_active_doc; }
        public IUnityContainer Container { get => _container; set => _container = value; }

        /// <summary>
        /// A non-blank LocalId is treated as signed in throughout this class. Token refresh and
        /// sign-out replace the whole object.
        /// </summary>
        public static UserContext UserContext { get; set; }

        public static App Instance
        {
            get { return _app; }
        }

        public static List<Autodesk.Revit.DB.BuiltInCategory> filteredCategories;

        /// <summary>
        /// Created on ApplicationInitialized, so it is null before Revit finishes initializing.
        /// </summary>
        public BrowserPanel BrowserPanel { get; set; }

        public Result OnStartup(UIControlledApplication application)
        {
            // Any exception from these steps, including a missing config in
            // IsVersionUpdateRequired, lands in the catch below and returns Failed.
            try
            {
                Logger.Log("Starting plugin...", TraceEventType.Verbose);
                _controlledApp = application;
                application.ControlledApplication.DocumentOpened += ControlledApplication_DocumentOpened;
                application.ViewActivated += Application_ViewActivated;
                application.ControlledApplication.DocumentClosed += ControlledApplication_DocumentClosed;
                application.ControlledApplication.DocumentChanged += ControlledApplication_DocumentChanged;
                application.ControlledApplication.ApplicationInitialized += ControlledApplication_ApplicationInitialized;

                _tab = new LayerTab(application);
                _tab.Show(RibbonMode.Default);
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                _app = this;
                // The current field value, null on a first start, is passed in and replaced by the
                // bootstrapped container. Every Resolve call below depends on this step.
                _container = Bootstrapper.Bootrap(_container);
                // The Idling handler removes itself on its first call, so it serves as a one-time
                // hook to obtain the UIApplication.
                _controlledApp.Idling += App_Idling;
                AppConfig = this.Container.Resolve<IProjectManager>().GetAppConfig();

                Logger.Log("Getting User Settings", TraceEventType.Verbose);
                UserContext = this.Container.Resolve<IUserSettings>().LoadUserSettings();

                bool signedIn = false;
                // An expired token is refreshed synchronously here. Task.Run moves the refresh
                // onto a pool thread, so blocking on Result does not wait for continuations queued
                // to this thread.
                if (!string.IsNullOrWhiteSpace(UserContext.LocalId))
                {
                    if (UserContext.HasTokenExpired())
                    {
                        Logger.Log("Attempting to refresh token", TraceEventType.Verbose);
                        signedIn = Task.Run(async () => await RefreshToken()).Result;
                    }
                    else
                    {
                        signedIn = true;
                    }
                }

                // EnableCommands ends by stopping the timer, so StartTokenTimer must come after
                // it; swapping them would leave no running timer.
                if (signedIn)
                {
                    EnableCommands();
                    StartTokenTimer();
                    StartUserListener();
                }

                // The update dialog appears whenever a newer add-in version exists. Commands are
                // disabled only when a newer version is marked required.
                if (IsVersionUpdateRequired(AppConfig))
                {
                    //disable add in until updated
                    DisableCommands();
                }

                // Started even when nobody is signed in; its handler itself checks for a signed-in
                // user.
                StartNetworkWatcher();
                Logger.Log("Plugin successfully loaded", TraceEventType.Verbose);

                return Result.Succeeded;
            }
            catch (Exception e)
            {
                Logger.Log("OnStartup error", TraceEventType.Critical, e);
                Logger.IntercomLog("OnStartup error", _projectId, IntercomEvent.StartupException, e); 

                return Result.Failed;
            }
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            try
            {
                Logger.Log("Shutting down plugin...", TraceEventType.Verbose);
                application.ControlledApplication.DocumentOpened -= ControlledApplication_DocumentOpened;
                application.ViewActivated -= Application_ViewActivated;
                application.ControlledApplication.DocumentClosed -= ControlledApplication_DocumentClosed;
                application.ControlledApplication.DocumentChanged -= ControlledApplication_DocumentChanged;

                NetworkWatcher.StopWatching();
                StopTimer();
                StopLiveLink();

                // Persists queued items that have not yet been sent, so they can be reloaded on
                // the next start.
                _queue.SaveSnapshot();
            }
            catch (Exception e)
            {
                Logger.Log("OnShutdown error", TraceEventType.Critical, e);
                Logger.IntercomLog("OnShutdown error", _projectId, IntercomEvent.Exception, null);
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Runs once Revit finishes initializing. The browser panel is built and initialized here,
        /// then hidden until something shows it.
        /// </summary>
        void ControlledApplication_ApplicationInitialized(object sender, Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs e)
        {
            this.BrowserPanel = new BrowserPanel(_controlledApp);
            this.BrowserPanel.InitializeBrowser();

            this.BrowserPanel?.HidePanel();
        }

        /// <summary>
        /// Reuses an existing queue instead of replacing it, so items queued before a repeated
        /// sign-in are kept. If construction throws, _queue stays null and document changes are not
        /// queued. The method ends with StopTimer, so callers start the token timer afterwards.
        /// </summary>
        public void EnableCommands()
        {
            _tab.Show(RibbonMode.Default);

            try
            {
                _queue = _queue ?? new ElementQueue();
            }
            catch (Exception e)
            {
                Logger.Log("Queue initialization error", TraceEventType.Error, e);
            }

            StopTimer();
        }

        private void DisableCommands()
        {
            _tab.Show(RibbonMode.Default);
        }

        /// <summary>
        /// Listeners, the timer and the live link are stopped before the snapshot is saved. The
        /// empty catch lets the user manager sign-out still run when no queue exists. UserContext
        /// is then replaced with the manager's result.
        /// </summary>
        public void SignOutUser()
        {
            _tab.Show(RibbonMode.SignedOut);
            StopUserListener();
            StopTimer();
            StopLiveLink();

            this.BrowserPanel?.HidePanel();

            try
            {
                _queue.SaveSnapshot();
            }
            catch { }

            UserContext = this.Container.Resolve<IUserManager>().SignOutUser(UserContext);
        }

        /// <summary>
        /// Depends on BrowserPanel having been created by the ApplicationInitialized handler.
        /// </summary>
        public void destroyAndRecreateBrowser()
        {
            this.BrowserPanel.dispose();
            this.BrowserPanel.InitializeBrowser();
        }

        /// <summary>
        /// Elapsed fires on a thread-pool thread every interval until StopTimer disposes the timer.
        /// </summary>
        private void StartTokenTimer()
        {
            Logger.Log("Starting token timer", TraceEventType.Verbose);
            _timer = new System.Timers.Timer();
            _timer.Interval = TOKEN_CHECK_INTERVAL;
            _timer.Elapsed += RefreshUserToken;
            _timer.Start();
        }

        private void StopTimer()
        {
            if (_timer != null)
            {
                Logger.Log("Stopping token timer", TraceEventType.Verbose);
                _timer.Elapsed -= RefreshUserToken;
                _timer.Dispose();
            }
        }

        /// <summary>
        /// Runs on a pool thread through async void, so exceptions do not return to the timer. A
        /// non-expired token leaves the timer running. An expired one goes through RefreshToken,
        /// which stops the timer; a new timer starts only on success, so after a failed refresh the
        /// periodic check ends.
        /// </summary>
        private async void RefreshUserToken(object sender, ElapsedEventArgs e)
        {
            if (UserContext.HasTokenExpired())
            {
                if (await RefreshToken())
                {
                    StartTokenTimer();
                }
            }
        }

        /// <summary>
        /// Callers may run on the timer thread, the network event or startup, so the semaphore
        /// allows one refresh at a time. StopTimer runs first so no further tick starts another
        /// refresh while this one waits on the server. A refresh that throws signs the user out on
        /// the UI thread.
        /// </summary>
        public async Task<bool> RefreshToken()
        {
            await semaphoreSlim.WaitAsync();

            try
            {
                Logger.Log("Refreshing user token", TraceEventType.Verbose);
                // Stopped inside the semaphore so that a timer tick arriving during the server
                // call cannot queue a second refresh.
                StopTimer();

                var user = await this.Container.Resolve<IUserManager>().RefreshUserToken(UserContext);

                // A null result returns false without signing the user out. Only an exception
                // triggers the posted sign-out.
                if (user != null)
                {
                    Logger.Log("Token refreshed", TraceEventType.Verbose);

                    UserContext = user;
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Log("RefreshUserToken threw an exception", TraceEventType.Error, e);
                Logger.IntercomLog("RefreshUserToken threw an exception", _projectId, IntercomEvent.Exception, e);

                _uiContext.Post(o => SignOutUser(), null);
            }
            finally
            {
                semaphoreSlim.Release();
            }

            return false;
        }

        /// <summary>
        /// PreviousActiveView is null for the first view after startup. Equals(null) is then false,
        /// so the ribbon launches; switching between two views of the same document does not
        /// relaunch it.
        /// </summary>
        void Application_ViewActivated(object sender, ViewActivatedEventArgs e)
        {
            if (!e.CurrentActiveView.Document.Equals(e.PreviousActiveView?.Document))
            {
                LaunchProjectRibbon(e.CurrentActiveView.Document);
                _current_active_doc = e.CurrentActiveView.Document;
            }
        }


        /// <summary>
        /// Only records the document. The project ribbon waits for the ViewActivated event.
        /// </summary>
        void ControlledApplication_DocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            _current_active_doc = e.Document;
        }

        /// <summary>
        /// Closing one of two open documents keeps the project binding. Only closing the last
        /// document resets the ribbon and clears the ids and the current document.
        /// </summary>
        void ControlledApplication_DocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            var app = sender as Autodesk.Revit.ApplicationServices.Application;
            if (app.Documents.IsEmpty)
            {
                _tab.Show(RibbonMode.Default);
                ProjectId = null;
                ModelRevitId = null;
                _current_active_doc = null;
            }
        }

        /// <summary>
        /// Every added, modified or deleted element is queued only while a model is bound
        /// (ModelRevitId set) and pauseDocumentChange is false. The snapshot is saved at the end of
        /// each change event, so the queue survives a crash or restart.
        /// </summary>
        void ControlledApplication_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            var doc = e.GetDocument();
            // ModelRevitId is read once, so every item from this event carries the same model id.
            var documentId = ModelRevitId;

            if (string.IsNullOrEmpty(documentId) || pauseDocumentChange)
                return;
            var addedItemIds = e.GetAddedElementIds();

            if (addedItemIds != null)
            {
                foreach (ElementId id in addedItemIds)
                {
                    // Elements without a category are skipped.
                    var element = doc.GetElement(id);
                    if (element != null && element.Category != null)
                    {
                        var syncElement = element.GetSyncElement(documentId);
                        syncElement.SyncType = SyncType.Add;
                        var item = new QueueItem()
                        {
                            Element = syncElement,
                            Timestamp = DateTime.Now
                        };
                        _queue?.Add(item);
                        // The element's type is queued as its own Add item, so adding two
                        // instances of one type queues that type twice.
                        var typeId = element.GetTypeId();
                        if (typeId != null && typeId != ElementId.InvalidElementId)
                        {
                            var typeSyncElement = doc.GetElement(typeId)
                                .GetSyncElement(documentId);
                            typeSyncElement.SyncType = SyncType.Add;
                            var typeItem = new QueueItem()
                            {
                                Element = typeSyncElement,
                                Timestamp = DateTime.Now
                            };
                            _queue?.Add(typeItem);
                        }
                    }
                }
            }

            var changedItemIds = e.GetModifiedElementIds();

            if (changedItemIds != null)
            {
                foreach (ElementId id in changedItemIds)
                {
                    var element = doc.GetElement(id);
                    if (element != null && element.Category != null)
                    {
                        var syncElement = element.GetSyncElement(documentId);
                        syncElement.SyncType = SyncType.Modify;
                        var item = new QueueItem()
                        {
                            Element = syncElement,
                            Timestamp = DateTime.Now
                        };
                        _queue?.Add(item);
                        var typeId = element.GetTypeId();
                        // As with added elements, the type of a modified element is queued with
                        // SyncType.Add.
                        if (typeId != null && typeId != ElementId.InvalidElementId)
                        {
                            var typeSyncElement = doc.GetElement(typeId).GetSyncElement(documentId);
                            typeSyncElement.SyncType = SyncType.Add;
                            var typeItem = new QueueItem()
                            {
                                Element = typeSyncElement,
                                Timestamp = DateTime.Now
                            };
                            _queue?.Add(typeItem);
                        }
                    }
                }
            }

            var deletedItemIds = e.GetDeletedElementIds();

            if (deletedItemIds != null)
            {
                // Deleted elements can no longer be fetched from the document, so only the id and
                // the bound model id are recorded.
                foreach (ElementId id in deletedItemIds)
                {
                    var syncElement = new SyncElement()
                    {
                        RevitId = id.ToString(),
                        ModelRevitId = documentId,
                        SyncType = SyncType.Delete
                    };
                    var item = new QueueItem()
                    {
                        Element = syncElement,
                        Timestamp = DateTime.Now
                    };

                    _queue?.Add(item);
                }
            }

            // Saved once per event, after all three id sets are processed, instead of once per
            // item.
            _queue?.SaveSnapshot();
        }


        /// <summary>
        /// Unsubscribing first makes the body run on the first idle only. The LiveLink starts here
        /// only when a user is already signed in; otherwise OnLoginSuccess starts it later.
        /// </summary>
        private void App_Idling(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
        {
            _controlledApp.Idling -= App_Idling;
            if (_uiApp == null)
            {
                _uiApp = sender as UIApplication;
                _liveLink = new LiveLink(_uiApp);
            }

            if (!string.IsNullOrWhiteSpace(UserContext?.LocalId))
            {
                StartLiveLink();
            }
        }

        private void StartLiveLink()
        {
            Logger.Log("Starting Live Link", TraceEventType.Verbose);
            _liveLink?.StartListening();
            Logger.Log("Live Link started", TraceEventType.Verbose);
        }

        private void StopLiveLink()
        {
            _liveLink?.StopListening();
        }

        /// <summary>
        /// Unsaved documents open the Save As dialog. Returns true only when the save does not fail
        /// and the document ends up with a path on disk, so a cancelled Save As returns false.
        /// </summary>
        public bool SaveCurrentDoc()
        {
            // A null current document returns false without prompting.
            if (_current_active_doc != null)
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(_current_active_doc.PathName))
                    {
                        new UIDocument(_current_active_doc).SaveAs();
                    }
                    else
                    {
                        _current_active_doc.Save();
                    }
                }
                catch (Exception e)
                {
                    // A save that throws is written to the console and reported as false rather
                    // than rethrown.
                    Console.Write(e);
                    return false;
                }

                // The path is checked after the save, so a cancelled Save As leaves PathName blank
                // and returns false.
                return !string.IsNullOrWhiteSpace(_current_active_doc.PathName);
            }

            return false;
        }

        /// <summary>
        /// Reads the GUID stored in the document under the name "Layer" and returns it as a string.
        /// Any exception from the lookup yields null, which ShowAttachForm passes on unchanged.
        /// </summary>
        private string GetActiveDocumentId(Document document)
        {
            try
            {
                System.Guid guid;
                JtNamedGuidStorage.Get(document, "Layer", out guid, true);
                return guid.ToString();
            }
            catch { return null; }
        }

        public void SelectElement(UserDocument userDocument)
        {
            Logger.Log("Attempting to select element", TraceEventType.Verbose);
            // Three preconditions run in order: an active UI document, a non-blank ModelRevitId on
            // the request, and a match with the bound model. Failing any one of them logs and
            // returns.
            if (_uiApp?.ActiveUIDocument == null)
            {
                Logger.Log("Unable to select element, active document not found", TraceEventType.Verbose);
                return;
            }

            if (string.IsNullOrWhiteSpace(userDocument?.ModelRevitId))
            {
                Logger.Log("Model Revit Id not found", TraceEventType.Verbose);
                return;
            }

            if (Instance.ModelRevitId != userDocument?.ModelRevitId)
            {
                Logger.Log("Element is in different document", TraceEventType.Verbose);
                return;
            }

            int elementId = 0;

            // The external id is tried first and the integer RevitId is the fallback. For example,
            // a null external id with RevitId "1234" resolves through ElementId(1234). An external
            // id that finds nothing also falls back to RevitId. With neither usable, the else
            // branch logs an invalid id.
            if (userDocument?.ElementExternalId != null || int.TryParse(userDocument?.RevitId, out elementId))
            {
                var element = userDocument?.ElementExternalId == null ? null : _uiApp.ActiveUIDocument.Document.GetElement(userDocument?.ElementExternalId);
                if (element == null)
                {
                    if (int.TryParse(userDocument?.RevitId, out elementId))
                    {
                        var elemId = new Autodesk.Revit.DB.ElementId(elementId);
                        element = _uiApp.ActiveUIDocument.Document.GetElement(elemId);
                    }
                }

                if (element == null)
                {
                    Logger.Log("Element not found in the active document", TraceEventType.Verbose);
                    return;
                }

                // Comparing by Value finds the element in the current selection. If it is already
                // selected, the selection is left as it is and only navigation runs.
                var elementIdToSelect = _uiApp?.ActiveUIDocument?.Selection?.GetElementIds()?.FirstOrDefault(f => f.Value == element.Id.Value);
                if (elementIdToSelect != null)
                {
                    Logger.Log("Element already selected in active view", TraceEventType.Verbose);
                    NavigateToElementOwnerView(userDocument, elementIdToSelect);
                    return;
                }

                var elements = new List<ElementId>() { element.Id };
                if (_uiApp?.ActiveUIDocument != null)
                {
                    try
                    {
                        // Pause is held only while the selection changes, and the finally block
                        // resets it even when the change throws.
                        _liveLink.Pause = true;
                        _uiApp?.ActiveUIDocument?.Selection.SetElementIds(elements);
                        NavigateToElementOwnerView(userDocument, element.Id);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex.Message, TraceEventType.Verbose);
                        Logger.IntercomLog(ex.Message, _projectId, IntercomEvent.Exception, null);
                    }
                    finally
                    {
                        _liveLink.Pause = false;
                    }
                }
            }
            else
            {
                Logger.Log("Revit id is not a valid element id", TraceEventType.Verbose);
            }
        }

        private void NavigateToElementOwnerView(UserDocument userDocument, ElementId elementId)
        {
            // Navigation happens only for view-specific elements and only when the request sets
            // Force. The element's owner view is requested as the new active view.
            if (_uiApp?.ActiveUIDocument?.Document.GetElement(elementId)?.ViewSpecific == true && userDocument.Force)
            {
                var ownerView = _uiApp?.ActiveUIDocument?.Document.GetElement(_uiApp?.ActiveUIDocument?.Document.GetElement(elementId)?.OwnerViewId) as View;

                _uiApp?.ActiveUIDocument?.RequestViewChange(ownerView);
                _uiApp?.ActiveUIDocument?.RefreshActiveView();
            }
        }

        public void TrackingChanged(bool isTracked)
        {
            var largeImage = isTracked ? Properties.Resources.stop_live_link_icon_32 : Properties.Resources.stop_live_link_icon_32;
            var regularImage = isTracked ? Properties.Resources.stop_live_link_icon_16 : Properties.Resources.stop_live_link_icon_16;
            // Failures converting the bitmaps or setting the button images are logged rather than
            // thrown to the listener.
            try
            {
                this._tab.liveLinkButton.Image = regularImage.BitmapToBitmapSource();
                this._tab.liveLinkButton.LargeImage = largeImage.BitmapToBitmapSource();
            }
            catch (Exception e)
            {
                Logger.Log("TrackingChanged threw an error", TraceEventType.Error, e);
                Logger.IntercomLog("TrackingChanged threw an error", ProjectId, IntercomEvent.Exception, e);
            }
        }

        /// <summary>
        /// Called when the listener connection drops. It reconnects, and starts the token timer
        /// again, only when the drop was caused by an expired token that refreshes successfully; any
        /// other cause is left to the network watcher.
        /// </summary>
        public void ConnectionClosed()
        {
            if (UserContext.HasTokenExpired())
            {
                // Blocks on the refresh the same way OnStartup does. A failed refresh returns
                // without restarting anything.
                if (!Task.Run(async () => await RefreshToken()).Result)
                {
                    return;
                }
                StartTokenTimer();
                Logger.Log("Connection lost due to expired token, restarting user listener", TraceEventType.Verbose);

                _userListener.StartListening();
            }
        }

        /// <summary>
        /// Saving right after Clear overwrites the snapshot, so a restart does not reload the
        /// discarded items.
        /// </summary>
        public void ClearQueue()
        {
            if (_queue != null)
            {
                _queue.Clear();
                _queue.SaveSnapshot();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Releases the timer, the UIApplication wrapper and the user listener. Setting
            // _disposed makes repeat calls do nothing.
            if (!_disposed)
            {
                _timer?.Dispose();
                _uiApp?.Dispose();
                _userListener?.Dispose();
            }

            _disposed = true;
        }

        public void ShowSignInForm(Document document)
        {
            // The dialog is modal. Only an OK result runs the post-login steps.
            using var signInForm = new SignIn();

            if (signInForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                OnLoginSuccess();
            }
        }

        /// <summary>
        /// EnableCommands runs before StartTokenTimer because it stops the timer. The ribbon is
        /// then refreshed for whichever document is current.
        /// </summary>
        public void OnLoginSuccess()
        {
            EnableCommands();
            StartTokenTimer();
            StartLiveLink();
            StartUserListener();
            LaunchProjectRibbon(_current_active_doc);
        }

        /// <summary>
        /// The stored document GUID may be null when it cannot be read. An OK result clears the
        /// queue, discarding items recorded before the attach.
        /// </summary>
        public void ShowAttachForm(Document document)
        {
            var documentId = GetActiveDocumentId(document);
            using var attachForm = new AttachForm(document, documentId);

            if (attachForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ClearQueue();
            }
        }

        /// <summary>
        /// The response code selects one of three ribbon states. Success shows the related projects
        /// with the file name. NoContent clears the bindings and shows NoProjects. Any other code
        /// clears the bindings and shows the signed-out ribbon, leaving UserContext and the
        /// listeners unchanged.
        /// </summary>
        public async Task UpdateRibbonProjects(Document document)
        {
            Logger.Log("UpdateRibbonProjects updating ribbon projects", TraceEventType.Verbose);
            var response = await Instance.Container.Resolve<IProjectManager>()
                .GetRelatedProjects(UserContext, document.GetFileName());

            if (response.ResponseCode == ResponseCodeType.Success)
            {
                _tab.Show(RibbonMode.ProjectsExist, response.Projects, document.GetFileName());
            }
            else if (response.ResponseCode == ResponseCodeType.NoContent)
            {
                Logger.Log("UpdateRibbonProjects NoContent response code", TraceEventType.Verbose);
                ProjectId = null;
                ModelRevitId = null;
                _tab.Show(RibbonMode.NoProjects);
            }
            else
            {
                Logger.Log("UpdateRibbonProjects default case - signing out", TraceEventType.Verbose);
                ProjectId = null;
                ModelRevitId = null;
                _tab.Show(RibbonMode.SignedOut);
            }
        }

        /// <summary>
        /// This method is async void, so every exception, including failures in
        /// UpdateRibbonProjects, is caught and logged here. Logger identity and version are set
        /// only for a signed-in user.
        /// </summary>
        private async void LaunchProjectRibbon(Document document)
        {
            Logger.Log("LaunchProjectRibbon called with documnet file name: " + document.GetFileName(), TraceEventType.Verbose);
            try
            {
                Logger.Log("LaunchProjectRibbon launching project ribbon for revit id " + ProjectId, TraceEventType.Verbose);
                if (!string.IsNullOrEmpty(UserContext?.LocalId))
                {
                    Logger.SetUserId(UserContext.LocalId);
                    Logger.SetIntercomKey("YOUR_INTERCOM_API_KEY");
                    Logger.SetAppVersion(Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    Logger.IntercomLog("LaunchProjectRibbon launching project ribbon for revit id " + ProjectId, ProjectId, IntercomEvent.GeneralInformation, null);
                }

                await UpdateRibbonProjects(document);
            }
            catch (Exception e)
            {
                Logger.Log("LaunchProjectRibbon threw an error", TraceEventType.Error, e);
                Logger.IntercomLog("LaunchProjectRibbon threw an error", ProjectId, IntercomEvent.Exception, e); ;
            }
        }

        /// <summary>
        /// On reconnect, a signed-in user gets a token refresh if it expired, which starts the token
        /// timer again, and a started listener restarts only when the token is valid.
        /// </summary>
        private async void NetworkWatcher_OnNetworkAvailabilityChanged(object sender, NetworkWatcherEventArgs e)
        {
            if (e.Connected)
            {
                if (!string.IsNullOrWhiteSpace(UserContext?.LocalId))
                {
                    Logger.Log("Network connected and user signed in", TraceEventType.Verbose);

                    bool signedIn = true;

                    if (UserContext.HasTokenExpired())
                    {
                        // A successful refresh stops the old timer inside RefreshToken, so a new
                        // timer is started here.
                        signedIn = await RefreshToken();
                        if (signedIn)
                        {
                            StartTokenTimer();
                        }
                    }

                    if (signedIn)
                    {
                        _userListener?.StartListening();
                    }
                }
            }
        }

        /// <summary>
        /// Only the two named assemblies are redirected, to the DLL beside this add-in. Contains
        /// matches any requested version, and null lets normal resolution fail for every other
        /// assembly or for a missing file.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {

            if (args.Name.Contains("Google.Apis.Auth"))
            {
                string assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                assemblyLocation = Path.Combine(assemblyLocation, "Google.Apis.Auth.dll");

                if (File.Exists(assemblyLocation))
                {
                    return Assembly.LoadFrom(assemblyLocation);
                }
            }
            else if (args.Name.Contains("Grpc.Core"))
            {
                string assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                assemblyLocation = Path.Combine(assemblyLocation, "Grpc.Core.dll");

                if (File.Exists(assemblyLocation))
                {
                    return Assembly.LoadFrom(assemblyLocation);
                }
            }

            return null;
        }

        private void StartNetworkWatcher()
        {
            // The watcher is initialized before the handler is attached.
            NetworkWatcher.InitializeNetworkWatcher();
            NetworkWatcher.OnNetworkAvailabilityChanged += NetworkWatcher_OnNetworkAvailabilityChanged;
        }

        private void StartUserListener()
        {
            // The previous listener is disposed first, so repeated sign-ins do not leave two
            // listeners running. The listener receives the calling thread's current
            // SynchronizationContext, which can be null off a thread that has none.
            _userListener?.Dispose();
            _userListener = new UserListener(SynchronizationContext.Current);
            _userListener.UserDocumentChangedListener = this;
            _userListener.StartListening();
        }

        private void StopUserListener()
        {
            _userListener?.StopListening();
        }

        private bool IsVersionUpdateRequired(AppConfig config)
        {
            // A null config throws, and OnStartup turns that into a failed start.
            if(config == null)
            {
                throw new Exception("Configuration not found");
            }

            Version assemblyVersion = GetType().Assembly.GetName().Version;
            Version currentVersion = new Version(assemblyVersion.Major, assemblyVersion.Minor, assemblyVersion.Build);

            var newVersions = config.AddinVersions
                .Where(a => currentVersion.CompareTo(a.Version) < 0)
                .ToArray();

            // Example: with the current version 2.3.1 and entries 2.3.0, 2.4.0 optional and 2.5.0
            // required, two newer versions are found, one of them required. The dialog shows, the
            // message box appears if the user declines, and the method returns true either way.
            if (newVersions.Any())
            {
                var numberRequired = newVersions.Where(a => a.Required).Count();
                bool update = false;

                using (UpdateVersionForm form = new UpdateVersionForm(config.AddinDownloadUrl))
                {
                    update = form.ShowDialog() == System.Windows.Forms.DialogResult.OK;
                }

                if (numberRequired > 0 && !update)
                {
                    System.Windows.Forms.MessageBox.Show($"An update is required to continue using {AppConfig.AppName}", "Update Required");
                }
            }

            // The result depends only on whether a required newer version exists, not on the
            // user's choice in the dialog.
            return newVersions.Any(a => a.Required);
        }
    }
}
