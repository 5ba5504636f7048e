// Stand-in for the Revit API (RevitAPI.dll): elements of the JSON model. Each element is one entry of
// the model's "elements" list; its "class" names the class below that stands for it.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Mechanical;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public enum ElementOnPhaseStatus
    {
        None,
        Past,
        Existing,
        Demolished,
        New,
        Temporary,
        Future
    }

    public class Element
    {
        private List<Parameter> _parameters;

        internal Element(Document document, JObject data)
        {
            Document = document;
            Data = data;
        }

        internal JObject Data { get; }

        public Document Document { get; }

        public ElementId Id => new ElementId((long)Data["id"]);

        /// <summary>
        /// The entry's "uniqueId", else the model's episode GUID and the id in hex.
        /// </summary>
        public string UniqueId => (string)Data["uniqueId"] ?? $"{Document.Episode}-{Id.Value:x8}";

        public string Name
        {
            get => (string)Data["name"] ?? string.Empty;
            set
            {
                Document.Modify(this);
                Data["name"] = value;
            }
        }

        public Category Category => Data["category"] == null ? null : Document.GetCategory((long)Data["category"]);

        public ElementId CreatedPhaseId => IdOf("createdPhase");

        public ElementId DemolishedPhaseId => IdOf("demolishedPhase");

        public DesignOption DesignOption => Document.GetElement(IdOf("designOption")) as DesignOption;

        public WorksetId WorksetId => new WorksetId((int?)Data["workset"] ?? -1);

        internal ElementId LevelId => IdOf("level");

        public bool ViewSpecific => Data["ownerView"] != null;

        public ElementId OwnerViewId => IdOf("ownerView");

        public ElementId GetTypeId()
        {
            return IdOf("type");
        }

        public IList<Parameter> GetOrderedParameters()
        {
            if (_parameters == null)
            {
                var entries = Data["parameters"] as JArray ?? new JArray();
                _parameters = entries.Cast<JObject>().Select(p => new Parameter(this, p)).ToList();
            }
            return _parameters;
        }

        public Parameter LookupParameter(string name)
        {
            return GetOrderedParameters().FirstOrDefault(p => p.Definition.Name == name);
        }

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            return GetOrderedParameters().FirstOrDefault(p => p.Id.Value == (long)parameterId);
        }

        /// <summary>
        /// Compares the phase with the element's created and demolished phases in the document's
        /// phase order. An element without a created phase has status None.
        /// </summary>
        public ElementOnPhaseStatus GetPhaseStatus(ElementId phaseId)
        {
            var phases = Document.Phases.Select(p => p.Id).ToList();
            var created = phases.IndexOf(CreatedPhaseId);
            if (created < 0)
            {
                return ElementOnPhaseStatus.None;
            }
            var phase = phases.IndexOf(phaseId);
            var demolished = phases.IndexOf(DemolishedPhaseId);
            if (demolished < 0)
            {
                demolished = int.MaxValue;
            }
            if (created > phase)
            {
                return ElementOnPhaseStatus.Future;
            }
            if (demolished < phase)
            {
                return ElementOnPhaseStatus.Past;
            }
            if (created == phase)
            {
                return demolished == phase ? ElementOnPhaseStatus.Temporary : ElementOnPhaseStatus.New;
            }
            return demolished == phase ? ElementOnPhaseStatus.Demolished : ElementOnPhaseStatus.Existing;
        }

        /// <summary>
        /// The elements hosted by this one that pass the filter.
        /// </summary>
        public IList<ElementId> GetDependentElements(ElementFilter filter)
        {
            // Only the entry's "host" link counts as dependence here, unlike Revit, which also
            // reports other dependent elements such as tags and dimensions.
            return Document.Elements
                .Where(e => e.IdOf("host") == Id && (filter == null || filter.Passes(e)))
                .Select(e => e.Id)
                .ToList();
        }

        /// <summary>
        /// The model keeps no geometry: every placed element with a category has a box.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            // The view argument is ignored here, unlike Revit, which gives the element's box in
            // that view, or its model box when the view is null.
            return Category != null && !(this is ElementType) ? new BoundingBoxXYZ() : null;
        }

        /// <summary>
        /// The element's entity of the schema; not valid when it has none.
        /// </summary>
        public Entity GetEntity(Schema schema)
        {
            var entry = (Data["entities"] as JArray)?.Cast<JObject>().FirstOrDefault(e => (Guid)e["schema"] == schema.GUID);
            return entry == null ? new Entity() : Entity.Read(schema, (JObject)entry["values"]);
        }

        public void SetEntity(Entity entity)
        {
            Document.Modify(this);
            Document.AddSchema(entity.Schema);
            var entities = Data["entities"] as JArray;
            if (entities == null)
            {
                Data["entities"] = entities = new JArray();
            }
            entities.Cast<JObject>().FirstOrDefault(e => (Guid)e["schema"] == entity.Schema.GUID)?.Remove();
            entities.Add(new JObject { ["schema"] = entity.Schema.GUID.ToString(), ["values"] = entity.Write() });
        }

        internal ElementId IdOf(string key)
        {
            return Data[key] == null ? ElementId.InvalidElementId : new ElementId((long)Data[key]);
        }

        internal static Element Create(Document document, JObject data)
        {
            switch ((string)data["class"])
            {
                case "ElementType": return new ElementType(document, data);
                case "Family": return new Family(document, data);
                case "FamilySymbol": return new FamilySymbol(document, data);
                case "FamilyInstance": return new FamilyInstance(document, data);
                case "AnnotationSymbol": return new AnnotationSymbol(document, data);
                case "WallType": return new WallType(document, data);
                case "Wall": return new Wall(document, data);
                case "Level": return new Level(document, data);
                case "Phase": return new Phase(document, data);
                case "View": return new View(document, data);
                case "DesignOption": return new DesignOption(document, data);
                case "ProjectInfo": return new ProjectInfo(document, data);
                case "Room": return new Room(document, data);
                case "Space": return new Space(document, data);
                case "RevitLinkType": return new RevitLinkType(document, data);
                case "RevitLinkInstance": return new RevitLinkInstance(document, data);
                case "DataStorage": return new DataStorage(document, data);
                default: return new Element(document, data);
            }
        }
    }

    public class ElementType : Element
    {
        internal ElementType(Document document, JObject data) : base(document, data)
        {
        }

        /// <summary>
        /// The entry's "familyName" (system families such as walls).
        /// </summary>
        public virtual string FamilyName => (string)Data["familyName"] ?? string.Empty;
    }

    public class Family : Element
    {
        internal Family(Document document, JObject data) : base(document, data)
        {
        }
    }

    public class FamilySymbol : ElementType
    {
        internal FamilySymbol(Document document, JObject data) : base(document, data)
        {
        }

        public Family Family => Document.GetElement(IdOf("family")) as Family;

        public override string FamilyName => Family?.Name ?? string.Empty;
    }

    public class FamilyInstance : Element
    {
        internal FamilyInstance(Document document, JObject data) : base(document, data)
        {
        }

        public FamilySymbol Symbol => Document.GetElement(GetTypeId()) as FamilySymbol;

        public Element Host => Document.GetElement(IdOf("host"));

        public bool Invisible => (bool?)Data["invisible"] ?? false;

        public Room get_FromRoom(Phase phase)
        {
            return SpatialIn<Room>("fromRoom", phase);
        }

        public Room get_ToRoom(Phase phase)
        {
            return SpatialIn<Room>("toRoom", phase);
        }

        public Room get_Room(Phase phase)
        {
            return SpatialIn<Room>("room", phase);
        }

        public Space get_Space(Phase phase)
        {
            return SpatialIn<Space>("space", phase);
        }

        /// <summary>
        /// The room or space named by the entry, when it stands in the given phase.
        /// </summary>
        private T SpatialIn<T>(string key, Phase phase) where T : SpatialElement
        {
            // The room or space is read from the stored id, unlike Revit, which works it out from
            // the instance's location in the given phase.
            var spatial = Document.GetElement(IdOf(key)) as T;
            return spatial != null && spatial.get_Parameter(BuiltInParameter.ROOM_PHASE)?.AsElementId() == phase.Id ? spatial : null;
        }
    }

    public class AnnotationSymbol : FamilyInstance
    {
        internal AnnotationSymbol(Document document, JObject data) : base(document, data)
        {
        }
    }

    public enum WallKind
    {
        Unknown = -1,
        Basic,
        Curtain,
        Stacked
    }

    public class WallType : ElementType
    {
        internal WallType(Document document, JObject data) : base(document, data)
        {
        }

        public WallKind Kind => Data["kind"] == null ? WallKind.Basic : (WallKind)Enum.Parse(typeof(WallKind), (string)Data["kind"]);
    }

    public class CurtainGrid
    {
        internal CurtainGrid()
        {
        }
    }

    public class Wall : Element
    {
        internal Wall(Document document, JObject data) : base(document, data)
        {
        }

        /// <summary>
        /// Curtain walls have a grid; other walls none.
        /// </summary>
        public CurtainGrid CurtainGrid => (Document.GetElement(GetTypeId()) as WallType)?.Kind == WallKind.Curtain ? new CurtainGrid() : null;
    }

    public class Level : Element
    {
        internal Level(Document document, JObject data) : base(document, data)
        {
        }

        public double Elevation => LookupParameter("Elevation")?.AsDouble() ?? 0;

        /// <summary>
        /// Same value as Elevation here, unlike Revit, where Elevation is measured from the level's
        /// elevation base and ProjectElevation from the project origin, so the two can differ.
        /// </summary>
        public double ProjectElevation => Elevation;
    }

    public class Phase : Element
    {
        internal Phase(Document document, JObject data) : base(document, data)
        {
        }
    }

    public class View : Element
    {
        internal View(Document document, JObject data) : base(document, data)
        {
        }
    }

    public class DesignOption : Element
    {
        internal DesignOption(Document document, JObject data) : base(document, data)
        {
        }
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo(Document document, JObject data) : base(document, data)
        {
        }
    }

    public class SpatialElement : Element
    {
        internal SpatialElement(Document document, JObject data) : base(document, data)
        {
        }
    }

    public class RevitLinkType : ElementType
    {
        private Document _linkDocument;

        internal RevitLinkType(Document document, JObject data) : base(document, data)
        {
        }

        /// <summary>
        /// The linked model, read once from the entry's "path" (beside the host model); null when
        /// the file is missing.
        /// </summary>
        internal Document LinkDocument
        {
            get
            {
                if (_linkDocument == null)
                {
                    var path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Document.PathName), (string)Data["path"]);
                    if (System.IO.File.Exists(path))
                    {
                        _linkDocument = new Document(Document.Application, path, true);
                    }
                }
                return _linkDocument;
            }
        }
    }

    public class RevitLinkInstance : Element
    {
        internal RevitLinkInstance(Document document, JObject data) : base(document, data)
        {
        }

        public Document GetLinkDocument()
        {
            return (Document.GetElement(GetTypeId()) as RevitLinkType)?.LinkDocument;
        }
    }

    public class DataStorage : Element
    {
        internal DataStorage(Document document, JObject data) : base(document, data)
        {
        }

        public static DataStorage Create(Document document)
        {
            return (DataStorage)document.Add(new JObject { ["class"] = "DataStorage" });
        }
    }

    public class BoundingBoxXYZ
    {
    }

    /// <summary>
    /// The model keeps no geometry, so a point holds nothing.
    /// </summary>
    public class XYZ
    {
        public XYZ(double x, double y, double z)
        {
        }
    }

    public enum SpatialElementBoundaryLocation
    {
        Finish,
        Center,
        CoreBoundary,
        CoreCenter
    }

    public class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; }
    }

    public class BoundarySegment
    {
    }
}
