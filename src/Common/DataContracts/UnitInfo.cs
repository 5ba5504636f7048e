/*
 * One unit setting of a Revit model: name, unit, symbol, rounding and accuracy, all kept as
 * strings.
 */
namespace Layer.Common.DataContracts
{
    public class UnitInfo
    {
        public string Name { get; set; }
        public string Unit { get; set; }
        public string Symbol { get; set; }
        public string Rounding { get; set; }
        public string Accuracy { get; set; }
    }
}
