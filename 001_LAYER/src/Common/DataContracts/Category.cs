/*
 * Category data as exchanged with the service. A Category carries document and Revit ids, its
 * elements and parameters, an element count kept apart from the Elements array, and per-model
 * filter lists. Each CategoryModel holds checkable Filter entries for phases, worksets and design
 * options.
 */
namespace Layer.Common.DataContracts
{
    public sealed class Category
    {
        public string DocumentId { get; set; }
        public string RevitId { get; set; }
        public string Name { get; set; }
        public Element[] Elements { get; set; }
        public bool IsRevit { get; set; }
        public CategoryModel[] Models { get; set; }
        public string Instance { get; set; }
        public int ElementCount { get; set; }
        public string Mark { get; set; }
        public Param[] Parameters { get; set; }
    }

    public class Filter
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Checked { get; set; }
    }

    public class CategoryModel
    {
        public string Id { get; set; }
        public Filter[] Phases { get; set; }
        public Filter[] Worksets { get; set; }
        public Filter[] DesignOptions { get; set; }
    }
}
