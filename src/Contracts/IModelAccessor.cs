using Layer.Common.DataContracts;
using Layer.Common.DataContracts.Enums;
using Layer.Common.DataContracts.Firestore;
using System.Threading.Tasks;

namespace LAYER.Contracts
{
	/// <summary>
	/// Reads and writes the project, category, element, mapping, log and config documents of the
	/// Layer service.
	/// </summary>
	public interface IModelAccessor : IServiceContractBase
	{
		Task<Project[]> GetUserProjects(UserContext userContext);
		Task<ResponseCodeType> SaveCategories(UserContext userContext, string projectPath, Category[] modelCategories, string modelRevitId);
		Task<GetProjectResponse> GetProjectByRevitDocumentId(UserContext userContext, string documentId);
		Task<GetProjectResponse> GetRelatedProjects(UserContext userContext, string fileName);
		Task<GetProjectResponse> GetProjectById(UserContext userContext, string projectId);
		Task<Project> UpdateProject(UserContext userContext, Project project);
		Task<ProjectCategoriesResponse> GetProjectCategories(UserContext userContext, string projectId);
		Task<ElementMappingsResponse> GetProjectElementMappings(UserContext userContext, string projectId);
		/// <summary>
		/// Created, updated and deleted elements go in one call, together with new category
		/// parameters.
		/// </summary>
		Task<SaveElementsResponse> SaveElements(UserContext userContext, Element[] createElements, Element[] updateElements, Element[] deleteElements, SyncCategoryParameter[] createCategoryParams);
		Task<ElementQueryResponse> GetProjectElementsWithRevitId(UserContext userContext, string projectId, string revitId);
		Task<ElementsResponse> GetProjectElements(UserContext userContext, string projectId);
		/// <summary>
		/// The four ids match the revitLocation fields that UserAccessor reads back from the user
		/// document.
		/// </summary>
		Task UpdateUserLinkPath(UserContext userContext, string projectId, string elementId, string elementExternalId, string modelRevitId);
		Task<string[]> GetCategories(UserContext userContext);
		Task<ElementExistResponse[]> ProjectElementsExist(UserContext userContext, string projectId, string[] elementIds);
		Task<SaveMappingsResponse> SaveElementMappings(UserContext userContext, string projectId, ElementMapping[] mappings);
		/// <summary>
		/// The only member that is not asynchronous.
		/// </summary>
		AppConfig GetAppConfig();
		/// <summary>
		/// Parameter changes are kept as logs: this reads them, and UpdateParameterLogs writes them
		/// back.
		/// </summary>
		Task<ParameterChange[]> SearchProjectLogs(UserContext userContext, LogSearchCriteria searchCriteria);
		Task<SaveLogsResponse> UpdateParameterLogs(UserContext userContext, string projectId, ParameterChange[] logs);
	}
}
