// Stand-in for the Revit API (RevitAPI.dll): arguments of the application's document events.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Events
{
    public class ApplicationInitializedEventArgs : EventArgs
    {
    }

    public class DocumentOpenedEventArgs : EventArgs
    {
        internal DocumentOpenedEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    /// <summary>
    /// Carries nothing here, unlike Revit, whose closed-document arguments give the id of the
    /// document that was closed.
    /// </summary>
    public class DocumentClosedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// What one committed transaction added, changed and deleted.
    /// </summary>
    public class DocumentChangedEventArgs : EventArgs
    {
        private readonly Document _document;
        private readonly ICollection<ElementId> _added;
        private readonly ICollection<ElementId> _modified;
        private readonly ICollection<ElementId> _deleted;

        internal DocumentChangedEventArgs(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
        {
            _document = document;
            _added = added;
            _modified = modified;
            _deleted = deleted;
        }

        public Document GetDocument()
        {
            return _document;
        }

        public ICollection<ElementId> GetAddedElementIds()
        {
            return _added;
        }

        public ICollection<ElementId> GetModifiedElementIds()
        {
            return _modified;
        }

        public ICollection<ElementId> GetDeletedElementIds()
        {
            return _deleted;
        }
    }
}
