namespace LAYER.Contracts
{
	/// <summary>
	/// Shared by every service, so a caller can check the chain of services it is wired to.
	/// </summary>
	public interface IServiceContractBase
	{
		string TestMe(string input);
	}
}
