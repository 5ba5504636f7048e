/*
 * Loads and saves the signed-in user's token data through UserStore, copying fields between
 * UserStore and UserContext.
 */
using Layer.Common.DataContracts;
using LAYER.Common;
using LAYER.Common.Logger;
using LAYER.Contracts;
using System;
using Unity;
using Newtonsoft.Json;
using System.Reflection;

namespace LAYER.Common
{
    public sealed class UserSettings : IUserSettings
    {
        public UserContext LoadUserSettings()
        {
            var userStore = GetUserStore();
            // AppVersion is not stored; it is read from the version of the assembly that defines
            // App.Instance's type.
            return new UserContext
            {
                LocalId = userStore.LocalId,
                CreatedAt = userStore.CreatedAt,
                DisplayName = userStore.DisplayName,
                ExpiresIn = userStore.ExpiresIn,
                RefreshToken = userStore.RefreshToken,
                Token = userStore.Token,
                AppVersion = Assembly.GetAssembly(App.Instance.GetType()).GetName().Version.ToString()
            };
        }


        public void SaveUserSettings(UserContext userContext)
        {
            // AppVersion is not copied into the store, so it is recomputed on every load.
            var store = new UserStore
            {
                LocalId = userContext.LocalId,
                CreatedAt = userContext.CreatedAt,
                DisplayName = userContext.DisplayName,
                ExpiresIn = userContext.ExpiresIn,
                RefreshToken = userContext.RefreshToken,
                Token = userContext.Token
            };

            store.Save();
        }
        private UserStore GetUserStore()
        {
            // Each load constructs a new UserStore rather than caching one.
            return new UserStore();
        }
    }
}
