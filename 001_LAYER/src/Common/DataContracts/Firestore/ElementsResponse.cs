/*
 * Carries a response code and an array of full element records.
 */
namespace Layer.Common.DataContracts.Firestore
{
    public sealed class ElementsResponse : ResponseBase
    {
        public Element[] Elements { get; set; }
    }
}
