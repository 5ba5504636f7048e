using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LAYER.Services;

namespace LAYER
{
    [Transaction(TransactionMode.Manual)]
    public class CmdPublishModelWithLinks : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // true is the only difference from CmdPublishModel, which passes false to the same
            // service.
            return new PublishModelService().Publish(true, commandData);
        }
    }
}
