/*
 * Holds a file's name, path and linked flag, fixed at construction. IsExist checks the disk on
 * each call, so its answer can change between calls.
 */
namespace LAYER.DataContracts.Revit
{
    public class LocalFile
    {
        public LocalFile(string name, string path, bool isLinked)
        {
            Name = name;
            Path = path;
            IsLinked = isLinked;
        }

        public string Name { get; private set; }

        public string Path { get; private set; }

        public bool IsLinked { get; private set; }

        public bool IsExist()
        {
            return System.IO.File.Exists(Path);
        }
    }
}
