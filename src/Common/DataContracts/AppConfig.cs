/*
 * Application configuration: the app name, the add-in versions each flagged as required, and an
 * update flag with a download URL.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Layer.Common.DataContracts
{
    public class AppConfig
    {
        public string AppName { get; set; }
        public AppVersion[] AddinVersions { get; set; }
        public bool AddinRequiresUpdate { get; set; }
        public string AddinDownloadUrl { get; set; }
    }

    public class AppVersion
    {
        public Version Version { get; set; }
        public bool Required { get; set; }
    }
}
