/*
 * Describes a Revit room by name, area, ids and number, with floor, center and parameter string
 * maps and a list of JtLoop boundaries. The constructor creates every collection, and each is
 * get-only, so they are never null and are filled in place.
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
