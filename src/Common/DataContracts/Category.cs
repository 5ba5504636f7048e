/*
 * Category groups one document category's elements, models and parameters; CategoryModel lists a
 * model's phases, worksets and design options as Filter entries, each with an id, name and Checked
 * flag.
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
        /// <summary>
        /// Set on its own and not computed from Elements here.
        /// </summary>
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
