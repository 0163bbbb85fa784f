/*
 * Declares one call that tracks an event for a user id with arbitrary properties; it returns void
 * despite its Async name.
 */
namespace Ralvavik.Belnetix.Services.Mixpanel
{
    public interface IMixpanelService
    {
        void TrackAsync(string eventName, object userId, object eventProperties);
    }
}
