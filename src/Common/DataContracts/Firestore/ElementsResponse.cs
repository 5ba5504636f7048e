/*
 * Response that adds an array of Element records to the shared response code.
 */
using Layer.Common.DataContracts.Enums;

namespace Layer.Common.DataContracts.Firestore
{
    public sealed class ElementsResponse : ResponseBase
    {
        public Element[] Elements { get; set; }
    }
}
