using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Layer.Common.DataContracts;
using Layer.Common.DataContracts.Enums;
using LAYER.Common.Logger;
using LAYER.Contracts;
using Newtonsoft.Json;
using Unity;

namespace LAYER
{
    /// <summary>
    /// Changed elements waiting to be synced. The items are kept in a JSON snapshot under the
    /// user's application data folder and are sent in the background after each snapshot; an item
    /// leaves the queue only after a sync that carried it succeeded.
    /// </summary>
    public class ElementQueue
    {
        private static readonly string SnapshotPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Layer", "queue.json");

        private readonly List<QueueItem> _items;
        private readonly object _lock = new object();
        private int _sending = 0;

        /// <summary>
        /// Loads the items left by the last snapshot.
        /// </summary>
        public ElementQueue()
        {
            _items = File.Exists(SnapshotPath)
                ? JsonConvert.DeserializeObject<List<QueueItem>>(File.ReadAllText(SnapshotPath)) ?? new List<QueueItem>()
                : new List<QueueItem>();
        }

        public void Add(QueueItem item)
        {
            lock (_lock)
            {
                _items.Add(item);
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _items.Clear();
            }
        }

        /// <summary>
        /// Writes the items to disk, then starts sending them.
        /// </summary>
        public void SaveSnapshot()
        {
            lock (_lock)
            {
                WriteSnapshot();
            }

            Send();
        }

        private void WriteSnapshot()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SnapshotPath));
            File.WriteAllText(SnapshotPath, JsonConvert.SerializeObject(_items));
        }

        /// <summary>
        /// Sends the items on a background thread, one send at a time, while a user is signed in
        /// and a model is bound. A failed send keeps every item for the next snapshot.
        /// </summary>
        private void Send()
        {
            var app = App.Instance;
            if (app == null || string.IsNullOrWhiteSpace(App.UserContext?.LocalId) || string.IsNullOrWhiteSpace(app.ModelRevitId))
            {
                return;
            }

            if (Interlocked.CompareExchange(ref _sending, 1, 0) != 0)
            {
                return;
            }

            Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        QueueItem[] items;
                        lock (_lock)
                        {
                            items = _items.ToArray();
                        }

                        if (items.Length == 0)
                        {
                            return;
                        }

                        var response = await app.Container.Resolve<IProjectManager>().SyncElements(App.UserContext, new SyncRequest
                        {
                            Elements = items.Select(i => i.Element).ToArray()
                        });

                        if (response.ResponseCode != ResponseCodeType.Success)
                        {
                            Logger.Log($"Queue sync failed: {response.ResponseCode}", TraceEventType.Warning);
                            return;
                        }

                        // Items added while the send ran stay and go out on the next round.
                        lock (_lock)
                        {
                            var sent = new HashSet<QueueItem>(items);
                            _items.RemoveAll(sent.Contains);
                            WriteSnapshot();
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log("Queue sync threw an error", TraceEventType.Error, e);
                }
                finally
                {
                    Interlocked.Exchange(ref _sending, 0);
                }
            });
        }
    }
}
