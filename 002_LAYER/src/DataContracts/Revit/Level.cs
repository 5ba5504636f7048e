/*
 * Describes a Revit level by name, identifiers and relative and absolute elevations. The
 * constructor creates the parameter map, and since it is get-only callers fill it in place and
 * never see null.
 */
using LAYER.Tools.LayerConfig;
using Layer.Common.DataContracts;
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
