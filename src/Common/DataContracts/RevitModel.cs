/*
 * A connected Revit model: its id and name, a ForceSync flag, a unit type and a list of UnitInfo
 * settings.
 */
namespace Layer.Common.DataContracts
{
    public class RevitModel
    {
        public string Id { get; set; }

        public bool ForceSync { get; set; }

        public string Name { get; set; }

        public string UnitType { get; set; }

        public UnitInfo[] Units { get; set; }
    }
}
