using System;
using System.Configuration;

namespace Layer.Common.DataContracts
{
    /// <summary>
    /// Sign-in details kept as user-scoped settings, so they persist per Windows user.
    /// </summary>
    public class UserStore  :ApplicationSettingsBase
    {
        /// <summary>
        /// Gets or sets the local ID 
        /// </summary>
        [UserScopedSetting()]
        public string LocalId
        {
            get
            {
                // The "as" cast returns null when nothing is stored yet, for example before the
                // first sign-in.
                return this["LocalId"] as string;
            }
            set
            {
                this["LocalId"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the display name 
        /// </summary>
        [UserScopedSetting()]
        public string DisplayName
        {
            get
            {
                return this["DisplayName"] as string;
            }
            set
            {
                this["DisplayName"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the token 
        /// </summary>
        [UserScopedSetting()]
        public string Token
        {
            get
            {
                return this["Token"] as string;
            }
            set
            {
                // The token is held as plain text in the user settings file.
                this["Token"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the refresh token 
        /// </summary>
        [UserScopedSetting()]
        public string RefreshToken
        {
            get
            {
                return this["RefreshToken"] as string;
            }
            set
            {
                this["RefreshToken"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the token expiry 
        /// </summary>
        [UserScopedSetting()]
        public int? ExpiresIn
        {
            get
            {
                // A missing value reads as null, not zero.
                return this["ExpiresIn"] as int?;
            }
            set
            {
                this["ExpiresIn"] = value;
            }
        }
        /// <summary>
        /// Gets or sets the creation time 
        /// </summary>
        [UserScopedSetting()]
        public DateTime? CreatedAt
        {
            get
            {
                // Kept together with ExpiresIn to work out when the token runs out.
                return this["CreatedAt"] as DateTime?;
            }
            set
            {
                this["CreatedAt"] = value;
            }
        }
    }
}
