using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LAYER.Accessors;
using LAYER.Service;

namespace LAYER
{
    /// <summary>
    /// Writes the model's properties and hierarchy files (one per phase each) and posts their
    /// contents to the data-sync function with the bound project and model ids. A null
    /// App.filteredCategories means every model category.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdSendData : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var doc = commandData.Application.ActiveUIDocument.Document;
            var sendDataService = new SendDataService(doc);
            var files = sendDataService.SendModelProperties(App.filteredCategories);
            files.AddRange(sendDataService.SendModelHierachy(App.filteredCategories));

            var data = new
            {
                projectId = App.Instance.ProjectId,
                modelRevitId = App.Instance.ModelRevitId,
                files = files.Select(f => new { name = f.Name, content = File.ReadAllText(f.Path) }).ToArray()
            };
            var response = Task.Run(() => ModelAccessor.PostModelDataOnlyAsync(App.UserContext, data)).Result;

            if (!response.IsSuccessStatusCode)
            {
                TaskDialog.Show("Error", "Failed to send model data.");
                return Result.Failed;
            }

            TaskDialog.Show("Info", "Model data sent to Layer.");
            return Result.Succeeded;
        }
    }
}
