/*
 * Reports whether an element, keyed by document, model, Revit id and category, exists, along with
 * its name; it does not derive from ResponseBase.
 */
namespace Layer.Common.DataContracts
{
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
