/*
 * Records a pending upload as an id, a project id and an array of files.
 */
namespace LAYER.DataContracts
{
    public class PendingRevitUpload
    {
        public string[] Files { get; set; }

        public string ProjectId { get; set; }

        public string Id { get; set; }
    }
}
