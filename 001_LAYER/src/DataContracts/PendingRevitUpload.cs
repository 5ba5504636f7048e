/*
 * Lists files awaiting Revit upload for one project, under its own id.
 */
using Layer.Common.DataContracts.Enums;

namespace LAYER.DataContracts
{
    public class PendingRevitUpload
    {
        public string[] Files { get; set; }

        public string ProjectId { get; set; }

        public string Id { get; set; }
    }
}
