/*
 * Request body that wraps the array of SyncElement items to sync.
 */
namespace Layer.Common.DataContracts
{
    public sealed class SyncRequest
    {
        public SyncElement[] Elements { get; set; }
    }
}
