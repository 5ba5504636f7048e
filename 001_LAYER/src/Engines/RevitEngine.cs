/*
 * Reads a Revit document for one built-in category, passed in as its integer value. The public
 * element query returns view-independent instances (never element types) whose Category is set.
 * The parameter query merges parameters from the category's family symbols and then from its
 * instances, keyed by parameter Id. Both use FilteredElementCollector, which only runs when it is
 * enumerated.
 */
using Autodesk.Revit.DB;
using LAYER.Contracts;
using System.Collections.Generic;
using System.Linq;
using Param = Layer.Common.DataContracts.Param;
namespace LAYER.Engines
{
    public class RevitEngine : IRevitEngine
    {
        /// <summary>
        /// The LogicalOrFilter wraps a single category filter, so it matches just that category;
        /// elements whose Category is null are still skipped.
        /// </summary>
        public Element[] GetElementsForCategory(Document doc, int categoryId)
        {
            var categoryFilter = new LogicalOrFilter(new List<ElementFilter>
            {
                new ElementCategoryFilter((BuiltInCategory)categoryId)
            });

            var filteredElementCollector = new FilteredElementCollector(doc)
              .WhereElementIsViewIndependent()
              .WhereElementIsNotElementType()
              .WherePasses(categoryFilter);

            var result = new List<Element>();
            foreach (var element in filteredElementCollector)
            {
                var category = element.Category;
                if (category is null)
                    continue;

                result.Add(element);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Family symbols are read before instances, and only the first parameter seen for each Id
        /// is kept, so a type's copy wins over an instance's copy with the same Id.
        /// </summary>
        public Param[] GetParametersForCategory(Document doc, int categoryId)
        {
            var result = new Dictionary<string, Param>();

            var familySymbols = GetFamilySymbolsForCategory(doc, (BuiltInCategory)categoryId);
            foreach (var familySymbol in familySymbols)
            {
                var parameters = familySymbol.GetParams();
                foreach (var parameter in parameters)
                {
                    if (!result.ContainsKey(parameter.Id))
                    {
                        result.Add(parameter.Id, parameter);
                    }
                }
            }

            // Calls the private IEnumerable overload, not the public array one, so no intermediate
            // array is built here.
            var elements = GetElementsForCategory(doc, (BuiltInCategory)categoryId);
            foreach (var element in elements)
            {
                var parameters = element.GetParams();
                foreach (var parameter in parameters)
                {
                    if (!result.ContainsKey(parameter.Id))
                    {
                        result.Add(parameter.Id, parameter);
                    }
                }
            }
            

            return result.Values.ToArray();
        }

        private IEnumerable<FamilySymbol> GetFamilySymbolsForCategory(Document doc, BuiltInCategory bic)
        {
            return new FilteredElementCollector(doc)
              .WherePasses(new ElementClassFilter(typeof(FamilySymbol)))
              .WherePasses(new ElementCategoryFilter(bic))
              .Cast<FamilySymbol>();
        }

        /// <summary>
        /// Returns a lazy sequence; the collector runs when the caller enumerates it.
        /// </summary>
        private IEnumerable<Element> GetElementsForCategory(Document doc, BuiltInCategory bic)
        {
            var categoryFilters = new List<ElementFilter>
            {
                new ElementCategoryFilter(bic)
            };

            return new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .WhereElementIsViewIndependent()
                .WherePasses(new LogicalOrFilter(categoryFilters))
                .Cast<Element>();
        }
    }
}
