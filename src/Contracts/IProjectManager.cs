using Layer.Common.DataContracts;
using System.Threading.Tasks;

namespace LAYER.Contracts
{
	/// <summary>
	/// Project-level work of the add-in: projects, categories, element sync, the user's link path
	/// and parameter changes.
	/// </summary>
	public interface IProjectManager : IServiceContractBase
	{
		Task<Project[]> GetProjects(UserContext userContext);
		/// <summary>
		/// Takes the Revit document itself as well as its id.
		/// </summary>
		Task<SyncResponse> AttachCategoriesToProject(UserContext userContext, Autodesk.Revit.DB.Document document, string documentId, Layer.Common.DataContracts.Category[] categories, string projectId);
		Task<Project> UpdateProject(UserContext userContext, Project project);
		Task<GetProjectResponse> GetProjectByRevitDocumentId(UserContext userContext, string documentId);
		Task<GetProjectResponse> GetRelatedProjects(UserContext userContext, string fileName);
		Task UpdateUserLinkPath(UserContext userContext, string projectId, string elementId, string elementExternalId, string modelRevitId);
		Task<string[]> GetCategories(UserContext userContext);
		Task<ProjectCategoriesResponse> GetProjectCategories(UserContext userContext, string projectId);
		Task<ProjectElementsResponse> GetProjectElements(UserContext userContext, string projectId);
		Task<SyncResponse> SyncElements(UserContext userContext, SyncRequest request);
		/// <summary>
		/// The only member that is not asynchronous.
		/// </summary>
		AppConfig GetAppConfig();
		Task<ParameterChange[]> GetParameterChanges(UserContext userContext, string projectId, string modelRevitId);
		/// <summary>
		/// discardChanges drops the unchecked changes instead of leaving them pending, as
		/// CmdReceiveData asks.
		/// </summary>
		Task<SyncResponse> SaveParameterChanges(UserContext userContext, string projectId, ParameterChange[] parameterChanges, bool discardChanges);
	}
}
