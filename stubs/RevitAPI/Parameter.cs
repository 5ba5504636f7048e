// Stand-in for the Revit API (RevitAPI.dll): parameters of an element, read from and written to the
// element's "parameters" entry of the JSON model.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public enum StorageType
    {
        None,
        Integer,
        Double,
        String,
        ElementId
    }

    public enum BuiltInParameterGroup
    {
        INVALID = -1,
        PG_CONSTRAINTS = -5000000,
        PG_CONSTRUCTION = -5000001,
        PG_DATA = -5000002,
        PG_GEOMETRY = -5000003,
        PG_IDENTITY_DATA = -5000004,
        PG_MATERIALS = -5000005,
        PG_PHASING = -5000006,
        PG_TEXT = -5000007
    }

    /// <summary>
    /// Only these two members exist here, while Revit defines a very large set of built-in
    /// parameters.
    /// </summary>
    public enum BuiltInParameter
    {
        INVALID = -1,
        ROOM_PHASE = -1006000
    }

    public class Definition
    {
        private readonly JObject _data;

        internal Definition(JObject data)
        {
            _data = data;
        }

        public string Name => (string)_data["name"];

        public BuiltInParameterGroup ParameterGroup
        {
            get
            {
                var group = (string)_data["group"];
                return group == null ? BuiltInParameterGroup.INVALID : (BuiltInParameterGroup)Enum.Parse(typeof(BuiltInParameterGroup), group);
            }
        }

        public ForgeTypeId GetGroupTypeId()
        {
            return Group.Get(ParameterGroup).Id;
        }

        public ForgeTypeId GetDataType()
        {
            var spec = (string)_data["spec"];
            return spec == null ? new ForgeTypeId(string.Empty) : Spec.Get(spec).Id;
        }
    }

    /// <summary>
    /// One parameter entry: id, name, storage, group, spec (kind of a Double value), value (doubles
    /// in internal units, element ids as numbers) and readOnly.
    /// </summary>
    public class Parameter
    {
        private readonly JObject _data;
        private readonly Element _element;

        internal Parameter(Element element, JObject data)
        {
            _element = element;
            _data = data;
            Definition = new Definition(data);
        }

        public ElementId Id => new ElementId((long)_data["id"]);

        public Definition Definition { get; }

        public StorageType StorageType => (StorageType)Enum.Parse(typeof(StorageType), (string)_data["storage"]);

        public bool IsReadOnly => (bool?)_data["readOnly"] ?? false;

        public bool HasValue => _data["value"] != null && _data["value"].Type != JTokenType.Null;

        public string AsString()
        {
            return StorageType == StorageType.String ? (string)_data["value"] : null;
        }

        public int AsInteger()
        {
            return StorageType == StorageType.Integer ? (int?)_data["value"] ?? 0 : 0;
        }

        public double AsDouble()
        {
            return StorageType == StorageType.Double ? (double?)_data["value"] ?? 0 : 0;
        }

        public ElementId AsElementId()
        {
            return StorageType == StorageType.ElementId && HasValue ? new ElementId((long)_data["value"]) : ElementId.InvalidElementId;
        }

        /// <summary>
        /// The value as shown to the user: doubles in the document's display units, Yes/No for
        /// yes/no integers, the referenced element's name for element ids.
        /// </summary>
        public string AsValueString()
        {
            if (!HasValue)
            {
                return null;
            }
            switch (StorageType)
            {
                case StorageType.Double:
                    return UnitFormatUtils.Format(DisplayFormat(), AsDouble(), false);
                case StorageType.Integer:
                    return (string)_data["spec"] == "yesNo" ? (AsInteger() != 0 ? "Yes" : "No") : AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.ElementId:
                    return _element.Document.GetElement(AsElementId())?.Name;
                default:
                    return AsString();
            }
        }

        public ForgeTypeId GetUnitTypeId()
        {
            return DisplayFormat().GetUnitTypeId();
        }

        public bool Set(string value)
        {
            return SetValue(StorageType.String, value);
        }

        public bool Set(int value)
        {
            return SetValue(StorageType.Integer, value);
        }

        public bool Set(double value)
        {
            return SetValue(StorageType.Double, value);
        }

        public bool Set(ElementId value)
        {
            return SetValue(StorageType.ElementId, value.Value);
        }

        /// <summary>
        /// Reads the text in the document's display units (for doubles) and sets the value.
        /// </summary>
        public bool SetValueString(string text)
        {
            switch (StorageType)
            {
                case StorageType.Double:
                    return UnitFormatUtils.TryParse(DisplayFormat(), text, out var number) && Set(number);
                case StorageType.Integer:
                    return int.TryParse(text, out var integer) && Set(integer);
                case StorageType.String:
                    return Set(text);
                default:
                    return false;
            }
        }

        private FormatOptions DisplayFormat()
        {
            return _element.Document.GetUnits().GetFormatOptions(Definition.GetDataType());
        }

        private bool SetValue(StorageType storageType, JToken value)
        {
            // A read-only parameter makes Set return false here; in Revit, setting a read-only
            // parameter throws InvalidOperationException instead.
            if (StorageType != storageType || IsReadOnly)
            {
                return false;
            }
            _element.Document.Modify(_element);
            _data["value"] = value;
            return true;
        }
    }

    /// <summary>
    /// A parameter group: its enum value, type id and label.
    /// </summary>
    internal class Group
    {
        private static readonly List<Group> All = new List<Group>
        {
            new Group(BuiltInParameterGroup.INVALID, string.Empty, "Other"),
            new Group(BuiltInParameterGroup.PG_CONSTRAINTS, "constraints", "Constraints"),
            new Group(BuiltInParameterGroup.PG_CONSTRUCTION, "construction", "Construction"),
            new Group(BuiltInParameterGroup.PG_DATA, "data", "Data"),
            new Group(BuiltInParameterGroup.PG_GEOMETRY, "geometry", "Dimensions"),
            new Group(BuiltInParameterGroup.PG_IDENTITY_DATA, "identityData", "Identity Data"),
            new Group(BuiltInParameterGroup.PG_MATERIALS, "materials", "Materials and Finishes"),
            new Group(BuiltInParameterGroup.PG_PHASING, "phasing", "Phasing"),
            new Group(BuiltInParameterGroup.PG_TEXT, "text", "Text")
        };

        private Group(BuiltInParameterGroup value, string name, string label)
        {
            Value = value;
            Id = new ForgeTypeId(name.Length == 0 ? string.Empty : "autodesk.parameter.group:" + name);
            Label = label;
        }

        public BuiltInParameterGroup Value { get; }
        public ForgeTypeId Id { get; }
        public string Label { get; }

        public static Group Get(BuiltInParameterGroup value)
        {
            return All.First(g => g.Value == value);
        }

        public static Group Get(ForgeTypeId id)
        {
            return All.First(g => g.Id == id);
        }

        public static IList<ForgeTypeId> Ids => All.Where(g => !g.Id.Empty).Select(g => g.Id).ToList();
    }

    public static class ParameterUtils
    {
        public static IList<ForgeTypeId> GetAllBuiltInGroups()
        {
            // Only the eight groups in this stub's table with a non-empty id are listed, while
            // Revit returns all of its built-in groups.
            return Group.Ids;
        }
    }

    public static class LabelUtils
    {
        public static string GetLabelFor(BuiltInParameterGroup parameterGroup)
        {
            return Group.Get(parameterGroup).Label;
        }

        public static string GetLabelForGroup(ForgeTypeId groupTypeId)
        {
            return Group.Get(groupTypeId).Label;
        }

        public static string GetLabelForSpec(ForgeTypeId specTypeId)
        {
            return Spec.Get(specTypeId).Label;
        }

        public static string GetLabelForUnit(ForgeTypeId unitTypeId)
        {
            return Unit.Get(unitTypeId).Label;
        }

        public static string GetLabelForSymbol(ForgeTypeId symbolTypeId)
        {
            return Unit.BySymbol(symbolTypeId).SymbolLabel;
        }
    }
}
