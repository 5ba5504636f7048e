/*
 * Result holder exposing only a settable ResponseCode from the shared enums.
 */
using Layer.Common.DataContracts.Enums;

namespace LAYER.Accessors
{
    public sealed class BatchResponse
    {
        public ResponseCodeType ResponseCode { get;set; }
    }
}
