// Stand-in for the Revit API (RevitAPI.dll): the element set an external command receives.
namespace Autodesk.Revit.DB
{
    public class ElementSet
    {
    }
}
