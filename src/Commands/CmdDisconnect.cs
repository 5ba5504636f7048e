using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LAYER.Contracts;
using Layer.Common.DataContracts.Enums;
using Unity;

namespace LAYER
{
    /// <summary>
    /// Removes the bound model from its project's connected models after the user confirms, then
    /// refreshes the ribbon for the document.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdDisconnect : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var doc = commandData.Application.ActiveUIDocument.Document;
            var answer = TaskDialog.Show("Disconnect Model",
                "Disconnect this model from Layer? This cannot be undone.",
                TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No);
            if (answer != TaskDialogResult.Yes)
            {
                return Result.Cancelled;
            }

            // Runs the call on the thread pool and blocks on it. A failure surfaces as an
            // AggregateException from Result.
            var projectResponse = Task.Run(() => App.Instance.Container.Resolve<IModelAccessor>().GetProjectById(App.UserContext, App.Instance.ProjectId)).Result;
            if (projectResponse.ResponseCode != ResponseCodeType.Success)
            {
                TaskDialog.Show("Error", "Failed to disconnect model.");
                return Result.Failed;
            }

            var project = projectResponse.Project;
            // Removes every connected model whose Id equals ModelRevitId. If none matches, the
            // project is written back unchanged.
            project.ConnectedRevitModels = project.ConnectedRevitModels.Where(m => m.Id != App.Instance.ModelRevitId).ToArray();
            // The update's result is not checked; the ribbon refreshes either way.
            Task.Run(() => App.Instance.Container.Resolve<IProjectManager>().UpdateProject(App.UserContext, project)).Wait();

            App.Instance.UpdateRibbonProjects(doc);
            return Result.Succeeded;
        }
    }
}
