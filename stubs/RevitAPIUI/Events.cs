// Stand-in for the Revit UI API (RevitAPIUI.dll): arguments of the UI application's events.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events
{
    /// <summary>
    /// Empty here, while Revit's IdlingEventArgs also offers SetRaiseWithoutDelay.
    /// </summary>
    public class IdlingEventArgs : EventArgs
    {
    }

    public class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs(View previousActiveView, View currentActiveView)
        {
            PreviousActiveView = previousActiveView;
            CurrentActiveView = currentActiveView;
        }

        public View PreviousActiveView { get; }

        public View CurrentActiveView { get; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        private readonly Document _document;
        private readonly ICollection<ElementId> _selected;

        internal SelectionChangedEventArgs(Document document, ICollection<ElementId> selected)
        {
            _document = document;
            _selected = selected;
        }

        public Document GetDocument()
        {
            return _document;
        }

        public ICollection<ElementId> GetSelectedElements()
        {
            return _selected;
        }
    }
}
