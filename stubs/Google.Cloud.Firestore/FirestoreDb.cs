// Stand-in for Google.Cloud.Firestore's FirestoreDb: only the members the add-in calls; it speaks the Firestore REST API of the host in FIRESTORE_EMULATOR_HOST (else the hosted one).
using System;
using Google.Cloud.Firestore.V1;

namespace Google.Cloud.Firestore
{
    public class FirestoreDb
    {
        private FirestoreDb(string projectId, FirestoreClient client)
        {
            ProjectId = projectId;
            Client = client;
        }

        internal string ProjectId { get; }

        internal FirestoreClient Client { get; }

        /// <summary>
        /// Base of the documents URL, ending with a slash.
        /// </summary>
        internal string DocumentsUrl
        {
            get
            {
                var host = Environment.GetEnvironmentVariable("FIRESTORE_EMULATOR_HOST");
                var baseUrl = string.IsNullOrEmpty(host) ? "https://firestore.googleapis.com/v1/" : "http://" + host + "/v1/";
                return baseUrl + "projects/" + ProjectId + "/databases/(default)/documents/";
            }
        }

        public static FirestoreDb Create(string projectId, FirestoreClient client)
        {
            return new FirestoreDb(projectId, client);
        }

        public DocumentReference Document(string path)
        {
            return new DocumentReference(this, path.Trim('/'));
        }
    }
}
