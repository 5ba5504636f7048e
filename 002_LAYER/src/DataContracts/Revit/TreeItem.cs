/*
 * Pairs a name, an integer level and a Revit built-in category; the constructor sets all three,
 * and public setters allow later changes.
 */
using Autodesk.Revit.DB;
using Layer.Common.DataContracts;
using LAYER.Contracts;
using LAYER.Tools.LayerConfig;

namespace LAYER.DataContracts.Revit
{
    public class TreeItem
    {
        public string Name { get; set; }

        public int Level { get; set; }

        public BuiltInCategory Bic { get; set; }

        public TreeItem(string name, int level, BuiltInCategory bic)
        {
            this.Name = name;
            this.Level = level;
            this.Bic = bic;
        }
    }
}
