/*
 * Holds a signed-in user's id, display name and token data, filled from a Firebase UserCredential
 * by an explicit cast.
 */
using Firebase.Auth;
using System;

namespace LAYER.Common
{
    public class SignInResponse
    {
        /// <summary>
        /// Stays null when the credential's user has no Info, because the cast reads it through
        /// null checks.
        /// </summary>
        public string UserLocalId { get; set; }
        public string UserDisplayName { get; set; }
        /// <summary>
        /// Holds the ID token; the refresh token is kept separately in RefreshToken.
        /// </summary>
        public string Token { get; set; }
        public string RefreshToken { get; set; }
        public int ExpiresIn { get; set; }
        /// <summary>
        /// Copied from the credential's Created value, next to ExpiresIn.
        /// </summary>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// A null credential gives null; a credential without User or Credential throws, because
        /// only the Info fields use null checks.
        /// </summary>
        public static explicit operator SignInResponse(UserCredential userCredential)
        {
            if (userCredential == null)
            {
                return null;
            }

            return new SignInResponse
            {
                UserLocalId = userCredential?.User?.Info?.Uid,
                UserDisplayName = userCredential?.User?.Info?.DisplayName,
                CreatedAt = userCredential.User.Credential.Created,
                ExpiresIn = userCredential.User.Credential.ExpiresIn,
                RefreshToken = userCredential.User.Credential.RefreshToken,
                Token = userCredential.User.Credential.IdToken
            };
        }
    }
}
