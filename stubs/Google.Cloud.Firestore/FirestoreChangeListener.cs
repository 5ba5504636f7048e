// Stand-in for Google.Cloud.Firestore's FirestoreChangeListener: the running listen task and its stop.
using System.Threading;
using System.Threading.Tasks;

namespace Google.Cloud.Firestore
{
    public sealed class FirestoreChangeListener
    {
        private readonly CancellationTokenSource _cancelSource;

        internal FirestoreChangeListener(Task listenerTask, CancellationTokenSource cancelSource)
        {
            ListenerTask = listenerTask;
            _cancelSource = cancelSource;
        }

        public Task ListenerTask { get; }

        /// <summary>
        /// Unlike the library's StopAsync, this takes no cancellation token.
        /// </summary>
        public Task StopAsync()
        {
            _cancelSource.Cancel();
            return ListenerTask;
        }
    }
}
