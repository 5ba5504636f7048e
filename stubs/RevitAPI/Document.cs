// Stand-in for the Revit API (RevitAPI.dll): a document is one JSON model file. It is read when
// opened, changed only inside a transaction and written back by Save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        private const string Header = "// Stand-in for a Revit model file: JSON read and written by the Revit API stand-in.";

        private JObject _root;
        private List<Element> _elements;
        private Dictionary<long, Element> _byId;
        private Dictionary<long, Category> _categories;
        private Units _units;
        private JObject _snapshot;
        private List<ElementId> _added;
        private List<ElementId> _modified;
        private List<ElementId> _deleted;

        internal Document(Application application, string path, bool isLinked)
        {
            Application = application;
            PathName = Path.GetFullPath(path);
            IsLinked = isLinked;
            Load(JObject.Parse(File.ReadAllText(PathName)));
        }

        public Application Application { get; }

        public string PathName { get; }

        public string Title => Path.GetFileNameWithoutExtension(PathName);

        public bool IsLinked { get; }

        /// <summary>
        /// A model with worksets is workshared; it is its own central model.
        /// </summary>
        public bool IsWorkshared => WorksetEntries.Any();

        public View ActiveView { get; internal set; }

        public DisplayUnit DisplayUnitSystem => _root["displayUnitSystem"] == null ? DisplayUnit.METRIC : (DisplayUnit)Enum.Parse(typeof(DisplayUnit), (string)_root["displayUnitSystem"]);

        public ProjectInfo ProjectInformation => _elements.OfType<ProjectInfo>().FirstOrDefault();

        public IList<Phase> Phases => _elements.OfType<Phase>().ToList();

        internal string Episode => (string)_root["episode"];

        internal IEnumerable<Element> Elements => _elements;

        internal IEnumerable<JObject> WorksetEntries => (_root["worksets"] as JArray ?? new JArray()).Cast<JObject>();

        public Units GetUnits()
        {
            return _units;
        }

        public Element GetElement(ElementId id)
        {
            return id != null && _byId.TryGetValue(id.Value, out var element) ? element : null;
        }

        public Element GetElement(string uniqueId)
        {
            return _elements.FirstOrDefault(e => e.UniqueId == uniqueId);
        }

        public ModelPath GetWorksharingCentralModelPath()
        {
            return IsWorkshared ? new ModelPath(PathName) : null;
        }

        /// <summary>
        /// Deletes the element and the elements it hosts; returns their ids.
        /// </summary>
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            RequireTransaction();
            var element = GetElement(elementId);
            var deleted = new List<ElementId>();
            if (element == null)
            {
                return deleted;
            }
            foreach (var dependent in element.GetDependentElements(null))
            {
                deleted.AddRange(Delete(dependent));
            }
            element.Data.Remove();
            _elements.Remove(element);
            _byId.Remove(elementId.Value);
            if (!_added.Remove(elementId))
            {
                _deleted.Add(elementId);
            }
            _modified.Remove(elementId);
            deleted.Add(elementId);
            return deleted;
        }

        /// <summary>
        /// Writes the model back to its file.
        /// </summary>
        public void Save()
        {
            // Writes even while a transaction is open, uncommitted changes included, unlike Revit,
            // which refuses to save a document that has an open transaction.
            var text = new StringBuilder(Header).Append('\n');
            Write(text, _root, string.Empty);
            File.WriteAllText(PathName, text.Append('\n').ToString());
        }

        public bool Close(bool saveModified)
        {
            // Returns true in every case here, unlike Revit, which returns false when closing
            // fails or is cancelled and does not allow the active document to be closed.
            if (saveModified)
            {
                Save();
            }
            Application.Close(this);
            return true;
        }

        internal Category GetCategory(long id)
        {
            return _categories.TryGetValue(id, out var category) ? category : null;
        }

        /// <summary>
        /// Adds an element entry with a new id and unique id.
        /// </summary>
        internal Element Add(JObject data)
        {
            RequireTransaction();
            var id = _byId.Keys.DefaultIfEmpty(0).Max() + 1;
            data.AddFirst(new JProperty("uniqueId", $"{Guid.NewGuid()}-{id:x8}"));
            data.AddFirst(new JProperty("id", id));
            ((JArray)_root["elements"]).Add(data);
            var element = Element.Create(this, data);
            _elements.Add(element);
            _byId[id] = element;
            _added.Add(element.Id);
            return element;
        }

        internal void Modify(Element element)
        {
            RequireTransaction();
            if (!_added.Contains(element.Id) && !_modified.Contains(element.Id))
            {
                _modified.Add(element.Id);
            }
        }

        internal void AddSchema(Schema schema)
        {
            var schemas = _root["schemas"] as JArray;
            if (schemas == null)
            {
                _root["schemas"] = schemas = new JArray();
            }
            if (!schemas.Any(s => (Guid)s["guid"] == schema.GUID))
            {
                schemas.Add(schema.Write());
            }
        }

        internal void StartTransaction()
        {
            if (_snapshot != null)
            {
                throw new InvalidOperationException("The document already has an open transaction.");
            }
            _snapshot = (JObject)_root.DeepClone();
            _added = new List<ElementId>();
            _modified = new List<ElementId>();
            _deleted = new List<ElementId>();
        }

        internal void CommitTransaction()
        {
            var args = new DocumentChangedEventArgs(this, _added, _modified, _deleted);
            _snapshot = null;
            _added = _modified = _deleted = null;
            Application.RaiseDocumentChanged(args);
        }

        internal void RollBackTransaction()
        {
            Load(_snapshot);
            _snapshot = null;
            _added = _modified = _deleted = null;
        }

        private void RequireTransaction()
        {
            if (_snapshot == null)
            {
                throw new InvalidOperationException("The document can be changed only inside an open transaction.");
            }
        }

        private void Load(JObject root)
        {
            _root = root;
            _units = new Units(root["units"] as JObject);
            _categories = (root["categories"] as JArray ?? new JArray()).Cast<JObject>().ToDictionary(c => (long)c["id"], c => new Category(c));
            _elements = ((JArray)root["elements"]).Cast<JObject>().Select(e => Element.Create(this, e)).ToList();
            _byId = _elements.ToDictionary(e => e.Id.Value);
            foreach (JObject schema in root["schemas"] as JArray ?? new JArray())
            {
                Schema.Read(schema);
            }
        }

        /// <summary>
        /// Writes JSON with every list of objects one object a line, as the model files are kept.
        /// </summary>
        private static void Write(StringBuilder text, JToken token, string indent)
        {
            if (token is JObject obj)
            {
                var top = token.Parent == null;
                text.Append('{');
                var first = true;
                foreach (var property in obj.Properties())
                {
                    text.Append(first ? string.Empty : ",").Append(top ? "\n  " : first ? string.Empty : " ");
                    text.Append(JsonConvert.ToString(property.Name)).Append(": ");
                    Write(text, property.Value, top ? "  " : indent);
                    first = false;
                }
                text.Append(top ? "\n}" : "}");
            }
            else if (token is JArray array && array.Any(item => item is JObject))
            {
                text.Append('[');
                for (var i = 0; i < array.Count; i++)
                {
                    text.Append(i == 0 ? string.Empty : ",").Append('\n').Append(indent).Append("  ");
                    Write(text, array[i], indent + "  ");
                }
                text.Append('\n').Append(indent).Append(']');
            }
            else if (token is JArray values)
            {
                text.Append('[').Append(string.Join(", ", values.Select(v => v.ToString(Formatting.None)))).Append(']');
            }
            else
            {
                text.Append(token.ToString(Formatting.None));
            }
        }
    }

    public class DocumentSet : IEnumerable<Document>
    {
        internal readonly List<Document> Items = new List<Document>();

        public bool IsEmpty => Items.Count == 0;

        public IEnumerator<Document> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ModelPath
    {
        internal ModelPath(string path)
        {
            Path = path;
        }

        internal string Path { get; }

        public bool Empty => string.IsNullOrEmpty(Path);

        public bool CloudPath => false;

        public bool ServerPath => false;
    }

    public static class ModelPathUtils
    {
        public static string ConvertModelPathToUserVisiblePath(ModelPath path)
        {
            return path.Path;
        }
    }
}
