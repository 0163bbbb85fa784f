// Stand-in for the Mixpanel package: track messages are built and kept in memory; nothing is sent.
using System.Collections.Generic;

namespace Mixpanel
{
    public class MixpanelMessage
    {
        public string Event { get; set; }

        public IDictionary<string, object> Properties { get; set; }
    }

    public interface IMixpanelClient
    {
        MixpanelMessage GetTrackMessage(string @event, object distinctId, object properties);

        bool Send(params MixpanelMessage[] messages);
    }

    public class MixpanelClient : IMixpanelClient
    {
        private readonly string _token;
        private readonly object _superProperties;

        public MixpanelClient(string token, object config = null, object superProperties = null)
        {
            _token = token;
            _superProperties = superProperties;
        }

        /// <summary>
        /// Every message "sent" by any client of this process, oldest first.
        /// </summary>
        public static List<MixpanelMessage> Sent { get; } = new List<MixpanelMessage>();

        /// <summary>
        /// The super properties, then the event's own (public properties or fields, so tuples
        /// work too), then token and distinct_id.
        /// </summary>
        public MixpanelMessage GetTrackMessage(string @event, object distinctId, object properties)
        {
            var data = new Dictionary<string, object>();
            foreach (var source in new[] { _superProperties, properties })
            {
                if (source == null)
                {
                    continue;
                }

                foreach (var property in source.GetType().GetProperties())
                {
                    data[property.Name] = property.GetValue(source);
                }

                foreach (var field in source.GetType().GetFields())
                {
                    data[field.Name] = field.GetValue(source);
                }
            }

            data["token"] = _token;
            data["distinct_id"] = distinctId;
            return new MixpanelMessage { Event = @event, Properties = data };
        }

        public bool Send(params MixpanelMessage[] messages)
        {
            lock (Sent)
            {
                Sent.AddRange(messages);
            }

            return true;
        }
    }
}
