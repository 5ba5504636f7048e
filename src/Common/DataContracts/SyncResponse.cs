/*
 * Response to a sync request; it carries only the inherited response code.
 */
using Layer.Common.DataContracts.Enums;

namespace Layer.Common.DataContracts
{
    public sealed class SyncResponse : ResponseBase
    {

    }
}
