using Google.Apis.Auth.OAuth2;
using Google.Cloud.Firestore.V1;
using Grpc.Auth;
using Grpc.Core;
using LAYER.Common.Logger;
using System;
using System.Diagnostics;
using System.Net;

namespace LAYER.Common
{
    public class FirestoreProxyHelper
    {
        /// <summary>
        /// Builds a Firestore client whose gRPC channel uses the given credential, after pointing
        /// the process-wide https_proxy variable at the system proxy when one applies to Firestore.
        /// </summary>
        public static FirestoreClient CreateClientWithProxy(GoogleCredential credential)
        {
            Logger.Logger.Log("Initializing Firestore client with proxy support.", TraceEventType.Information);

            // Get the system default proxy
            var defaultProxy = WebRequest.DefaultWebProxy;

            // Uri for Firestore API
            var firestoreUri = new Uri("https://firestore.googleapis.com");

            // Use the proxy only if it is not bypassed for the target URI
            if (defaultProxy != null && !defaultProxy.IsBypassed(firestoreUri))
            {
                // GetProxy returns the target itself when no proxy is used, which is why the
                // authority is compared below.
                Uri proxyUri = defaultProxy.GetProxy(firestoreUri);

                // Check if the proxy is different from the target
                if (proxyUri != null && !string.Equals(proxyUri.Authority, firestoreUri.Authority, StringComparison.OrdinalIgnoreCase))
                {
                    // The variable is set for the whole process and is never cleared, so every
                    // later gRPC channel in this process also goes through this proxy.
                    Logger.Logger.Log($"Configuring legacy gRPC proxy environment variable: {proxyUri}", TraceEventType.Information);
                    // Set relevant environment variables if necessary
                    Environment.SetEnvironmentVariable("https_proxy", proxyUri.ToString());
                }
                else
                {
                    Logger.Logger.Log("Default proxy found but no distinct proxy URI for firestore.googleapis.com.", TraceEventType.Information);
                }
            }
            else
            {
                Logger.Logger.Log("No default proxy detected.", TraceEventType.Information);
            }

            // Create client with channel credentials
            var channelCredentials = credential.ToChannelCredentials();
            // The builder gets only credentials, so any proxy comes from the environment variable
            // set above and must be in place before Build.
            return new FirestoreClientBuilder
            {
                ChannelCredentials = channelCredentials
            }.Build();
        }
    }
}
