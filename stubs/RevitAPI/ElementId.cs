// Stand-in for the Revit API (RevitAPI.dll): element ids, compared by value.
namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1L);

        public ElementId(int id)
        {
            Value = id;
        }

        public ElementId(long id)
        {
            Value = id;
        }

        public long Value { get; }

        public int IntegerValue => (int)Value;

        public override bool Equals(object obj)
        {
            return obj is ElementId other && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static bool operator ==(ElementId a, ElementId b)
        {
            return a is null ? b is null : a.Equals(b);
        }

        public static bool operator !=(ElementId a, ElementId b)
        {
            return !(a == b);
        }
    }
}
