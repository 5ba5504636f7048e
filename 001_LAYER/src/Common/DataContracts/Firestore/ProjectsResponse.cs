/*
 * Carries a response code and an array of project records.
 */
namespace Layer.Common.DataContracts.Firestore
{
    public sealed class ProjectsResponse : ResponseBase
    {
        public Project[] Projects { get; set; }
    }
}
