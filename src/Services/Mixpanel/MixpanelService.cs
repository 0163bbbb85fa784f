/*
 * Sends analytics events to Mixpanel. Each instance creates its own client, with the device
 * platform as a property attached to every event. TrackAsync builds a track message and sends it
 * only when one is produced, and it discards any exception so the caller is never interrupted.
 */
using Abp.Dependency;
using System;
using Xamarin.Essentials;

namespace Ralvavik.Belnetix.Services.Mixpanel
{
    public class MixpanelService : IMixpanelService, ITransientDependency
    {
        private readonly global::Mixpanel.IMixpanelClient _mixpanelClient;

        public MixpanelService()
        {
            var token = "YOUR_MIXPANEL_TOKEN";

            _mixpanelClient = new global::Mixpanel.MixpanelClient(token, null, new { Platform = DeviceInfo.Platform.ToString() });
        }

        public void TrackAsync(string eventName, object userId, object eventProperties)
        {
            try
            {
                var eventMessage = _mixpanelClient.GetTrackMessage(eventName, userId, eventProperties);
                if (eventMessage != null)
                {
                    _mixpanelClient.Send(eventMessage);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
