/*
 * Carries one typed project and an untyped dynamic array of projects along with the response code.
 */
namespace Layer.Common.DataContracts
{
    public sealed class GetProjectResponse : ResponseBase
    {
        public Project Project { get; set; }
        public dynamic[] Projects { get; set; }
    }
}
