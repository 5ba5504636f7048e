/*
 * Carries only the inherited response code, with no other data.
 */
namespace Layer.Common.DataContracts
{
    public sealed class SaveMappingsResponse : ResponseBase
    {}
}
