/*
 * Holds an element's category, project id, and from/to room names and ids, plus a parameter map
 * the constructor creates and callers fill but cannot replace.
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
