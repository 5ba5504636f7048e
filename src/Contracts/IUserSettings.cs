/*
 * Declares saving a UserContext as settings and loading it back.
 */
using LAYER.Common;

namespace LAYER.Contracts
{
	public interface IUserSettings
	{
		void SaveUserSettings(Layer.Common.DataContracts.UserContext userContext);
		Layer.Common.DataContracts.UserContext LoadUserSettings();
	}
}
