/*
 * Response that adds an array of Project records to the shared response code.
 */
using Layer.Common.DataContracts.Enums;

namespace Layer.Common.DataContracts.Firestore
{
    public sealed  class ProjectsResponse : ResponseBase
    {
        public Project[] Projects { get; set; }
    }
}
