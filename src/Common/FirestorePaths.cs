/*
 * Builds relative Firestore collection paths by joining ids with slashes under the root
 * "projects", each deeper path reusing the one above it. Ids are inserted unchecked, so an id that
 * holds a slash adds extra segments.
 */
using LAYER.Contracts;

namespace LAYER.Common
{
    public class FirestorePaths : IFirestorePaths
    {
        public string CategoriesPath(string projectId)
        {
            return ProjectsPath() + "/" + projectId + "/categories";
        }

        public string CategoryParametersPath(string projectId, string categoryId)
        {
            // Sits beside revit-parameter-values under the same category document.
            return CategoriesPath(projectId) + "/" + categoryId + "/revit-parameters";
        }

        public string CategoryParameterValuesPath(string projectId, string categoryId)
        {
            return CategoriesPath(projectId) + "/" + categoryId + "/revit-parameter-values";
        }

        public string ElementsPath(string projectId)
        {
            return ProjectsPath() + "/" + projectId + "/elements";
        }

        public string LogsPath(string projectId)
        {
            return ProjectsPath() + "/" + projectId + "/log";
        }

        /// <summary>
        /// For example, project "p1" and element "e7" give "projects/p1/elements/e7/params".
        /// </summary>
        public string ParamsPath(string projectId, string elementId)
        {
            return ElementsPath(projectId) + "/" + elementId + "/params";
        }

        public string ProjectsPath()
        {
            return "projects";
        }
    }
}
