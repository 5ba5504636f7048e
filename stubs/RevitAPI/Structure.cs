// Stand-in for the Revit API (RevitAPI.dll): the add-in only imports this namespace, so it holds just one type.
namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural
    }
}
