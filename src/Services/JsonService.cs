/*
 * Serializes an object to JSON with null-valued properties left out, writes it to a ".layer"
 * folder under the current user's profile directory, and returns the full path of the written
 * file.
 */
using System.IO;
using Newtonsoft.Json;

namespace LAYER.Services
{
    public class JsonService
    {
        public static string WriteToFile(object viewModel, string fileName)
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
            };

            string json = JsonConvert.SerializeObject(viewModel, settings);

            var userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // The folder is created on first use, so callers need not prepare it.
            var folderPath = Path.Combine(userProfilePath, ".layer");

            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            var path = Path.Combine(folderPath, fileName);

            // An existing file of the same name is overwritten.
            File.WriteAllText(path, json);

            return path;
        }
    }
}
