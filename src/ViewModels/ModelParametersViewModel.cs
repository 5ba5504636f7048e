/*
 * Data shapes for model parameters: a view model wraps a typed payload holding a list of
 * collection entries, each pairing an object id, name and external id with their properties.
 */
namespace LAYER.ViewModels
{
    public class ModelParametersViewModel
    {
        public ModelParametersData data { get; set; }
    }

    public class Collection {
        public int objectid { get; set; }
        public string name { get; set; } 
        public string externalId { get; set; } 
        /// <summary>
        /// A two-level map whose inner dictionaries map string keys to string values.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> properties { get; set; }

        public Collection(int objectId, string name, string externalId, Dictionary<string, Dictionary<string, string>> properties)
        {
            // The camel-case constructor argument fills the lowercase objectid property.
            this.objectid = objectId;
            this.name = name;
            this.externalId = externalId;
            this.properties = properties;
        }
    }

    public class ModelParametersData
    {
        public string type { get; set; }

        public List<Collection> collection { get; set; }
    }
}
