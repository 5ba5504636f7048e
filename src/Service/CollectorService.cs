using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace LAYER.Service
{
	public class CollectorService
	{
		/// <summary>
		/// Returns all valid model elements from the Revit project.
		/// Optionally filter by specific categories.
		/// </summary>
		public static List<Element> GetAllValidElements(
			Document doc,
			List<BuiltInCategory> categories = null)
		{
			// A null or empty list means no category limit, since a LogicalOrFilter built from no
			// filters would match nothing useful.
			if (categories == null || categories.Count == 0)
			{
				return new FilteredElementCollector(doc)
					.WhereElementIsNotElementType()
					.Where(e => e.Category != null && e.Category.CategoryType == CategoryType.Model)
					.ToList();
			}

			var filters = categories
				.Select(cat => (ElementFilter)new ElementCategoryFilter(cat))
				.ToList();

			// One ElementCategoryFilter per category, OR-ed so an element in any chosen category
			// passes; the model-category check below still applies afterwards.
			LogicalOrFilter orFilter = new LogicalOrFilter(filters);

			return new FilteredElementCollector(doc)
				.WherePasses(orFilter)
				.WhereElementIsNotElementType()
				.Where(e => e.Category != null && e.Category.CategoryType == CategoryType.Model)
				.ToList();
		}

		/// <summary>
		/// Returns all element types in the document of the specified ElementType.
		/// </summary>
		public static List<Element> GetElementByType(ElementType type)
		{
			// Collects every element type in the document, not only those sharing this type's
			// family or category.
			using (var collector = new FilteredElementCollector(type.Document))
			{
				return collector.WhereElementIsElementType().ToList();
			}
		}

		/// <summary>
		/// Returns all FamilyInstance elements in the current view of the document.
		/// </summary>
		public static List<Element> GetInstances(Document doc)
		{
			// Scoped to the active view's id, so only instances visible in that view are returned;
			// ActiveView must be non-null.
			using (var collector = new FilteredElementCollector(doc, doc.ActiveView.Id))
			{
				return collector.OfClass(typeof(FamilyInstance)).ToList();
			}
		}

		/// <summary>
		/// Returns all non-type instances of a given element type,
		/// filtered by category and type ID.
		/// </summary>
		public static List<Element> GetInstancesOfElementType(ElementType elementType)
		{
			// Category narrows the scan first; the type-id match alone decides membership in both
			// branches, so results are the same either way.
			if (elementType.Category != null)
			{
				return new FilteredElementCollector(elementType.Document)
					.OfCategoryId(elementType.Category.Id)
					.WhereElementIsNotElementType()
					.Where(element => elementType.Id == element.GetTypeId())
					.ToList();
			}
			else
			{
				return new FilteredElementCollector(elementType.Document)
					.WhereElementIsNotElementType()
					.Where(element => elementType.Id == element.GetTypeId())
					.ToList();
			}
		}
	}
}
