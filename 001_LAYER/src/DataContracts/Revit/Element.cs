/*
 * Models a Revit element with its category, project, a string parameter map and to- and from-room
 * names and ids. Param is created in the constructor and is get-only, so callers fill it in place.
 */
using System.Collections.Generic;

namespace LAYER.DataContracts.Revit
{
    public class Element
    {
        public Element()
        {
            Param = new Dictionary<string, string>();
        }

        public string Category { get; set; }

        public string ProjectId { get; set; }

        public Dictionary<string, string> Param { get; }

        public string ToRoom { get; set; }

        public string ToRoomId { get; set; }

        public string FromRoom { get; set; }

        public string FromRoomId { get; set; }
    }
}
