// Stand-in for the Revit API (RevitAPI.dll): categories, as listed in the JSON model's "categories" entry.
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        OST_Walls = -2000011,
        OST_Doors = -2000023,
        OST_RoomSeparationLines = -2000066,
        OST_IOSModelGroups = -2000095,
        OST_Rooms = -2000160,
        OST_CurtainWallPanels = -2000170,
        OST_CurtainWallMullions = -2000171,
        OST_Fascia = -2000710,
        OST_Topography = -2001340
    }

    public enum CategoryType
    {
        Invalid,
        Model,
        Annotation,
        Internal,
        AnalyticalModel
    }

    public class Category
    {
        private readonly JObject _data;

        internal Category(JObject data)
        {
            _data = data;
        }

        public ElementId Id => new ElementId((long)_data["id"]);

        public string Name => (string)_data["name"];

        /// <summary>
        /// Model unless the entry says otherwise.
        /// </summary>
        public CategoryType CategoryType => _data["type"] == null ? CategoryType.Model : (CategoryType)System.Enum.Parse(typeof(CategoryType), (string)_data["type"]);

        /// <summary>
        /// Null when the document has no such category.
        /// </summary>
        public static Category GetCategory(Document document, BuiltInCategory categoryId)
        {
            return document.GetCategory((long)categoryId);
        }

        public static Category GetCategory(Document document, ElementId categoryId)
        {
            return document.GetCategory(categoryId.Value);
        }
    }
}
