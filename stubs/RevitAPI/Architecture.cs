// Stand-in for the Revit API (RevitAPI.dll): rooms. A room stands in the phase its "Phase" parameter
// (ROOM_PHASE) names; its number, area and level come from its entry.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        internal Room(Document document, JObject data) : base(document, data)
        {
        }

        public string Number => LookupParameter("Number")?.AsString();

        public double Area => LookupParameter("Area")?.AsDouble() ?? 0;

        public Level Level => Document.GetElement(LevelId) as Level;

        /// <summary>
        /// The model keeps no boundaries: no loops.
        /// </summary>
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options)
        {
            return new List<IList<BoundarySegment>>();
        }
    }
}
