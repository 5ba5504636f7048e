/*
 * Persists the user's local id, display name, tokens, expiry value and creation time as
 * user-scoped settings through ApplicationSettingsBase. Each property reads and writes the base
 * indexer under a key that matches its own name, so renaming a property without renaming its key
 * string would split them apart. Changes stay in memory until Save is called on the instance.
 */
using System;
using System.Configuration;

namespace Layer.Common.DataContracts
{
    public class UserStore : ApplicationSettingsBase
    {
        [UserScopedSetting()]
        public string LocalId
        {
            get { return (string)this["LocalId"]; }
            set { this["LocalId"] = value; }
        }

        [UserScopedSetting()]
        public string DisplayName
        {
            get { return (string)this["DisplayName"]; }
            set { this["DisplayName"] = value; }
        }

        [UserScopedSetting()]
        public string Token
        {
            get { return (string)this["Token"]; }
            set { this["Token"] = value; }
        }

        [UserScopedSetting()]
        public string RefreshToken
        {
            get { return (string)this["RefreshToken"]; }
            set { this["RefreshToken"] = value; }
        }

        [UserScopedSetting()]
        public int? ExpiresIn
        {
            // Casting to int? lets a null stored value come back as null, where a cast to int
            // would throw.
            get { return (int?)this["ExpiresIn"]; }
            set { this["ExpiresIn"] = value; }
        }

        [UserScopedSetting()]
        public DateTime? CreatedAt
        {
            get { return (DateTime?)this["CreatedAt"]; }
            set { this["CreatedAt"] = value; }
        }
    }
}
