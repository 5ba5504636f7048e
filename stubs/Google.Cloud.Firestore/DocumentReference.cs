// Stand-in for Google.Cloud.Firestore's DocumentReference: only Listen, which polls the document over the Firestore REST API.
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Google.Cloud.Firestore
{
    public class DocumentReference
    {
        private const int PollIntervalMs = 200;

        private readonly FirestoreDb _db;

        internal DocumentReference(FirestoreDb db, string path)
        {
            _db = db;
            Path = path;
        }

        internal string Path { get; }

        /// <summary>
        /// Calls back with the current snapshot, then with a new one each time the document's
        /// updateTime changes. A refused read ends the listener faulted.
        /// </summary>
        public FirestoreChangeListener Listen(Action<DocumentSnapshot> callback, CancellationToken cancellationToken = default)
        {
            var cancelSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var task = Task.Run(() => PollAsync(callback, cancelSource.Token));
            return new FirestoreChangeListener(task, cancelSource);
        }

        /// <summary>
        /// This polls the document over REST every PollIntervalMs (200 ms), where the library holds
        /// a streaming Listen call. A change therefore shows up up to one interval late. A missing
        /// document (404) faults the listener with NotFound, where the library calls back with a
        /// snapshot whose Exists is false.
        /// </summary>
        private async Task PollAsync(Action<DocumentSnapshot> callback, CancellationToken cancellationToken)
        {
            string lastUpdateTime = null;
            using (var client = new HttpClient())
            {
                try
                {
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        var request = new HttpRequestMessage(HttpMethod.Get, _db.DocumentsUrl + Path);
                        var authorization = await CallToken.GetAuthorizationAsync(_db.Client?.ChannelCredentials, cancellationToken).ConfigureAwait(false);
                        if (authorization != null)
                        {
                            request.Headers.TryAddWithoutValidation("Authorization", authorization);
                        }

                        using (var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false))
                        {
                            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            if (response.StatusCode != HttpStatusCode.OK)
                            {
                                throw new RpcException(new Status(ToStatusCode(response.StatusCode), body));
                            }

                            var document = JsonConvert.DeserializeObject<JObject>(body, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                            var updateTime = (string)document["updateTime"];
                            if (lastUpdateTime == null || updateTime != lastUpdateTime)
                            {
                                lastUpdateTime = updateTime ?? string.Empty;
                                callback(new DocumentSnapshot(document));
                            }
                        }

                        await Task.Delay(PollIntervalMs, cancellationToken).ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                }
            }
        }

        private static StatusCode ToStatusCode(HttpStatusCode code)
        {
            switch (code)
            {
                case HttpStatusCode.Unauthorized: return StatusCode.Unauthenticated;
                case HttpStatusCode.Forbidden: return StatusCode.PermissionDenied;
                case HttpStatusCode.NotFound: return StatusCode.NotFound;
                default: return StatusCode.Unknown;
            }
        }
    }
}
