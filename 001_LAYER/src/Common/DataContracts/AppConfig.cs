/*
 * Holds an app's name, its add-in versions, whether the add-in needs an update and where to
 * download it.
 */
namespace Layer.Common.DataContracts
{
    public class AppConfig
    {
        public string AppName { get; set; }
        public AppVersion[] AddinVersions { get; set; }

        public bool AddinRequiresUpdate { get; set; }

        public string AddinDownloadUrl { get; set; }
    }
}
