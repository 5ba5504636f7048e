/*
 * Queries a Revit document for a category's elements and parameters, casting the integer category
 * id to BuiltInCategory for each collector. The public element query keeps only view-independent
 * instances with a non-null Category. The parameter query merges parameters from the category's
 * family types and then its instances, keeping the first Param seen for each Id.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using LAYER.Contracts;
using Layer.Common.DataContracts;
using System.Collections.Generic;
using System.Linq;
using Element = Autodesk.Revit.DB.Element;
using Category = Autodesk.Revit.DB.Category;

namespace LAYER.Engines
{
    public class RevitEngine : IRevitEngine
    {
        #region Interface IRevitEngine

        /// <summary>
        /// Builds a lazy collector of view-independent, non-type elements in the category, then
        /// copies those with a non-null Category into an array; the one-member LogicalOrFilter
        /// matches exactly what its single category filter matches.
        /// </summary>
        public Element[] GetElementsForCategory(Document doc, int categoryId)
        {
            ElementFilter categoryFilter = new LogicalOrFilter(new List<ElementFilter>() { new ElementCategoryFilter((BuiltInCategory)categoryId) });

            FilteredElementCollector collector = new FilteredElementCollector(doc)
                                                    .WhereElementIsViewIndependent()
                                                    .WhereElementIsNotElementType()
                                                    .WherePasses(categoryFilter);

            List<Element> filteredElements = new List<Element>();
            foreach (Element element in collector)
            {
                Category category = element.Category;
                if (category != null)
                {
                    filteredElements.Add(element);
                }
            }
            return filteredElements.ToArray();
        }

        /// <summary>
        /// Type parameters are added before instance parameters, so when both expose the same Id
        /// the family type's Param is the one kept. Example: a type and an instance both carrying
        /// Id "x" leave a single entry, the type's.
        /// </summary>
        public Param[] GetParametersForCategory(Document doc, int categoryId)
        {
            Dictionary<string, Param> allParams = [];

            // Get unique params
            FamilySymbol[] familySymbols = [.. GetFamilySymbolsForCategory(doc, (BuiltInCategory)categoryId)];
            foreach (FamilySymbol familySymbol in familySymbols)
            {
                Param[] fsParams = familySymbol.GetParams();
                foreach (Param parameter in fsParams)
                {
                    if (!allParams.ContainsKey(parameter.Id))
                    {
                        allParams.Add(parameter.Id, parameter);
                    }
                }
            }
            // Binds to the private overload because the argument is a BuiltInCategory; unlike the
            // public method it keeps elements whose Category is null.
            Element[] elements = [.. GetElementsForCategory(doc, (BuiltInCategory)categoryId)];
            foreach (Element element in elements)
            {
                Param[] eParams = element.GetParams();
                foreach (Param parameter in eParams)
                {
                    if (!allParams.ContainsKey(parameter.Id))
                    {
                        allParams.Add(parameter.Id, parameter);
                    }
                }
            }

            return [.. allParams.Values];
        }

        /// <summary>
        /// Lazy query of FamilySymbol types in the category; it runs only when enumerated, here by
        /// the spread into an array.
        /// </summary>
        private IEnumerable<FamilySymbol> GetFamilySymbolsForCategory(Document doc, BuiltInCategory bic)
        {
            return new FilteredElementCollector(doc)
                    .OfClass(typeof(FamilySymbol))
                    .OfCategory(bic)
                    .Cast<FamilySymbol>();
        }

        /// <summary>
        /// Same filters as the public method but returned lazily, with no null-Category check.
        /// </summary>
        private IEnumerable<Element> GetElementsForCategory(Document doc, BuiltInCategory bic)
        {
            List<ElementFilter> filters = [new ElementCategoryFilter(bic)];
            return new FilteredElementCollector(doc)
                    .WhereElementIsNotElementType()
                    .WhereElementIsViewIndependent()
                    .WherePasses(new LogicalOrFilter(filters))
                    .Cast<Element>();
        }

        #endregion Interface IRevitEngine
    }
}
