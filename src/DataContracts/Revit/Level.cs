/*
 * Carries a level's name, ids, relative and absolute elevations and a string parameter map. The
 * constructor creates the map, so it is never null.
 */
using System.Collections.Generic;

namespace LAYER.DataContracts.Revit
{
    public class Level
    {
        public Level()
        {
            Param = new Dictionary<string, string>();
        }
        
        public string Name { get; set; }

        public string Id { get; set; }

        public string UID { get; set; }

        public double RelativeElev { get; set; }

        public double AbsoluteElev { get; set; }

        public Dictionary<string, string> Param { get; }
    }
}
