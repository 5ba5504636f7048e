/*
 * Base class that gives each response type here its ResponseCodeType result code.
 */
using Layer.Common.DataContracts.Enums;

namespace Layer.Common.DataContracts
{
    public class ResponseBase
    {
        public ResponseCodeType ResponseCode { get; set; }    
    }
}
