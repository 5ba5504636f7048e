// Stand-in for the Firebase storage client library (Firebase.Storage): an object path and its upload.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Storage
{
    public class FirebaseStorageReference
    {
        private readonly FirebaseStorage _storage;
        private readonly string _path;

        internal FirebaseStorageReference(FirebaseStorage storage, string path)
        {
            _storage = storage;
            _path = path;
        }

        public FirebaseStorageReference Child(string name)
        {
            return new FirebaseStorageReference(_storage, _path.TrimEnd('/') + "/" + name.Trim('/'));
        }

        public FirebaseStorageTask PutAsync(Stream stream, CancellationToken cancellationToken)
        {
            return new FirebaseStorageTask(progress => UploadAsync(stream, progress, cancellationToken));
        }

        /// <summary>
        /// Sends the metadata part and the bytes part in one multipart/related request and gives
        /// the object's download URL.
        /// </summary>
        private async Task<string> UploadAsync(Stream stream, IProgress<FirebaseStorageProgress> progress, CancellationToken cancellationToken)
        {
            var options = _storage.Options;
            var host = Environment.GetEnvironmentVariable("FIREBASE_STORAGE_EMULATOR_HOST");
            var bucketUrl = (string.IsNullOrEmpty(host) ? "https://firebasestorage.googleapis.com" : "http://" + host) + "/v0/b/" + _storage.Bucket + "/o";

            var resource = new JObject { ["name"] = _path, ["contentType"] = "application/octet-stream" };
            if (options.CustomMetaData != null)
            {
                resource["metadata"] = new JObject
                {
                    ["isForgeModel"] = options.CustomMetaData.IsForgeModel ? "true" : "false",
                    ["uploadGroupId"] = options.CustomMetaData.UploadGroupId.ToString()
                };
            }

            var body = new MultipartContent("related");
            body.Add(new StringContent(resource.ToString(Formatting.None), Encoding.UTF8, "application/json"));
            body.Add(new ProgressStreamContent(stream, progress));

            try
            {
                using (var client = new HttpClient())
                {
                    if (options.HttpClientTimeout > TimeSpan.Zero)
                    {
                        client.Timeout = options.HttpClientTimeout;
                    }
                    var request = new HttpRequestMessage(HttpMethod.Post, bucketUrl + "?name=" + Uri.EscapeDataString(_path)) { Content = body };
                    if (options.AuthTokenAsyncFactory != null)
                    {
                        request.Headers.TryAddWithoutValidation("Authorization", "Firebase " + await options.AuthTokenAsyncFactory().ConfigureAwait(false));
                    }

                    using (var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false))
                    {
                        var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            throw new HttpRequestException("Upload of " + _path + " refused (" + (int)response.StatusCode + "): " + text);
                        }
                        var answer = JObject.Parse(text);
                        var token = ((string)answer["downloadTokens"])?.Split(',').First();
                        return bucketUrl + "/" + Uri.EscapeDataString(_path) + "?alt=media&token=" + token;
                    }
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested && !options.ThrowOnCancel)
            {
                return null;
            }
        }

        /// <summary>
        /// The bytes part; reports progress while the bytes are written.
        /// </summary>
        private class ProgressStreamContent : HttpContent
        {
            private readonly Stream _stream;
            private readonly IProgress<FirebaseStorageProgress> _progress;

            public ProgressStreamContent(Stream stream, IProgress<FirebaseStorageProgress> progress)
            {
                _stream = stream;
                _progress = progress;
                Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                var buffer = new byte[81920];
                var length = _stream.CanSeek ? _stream.Length : -1;
                long position = 0;
                int read;
                while ((read = await _stream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                {
                    await stream.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                    position += read;
                    _progress.Report(new FirebaseStorageProgress(position, length));
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = _stream.CanSeek ? _stream.Length - _stream.Position : -1;
                return _stream.CanSeek;
            }
        }
    }

    /// <summary>
    /// A started-on-await upload: attach to Progress first, then await it for the download URL.
    /// </summary>
    public class FirebaseStorageTask
    {
        private readonly Lazy<Task<string>> _upload;

        internal FirebaseStorageTask(Func<IProgress<FirebaseStorageProgress>, Task<string>> upload)
        {
            Progress = new Progress<FirebaseStorageProgress>();
            // The upload begins only when the task is first awaited, through the Lazy and
            // Task.Run. The library's FirebaseStorageTask starts uploading as soon as it is
            // created. A task that is never awaited sends nothing here.
            _upload = new Lazy<Task<string>>(() => Task.Run(() => upload(Progress)));
        }

        public Progress<FirebaseStorageProgress> Progress { get; }

        public TaskAwaiter<string> GetAwaiter()
        {
            return _upload.Value.GetAwaiter();
        }
    }
}
