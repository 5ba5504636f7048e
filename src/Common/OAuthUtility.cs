using Layer.Common.DataContracts;
using System;

namespace LAYER.Common
{
    public static class OAuthUtility
    {
        /// <summary>
        /// Checks if a users access token is expired 
        /// </summary>
        /// <param name="userContext"></param>
        /// <returns></returns>
        public static bool HasTokenExpired(this UserContext userContext)
        {
            // This should never happen but in case we get null somehow
            if (userContext == null)
            {
                return false;
            }

            if (userContext.CreatedAt == null || userContext.ExpiresIn == null)
            {
                return false;
            }

            // Example: CreatedAt 10:00:00 with ExpiresIn 3600 counts as expired only after
            // 11:00:00 local time.
            if (DateTime.Now > userContext.CreatedAt.Value.AddSeconds(userContext.ExpiresIn.Value))
            {
                return true;
            }
            return false;
        }
    }
}
