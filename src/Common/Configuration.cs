/*
 * Gathers fixed app constants, derived endpoint strings for Firestore, cloud functions and the web
 * app, and brand colors. When the FIRESTORE_EMULATOR_HOST environment variable is set, the REST
 * and cloud-function bases switch to plain http on that host; otherwise the hosted endpoints are
 * used. These properties read the environment again on each access.
 */
using Autodesk.Revit.UI;
using System;
using System.Drawing;

namespace LAYER.Common
{
    public static class Configuration
    {
        // For intercom behaviour see: https://docs.intercom.com/install-on-your-product-or-site/install-javascript/set-up-identity-verification-for-web#identity-verification
        public const string IntercomKey = "YOUR_INTERCOM_KEY";

        // For firestore JS see: https://firebase.google.com/docs/projects/api-keys?authuser=0
        public const string FirebaseApiKey = "YOUR_FIREBASE_API_KEY";

        public const string FirebaseSiteUrl = "https://webapp.example/";

        public const string FirebaseProjectId = "your-firebase-project-id";

        public const string AppName = "Layer";

        public const string DotNetBrowserKey = "YOUR_DOTNETBROWSER_LICENSE_KEY";

        public const string DockablePanelId = "{87A9D47F-BA0B-4A8C-8CA0-4B605958A5CC}";

        // Set (host:port) when a local Firebase emulator stands in for the hosted services.
        private static string FirestoreEmulatorHost { get { return Environment.GetEnvironmentVariable("FIRESTORE_EMULATOR_HOST"); } }

        public static string FirebaseApiBaseUrl { get { return string.IsNullOrEmpty(FirestoreEmulatorHost) ? "https://firestore.googleapis.com/v1/" : "http://" + FirestoreEmulatorHost + "/v1/"; } }

        public static Color LayerPrimaryColor { get { return Color.FromArgb(87, 81, 227); } }
        public static Color LayerBgPrimaryColor { get { return Color.FromArgb(217, 216, 255); } }

        public static Color LayerPrimaryColorDarker { get { return Color.FromArgb(49, 59, 142); } }


        /// <summary>
        /// Document root built from the project id constant, in the form Firestore REST paths use.
        /// </summary>
        public static string FirestoreRootPath { get { return "projects/" + FirebaseProjectId + "/databases/(default)/documents"; } }

        public static string FirestoreCloudFunctions { get { return string.IsNullOrEmpty(FirestoreEmulatorHost) ? "https://us-central1-" + FirebaseProjectId + ".cloudfunctions.net/" : "http://" + FirestoreEmulatorHost + "/" + FirebaseProjectId + "/us-central1/"; } }

        //Gets env variable named after the app
        public static string AppInstallPath { get { return Environment.GetEnvironmentVariable(AppName); } }

        /// <summary>
        /// FirebaseSiteUrl ends in a slash, so "project/" and the id are appended with no extra
        /// separator.
        /// </summary>
        public static string GetLayerProjectPath(string projectId)
        {
            return FirebaseSiteUrl + "project/" + projectId;
        }

        public static string GetLayerDashboardPath => FirebaseSiteUrl;
    }
}
