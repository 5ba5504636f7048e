/*
 * Pairs an element id with a Revit id within the model named by ModelRevitId.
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
