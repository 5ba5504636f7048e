/*
 * Declares user operations built around a UserContext. Email sign-in, SSO sign-in and token
 * refresh each return a UserContext asynchronously, while user documents are read and written
 * synchronously.
 */
using Firebase.Auth;
using Layer.Common.DataContracts;
using System;
using System.Threading;
using System.Threading.Tasks;

using LAYER.DataContracts;

namespace LAYER.Contracts
{
	public interface IUserManager : IServiceContractBase
	{
		Task<UserContext> SignInUser(UserContext userContext, string email, string password);
		/// <summary>
		/// Sign-out is synchronous and returns a UserContext, unlike the sign-in calls.
		/// </summary>
		UserContext SignOutUser(UserContext userContext);
		Task<UserContext> SSOSignIn(UserContext userContext, FirebaseProviderType providerType);
		
		Task<UserContext> RefreshUserToken(UserContext userContext);
		UserDocument GetUserDocument(UserContext userContext);
		UserDocument UpdateUserDocument(UserContext userContext, UserDocument userDocument);

		/// <summary>
		/// Changes are delivered as an IObservable, and the caller supplies the
		/// CancellationTokenSource.
		/// </summary>
		IObservable<UserDocument> WhenUserDocumentChanges(UserContext userContext, CancellationTokenSource source);

	}
}
