// Stand-in for Google.Cloud.Firestore's DocumentSnapshot: only the members the add-in calls, over a document read as Firestore REST JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Google.Cloud.Firestore
{
    public sealed class DocumentSnapshot
    {
        private readonly Dictionary<string, object> _fields;

        internal DocumentSnapshot(JObject document)
        {
            _fields = ToMap(document?["fields"] as JObject);
        }

        public bool TryGetValue<T>(string path, out T value)
        {
            value = default(T);
            if (!TryFind(path, out var found))
            {
                return false;
            }
            value = Convert<T>(found);
            return true;
        }

        /// <summary>
        /// Walks the dotted path through maps.
        /// </summary>
        private bool TryFind(string path, out object value)
        {
            value = _fields;
            foreach (var name in path.Split('.'))
            {
                if (!(value is Dictionary<string, object> map) || !map.TryGetValue(name, out value))
                {
                    value = null;
                    return false;
                }
            }
            return true;
        }

        private static T Convert<T>(object value)
        {
            if (value == null)
            {
                return default(T);
            }
            if (value is T typed)
            {
                return typed;
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static Dictionary<string, object> ToMap(JObject fields)
        {
            var map = new Dictionary<string, object>();
            if (fields != null)
            {
                foreach (var field in fields.Properties())
                {
                    map[field.Name] = ToValue(field.Value as JObject);
                }
            }
            return map;
        }

        private static object ToValue(JObject value)
        {
            var entry = value?.Properties().FirstOrDefault();
            if (entry == null)
            {
                return null;
            }
            switch (entry.Name)
            {
                // A bytesValue stays as its base64 text here, where the library gives a Blob.
                case "stringValue":
                case "referenceValue":
                case "bytesValue":
                    return (string)entry.Value;
                case "booleanValue":
                    return (bool?)entry.Value;
                case "integerValue":
                    return long.Parse((string)entry.Value, CultureInfo.InvariantCulture);
                case "doubleValue":
                    return (double?)entry.Value;
                case "timestampValue":
                    // Timestamps become UTC DateTime values, so reading one as object gives a
                    // DateTime here rather than the library's Timestamp.
                    return DateTimeOffset.Parse((string)entry.Value, CultureInfo.InvariantCulture).UtcDateTime;
                case "mapValue":
                    return ToMap(entry.Value["fields"] as JObject);
                case "arrayValue":
                    return ((entry.Value["values"] as JArray) ?? new JArray()).Select(v => ToValue(v as JObject)).ToList();
                // Geo points, and any other kind not listed, read as null here; the library gives
                // a GeoPoint for a geoPointValue.
                default:
                    return null;
            }
        }
    }
}
