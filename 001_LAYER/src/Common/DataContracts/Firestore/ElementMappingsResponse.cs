/*
 * Carries a response code and an array of element mappings.
 */
namespace Layer.Common.DataContracts.Firestore
{
    public sealed class ElementMappingsResponse : ResponseBase
    {
        public ElementMapping[] Mappings { get; set; }
    }
}
