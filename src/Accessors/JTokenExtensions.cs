/*
 * Reads typed values out of JSON documents in which each field under "fields" is an object holding
 * one value-kind key, such as "stringValue" or "mapValue". GetFieldValue unwraps a single scalar.
 * GetFieldValues walks either an "arrayValue" list or the entries of a "mapValue" and builds a
 * list of T, choosing a Build helper by comparing T against known model types. The helpers create
 * the instance and fill each property through GetFieldValue, passing the nested map node as the
 * document, so nested maps are parsed recursively. No state is kept between calls.
 */
namespace LAYER.Accessors
{
    #region References

    using Layer.Common.DataContracts;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    #endregion References

    public static class JTokenExtensions
    {
        #region Public Extensions Methods

        /// <summary>
        /// Get Field Type from QueryResult
        /// </summary>
        /// <typeparam name="T">Type of Field Value</typeparam>
        /// <param name="document">Query Result Model</param>
        /// <param name="fieldName">Name of the field</param>
        /// <returns>Value of Field typed</returns>
        public static T GetFieldValue<T>(this JToken document, string fieldName)
        {
            // A missing "fields" object or a missing field name both leave value null here.
            var value = document["fields"]?[fieldName];

            // For a value type T such as bool, an absent field returns false, so it cannot be told
            // apart from a stored false.
            if (value == null)
            {
                return default;
            }

            // Kinds are tested in a fixed order and the first one present wins; Value<T> converts
            // that JSON value to T.
            if (value["stringValue"] != null)
            {
                return value["stringValue"].Value<T>();
            }

            if (value["integerValue"] != null)
            {
                return value["integerValue"].Value<T>();
            }

            if (value["booleanValue"] != null)
            {
                return value["booleanValue"].Value<T>();
            }

            if (value["timestampValue"] != null)
            {
                return value["timestampValue"].Value<T>();
            }

            if (value["geoPointValue"] != null)
            {
                return value["geoPointValue"].Value<T>();
            }

            if (value["referenceValue"] != null)
            {
                return value["referenceValue"].Value<T>();
            }

            if (value["mapValue"] != null)
            {
                return value["mapValue"].Value<T>();
            }

            if (value["bytesValue"] != null)
            {
                return value["bytesValue"].Value<T>();
            }

            if (value["nullValue"] != null)
            {
                return value["nullValue"].Value<T>();
            }

            // A field with none of the listed kinds, for example an "arrayValue", also ends here;
            // lists are read through GetFieldValues instead.
            return default;
        }

        /// <summary>
        /// Get Fields From Querry result
        /// </summary>
        /// <typeparam name="T">Class of the object</typeparam>
        /// <param name="document">Model</param>
        /// <param name="fieldName">name of the field</param>
        /// <returns>IEnumerable of the result</returns>
        public static IEnumerable<T> GetFieldValues<T>(this JToken document, string fieldName)
        {
            // Unlike GetFieldValue, an absent field gives null rather than a default or an empty
            // list.
            var value = document["fields"]?[fieldName];

            if (value == null)
            {
                return null;
            }

            if (value["arrayValue"] != null)
            {
                var arrayValues = value["arrayValue"]["values"];

                // An "arrayValue" without "values" falls through to the map check and then to
                // null.
                if (arrayValues != null)
                {
                    var list = new List<T>();

                    // Each element is tested separately for a string and for a map, and elements
                    // of any other kind are skipped without error.
                    foreach (var item in arrayValues)
                    {
                        if (item["stringValue"] != null)
                        {
                            list.Add(item.Value<T>("stringValue"));
                        }

                        if (item["mapValue"] != null)
                        {

                            // Map elements are kept only when T is Filter or AppVersion; for any
                            // other T they are dropped.
                            if (typeof(T) == typeof(Filter))
                            {
                                list.Add(BuildFilterModel<T>(item["mapValue"]));
                            }

                            if (typeof(T) == typeof(AppVersion))
                            {
                                list.Add(BuildAppVersion<T>(item["mapValue"]));
                            }
                        }
                    }

                    return list;
                }
            }

            // In the map case each key under mapValue.fields is one entry, and the key text is
            // used only when building a UnitInfo.
            if (value["mapValue"] != null)
            {
                var mapValues = value["mapValue"]["fields"];

                if (mapValues != null)
                {
                    var list = new List<T>();

                    // The cast requires "fields" to be a JSON object, and entries come out in the
                    // object's key order.
                    foreach (var item in (JObject)mapValues)
                    {
                        if (item.Value["mapValue"] != null)
                        {
                            if (typeof(T) == typeof(RevitModel))
                            {
                                list.Add(BuildRevitModel<T>(item.Value["mapValue"]));
                            }

                            if (typeof(T) == typeof(Filter))
                            {
                                list.Add(BuildFilterModel<T>(item.Value["mapValue"]));
                            }

                            if (typeof(T) == typeof(AppVersion))
                            {
                                list.Add(BuildAppVersion<T>(item.Value["mapValue"]));
                            }

                            if (typeof(T) == typeof(UnitInfo))
                            {
                                // The entry key becomes the unit's Name, so a key "length" yields
                                // a UnitInfo whose Name is "length".
                                list.Add(BuildUnitInfo<T>(item.Key, item.Value["mapValue"]));
                            }
                        }
                    }

                    // The list may be empty when no entry held a map or T matched none of the
                    // supported types.
                    return list;
                }
            }

            return null;
        }

