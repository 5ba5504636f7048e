using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Firebase.Auth;
using Google.Cloud.Firestore;
using Layer.Common.DataContracts;
using LAYER.Common;
using LAYER.Common.Logger;
using LAYER.Contracts;
using LAYER.DataContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LAYER.Accessors
{
    /// <summary>
    /// Signs the user in and refreshes the token through Firebase Auth, and reads, writes and
    /// listens to the user's document (users/{uid}) in Firestore.
    /// </summary>
    public sealed class UserAccessor : BaseAccessor, IUserAccessor
    {
        /// <summary>
        /// Each call builds a new client from the configured API key and project domain.
        /// </summary>
        public FirebaseAuthClient GetFirebaseProvider()
        {
            return new FirebaseAuthClient(GetAuthConfig());
        }

        /// <summary>
        /// Returns null when the sign-in service refuses the email and password.
        /// </summary>
        public async Task<SignInResponse> SignInUser(UserContext userContext, string email, string password)
        {
            try
            {
                // Only FirebaseAuthException is turned into null; any other exception reaches the
                // caller.
                return (SignInResponse)await GetFirebaseProvider().SignInWithEmailAndPasswordAsync(email, password).ConfigureAwait(false);
            }
            catch (FirebaseAuthException e)
            {
                Logger.Log("Sign in refused", TraceEventType.Warning, e);
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the signed-in user from the context and forces a new token. Returns null when
        /// the sign-in service refuses the refresh token.
        /// </summary>
        public async Task<SignInResponse> RefreshUserToken(UserContext userContext)
        {
            // A missing CreatedAt or ExpiresIn falls back to DateTime.MinValue or 0. The forced
            // refresh below asks for a new token whatever these say.
            var user = new User(GetAuthConfig(),
                new UserInfo
                {
                    Uid = userContext.LocalId,
                    DisplayName = userContext.DisplayName
                },
                new FirebaseCredential
                {
                    IdToken = userContext.Token,
                    RefreshToken = userContext.RefreshToken,
                    Created = userContext.CreatedAt ?? DateTime.MinValue,
                    ExpiresIn = userContext.ExpiresIn ?? 0
                });

            try
            {
                // Passing true requests a new token even if the stored one has not expired.
                await user.GetIdTokenAsync(true).ConfigureAwait(false);
                return (SignInResponse)new UserCredential(user);
            }
            catch (FirebaseAuthException e)
            {
                Logger.Log("Token refresh refused", TraceEventType.Warning, e);
                return null;
            }
        }

        /// <summary>
        /// Reads users/{uid}; null when the read fails.
        /// </summary>
        public async Task<UserDocument> GetUserDocument(UserContext userContext)
        {
            // Each call uses its own client, so the Authorization default header added below
            // belongs to this request only.
            using (var client = new HttpClient())
            {
                var url = new Uri(GetUserDocumentUrl(userContext));
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                var response = await client.GetAsync(url).ContinueWithLogging(url).ConfigureAwait(false);
                // Any non-success status gives null, including a user with no document. Exceptions
                // from the request itself are not caught here.
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // A body that is not JSON makes JToken.Parse throw.
                return BuildUserDocument(JToken.Parse(content));
            }
        }

        /// <summary>
        /// Writes isTracking only and returns the document as Firestore answers it; null when the
        /// write fails.
        /// </summary>
        public async Task<UserDocument> UpdateUserDocument(UserContext userContext, UserDocument userDocument)
        {
            using (var client = new HttpClient())
            {
                // The field mask limits the PATCH to isTracking. Without a mask, a Firestore PATCH
                // replaces the document's other fields (refreshToken, revitLocation,
                // pendingRevitUploads).
                var url = new Uri(GetUserDocumentUrl(userContext) + "?" + StringUtility.FieldUpdateMaskQueryParameter(new[] { "isTracking" }));
                // Firestore's REST form wraps each value in a typed key such as booleanValue. Only
                // IsTracking is read from userDocument.
                var body = new
                {
                    fields = new
                    {
                        isTracking = new
                        {
                            booleanValue = userDocument.IsTracking
                        }
                    }
                };

                var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                var response = await client.PatchAsync(url, content).ContinueWithLogging(url, body).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                var document = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // The answer is the whole stored document, so every field except isTracking comes
                // from the server, not from userDocument.
                return BuildUserDocument(JToken.Parse(document));
            }
        }

        /// <summary>
        /// Emits the user document now and on every change. Ends with an error when the listener
        /// fails, and completes when the source is cancelled.
        /// </summary>
        public IObservable<UserDocument> ListenForUserDocumentChange(UserContext userContext, CancellationTokenSource source)
        {
            // Nothing starts until subscription, and each subscriber gets its own client and
            // listener.
            return Observable.Create<UserDocument>(observer =>
            {
                // The listener authenticates with the user's current token from the context.
                var client = FirestoreProxyHelper.CreateClientWithProxy(Google.Apis.Auth.OAuth2.GoogleCredential.FromAccessToken(userContext.Token));
                var listener = FirestoreDb.Create(Configuration.FirebaseProjectId, client)
                    .Document($"users/{userContext.LocalId}")
                    .Listen(snapshot => observer.OnNext(BuildUserDocument(snapshot)), source.Token);

                // Runs once the listen task ends. A cancelled or normally finished task both
                // complete the sequence; only a faulted one raises an error.
                listener.ListenerTask.ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        // Passes the first inner exception rather than the AggregateException
                        // wrapper.
                        observer.OnError(t.Exception.InnerException);
                    }
                    else
                    {
                        observer.OnCompleted();
                    }
                });

                // Disposing the subscription stops the listener; the returned task is not awaited.
                return () => listener.StopAsync();
            });
        }

        private static FirebaseAuthConfig GetAuthConfig()
        {
            // The domain is derived from the project id: project id "demo" gives
            // "demo.firebaseapp.com".
            return new FirebaseAuthConfig
            {
                ApiKey = Configuration.FirebaseApiKey,
                AuthDomain = Configuration.FirebaseProjectId + ".firebaseapp.com"
            };
        }

        private static string GetUserDocumentUrl(UserContext userContext)
        {
            // LocalId is appended as it is, without escaping.
            return Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/users/" + userContext.LocalId;
        }

        /// <summary>
        /// Reads a user document as the Firestore REST API returns it.
        /// </summary>
        private static UserDocument BuildUserDocument(JToken document)
        {
            // When revitLocation or its mapValue is missing, location is null: every location
            // field is then null and Force is false.
            var location = document["fields"]?["revitLocation"]?["mapValue"];
            // PendingRevitUploads is null when the field is absent. An empty Firestore array
            // carries no values key in REST form, so it also gives null here.
            return new UserDocument
            {
                IsTracking = document.GetFieldValue<bool>("isTracking"),
                RefreshToken = document.GetFieldValue<string>("refreshToken"),
                ProjectId = location?.GetFieldValue<string>("projectId"),
                RevitId = location?.GetFieldValue<string>("elementId"),
                ElementExternalId = location?.GetFieldValue<string>("externalId"),
                ModelRevitId = location?.GetFieldValue<string>("modelRevitId"),
                App = location?.GetFieldValue<string>("clientType"),
                Force = location?.GetFieldValue<bool>("force") ?? false,
                PendingRevitUploads = document["fields"]?["pendingRevitUploads"]?["arrayValue"]?["values"]?
                    .Select(value => value["mapValue"])
                    .Select(upload => new PendingRevitUpload
                    {
                        Id = upload.GetFieldValue<string>("id"),
                        ProjectId = upload.GetFieldValue<string>("projectId"),
                        Files = upload.GetFieldValues<string>("files")?.ToArray()
                    })
                    .ToArray()
            };
        }

        /// <summary>
        /// Reads a user document from a listener snapshot; the fields are those of the REST read.
        /// </summary>
        private static UserDocument BuildUserDocument(DocumentSnapshot snapshot)
        {
            // A missing field leaves the default: false for bools and null for strings. Dotted
            // paths read inside the revitLocation map.
            snapshot.TryGetValue("isTracking", out bool isTracking);
            snapshot.TryGetValue("refreshToken", out string refreshToken);
            snapshot.TryGetValue("revitLocation.projectId", out string projectId);
            snapshot.TryGetValue("revitLocation.elementId", out string revitId);
            snapshot.TryGetValue("revitLocation.externalId", out string elementExternalId);
            snapshot.TryGetValue("revitLocation.modelRevitId", out string modelRevitId);
            snapshot.TryGetValue("revitLocation.clientType", out string app);
            snapshot.TryGetValue("revitLocation.force", out bool force);
            // An absent field leaves uploads null. OfType below skips array entries that are not
            // maps, and an empty array yields an empty array.
            snapshot.TryGetValue("pendingRevitUploads", out List<object> uploads);

            return new UserDocument
            {
                IsTracking = isTracking,
                RefreshToken = refreshToken,
                ProjectId = projectId,
                RevitId = revitId,
                ElementExternalId = elementExternalId,
                ModelRevitId = modelRevitId,
                App = app,
                Force = force,
                PendingRevitUploads = uploads?
                    .OfType<Dictionary<string, object>>()
                    .Select(upload => new PendingRevitUpload
                    {
                        Id = upload.TryGetValue("id", out var id) ? id as string : null,
                        ProjectId = upload.TryGetValue("projectId", out var uploadProjectId) ? uploadProjectId as string : null,
                        Files = upload.TryGetValue("files", out var files) ? (files as List<object>)?.OfType<string>().ToArray() : null
                    })
                    .ToArray()
            };
        }
    }
}
