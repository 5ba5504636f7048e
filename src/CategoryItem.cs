using Autodesk.Revit.DB;

namespace LAYER
{
    /// <summary>
    /// One category row of the attach form with its element count and the phase, workset and
    /// design option filters, which the form changes in place.
    /// </summary>
    public class CategoryItem
    {
        public string Category { get; set; }

        public BuiltInCategory CategoryType { get; set; }

        public int Count { get; set; }

        public Layer.Common.DataContracts.Filter[] DesignOptions { get; set; }

        public Layer.Common.DataContracts.Filter[] Phases { get; set; }

        public Layer.Common.DataContracts.Filter[] Worksets { get; set; }
    }
}
