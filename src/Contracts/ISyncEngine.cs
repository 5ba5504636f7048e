using Layer.Common.DataContracts;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LAYER.Contracts
{
	/// <summary>
	/// Turns synced Revit elements, keyed by project id, into element writes.
	/// </summary>
	public interface ISyncEngine : IServiceContractBase
	{
		Task<SyncResponse> SaveElements(UserContext userContext, Dictionary<string, SyncElement[]> projects);
	}
}
