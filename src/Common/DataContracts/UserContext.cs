using System;

namespace Layer.Common.DataContracts
{
    /// <summary>
    /// Represents the authenticated application user
    /// </summary>
    public class UserContext
    {
        /// <summary>
        /// Gets or sets the App's version
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// Session details from sign-in; ExpiresIn together with CreatedAt gives the expiry time.
        /// </summary>
        public string LocalId { get; set; }

        public string DisplayName { get; set; }

        public string Token { get; set; }

        public string RefreshToken { get; set; }

        public int? ExpiresIn { get; set; }

        public DateTime? CreatedAt { get; set; }
    }
}
