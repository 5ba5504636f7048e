/*
 * Response for saving logs; it carries only the inherited response code.
 */
using Layer.Common.DataContracts.Enums;

namespace Layer.Common.DataContracts.Firestore
{
    public sealed class SaveLogsResponse : ResponseBase
    {
    }
}
