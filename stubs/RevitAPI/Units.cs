// Stand-in for the Revit API (RevitAPI.dll): type ids, units and value formatting. Values are kept in
// internal units (feet, square feet, cubic feet, radians) and shown in the document's display units.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public class ForgeTypeId
    {
        public ForgeTypeId(string typeId)
        {
            TypeId = typeId ?? string.Empty;
        }

        public string TypeId { get; }

        internal bool Empty => TypeId.Length == 0;

        public override bool Equals(object obj)
        {
            return obj is ForgeTypeId other && other.TypeId == TypeId;
        }

        public override int GetHashCode()
        {
            return TypeId.GetHashCode();
        }

        public override string ToString()
        {
            return TypeId;
        }

        public static bool operator ==(ForgeTypeId a, ForgeTypeId b)
        {
            return a is null ? b is null : a.Equals(b);
        }

        public static bool operator !=(ForgeTypeId a, ForgeTypeId b)
        {
            return !(a == b);
        }
    }

    public static class SpecTypeId
    {
        /// <summary>
        /// Only seven specs are offered here, while Revit's SpecTypeId exposes many more.
        /// </summary>
        public static ForgeTypeId Length => Spec.Get("length").Id;
        public static ForgeTypeId Area => Spec.Get("area").Id;
        public static ForgeTypeId Volume => Spec.Get("volume").Id;
        public static ForgeTypeId Angle => Spec.Get("angle").Id;
        public static ForgeTypeId Slope => Spec.Get("slope").Id;
        public static ForgeTypeId Currency => Spec.Get("currency").Id;
        public static ForgeTypeId MassDensity => Spec.Get("massDensity").Id;
    }

    public enum DisplayUnit
    {
        IMPERIAL,
        METRIC
    }

    public enum RoundingMethod
    {
        Nearest,
        Up,
        Down
    }

    /// <summary>
    /// A display unit: its label, symbol and the factor from internal units.
    /// </summary>
    internal class Unit
    {
        /// <summary>
        /// Only these twelve units exist, so any other unit id makes Get throw, while Revit knows
        /// many more units.
        /// </summary>
        private static readonly List<Unit> All = new List<Unit>
        {
            new Unit("feet", "Feet", "ft", "'", 1.0, 0.01),
            new Unit("meters", "Meters", "m", "m", 0.3048, 0.01),
            new Unit("millimeters", "Millimeters", "mm", "mm", 304.8, 1.0),
            new Unit("squareFeet", "Square feet", "ftSup2", "ft²", 1.0, 0.01),
            new Unit("squareMeters", "Square meters", "mSup2", "m²", 0.09290304, 0.01),
            new Unit("cubicFeet", "Cubic feet", "ftSup3", "ft³", 1.0, 0.01),
            new Unit("cubicMeters", "Cubic meters", "mSup3", "m³", 0.028316846592, 0.01),
            new Unit("degrees", "Degrees", "degree", "°", 180.0 / Math.PI, 0.01),
            new Unit("percentage", "Percentage", "percent", "%", 100.0, 0.01),
            new Unit("currency", "Currency", null, null, 1.0, 0.01),
            new Unit("kilogramsPerCubicMeter", "Kilograms per cubic meter", "kgPerMSup3", "kg/m³", 1.0 / 0.028316846592, 0.01),
            new Unit("general", "General", null, null, 1.0, 0.01)
        };

        private Unit(string name, string label, string symbol, string symbolLabel, double factor, double accuracy)
        {
            Id = new ForgeTypeId("autodesk.unit.unit:" + name);
            Label = label;
            Symbol = new ForgeTypeId(symbol == null ? string.Empty : "autodesk.unit.symbol:" + symbol);
            SymbolLabel = symbolLabel;
            Factor = factor;
            Accuracy = accuracy;
        }

        public ForgeTypeId Id { get; }
        public string Label { get; }
        public ForgeTypeId Symbol { get; }
        public string SymbolLabel { get; }
        public double Factor { get; }
        public double Accuracy { get; }

        public static Unit Get(string name)
        {
            return All.First(u => u.Id.TypeId == "autodesk.unit.unit:" + name);
        }

        public static Unit Get(ForgeTypeId id)
        {
            return All.First(u => u.Id == id);
        }

        public static Unit BySymbol(ForgeTypeId symbol)
        {
            return All.FirstOrDefault(u => !u.Symbol.Empty && u.Symbol == symbol);
        }
    }

    /// <summary>
    /// A kind of value (spec) and the display unit it has when the model names none.
    /// </summary>
    internal class Spec
    {
        private static readonly List<Spec> All = new List<Spec>
        {
            new Spec("length", "Length", "millimeters", false),
            new Spec("area", "Area", "squareMeters", true),
            new Spec("volume", "Volume", "cubicMeters", true),
            new Spec("angle", "Angle", "degrees", true),
            new Spec("slope", "Slope", "percentage", true),
            new Spec("currency", "Currency", "currency", false),
            new Spec("massDensity", "Mass Density", "kilogramsPerCubicMeter", true),
            new Spec("number", "Number", "general", false),
            new Spec("text", "Text", null, false),
            new Spec("integer", "Integer", null, false),
            new Spec("yesNo", "Yes/No", null, false)
        };

        private Spec(string name, string label, string defaultUnit, bool showSymbol)
        {
            Name = name;
            Id = new ForgeTypeId("autodesk.spec:" + name);
            Label = label;
            DefaultUnit = defaultUnit;
            ShowSymbol = showSymbol;
        }

        public string Name { get; }
        public ForgeTypeId Id { get; }
        public string Label { get; }
        public string DefaultUnit { get; }
        public bool ShowSymbol { get; }

        public static Spec Get(string name)
        {
            return All.First(s => s.Name == name);
        }

        public static Spec Get(ForgeTypeId id)
        {
            return All.First(s => s.Id == id);
        }

        public static IEnumerable<Spec> Measurable => All.Where(s => s.DefaultUnit != null);
    }

    public class FormatOptions
    {
        private ForgeTypeId _unit;
        private ForgeTypeId _symbol;

        public FormatOptions(ForgeTypeId unitTypeId)
        {
            _unit = unitTypeId;
            _symbol = new ForgeTypeId(string.Empty);
            Accuracy = Unit.Get(unitTypeId).Accuracy;
        }

        internal FormatOptions(FormatOptions other)
        {
            _unit = other._unit;
            _symbol = other._symbol;
            Accuracy = other.Accuracy;
            RoundingMethod = other.RoundingMethod;
            SuppressTrailingZeros = other.SuppressTrailingZeros;
            SuppressSpaces = other.SuppressSpaces;
            UseDefault = other.UseDefault;
        }

        public bool UseDefault { get; set; }

        public double Accuracy { get; set; }

        public RoundingMethod RoundingMethod { get; set; }

        public bool SuppressTrailingZeros { get; set; }

        public bool SuppressSpaces { get; set; }

        public ForgeTypeId GetUnitTypeId()
        {
            return _unit;
        }

        public ForgeTypeId GetSymbolTypeId()
        {
            return _symbol;
        }

        public void SetSymbolTypeId(ForgeTypeId symbolTypeId)
        {
            if (!IsValidSymbol(symbolTypeId))
            {
                throw new ArgumentException("The symbol is not valid for the unit.", nameof(symbolTypeId));
            }
            _symbol = symbolTypeId;
        }

        /// <summary>
        /// The symbols the unit can show; empty for units without one.
        /// </summary>
        public IList<ForgeTypeId> GetValidSymbols()
        {
            // A unit carries at most one symbol here, so the list has zero or one entry; in Revit
            // some units have several valid symbols.
            var symbol = Unit.Get(_unit).Symbol;
            return symbol.Empty ? new List<ForgeTypeId>() : new List<ForgeTypeId> { symbol };
        }

        public bool IsValidSymbol(ForgeTypeId symbolTypeId)
        {
            return symbolTypeId != null && (symbolTypeId.Empty || symbolTypeId == Unit.Get(_unit).Symbol);
        }

        public bool IsValidAccuracy(double accuracy)
        {
            return accuracy > 0;
        }
    }

    public class FormatValueOptions
    {
        private FormatOptions _formatOptions;

        public bool AppendUnitSymbol { get; set; }

        public void SetFormatOptions(FormatOptions formatOptions)
        {
            _formatOptions = new FormatOptions(formatOptions);
        }

        internal FormatOptions GetFormatOptions()
        {
            return _formatOptions;
        }
    }

    /// <summary>
    /// The display units of one document, read from the model's "units" entry; a spec that entry
    /// does not name keeps its default unit.
    /// </summary>
    public class Units
    {
        private readonly Dictionary<ForgeTypeId, FormatOptions> _formats = new Dictionary<ForgeTypeId, FormatOptions>();

        internal Units(JObject units)
        {
            foreach (var spec in Spec.Measurable)
            {
                var entry = units?[spec.Name] as JObject;
                var unit = Unit.Get((string)entry?["unit"] ?? spec.DefaultUnit);
                var format = new FormatOptions(unit.Id);
                format.Accuracy = (double?)entry?["accuracy"] ?? unit.Accuracy;
                var showSymbol = (bool?)entry?["symbol"] ?? spec.ShowSymbol;
                if (showSymbol && !unit.Symbol.Empty)
                {
                    format.SetSymbolTypeId(unit.Symbol);
                }
                _formats[spec.Id] = format;
            }
        }

        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId)
        {
            // A spec missing from the table, including text, integer and yes/no, throws
            // KeyNotFoundException here, while Revit throws ArgumentException for a spec that is
            // not measurable.
            return new FormatOptions(_formats[specTypeId]);
        }
    }

    public static class UnitFormatUtils
    {
        /// <summary>
        /// forEditing is ignored here; in Revit it asks for text suited to editing rather than
        /// display.
        /// </summary>
        public static string Format(Units units, ForgeTypeId specTypeId, double value, bool forEditing, FormatValueOptions formatValueOptions)
        {
            var format = formatValueOptions.GetFormatOptions();
            if (format == null || format.UseDefault)
            {
                format = units.GetFormatOptions(specTypeId);
            }
            return Format(format, value, formatValueOptions.AppendUnitSymbol);
        }

        internal static string Format(FormatOptions format, double value, bool appendUnitSymbol)
        {
            var unit = Unit.Get(format.GetUnitTypeId());
            var accuracy = format.Accuracy;
            var steps = value * unit.Factor / accuracy;
            switch (format.RoundingMethod)
            {
                case RoundingMethod.Up:
                    steps = Math.Ceiling(steps);
                    break;
                case RoundingMethod.Down:
                    steps = Math.Floor(steps);
                    break;
                default:
                    steps = Math.Round(steps, MidpointRounding.AwayFromZero);
                    break;
            }
            var decimals = accuracy >= 1 ? 0 : (int)Math.Ceiling(-Math.Log10(accuracy) - 1e-9);
            var text = (steps * accuracy).ToString("F" + decimals, CultureInfo.InvariantCulture);
            if (format.SuppressTrailingZeros && text.Contains("."))
            {
                text = text.TrimEnd('0').TrimEnd('.');
            }

            var symbol = format.GetSymbolTypeId();
            if (symbol.Empty && appendUnitSymbol)
            {
                symbol = unit.Symbol;
            }
            if (!symbol.Empty)
            {
                text += (format.SuppressSpaces ? string.Empty : " ") + Unit.BySymbol(symbol).SymbolLabel;
            }
            return text;
        }

        /// <summary>
        /// Reads text in the format's display unit, with or without its symbol, into internal
        /// units.
        /// </summary>
        internal static bool TryParse(FormatOptions format, string text, out double value)
        {
            var unit = Unit.Get(format.GetUnitTypeId());
            text = (text ?? string.Empty).Trim();
            if (unit.SymbolLabel != null && text.EndsWith(unit.SymbolLabel))
            {
                text = text.Substring(0, text.Length - unit.SymbolLabel.Length).Trim();
            }
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                value /= unit.Factor;
                return true;
            }
            return false;
        }
    }
}
