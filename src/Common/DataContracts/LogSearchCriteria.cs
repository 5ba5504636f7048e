/*
 * Criteria for a log search by method type, stage type, model Revit id and project id, all given
 * as strings.
 */
namespace Layer.Common.DataContracts
{
    public class LogSearchCriteria
    {
        public string MethodType { get; set; }

        public string StageType { get; set; }
        
        public string ModelRevitId { get; set; }

        public string ProjectId { get; set; }
    }
}
