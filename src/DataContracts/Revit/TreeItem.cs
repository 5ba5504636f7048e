/*
 * Holds a display name, an integer level and a Revit built-in category, all set by the constructor
 * and writable afterwards.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace LAYER.DataContracts.Revit
{
    public class TreeItem
    {
        public string Name { get; set; }
        public int Level { get; set; }

        public BuiltInCategory Bic { get; set; }

        public TreeItem(string name, int level, BuiltInCategory bic)
        {
            Name = name;
            Level = level;
            Bic = bic;
        }
    }
}
