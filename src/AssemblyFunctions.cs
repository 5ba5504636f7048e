/*
 * Turns Revit family instances, rooms and levels into DataContracts.Revit records whose Param
 * dictionaries map parameter names to display strings. CollectObjects gathers every element of one
 * category, converts each through ElementAssemble, keys the results by UniqueId and passes the map
 * to objectSend. RoomAssemble and LevelAssemble copy identity, floor, area and elevation fields.
 * All three assemblers fill Param from GetElementProperties, which reads instance and type
 * parameters and strips the characters $ . [ ] # / from their names. GetRoomLoops reads a room's
 * boundary loops at wall centrelines and builds one JtLoop per loop.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using LAYER.DataContracts.Revit;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Element = Autodesk.Revit.DB.Element;
using Level = Autodesk.Revit.DB.Level;
using Room = LAYER.DataContracts.Revit.Room;


namespace LAYER
{
    /// <summary>
    /// Holds no state, so its methods can be called in any order; each works only on its arguments
    /// and the document they reach.
    /// </summary>
    public static class AssemblyFunctions
    {

        public static void CollectObjects(Category cat, Document doc)
        {
            var coll = new FilteredElementCollector(doc);
            coll.OfCategoryId(cat.Id);

            Dictionary<string, DataContracts.Revit.Element> objects = new Dictionary<string, DataContracts.Revit.Element>();

            // ElementAssemble returns null for anything that is not a FamilyInstance, so only
            // family instances reach the map.
            foreach (Element e in coll)
            {
                if (e != null)
                {
                    DataContracts.Revit.Element obj = ElementAssemble(e, doc);
                    if(obj != null)
                    {
                        // Dictionary.Add throws if a key repeats, so this relies on UniqueId being
                        // distinct within one document.
                        objects.Add(e.UniqueId.ToString(), obj);
                    }
                }
            }

            objectSend(objects);
        }


        /// <summary>
        /// Id takes the UniqueId string and UID takes the ElementId. Floor gets entries only when
        /// the room has a level.
        /// </summary>
        public static Room RoomAssemble(Autodesk.Revit.DB.Architecture.Room room)
        {
            Dictionary<string, string> floor = new Dictionary<string, string>();
            Room _room = new DataContracts.Revit.Room();

            if (room.Name != null)
                _room.Name = room.Name;

            if (room.UniqueId != null)
                _room.Id = room.UniqueId.ToString();

            if (room.Number != null)
                _room.Number = room.Number;

            if (room.Id != null)
                _room.UID = room.Id.ToString();

            // The level's name and UniqueId are staged in a local map and then copied into
            // _room.Floor as "floorName" and "floorId".
            if (room.Level?.Id != null)
                floor.Add("floorName", room.Level.Name);

            if (room.Level?.Id != null)
                floor.Add("floorId", room.Level.UniqueId.ToString());

            if (room.Level?.Id != null)
                foreach (KeyValuePair<string, string> entry in floor)
                {
                    _room.Floor.Add(entry.Key, entry.Value);
                }


            // A room that reports zero area leaves Area at the contract's default.
            if (room.Area > 0.0)
                _room.Area = room.Area;

            Dictionary<string, string> param = GetElementProperties(room, true);
            if (param != null)
            {
                foreach (KeyValuePair<string, string> entry in param)
                {
                    _room.Param.Add(entry.Key, entry.Value);
                }
            }

            return _room;
        }

        /// <summary>
        /// RelativeElev comes from Elevation and AbsoluteElev from ProjectElevation, so the two
        /// differ whenever the level's elevation base differs from the project base point.
        /// </summary>
        public static DataContracts.Revit.Level LevelAssemble(Level level)
        {
            DataContracts.Revit.Level _level = new DataContracts.Revit.Level();

            _level.Id = level.UniqueId.ToString();
            _level.Name = level.Name;
            _level.RelativeElev = level.Elevation;
            _level.UID = level.Id.ToString();
            _level.AbsoluteElev = level.ProjectElevation;

            // GetElementProperties never returns null, so this loop needs no guard.
            Dictionary<string, string> param = GetElementProperties(level, true);
            foreach (KeyValuePair<string, string> entry in param)
            {
                _level.Param.Add(entry.Key, entry.Value);
            }

            return _level;
        }

        /// <summary>
        /// Only family instances are converted; any other element gives null.
        /// </summary>
        public static DataContracts.Revit.Element ElementAssemble(Element obj, Document doc)
        {
            DataContracts.Revit.Element element = new DataContracts.Revit.Element();
            FamilyInstance fi = obj as FamilyInstance;

            if (fi != null)
            {
                if (fi.Category.Name != null)
                    element.Category = fi.Category.Name.ToString();

                Autodesk.Revit.DB.Architecture.Room fromRoom = null;
                Autodesk.Revit.DB.Architecture.Room toRoom = null;
                // Each phase overwrites both variables, so the values kept are those of the last
                // phase in doc.Phases whose calls did not throw, even if they are null.
                foreach (Phase ph in doc.Phases)
                {
                    try
                    {
                        fromRoom = fi.get_FromRoom(ph);
                        toRoom = fi.get_ToRoom(ph);
                    }
                    catch (Exception)
                    {
                    }
                }

                if (fromRoom != null)
                {
                    element.FromRoom = fromRoom.Name;
                    element.FromRoomId = fromRoom.UniqueId.ToString();
                }
                else
                {
                    // With no room, the fields hold the text "null", not a null reference.
                    element.FromRoom = "null";
                    element.FromRoomId = "null";
                }
                if (toRoom != null)
                {
                    element.ToRoom = toRoom.Name;
                    element.ToRoomId = toRoom.UniqueId.ToString();
                }
                else
                {
                    element.ToRoom = "null";
                    element.ToRoomId = "null";
                }

                Dictionary<string, string> param = GetElementProperties(obj, true);
                if (param != null)
                {
                    foreach (KeyValuePair<string, string> entry in param)
                    {
                        element.Param.Add(entry.Key, entry.Value);
                    }
                }

                
                element.ProjectId = "test";

                return element;
            }
            return null;
        }

        /// <summary>
        /// The Center option measures boundaries at wall centrelines. Each inner list is one closed
        /// loop: the outer boundary and any islands.
        /// </summary>
        public static List<JtLoop> GetRoomLoops(Autodesk.Revit.DB.Architecture.Room room)
        {
            SpatialElementBoundaryOptions options = new SpatialElementBoundaryOptions();
            options.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Center;

            var boundarySegments = room.GetBoundarySegments(options);
            List<JtLoop> jtLoops = new List<JtLoop>();

            foreach (var segs in boundarySegments)
            {
                // Only the segment count is passed, and the segments themselves are not copied
                // into the JtLoop.
                JtLoop jtLoop = new JtLoop(segs.Count);
                jtLoops.Add(jtLoop);
            }
            return jtLoops;
        }

        public static async Task roomSend(Dictionary<string, Room> rooms)
        {
        }

        public static async Task objectSend(Dictionary<string, DataContracts.Revit.Element> objects)
        {
        }

        public static async Task levelSend(Dictionary<string, DataContracts.Revit.Level> levels)
        {

        }

        /// <summary>
        /// Retrieves all properties of an element.
        /// </summary>
        /// <param name="e">The element to extract parameters from.</param>
        /// <param name="includeType">Whether to include the type parameters.</param>
        /// <returns>A dictionary of property name to value.</returns>
        public static Dictionary<string, string> GetElementProperties(
          Autodesk.Revit.DB.Element e,
          bool includeType)
        {
            var paramList = e.GetOrderedParameters();
            // The parameter count is used only as an initial capacity. Skipped and merged names
            // leave the map smaller.
            var d = new Dictionary<string, string>(paramList.Count);

            string k, v;

            foreach (Parameter p in paramList)
            {
                k = p.Definition.Name;
                // When two parameters share a name, the first one in the ordered list is kept.
                if (!d.ContainsKey(k))
                {
                    // String parameters are read raw. Other storage types go through
                    // AsValueString, which gives the display text with units.
                    if (StorageType.String == p.StorageType)
                        v = p.AsString();
                    else
                        v = p.AsValueString();

                    // Fix to be Firestore compliant
                    if(!string.IsNullOrEmpty(v))
                    {
                        // For example, "Area/Volume" becomes "AreaVolume" and "Mark #2" becomes
                        // "Mark 2".
                        if (k.Contains("$") || k.Contains(".") || k.Contains("[") || k.Contains("]") || k.Contains("#") || k.Contains("/"))
                        {
                            k = k.Replace("$", "");
                            k = k.Replace(".", "");
                            k = k.Replace("[", "");
                            k = k.Replace("]", "");
                            k = k.Replace("#", "");
                            k = k.Replace("/", "");

                        }
                        // A cleaned key can equal an earlier one; the earlier value is kept.
                        if (!d.ContainsKey(k))
                            d.Add(k, v);
                    }
                    
                }
            }
            if (includeType)
            {
                // Elements without a type return InvalidElementId, and then only instance
                // parameters are returned.
                ElementId typeId = e.GetTypeId();
                if (ElementId.InvalidElementId != typeId)
                {
                    foreach (Parameter p in e.Document.GetElement(typeId).GetOrderedParameters())
                    {
                        // The "Type " prefix keeps type parameters apart from instance parameters
                        // with the same name. These keys are cleaned of the same characters.
                        k = "Type " + p.Definition.Name.Replace("$", "").Replace(".", "").Replace("[", "").Replace("]", "").Replace("#", "").Replace("/", "");
                        // For example, a type parameter "Width" becomes "Type Width". If two
                        // cleaned type names match, the first one is kept.
                        if (!d.ContainsKey(k))
                        {
                            if (StorageType.String == p.StorageType)
                                v = p.AsString();
                            else
                                v = p.AsValueString();

                            // As with instance parameters, empty type values are left out.
                            if (!string.IsNullOrEmpty(v))
                                d.Add(k, v);
                        }

                    }
                }
            }
            // The result may be empty but is never null.
            return d;
        }
    }
}
