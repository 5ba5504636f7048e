/*
 * Declares an accessor base type that adds nothing to ServiceContractBase except a public
 * parameterless constructor, so derived accessors get its members directly.
 */
using Google.Api;
using Google.Apis.Auth.OAuth2;
using Google.Cloud.Firestore;
using Google.Cloud.Firestore.V1;
using Grpc.Core;
using LAYER.AppConfiguration;
using LAYER.Common;
using LAYER.Common.Logger;
using Layer.Common.DataContracts.Enums;
using NLog;
using static Google.Rpc.Context.AttributeContext.Types;

namespace LAYER.Accessors
{
    public class BaseAccessor : ServiceContractBase
    {
        public BaseAccessor()
        {
        }
    }
}
