using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using LAYER.Common.Logger;
using LAYER.Contracts;
using Unity;

namespace LAYER
{
    /// <summary>
    /// Writes the element the user selects in Revit to the user's document, so the web app can
    /// follow the selection.
    /// </summary>
    public class LiveLink
    {
        private readonly UIApplication _uiApp;

        /// <summary>
        /// While set, selections are not written; the add-in sets it while it changes the
        /// selection itself.
        /// </summary>
        public bool Pause { get; set; }

        public LiveLink(UIApplication uiApp)
        {
            _uiApp = uiApp;
        }

        public void StartListening()
        {
            // Removing first keeps a second start from writing each selection twice.
            _uiApp.SelectionChanged -= UiApp_SelectionChanged;
            _uiApp.SelectionChanged += UiApp_SelectionChanged;
        }

        public void StopListening()
        {
            _uiApp.SelectionChanged -= UiApp_SelectionChanged;
        }

        /// <summary>
        /// Writes the first selected element while not paused and a model is bound. The write runs
        /// in the background; a failure is only logged.
        /// </summary>
        private void UiApp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var app = App.Instance;
            if (Pause || string.IsNullOrWhiteSpace(app?.ProjectId) || string.IsNullOrWhiteSpace(app.ModelRevitId))
            {
                return;
            }

            var id = e.GetSelectedElements()?.FirstOrDefault();
            var element = id == null ? null : e.GetDocument().GetElement(id);
            if (element == null)
            {
                return;
            }

            app.Container.Resolve<IProjectManager>()
                .UpdateUserLinkPath(App.UserContext, app.ProjectId, id.ToString(), element.UniqueId, app.ModelRevitId)
                .ContinueWith(t => Logger.Log("LiveLink failed to write the selection", TraceEventType.Error, t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
