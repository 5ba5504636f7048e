/*
 * Response that lists a project's elements in two arrays, Attached and NotAttached.
 */
using Layer.Common.DataContracts.Enums;

namespace Layer.Common.DataContracts
{
    public class ProjectElementsResponse : ResponseBase
    {
        public Element[] Attached { get; set; }

        public Element[] NotAttached { get; set; }
    }
}
