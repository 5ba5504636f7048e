using LAYER.DataContracts;

namespace LAYER.Contracts
{
	/// <summary>
	/// Receives what the user listener reads from the user's document.
	/// </summary>
	public interface ILiveLinkListener
	{
		void TrackingChanged(bool isTracked);
		void SelectElement(UserDocument userDocument);
		void ConnectionClosed();
	}
}
