/*
 * Carries one flag, Connected, set once from the system's network-availability value.
 */
using System;

namespace LAYER.Utils
{
    public class NetworkWatcherEventArgs : EventArgs
    {
        public NetworkWatcherEventArgs(bool connected)
        {
            Connected = connected;
        }

        public bool Connected { get; }
    }
}
