/*
 * Response that splits a project's categories into a Revit list and a Layer list.
 */
using Layer.Common.DataContracts.Enums;

namespace Layer.Common.DataContracts
{
    public class ProjectCategoriesResponse : ResponseBase
    {
        public Category[] RevitCategories { get; set; }
        public Category[] LayerCategories { get; set; }
    }
}
