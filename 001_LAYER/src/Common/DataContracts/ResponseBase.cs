/*
 * Base class for service responses, holding only the response code enum.
 */
using Layer.Common.DataContracts.Enums;

namespace Layer.Common.DataContracts
{
    public class ResponseBase
    {
        public ResponseCodeType ResponseCode { get; set; }
    }
}
