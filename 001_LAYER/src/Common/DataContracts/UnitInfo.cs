/*
 * One unit setting (name, unit, symbol, rounding and accuracy), with every field held as a string.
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
