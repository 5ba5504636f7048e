using LAYER.Common;
using LAYER.Common.Logger;
using LAYER.Contracts;
using LAYER.DataContracts;
using Firebase.Auth;
using Layer.Common.DataContracts;
using Layer.Common.DataContracts.Enums;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace LAYER.Managers
{
    /// <summary>
    /// Manager for managing user authentication, sign in, sign out and session refresh
    /// </summary>
    public class UserManager : BaseManager, IUserManager
    {
        private IUserAccessor UserAccessor;
        private IUserSettings UserSettings;

        public override string TestMe(string input)
        {
            input = base.TestMe(input);
            input = UserAccessor.TestMe(input);
            return input;
        }

        public UserManager
        (
            IUserAccessor userAccessor,
            IUserSettings userSettings

        ) : base()
        {
            this.UserAccessor = userAccessor;
            this.UserSettings = userSettings;
        }

        /// <summary>
        /// Signs in user
        /// </summary>
        /// <param name="userContext"></param>
        /// <param name="email"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<UserContext> SignInUser(UserContext userContext, string email, string password)
        {
            var response = await this.UserAccessor.SignInUser(userContext, email, password);
            if (response != null)
            {
                return SaveSignInResponse(response);
            }

            return null;
        }

        /// <summary>
        /// Runs the redirect sign-in inside the embedded browser. The browser is recreated first so
        /// that no earlier page or session state interferes with the flow.
        /// </summary>
        public async Task<UserContext> SSOSignIn(UserContext userContext, FirebaseProviderType providerType)
        {
            var provider = UserAccessor.GetFirebaseProvider();

            App.Instance.destroyAndRecreateBrowser();

            UserCredential res = null;
            try
            {
                res = await provider.SignInWithRedirectAsync(providerType, async uri =>
                {
                    try
                    {
                        // Loads the provider page and returns what the browser captured at the auth
                        // handler URL, which the provider then uses to finish signing in.
                        var intercepted = await App.Instance.BrowserPanel.LoadUrl(
                            uri, "https://auth-handler.example/__/auth/handler");
                    
                        App.Instance.BrowserPanel.HidePanel();

                        return intercepted;
                    }
                    catch (Exception e)
                    {
                        Logger.Log("Error with SSO Sign In", System.Diagnostics.TraceEventType.Error, e);
                        // Returning null signals a failed redirect to the provider instead of letting
                        // the exception escape the callback.
                        return null;
                    }
                });
            }
            catch (Exception e)
            {
                // A provider that fails to finish the sign-in counts as a failed sign-in.
                Logger.Log("Error with SSO Sign In", System.Diagnostics.TraceEventType.Error, e);
            }

            // The dashboard is reloaded whether sign-in succeeded or not, so the panel never stays
            // on the provider page.
            await App.Instance.BrowserPanel
                .LoadUrl(Configuration.GetLayerDashboardPath, null, false);

            if (res != null)
            {
                return SaveSignInResponse((SignInResponse)res);
            }

            return null;
        }

        /// <summary>
        /// Refreshes the user's session token
        /// </summary>
        /// <param name="userContext"></param>
        /// <returns></returns>
        public async Task<UserContext> RefreshUserToken(UserContext userContext)
        {
            var response = await this.UserAccessor.RefreshUserToken(userContext);
            if (response != null)
            {
                return SaveSignInResponse(response);
            }

            return null;
        }

        /// <summary>
        /// Signs out the user and clears the saved settings
        /// </summary>
        /// <param name="userContext"></param>
        /// <returns></returns>
        public UserContext SignOutUser(UserContext userContext)
        {
            // Sign-out replaces the context with an empty one and saves it over the stored
            // settings, which clears any saved tokens.
            userContext = new UserContext();
            UserSettings.SaveUserSettings(userContext);

            Logger.SetUserId(string.Empty);
            Logger.IntercomLog("User Logout Successfull");

            return userContext;
        }

        /// <summary>
        /// Returns user document from the firestore database
        /// </summary>
        /// <param name="userContext"></param>
        /// <returns></returns>
        public UserDocument GetUserDocument(UserContext userContext)
        {
            // Blocks the caller until the fetch ends. Running it through Task.Run means the await
            // does not resume on the caller's context, so a UI thread waiting here does not
            // deadlock.
            return Task.Run(async () => 
            {
                return await this.UserAccessor.GetUserDocument(userContext);
            }).Result;
        }

        /// <summary>
        /// Emits when the user document changes in the database
        /// </summary>
        /// <param name="userContext"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public IObservable<UserDocument> WhenUserDocumentChanges(UserContext userContext, System.Threading.CancellationTokenSource source)
        {
            return this.UserAccessor.ListenForUserDocumentChange(userContext, source);
        }

        /// <summary>
        /// Updates user document in the firestore database
        /// </summary>
        /// <param name="userContext"></param>
        /// <param name="userDocument"></param>
        /// <returns></returns>
        public UserDocument UpdateUserDocument(UserContext userContext, UserDocument userDocument)
        {
            // Runs synchronously in the same way as GetUserDocument, so the caller blocks until
            // the update finishes.
            return Task.Run(async () =>
            {
                return await this.UserAccessor.UpdateUserDocument(userContext, userDocument);
            }).Result;
        }

        /// <summary>
        /// Saves the sign in response into a settings file
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private UserContext SaveSignInResponse(SignInResponse response)
        {
            // Sign-in, SSO and token refresh all end here, so each of them persists tokens and
            // sets the logging user id in the same way.
            var userContext = new UserContext()
            {
                LocalId = response.UserLocalId,
                DisplayName = response.UserDisplayName,
                Token = response.Token,
                RefreshToken = response.RefreshToken,
                ExpiresIn = response.ExpiresIn,
                CreatedAt = response.CreatedAt
            };

            UserSettings.SaveUserSettings(userContext);

            Logger.SetUserId(response.UserLocalId);
            Logger.IntercomLog("User Login Successfull");

            return userContext;
        }
    }
}
