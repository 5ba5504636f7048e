// Stand-in for the Revit UI API (RevitAPIUI.dll): the UI application, the start-up view of it that an
// external application receives, the active document and the command data. A host creates
// UIApplication, UIControlledApplication and ExternalCommandData and raises Idling itself.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Cancelled = 1,
        Succeeded = 0,
        Failed = -1
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }
    }

    public class UIApplication : IDisposable
    {
        public UIApplication(Application application)
        {
            Application = application;
        }

        public event EventHandler<IdlingEventArgs> Idling;
        public event EventHandler<ViewActivatedEventArgs> ViewActivated;
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public Application Application { get; }

        public UIDocument ActiveUIDocument { get; private set; }

        /// <summary>
        /// Opens the model (DocumentOpened) and activates its first view (ViewActivated).
        /// </summary>
        public UIDocument OpenAndActivateDocument(string fileName)
        {
            var document = Application.OpenDocumentFile(fileName);
            var previous = ActiveUIDocument?.Document.ActiveView;
            ActiveUIDocument = new UIDocument(document, this);
            document.ActiveView = new FilteredElementCollector(document).OfClass(typeof(View)).Cast<View>().FirstOrDefault();
            RaiseViewActivated(previous, document.ActiveView);
            return ActiveUIDocument;
        }

        /// <summary>
        /// Host side: raises Idling once, as when the user is idle.
        /// </summary>
        public void RaiseIdling()
        {
            Idling?.Invoke(this, new IdlingEventArgs());
        }

        public void Dispose()
        {
        }

        internal void RaiseViewActivated(View previous, View current)
        {
            ViewActivated?.Invoke(this, new ViewActivatedEventArgs(previous, current));
        }

        internal void RaiseSelectionChanged(Document document, ICollection<ElementId> selected)
        {
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(document, selected));
        }
    }

    /// <summary>
    /// What an external application sees of the UI application during start-up and shut-down.
    /// </summary>
    public class UIControlledApplication
    {
        private readonly UIApplication _application;
        private readonly Dictionary<DockablePaneId, DockablePane> _panes = new Dictionary<DockablePaneId, DockablePane>();

        public UIControlledApplication(UIApplication application)
        {
            _application = application;
        }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add => _application.ViewActivated += value;
            remove => _application.ViewActivated -= value;
        }

        public event EventHandler<IdlingEventArgs> Idling
        {
            add => _application.Idling += value;
            remove => _application.Idling -= value;
        }

        public Application ControlledApplication => _application.Application;

        public void CreateRibbonTab(string tabName)
        {
            Ribbon.CreateTab(tabName);
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            return Ribbon.CreatePanel(tabName, panelName);
        }

        /// <summary>
        /// Lets the provider set the pane up; the pane is shown when the provider asks for it.
        /// </summary>
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            _panes[id] = DockablePane.Register(provider);
        }

        public DockablePane GetDockablePane(DockablePaneId id)
        {
            return _panes[id];
        }
    }

    public class UIDocument
    {
        private readonly UIApplication _application;

        public UIDocument(Document document) : this(document, null)
        {
        }

        internal UIDocument(Document document, UIApplication application)
        {
            Document = document;
            _application = application;
            Selection = new Selection.Selection(document, application);
        }

        public Document Document { get; }

        public Selection.Selection Selection { get; }

        /// <summary>
        /// There is no dialog to ask for a file name: the document stays as it is, as when the
        /// user cancels.
        /// </summary>
        public void SaveAs()
        {
        }

        public void RequestViewChange(View view)
        {
            var previous = Document.ActiveView;
            Document.ActiveView = view;
            _application?.RaiseViewActivated(previous, view);
        }

        /// <summary>
        /// Nothing is drawn.
        /// </summary>
        public void RefreshActiveView()
        {
        }
    }
}
