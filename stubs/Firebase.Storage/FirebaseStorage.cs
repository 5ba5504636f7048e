// Stand-in for the Firebase storage client library (Firebase.Storage, with the project's own FirebaseCustomMetaData): multipart uploads with metadata to the host in FIREBASE_STORAGE_EMULATOR_HOST (else the hosted service).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Firebase.Storage
{
    public class FirebaseStorageOptions
    {
        public Func<Task<string>> AuthTokenAsyncFactory { get; set; }

        public bool ThrowOnCancel { get; set; }

        public FirebaseCustomMetaData CustomMetaData { get; set; }

        public TimeSpan HttpClientTimeout { get; set; }
    }

    /// <summary>
    /// Custom metadata sent with every upload.
    /// </summary>
    public class FirebaseCustomMetaData
    {
        public bool IsForgeModel { get; set; }

        public Guid UploadGroupId { get; set; }
    }

    public class FirebaseStorage
    {
        public FirebaseStorage(string bucket, FirebaseStorageOptions options)
        {
            Bucket = bucket;
            Options = options;
        }

        internal string Bucket { get; }

        internal FirebaseStorageOptions Options { get; }

        public FirebaseStorageReference Child(string childRoot)
        {
            return new FirebaseStorageReference(this, childRoot);
        }
    }

    public class FirebaseStorageProgress
    {
        public FirebaseStorageProgress(long position, long length)
        {
            Percentage = length > 0 ? (int)(position * 100 / length) : 100;
        }

        public int Percentage { get; }
    }
}
