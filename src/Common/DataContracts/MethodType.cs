/*
 * Holds the method name "revit_param_updated" in a static field, not a constant.
 */
using Autodesk.Revit.DB;
using Layer.Common.DataContracts;

namespace Layer.Common.DataContracts
{
    public static  class MethodType
    {
        public static string RevitParamUpdated = "revit_param_updated";
    }
}
