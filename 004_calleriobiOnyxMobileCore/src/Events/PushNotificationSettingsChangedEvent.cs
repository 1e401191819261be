/*
 * Prism event whose payload is a single bool value.
 */
using Prism.Events;

namespace callerio.biOnyx.Mobile.Core.Events
{
    public class PushNotificationSettingsChangedEvent : PubSubEvent<bool>
    {
    }
}
