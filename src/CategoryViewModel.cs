using System.Linq;

namespace LAYER
{
    /// <summary>
    /// Grid row over a CategoryItem. The filter columns read the item's filters each time, so a
    /// redrawn cell shows the current selection.
    /// </summary>
    public class CategoryViewModel
    {
        private readonly CategoryItem _categoryItem;

        public CategoryViewModel(CategoryItem categoryItem)
        {
            _categoryItem = categoryItem;
        }

        public bool Checked { get; set; }

        public string Category => _categoryItem.Category;

        public int Count => _categoryItem.Count;

        public string Phase => GetFilterText(_categoryItem.Phases);

        public string Workset => GetFilterText(_categoryItem.Worksets);

        public string DesignOption => GetFilterText(_categoryItem.DesignOptions);

        public CategoryItem GetCategoryItem()
        {
            return _categoryItem;
        }

        /// <summary>
        /// "All" when every filter is checked (also when there is none), "None" when none is,
        /// else the checked names joined.
        /// </summary>
        private static string GetFilterText(Layer.Common.DataContracts.Filter[] filters)
        {
            if (filters.All(f => f.Checked))
            {
                return "All";
            }

            if (!filters.Any(f => f.Checked))
            {
                return "None";
            }

            return string.Join(", ", filters.Where(f => f.Checked).Select(f => f.Name));
        }
    }
}
