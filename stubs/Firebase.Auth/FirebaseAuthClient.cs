// Stand-in for the Firebase sign-in client library (Firebase.Auth): a plain client of the sign-in service's REST calls, on the host in FIREBASE_AUTH_EMULATOR_HOST (else the hosted service).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Auth
{
    public delegate Task<string> SignInRedirectDelegate(string uri);

    public enum FirebaseProviderType
    {
        Google,
        Microsoft,
        Apple
    }

    public class FirebaseAuthConfig
    {
        public string ApiKey { get; set; }

        public string AuthDomain { get; set; }
    }

    /// <summary>
    /// Sign-in here only returns the credential and raises no events, whereas the library's client
    /// also keeps the current user in its User property and raises AuthStateChanged.
    /// </summary>
    public class FirebaseAuthClient
    {
        private readonly FirebaseAuthConfig _config;

        public FirebaseAuthClient(FirebaseAuthConfig config)
        {
            _config = config;
        }

        public async Task<UserCredential> SignInWithEmailAndPasswordAsync(string email, string password)
        {
            var answer = await PostJsonAsync(_config, "identitytoolkit.googleapis.com/v1/accounts:signInWithPassword", new JObject
            {
                ["email"] = email,
                ["password"] = password,
                ["returnSecureToken"] = true
            });
            return ToUserCredential(answer);
        }

        /// <summary>
        /// Hands the provider's page to the delegate; a null answer means the user gave up.
        /// </summary>
        public async Task<UserCredential> SignInWithRedirectAsync(FirebaseProviderType provider, SignInRedirectDelegate redirectDelegate)
        {
            var host = Environment.GetEnvironmentVariable("FIREBASE_AUTH_EMULATOR_HOST");
            var baseUrl = string.IsNullOrEmpty(host) ? "https://" + _config.AuthDomain : "http://" + host;
            var answerUri = await redirectDelegate(baseUrl + "/emulator/auth/handler?providerId=" + provider.ToString().ToLowerInvariant() + ".com");
            if (answerUri == null)
            {
                return null;
            }

            var answer = await PostJsonAsync(_config, "identitytoolkit.googleapis.com/v1/accounts:signInWithIdp", new JObject
            {
                ["requestUri"] = answerUri,
                ["returnSecureToken"] = true
            });
            return ToUserCredential(answer);
        }

        private UserCredential ToUserCredential(JObject answer)
        {
            var info = new UserInfo
            {
                Uid = (string)answer["localId"],
                DisplayName = (string)answer["displayName"]
            };
            var credential = new FirebaseCredential
            {
                IdToken = (string)answer["idToken"],
                RefreshToken = (string)answer["refreshToken"],
                Created = DateTime.Now,
                ExpiresIn = (int)answer["expiresIn"]
            };
            return new UserCredential(new User(_config, info, credential));
        }

        internal static Task<JObject> PostJsonAsync(FirebaseAuthConfig config, string path, JObject body)
        {
            return PostAsync(config, path, new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json"));
        }

        internal static Task<JObject> PostFormAsync(FirebaseAuthConfig config, string path, Dictionary<string, string> form)
        {
            return PostAsync(config, path, new FormUrlEncodedContent(form));
        }

        /// <summary>
        /// Posts to the service and gives the JSON answer; any refusal throws FirebaseAuthException.
        /// </summary>
        private static async Task<JObject> PostAsync(FirebaseAuthConfig config, string path, HttpContent content)
        {
            var host = Environment.GetEnvironmentVariable("FIREBASE_AUTH_EMULATOR_HOST");
            var url = (string.IsNullOrEmpty(host) ? "https://" : "http://" + host + "/") + path + "?key=" + config.ApiKey;
            using (var client = new HttpClient())
            using (var response = await client.PostAsync(url, content).ConfigureAwait(false))
            {
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    string reason;
                    try
                    {
                        reason = (string)JObject.Parse(text)["error"]?["message"] ?? text;
                    }
                    catch (JsonException)
                    {
                        reason = text;
                    }
                    throw new FirebaseAuthException("Sign-in request refused (" + (int)response.StatusCode + "): " + reason);
                }
                return JObject.Parse(text);
            }
        }
    }

    /// <summary>
    /// Only a message is given here; the library's exception also carries a Reason value naming the
    /// kind of refusal.
    /// </summary>
    public class FirebaseAuthException : Exception
    {
        public FirebaseAuthException(string message)
            : base(message)
        {
        }
    }
}
