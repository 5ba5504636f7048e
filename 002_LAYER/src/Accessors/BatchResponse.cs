/*
 * Carries the response code of a batch operation; the empty constructor leaves it at its enum
 * default.
 */
using Newtonsoft.Json;
using Google.Cloud.Firestore;
using Layer.Common.DataContracts.Enums;

namespace LAYER.Accessors
{
    public sealed class BatchResponse
    {
        public ResponseCodeType ResponseCode { get; set; }

        public BatchResponse()
        {
            
        }
    }
}
