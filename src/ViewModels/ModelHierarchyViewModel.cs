/*
 * Data shapes for a model hierarchy: a view model wraps a typed payload holding a list of objects,
 * each with an id and name.
 */
namespace LAYER.ViewModels
{
    public class ModelHierarchyViewModel
    {

        public ModelHierarchyData data { get; set; }

    }

    public class ModelHierarchyData {

        public string type { get; set; }

        public List<Object> objects { get; set; }
    }

    public class Object {
        public int objectid { get; set; }   

        /// <summary>
        /// Children are of the same type, so the tree can nest to any depth.
        /// </summary>
        public List<Object> objects { get; set; }

        public string name { get; set; }

        public Object(int objectid, List<Object> objects, string name) {
            this.objectid = objectid;
            this.objects = objects;
            this.name = name;
        }
    }
}
