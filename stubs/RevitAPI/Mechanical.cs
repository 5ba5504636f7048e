// Stand-in for the Revit API (RevitAPI.dll): spaces. Like rooms, a space stands in the phase its
// "Phase" parameter (ROOM_PHASE) names.
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : SpatialElement
    {
        internal Space(Document document, JObject data) : base(document, data)
        {
        }
    }
}
