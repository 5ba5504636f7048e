/*
 * Element describes one model element: its ids, names, type, family, category, parameters, and its
 * phase, design option and workset ids. ElementExistResponse tells whether an element, found by
 * document, model and element ids, exists, and gives its name.
 */
namespace Layer.Common.DataContracts
{
    public sealed class Element
    {
        /// <summary>
        /// Separate from RevitId; ElementMapping pairs an ElementId with a RevitId and
        /// ModelRevitId.
        /// </summary>
        public string Id { get; set; }

        public string ModelRevitId { get; set; }

        public string ProjectId { get; set; }

        public string RevitId { get; set; }

        public string Name { get; set; }

        public string Status { get; set; }

        public string TypeName { get; set; }
   
        public string FamilyName { get; set; }

        public string CategoryId { get; set; }

        public string CategoryName { get; set; }

        public Param[] Parameters { get; set; }

        public string CreatedPhaseId { get; set; }

        public string DesignOptionId { get; set; }

        public string WorksetId { get; set; }

        public string RevitKind { get; set; }

        public string TypeId { get; set; }
    }

    public sealed class ElementExistResponse
    {
        public string DocumentId { get; set; }

        public string ModelRevitId { get; set; }

        public string RevitId { get; set; }

        public string CategoryId { get; set; }

        public bool Exists { get; set; }

        public string ElementName { get; set; } 
    }

}
