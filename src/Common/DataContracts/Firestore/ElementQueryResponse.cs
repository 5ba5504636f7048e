/*
 * Response that adds an array of element id strings to the shared response code.
 */
using Layer.Common.DataContracts.Enums;

namespace Layer.Common.DataContracts.Firestore
{
    public sealed class ElementQueryResponse : ResponseBase
    {
        public string[] ElementIds { get; set; }
    }
}
