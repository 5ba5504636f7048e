// Stand-in for the Revit UI API (RevitAPIUI.dll): the selection of a document; setting it raises
// UIApplication.SelectionChanged.
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>
    /// Stores a copy of the ids set and raises SelectionChanged with another copy.
    /// </summary>
    public class Selection
    {
        private readonly Document _document;
        private readonly UIApplication _application;
        private List<ElementId> _ids = new List<ElementId>();

        internal Selection(Document document, UIApplication application)
        {
            _document = document;
            _application = application;
        }

        public ICollection<ElementId> GetElementIds()
        {
            return new List<ElementId>(_ids);
        }

        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            _ids = new List<ElementId>(elementIds);
            _application?.RaiseSelectionChanged(_document, GetElementIds());
        }
    }
}
