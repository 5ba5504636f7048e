// Stand-in part of Google.Cloud.Firestore: reads the bearer token out of gRPC channel credentials by running their own auth interceptors.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace Google.Cloud.Firestore
{
    internal static class CallToken
    {
        /// <summary>
        /// Runs every auth interceptor of the credentials and gives the last "authorization" entry.
        /// </summary>
        internal static async Task<string> GetAuthorizationAsync(ChannelCredentials credentials, CancellationToken cancellationToken)
        {
            var interceptors = new List<AsyncAuthInterceptor>();
            credentials?.InternalPopulateConfiguration(new ChannelConfigurator(), interceptors);

            string authorization = null;
            foreach (var interceptor in interceptors)
            {
                var metadata = new Metadata();
                var context = new AuthInterceptorContext("https://firestore.googleapis.com/google.firestore.v1.Firestore", "Listen", cancellationToken);
                await interceptor(context, metadata).ConfigureAwait(false);
                authorization = metadata.LastOrDefault(e => e.Key == "authorization")?.Value ?? authorization;
            }
            return authorization;
        }

        private class ChannelConfigurator : ChannelCredentialsConfiguratorBase
        {
            public override void SetInsecureCredentials(object state)
            {
            }

            public override void SetSslCredentials(object state, string rootCertificates, KeyCertificatePair keyCertificatePair, VerifyPeerCallback verifyPeerCallback)
            {
            }

            public override void SetCompositeCredentials(object state, ChannelCredentials channelCredentials, CallCredentials callCredentials)
            {
                channelCredentials.InternalPopulateConfiguration(this, state);
                callCredentials.InternalPopulateConfiguration(new CallConfigurator(), state);
            }
        }

        private class CallConfigurator : CallCredentialsConfiguratorBase
        {
            public override void SetCompositeCredentials(object state, IReadOnlyList<CallCredentials> credentials)
            {
                foreach (var callCredentials in credentials)
                {
                    callCredentials.InternalPopulateConfiguration(this, state);
                }
            }

            public override void SetAsyncAuthInterceptorCredentials(object state, AsyncAuthInterceptor interceptor)
            {
                ((List<AsyncAuthInterceptor>)state).Add(interceptor);
            }
        }
    }
}
