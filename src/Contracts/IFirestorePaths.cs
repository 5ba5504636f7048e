namespace LAYER.Contracts
{
	/// <summary>
	/// Relative Firestore paths of the project collections.
	/// </summary>
	public interface IFirestorePaths
	{
		string CategoriesPath(string projectId);
		string CategoryParametersPath(string projectId, string categoryId);
		string CategoryParameterValuesPath(string projectId, string categoryId);
		string ElementsPath(string projectId);
		string LogsPath(string projectId);
		string ProjectsPath();
	}
}
