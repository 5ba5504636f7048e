/*
 * Declares user service calls that return raw results. Sign-in and token refresh yield a
 * SignInResponse, user documents are fetched and updated asynchronously, and document changes
 * arrive as an observable.
 */
using Firebase.Auth;
using Layer.Common.DataContracts;

using System;
using System.Threading;
using System.Threading.Tasks;

using LAYER.Common;
using LAYER.DataContracts;

namespace LAYER.Contracts
{
	public interface IUserAccessor : IServiceContractBase
	{
		Task<SignInResponse> SignInUser(UserContext userContext, string email, string password);
		
		Task<SignInResponse> RefreshUserToken(UserContext userContext);
		Task<UserDocument> GetUserDocument(UserContext userContext);
		Task<UserDocument> UpdateUserDocument(UserContext userContext, UserDocument userDocument);
		/// <summary>
		/// Returns the Firebase.Auth client itself rather than a result built from it.
		/// </summary>
		FirebaseAuthClient GetFirebaseProvider();
		IObservable<UserDocument> ListenForUserDocumentChange(UserContext userContext, CancellationTokenSource source);
	}
}
