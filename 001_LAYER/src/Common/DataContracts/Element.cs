/*
 * One element as the service stores it: its own Id next to its Revit id and the id of its Revit
 * model, plus type, family and category, its parameters, and the ids of its phase, design option
 * and workset.
 */
namespace Layer.Common.DataContracts
{
    public sealed class Element
    {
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
}
