/*
 * Watches the current user's document through IUserManager and turns each change into calls on an
 * ILiveLinkListener: tracking toggles, element selection, token refresh and ribbon updates. The
 * subscription is made on a thread-pool scheduler, and each change is handled on the
 * SynchronizationContext given to the constructor. StartListening subscribes and replaces any
 * earlier token source. StopListening cancels the current source and tells the listener the
 * connection closed. Each new document is compared against the previous one, which is kept between
 * callbacks.
 */
using LAYER.Common.DI;
using LAYER.Common.Logger;
using LAYER.Contracts;
using LAYER.DataContracts;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using Unity;

namespace LAYER
{
    public class UserListener : IDisposable
    {
        public ILiveLinkListener UserDocumentChangedListener
        {
            get { return _userDocumentChangedListener; }
            set { _userDocumentChangedListener = value; }
        }

        private ILiveLinkListener _userDocumentChangedListener;
        private readonly SynchronizationContext _context;

        private CancellationTokenSource _userTokenSource;
        /// <summary>
        /// The last document handled; null before the first change, when tracking counts as false
        /// and no token comparison is made.
        /// </summary>
        private UserDocument _userDocument;

        public UserListener(SynchronizationContext context)
        {
            _context = context;

        }

        public void StartListening()
        {

            Logger.Log($"Start listening for user document changes", System.Diagnostics.TraceEventType.Verbose);

            ListenForDocumentChanges();
        }

        public void StopListening()
        {
            Logger.Log($"Stop listening for user document changes", System.Diagnostics.TraceEventType.Verbose);

            _userTokenSource?.Cancel();

            UserDocumentChangedListener?.ConnectionClosed();
        }

        private void ListenForDocumentChanges()
        {

            // Cancels the token given to the earlier WhenUserDocumentChanges call before a new
            // source replaces it.
            if (_userTokenSource != null)
            {
                _userTokenSource.Cancel();
            }

            _userTokenSource = new CancellationTokenSource();

            App.Instance.Container.Resolve<IUserManager>()
                .WhenUserDocumentChanges(App.UserContext, _userTokenSource)
                .SubscribeOn(Scheduler.Default) // evaluate database changes on background thread
                .ObserveOn(new SynchronizationContextScheduler(_context)) // Dispatch the changes the UI thread

                .Subscribe(document =>
                {
                    Logger.Log($"User document changed", System.Diagnostics.TraceEventType.Verbose);

                    // Reports only a change in tracking state; a first document with IsTracking
                    // true reports true, since a missing previous document counts as not tracking.
                    if ((_userDocument?.IsTracking ?? false) != document.IsTracking)
                    {
                        UserDocumentChangedListener?.TrackingChanged(document.IsTracking);
                    }

                    // Uses the previous tracking state, not the new one, and needs a non-blank App
                    // other than "revit" in any letter case; Force selects regardless.
                    if (((_userDocument?.IsTracking ?? false) && !string.IsNullOrWhiteSpace(document.App) && !document.App.Equals("revit", StringComparison.InvariantCultureIgnoreCase)) || document.Force)
                    {
                        UserDocumentChangedListener?.SelectElement(document);
                    }

                    // Skipped when there is no previous document or its token was null; otherwise
                    // any change in the token triggers a refresh.
                    if(_userDocument?.RefreshToken is not null)
                    {
                        if(_userDocument?.RefreshToken != document.RefreshToken)
                        {
                            // Blocks this callback until the refresh attempt finishes, so the
                            // document is stored only afterwards.
                            Task.Run(async () => {
                                if (!await App.Instance.RefreshToken())
                                {
                                    Logger.Log("Failed to update claims", System.Diagnostics.TraceEventType.Error);
                                    Logger.IntercomLog("Failed to update claims", App.Instance.ProjectId, Layer.Common.DataContracts.Enums.IntercomEvent.GeneralInformation);
                                }
                            }).Wait();
                        }
                    }

                    // Only a drop in pending uploads refreshes the ribbon, e.g. from 3 to 1; a
                    // null array counts as 0.
                    if ((_userDocument?.PendingRevitUploads?.Length ?? 0) > (document?.PendingRevitUploads?.Length ?? 0))
                    {
                        // Posted to the context rather than awaited, so the update runs later
                        // instead of inside this callback.
                        _context.Post(async o => await App.Instance.UpdateRibbonProjects(App.Instance.CurrentDocument), null);
                    }

                    // Stored last, so every comparison above sees the previous document.
                    _userDocument = document;
                },
                ex =>
                {
                    // Errors are marshalled to the context before logging and stopping.
                    _context.Post(o =>
                    {
                        Logger.Log(ex.Message, System.Diagnostics.TraceEventType.Error, ex);
                        Logger.IntercomLog(ex.Message, App.Instance.ProjectId, Layer.Common.DataContracts.Enums.IntercomEvent.Exception, ex);
                        StopListening();
                    }, null);
                },
                () =>
                {
                    Logger.Log($"User document listener completed", System.Diagnostics.TraceEventType.Verbose);
                    StopListening();
                })
                ;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the token source is disposed here; the listener property is left as it is.
                _userTokenSource?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
