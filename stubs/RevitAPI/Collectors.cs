// Stand-in for the Revit API (RevitAPI.dll): element filters and collectors over the document's
// elements, and worksets with their collector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type _type;

        public ElementClassFilter(Type type)
        {
            _type = type;
        }

        internal override bool Passes(Element element)
        {
            return _type.IsInstanceOfType(element);
        }
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly long _categoryId;

        public ElementCategoryFilter(BuiltInCategory category)
        {
            _categoryId = (long)category;
        }

        internal override bool Passes(Element element)
        {
            return element.Category?.Id.Value == _categoryId;
        }
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> _filters;

        public LogicalOrFilter(IList<ElementFilter> filters)
        {
            _filters = filters.ToList();
        }

        internal override bool Passes(Element element)
        {
            return _filters.Any(f => f.Passes(element));
        }
    }

    /// <summary>
    /// Each Where/Of call narrows this collector and returns it; enumerating walks the document's
    /// elements in model order.
    /// </summary>
    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document _document;
        private readonly List<Func<Element, bool>> _conditions = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document)
        {
            _document = document;
        }

        /// <summary>
        /// Only what the view shows: placed elements with a category, not owned by another view.
        /// </summary>
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            _conditions.Add(e => e.Category != null && !(e is ElementType) && (!e.ViewSpecific || e.OwnerViewId == viewId));
        }

        public FilteredElementCollector WhereElementIsNotElementType()
        {
            return Where(e => !(e is ElementType));
        }

        public FilteredElementCollector WhereElementIsElementType()
        {
            return Where(e => e is ElementType);
        }

        public FilteredElementCollector WhereElementIsViewIndependent()
        {
            return Where(e => !e.ViewSpecific);
        }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            return Where(filter.Passes);
        }

        public FilteredElementCollector OfClass(Type type)
        {
            return WherePasses(new ElementClassFilter(type));
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            return WherePasses(new ElementCategoryFilter(category));
        }

        public FilteredElementCollector OfCategoryId(ElementId categoryId)
        {
            return Where(e => e.Category?.Id == categoryId);
        }

        public int GetElementCount()
        {
            return this.Count();
        }

        /// <summary>
        /// Enumerating a collector that has no condition yet yields every element of the document
        /// here, unlike Revit, which throws when a collector is iterated before any filter has been
        /// applied.
        /// </summary>
        public IEnumerator<Element> GetEnumerator()
        {
            return _document.Elements.Where(e => _conditions.All(c => c(e))).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The empty body releases nothing here, unlike Revit's collector, which frees the native
        /// resources it holds.
        /// </summary>
        public void Dispose()
        {
        }

        private FilteredElementCollector Where(Func<Element, bool> condition)
        {
            _conditions.Add(condition);
            return this;
        }
    }

    public enum WorksetKind
    {
        OtherWorkset,
        UserWorkset,
        FamilyWorkset,
        StandardWorkset,
        ViewWorkset
    }

    public class WorksetId
    {
        public WorksetId(int id)
        {
            IntegerValue = id;
        }

        public int IntegerValue { get; }

        public override bool Equals(object obj)
        {
            return obj is WorksetId other && other.IntegerValue == IntegerValue;
        }

        public override int GetHashCode()
        {
            return IntegerValue;
        }

        public override string ToString()
        {
            return IntegerValue.ToString();
        }
    }

    /// <summary>
    /// One entry of the model's "worksets" list: id, name and kind (UserWorkset unless given).
    /// </summary>
    public class Workset
    {
        private readonly JObject _data;

        internal Workset(JObject data)
        {
            _data = data;
        }

        public WorksetId Id => new WorksetId((int)_data["id"]);

        public string Name => (string)_data["name"];

        public WorksetKind Kind => _data["kind"] == null ? WorksetKind.UserWorkset : (WorksetKind)Enum.Parse(typeof(WorksetKind), (string)_data["kind"]);
    }

    public class FilteredWorksetCollector : IEnumerable<Workset>
    {
        private readonly Document _document;
        private WorksetKind? _kind;

        public FilteredWorksetCollector(Document document)
        {
            _document = document;
        }

        public FilteredWorksetCollector OfKind(WorksetKind kind)
        {
            _kind = kind;
            return this;
        }

        public IList<Workset> ToWorksets()
        {
            return this.ToList();
        }

        public IEnumerator<Workset> GetEnumerator()
        {
            return _document.WorksetEntries.Select(w => new Workset(w)).Where(w => _kind == null || w.Kind == _kind).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
