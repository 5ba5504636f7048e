/*
 * Links a service element id to a Revit element id within one model.
 */
namespace Layer.Common.DataContracts
{
    public sealed class ElementMapping
    {
        public string ElementId { get; set; }
        public string RevitId { get; set; }
        public string ModelRevitId { get; set; }
    }
}
