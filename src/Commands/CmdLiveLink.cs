using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LAYER.Contracts;
using Unity;

namespace LAYER
{
    /// <summary>
    /// Turns tracking on or off in the user document; the user listener then updates the ribbon.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdLiveLink : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var userManager = App.Instance.Container.Resolve<IUserManager>();
            var userDocument = userManager.GetUserDocument(App.UserContext);
            userDocument.IsTracking = !userDocument.IsTracking;
            userManager.UpdateUserDocument(App.UserContext, userDocument);
            return Result.Succeeded;
        }
    }
}