        #endregion Public Extensions Methods

        #region Internal Methods

        internal static T BuildRevitModel<T>(JToken mapValue)
        {
            if (typeof(T) != typeof(RevitModel))
            {
                throw new ArgumentException($"The type {typeof(T)} is not supported by this function. Only {typeof(RevitModel)} is supported.");
            }

            // Activator.CreateInstance needs a public parameterless constructor. Units are read
            // from the nested "units" map through GetFieldValues<UnitInfo>, and a missing "units"
            // field leaves Units null because of the ?. before ToArray.
            var revitModel = Activator.CreateInstance(typeof(T));

            (revitModel as RevitModel).Id = GetFieldValue<string>(mapValue, "id");
            (revitModel as RevitModel).ForceSync = GetFieldValue<bool>(mapValue, "forceSync");
            (revitModel as RevitModel).Name = GetFieldValue<string>(mapValue, "name");
            (revitModel as RevitModel).UnitType = GetFieldValue<string>(mapValue, "unitType");

            (revitModel as RevitModel).Units = GetFieldValues<UnitInfo>(mapValue, "units")?.ToArray();

            return (T)revitModel;
        }

        /// <summary>
        /// There is no type guard here; within this class it is called only after T has been
        /// checked to be Filter.
        /// </summary>
        internal static T BuildFilterModel<T>(JToken mapValue)
        {
            var filterModel = Activator.CreateInstance(typeof(T));

            (filterModel as Filter).Id = GetFieldValue<string>(mapValue, "id");
            (filterModel as Filter).Name = GetFieldValue<string>(mapValue, "name");
            (filterModel as Filter).Checked = GetFieldValue<bool>(mapValue, "checked");

            return (T)filterModel;
        }

        /// <summary>
        /// Within this class it is called only when T is AppVersion. The "version" field must hold
        /// text in Version format, so "2.1.0" gives Major 2, Minor 1 and Build 0.
        /// </summary>
        internal static T BuildAppVersion<T>(JToken mapValue)
        {
            var appversion = Activator.CreateInstance(typeof(T));

            (appversion as AppVersion).Version = new Version(GetFieldValue<string>(mapValue, "version"));
            (appversion as AppVersion).Required = GetFieldValue<bool>(mapValue, "required");

            return (T)appversion;
        }

        /// <summary>
        /// unitName is the map key supplied by GetFieldValues, not a value read from mapValue.
        /// </summary>
        internal static T BuildUnitInfo<T>(string unitName, JToken mapValue)
        {
            if (typeof(T) != typeof(UnitInfo))
            {
                throw new ArgumentException($"The type {typeof(T)} is not supported by this function. Only {typeof(RevitModel)} is supported.");
            }

            // Every unit property, including rounding and accuracy, is read as a string.
            var unitModel = Activator.CreateInstance(typeof(T));

            (unitModel as UnitInfo).Name = unitName;
            (unitModel as UnitInfo).Unit = GetFieldValue<string>(mapValue, "unitName");
            (unitModel as UnitInfo).Symbol = GetFieldValue<string>(mapValue, "unitSymbol");
            (unitModel as UnitInfo).Rounding = GetFieldValue<string>(mapValue, "rounding");
            (unitModel as UnitInfo).Accuracy = GetFieldValue<string>(mapValue, "accuracy");

            return (T)unitModel;
        }

        #endregion Internal Methods
    }
}
