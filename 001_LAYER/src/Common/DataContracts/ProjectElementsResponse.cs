/*
 * Carries elements split into attached and not-attached arrays.
 */
namespace Layer.Common.DataContracts
{
    public class ProjectElementsResponse : ResponseBase
    {
        public Element[] Attached { get; set; }
        public Element[] NotAttached { get; set; }
    }
}
