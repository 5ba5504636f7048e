/*
 * Names one parameter to sync for a given category within a project.
 */
namespace Layer.Common.DataContracts
{
    public class SyncCategoryParameter
    {
        public string ProjectId { get; set; }

        public string CategoryId { get; set; }

        public Param  Parameter { get; set; }
    }
}
