using System;
using Layer.Common.DataContracts;

namespace LAYER
{
    /// <summary>
    /// One changed element waiting to be synced, with the time the change was seen.
    /// </summary>
    public class QueueItem
    {
        public SyncElement Element { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
