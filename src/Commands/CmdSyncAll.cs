using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LAYER.Common;

namespace LAYER
{
    [Transaction(TransactionMode.Manual)]
    public class CmdSyncAll : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var doc = commandData.Application.ActiveUIDocument.Document;
            // The Result comes from SyncUtility, using the model id bound in App.
            return new SyncUtility().Sync(App.Instance.ModelRevitId, doc);
        }
    }
}
