using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LAYER.Common;

namespace LAYER
{
    [Transaction(TransactionMode.Manual)]
    public class CmdDashboard : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Opens the bound project's page in the browser panel; the active document is not
            // used.
            App.Instance.BrowserPanel.LoadUrl(Configuration.GetLayerProjectPath(App.Instance.ProjectId), null, true);
            return Result.Succeeded;
        }
    }
}
