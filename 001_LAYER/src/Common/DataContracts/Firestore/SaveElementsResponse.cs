/*
 * Carries only the inherited response code, with no other data.
 */
namespace Layer.Common.DataContracts.Firestore
{
    public sealed class SaveElementsResponse : ResponseBase
    { }
}
