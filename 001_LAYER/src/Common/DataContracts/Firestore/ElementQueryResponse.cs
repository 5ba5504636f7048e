/*
 * Carries a response code and an array of element id strings.
 */
namespace Layer.Common.DataContracts.Firestore
{
    public sealed class ElementQueryResponse : ResponseBase
    {
        public string[] ElementIds { get; set; }
    }
}
