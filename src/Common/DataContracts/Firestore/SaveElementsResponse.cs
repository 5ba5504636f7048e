/*
 * Response for saving elements; it carries only the inherited response code.
 */
using Layer.Common.DataContracts.Enums;

namespace Layer.Common.DataContracts.Firestore
{
    public sealed class SaveElementsResponse : ResponseBase
    {

    }
}
