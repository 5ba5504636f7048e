/*
 * Response for saving mappings; it carries only the inherited response code.
 */
using Layer.Common.DataContracts.Enums;

namespace Layer.Common.DataContracts
{
    public sealed class SaveMappingsResponse : ResponseBase
    {

    }
}
