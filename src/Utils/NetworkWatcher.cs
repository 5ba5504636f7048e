/*
 * Relays the static NetworkChange.NetworkAvailabilityChanged event as the add-in's own event,
 * wrapping IsAvailable in NetworkWatcherEventArgs. Nothing is raised until
 * InitializeNetworkWatcher subscribes, and StopWatching unsubscribes.
 */
using System;
using System.Net.NetworkInformation;

namespace LAYER.Utils
{
    /// <summary>
    /// Passes the system's network availability changes on to the add-in.
    /// </summary>
    public static class NetworkWatcher
    {
        public static event EventHandler<NetworkWatcherEventArgs> OnNetworkAvailabilityChanged;

        public static void InitializeNetworkWatcher()
        {
            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
        }

        public static void StopWatching()
        {
            NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
        }

        private static void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // NetworkChange raises this on a background thread, so handlers that update UI must
            // marshal back to it.
            OnNetworkAvailabilityChanged?.Invoke(sender, new NetworkWatcherEventArgs(e.IsAvailable));
        }
    }
}
