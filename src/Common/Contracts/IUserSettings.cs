/*
 * Contract for saving a UserContext as user settings and loading it back.
 */
namespace Layer.Common.Contracts
{
	public interface IUserSettings
	{
		void SaveUserSettings(Layer.Common.DataContracts.UserContext userContext);
		Layer.Common.DataContracts.UserContext LoadUserSettings();
	}
}
