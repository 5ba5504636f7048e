using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace LAYER
{
    /// <summary>
    /// Runs from an AdWindows button through AdskCommandHandler, so commandData and elements are
    /// null.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdAlreadyConnected : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            App.Instance.ShowAttachForm(App.Instance.CurrentDocument);
            return Result.Succeeded;
        }
    }
}
