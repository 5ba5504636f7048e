/*
 * Response carrying one typed Project and an untyped object array of projects, along with the
 * response code.
 */
using Layer.Common.DataContracts.Enums;

namespace Layer.Common.DataContracts
{
    public  sealed  class GetProjectResponse : ResponseBase
    {
        public Project Project { get; set; }

        public object[] Projects { get; set; }
    }
}
