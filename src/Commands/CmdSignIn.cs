using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace LAYER
{
    [Transaction(TransactionMode.Manual)]
    public class CmdSignIn : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Uses App's current document rather than the one in commandData.
            App.Instance.ShowSignInForm(App.Instance.CurrentDocument);
            return Result.Succeeded;
        }
    }
}
