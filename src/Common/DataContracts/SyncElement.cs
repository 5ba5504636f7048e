/*
 * Element data sent inside a SyncRequest: the document, model and element ids, the element name,
 * type, family and category, its parameters, and its phase, design option and workset ids, plus an
 * ElementType and a SyncType value.
 */
using Layer.Common.DataContracts.Enums;

namespace Layer.Common.DataContracts
{
    public sealed class SyncElement
    {
        public string DocumentId { get; set; }

        public string RevitId { get; set; }

        public string ElementName { get; set; }

        public ElementType ElementType { get; set; }

        public string ModelRevitId { get; set; }

        public string TypeName { get; set; }

        public string TypeId { get; set; }

        public string FamilyName { get; set; }

        public string CategoryId { get; set; }

        public string CategoryName { get; set; }

        public Param[] Parameters { get; set; }

        public SyncType SyncType { get; set; }

        public string CreatedPhaseId { get; set; }

        public string DesignOptionId { get; set; }

        public string WorksetId { get; set; }
    }
}
