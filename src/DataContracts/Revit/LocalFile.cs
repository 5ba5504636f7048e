/*
 * Describes a file by name, path and linked flag, all fixed by the constructor. IsExist checks the
 * file system on every call, so its result can change between calls.
 */
using System.IO;

namespace LAYER.DataContracts.Revit
{
    public class LocalFile
    {
        public LocalFile(string name, string path, bool isLinked)
        {
            this.Name = name;
            this.Path = path;
            this.IsLinked = isLinked;
        }

        public string Name { get; private set; }
        public string Path { get; private set; }
        public bool IsLinked { get; private set; }

        public bool IsExist()
        {
            return File.Exists(this.Path);
        }
    }
}
