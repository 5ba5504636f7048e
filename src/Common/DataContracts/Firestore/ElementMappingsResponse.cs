/*
 * Response that adds an array of element mappings to the shared response code.
 */
using Layer.Common.DataContracts.Enums;

namespace Layer.Common.DataContracts.Firestore
{
    public sealed class ElementMappingsResponse : ResponseBase
    {
        public ElementMapping[] Mappings { get; set; }
    }
}
