/*
 * Describes a room by name, area, ids and number, with string maps for floor, center and
 * parameters and a list of JtLoop boundaries. The constructor creates every collection, and they
 * are get-only, so callers fill them in place rather than replace them.
 */
using System.Collections.Generic;

namespace LAYER.DataContracts.Revit
{
    public class Room
    {
        public Room()
        {
            Floor = new Dictionary<string, string>();
            Center = new Dictionary<string, string>();
            Param = new Dictionary<string, string>();
            Boundaries = new List<JtLoop>();
        }

        public string Name { get; set; }

        public double Area { get; set; }

        public string Id { get; set; }

        public string UID { get; set; }

        public string Number { get; set; }

        public Dictionary<string, string> Floor { get; }

        public Dictionary<string, string> Center { get; }

        public List<JtLoop> Boundaries { get; }

        public Dictionary<string, string> Param { get; }
    }
}
