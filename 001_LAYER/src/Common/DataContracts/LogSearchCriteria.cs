/*
 * StageType and MethodType hold lowercase string values for log stages and methods.
 * LogSearchCriteria carries a method, a stage, a model id and a project id as plain strings, so
 * nothing limits them to those values. Inside LogSearchCriteria, its property names hide the
 * static classes of the same name.
 */
namespace Layer.Common.DataContracts
{
    public static class StageType
    {
        public static string Pending = "pending";
        public static string Accepted = "accepted";
        public static string Rejected = "rejected";
        public static string Incompatible = "incompatible";
    }

    public static class MethodType
    {
        public static string RevitParamUpdated = "revit_param_updated";
    }

    public class LogSearchCriteria
    {
        public string MethodType { get; set; }
        public string StageType { get; set; }
        public string ModelRevitId { get; set; }
        public string ProjectId { get; set; }
    }
}
