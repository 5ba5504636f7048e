// Stand-in for the Revit API (RevitAPI.dll): extensible storage. Schemas live for the session and
// come with the models that use them; an element's entities are kept in its "entities" entry.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> Schemas = new Dictionary<Guid, Schema>();

        internal Schema(Guid guid, string name, Dictionary<string, Type> fields)
        {
            GUID = guid;
            SchemaName = name;
            Fields = fields;
        }

        public Guid GUID { get; }

        public string SchemaName { get; }

        internal Dictionary<string, Type> Fields { get; }

        public static Schema Lookup(Guid guid)
        {
            lock (Schemas)
            {
                return Schemas.TryGetValue(guid, out var schema) ? schema : null;
            }
        }

        internal static Schema Register(Schema schema)
        {
            lock (Schemas)
            {
                if (!Schemas.ContainsKey(schema.GUID))
                {
                    Schemas[schema.GUID] = schema;
                }
                return Schemas[schema.GUID];
            }
        }

        /// <summary>
        /// Registers a schema entry of a model: guid, name and fields (name to type name).
        /// </summary>
        internal static Schema Read(JObject data)
        {
            var fields = new Dictionary<string, Type>();
            foreach (var field in (JObject)data["fields"])
            {
                fields[field.Key] = Type.GetType((string)field.Value, true);
            }
            return Register(new Schema((Guid)data["guid"], (string)data["name"], fields));
        }

        internal JObject Write()
        {
            var fields = new JObject();
            foreach (var field in Fields)
            {
                fields[field.Key] = field.Value.FullName;
            }
            return new JObject { ["guid"] = GUID.ToString(), ["name"] = SchemaName, ["fields"] = fields };
        }
    }

    public class FieldBuilder
    {
        internal FieldBuilder()
        {
        }
    }

    public class SchemaBuilder
    {
        private readonly Guid _guid;
        private readonly Dictionary<string, Type> _fields = new Dictionary<string, Type>();
        private string _name;

        public SchemaBuilder(Guid guid)
        {
            _guid = guid;
        }

        public void SetSchemaName(string schemaName)
        {
            _name = schemaName;
        }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            _fields[fieldName] = fieldType;
            return new FieldBuilder();
        }

        public Schema Finish()
        {
            return Schema.Register(new Schema(_guid, _name, _fields));
        }
    }

    public class Entity
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Entity()
        {
        }

        public Entity(Schema schema)
        {
            Schema = schema;
        }

        public Schema Schema { get; }

        public bool IsValid()
        {
            return Schema != null;
        }

        public void Set<FieldType>(string fieldName, FieldType value)
        {
            // Only the field name is checked here, unlike Revit, which also rejects a FieldType
            // that does not match the field's declared type.
            FieldOf(fieldName);
            _values[fieldName] = value;
        }

        public FieldType Get<FieldType>(string fieldName)
        {
            FieldOf(fieldName);
            return _values.TryGetValue(fieldName, out var value) ? (FieldType)value : default;
        }

        internal static Entity Read(Schema schema, JObject values)
        {
            var entity = new Entity(schema);
            foreach (var value in values)
            {
                entity._values[value.Key] = value.Value.ToObject(entity.FieldOf(value.Key));
            }
            return entity;
        }

        internal JObject Write()
        {
            var values = new JObject();
            foreach (var value in _values)
            {
                values[value.Key] = JToken.FromObject(value.Value);
            }
            return values;
        }

        private Type FieldOf(string fieldName)
        {
            if (Schema == null || !Schema.Fields.TryGetValue(fieldName, out var type))
            {
                throw new ArgumentException($"The schema has no field {fieldName}.", nameof(fieldName));
            }
            return type;
        }
    }
}
