// Stand-in for the Intercom client library: only the members the add-in calls; it records each event with System.Diagnostics.Trace instead of sending it.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Intercom.Core;
using Intercom.Data;

namespace Intercom.Core
{
    public class Authentication
    {
        public Authentication(string appToken)
        {
        }
    }
}

namespace Intercom.Data
{
    public class Metadata : Dictionary<string, object>
    {
    }

    public class Event
    {
        public string event_name { get; set; }

        public long? created_at { get; set; }

        public string user_id { get; set; }

        public Metadata metadata { get; set; }
    }
}

namespace Intercom.Clients
{
    public class EventsClient
    {
        public EventsClient(Authentication authentication)
        {
        }

        /// <summary>
        /// Records the event to Trace.
        /// </summary>
        public Event Create(Event @event)
        {
            var metadata = @event.metadata == null ? string.Empty : string.Join(", ", @event.metadata.Select(m => m.Key + "=" + m.Value));
            Trace.WriteLine($"Intercom event \"{@event.event_name}\" user {@event.user_id} at {@event.created_at}: {metadata}");
            return @event;
        }
    }
}
