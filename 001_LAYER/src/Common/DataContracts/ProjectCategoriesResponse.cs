/*
 * Carries categories split into a Revit list and a Layer list.
 */
namespace Layer.Common.DataContracts
{
    public class ProjectCategoriesResponse: ResponseBase
    {
        public Category[] RevitCategories { get; set; }
        public Category[] LayerCategories { get; set; }
    }
}
