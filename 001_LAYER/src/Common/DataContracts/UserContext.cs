/*
 * The signed-in user's data: local id, display name, token and refresh token, an optional expiry
 * value and creation time, plus the app version.
 */
using System;

namespace Layer.Common.DataContracts
{
    public class UserContext
    {
        public string AppVersion { get; set; }
        public string LocalId { get; set; }
        public string DisplayName { get; set; }
        public string Token{ get; set; }
        public string RefreshToken { get; set; }
        public int? ExpiresIn { get; set; }
        public DateTime? CreatedAt { get; set; }
    }
}
