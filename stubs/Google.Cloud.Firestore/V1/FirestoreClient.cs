// Stand-in for the Google.Cloud.Firestore.V1 client (FirestoreClientBuilder, FirestoreClient): only the members the add-in calls; the client holds the channel credentials.
using Grpc.Core;

namespace Google.Cloud.Firestore.V1
{
    public class FirestoreClientBuilder
    {
        public ChannelCredentials ChannelCredentials { get; set; }

        public FirestoreClient Build()
        {
            return new FirestoreClient(ChannelCredentials);
        }
    }

    public class FirestoreClient
    {
        internal FirestoreClient(ChannelCredentials channelCredentials)
        {
            ChannelCredentials = channelCredentials;
        }

        internal ChannelCredentials ChannelCredentials { get; }
    }
}
