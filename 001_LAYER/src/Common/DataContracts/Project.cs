/*
 * A project with its connected Revit models, categories, element count and status, plus a separate
 * deprecated Revit id string.
 */
namespace Layer.Common.DataContracts
{
    public sealed class Project
    {
        public string Id { get; set; }
        public string DeprecatedRevitId { get; set; }
        public RevitModel[] ConnectedRevitModels { get; set; }
        public string Name { get; set; }
        public Category[] Categories { get; set; }
        public int ElementCount { get; set; }
        public string Status { get; set; }
    }
}
