// Stand-in for the Firebase sign-in client library (Firebase.Auth): the signed-in user, its details and its tokens.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase.Auth
{
    public class UserCredential
    {
        public UserCredential(User user)
        {
            User = user;
        }

        public User User { get; }
    }

    public class User
    {
        private readonly FirebaseAuthConfig _config;

        public User(FirebaseAuthConfig config, UserInfo info, FirebaseCredential credential)
        {
            _config = config;
            Info = info;
            Credential = credential;
        }

        public UserInfo Info { get; }

        public FirebaseCredential Credential { get; private set; }

        /// <summary>
        /// Refreshes the tokens through the service when forced or expired.
        /// </summary>
        public async Task<string> GetIdTokenAsync(bool forceRefresh = false)
        {
            if (forceRefresh || DateTime.Now > Credential.Created.AddSeconds(Credential.ExpiresIn))
            {
                var answer = await FirebaseAuthClient.PostFormAsync(_config, "securetoken.googleapis.com/v1/token", new Dictionary<string, string>
                {
                    ["grant_type"] = "refresh_token",
                    ["refresh_token"] = Credential.RefreshToken
                }).ConfigureAwait(false);
                Credential = new FirebaseCredential
                {
                    IdToken = (string)answer["id_token"],
                    RefreshToken = (string)answer["refresh_token"],
                    Created = DateTime.Now,
                    ExpiresIn = (int)answer["expires_in"]
                };
            }
            return Credential.IdToken;
        }
    }

    /// <summary>
    /// Only the id and display name are filled here; the library's UserInfo also carries the email,
    /// photo link and more.
    /// </summary>
    public class UserInfo
    {
        public string Uid { get; set; }

        public string DisplayName { get; set; }
    }

    public class FirebaseCredential
    {
        public string IdToken { get; set; }

        public string RefreshToken { get; set; }

        public DateTime Created { get; set; }

        public int ExpiresIn { get; set; }
    }
}
