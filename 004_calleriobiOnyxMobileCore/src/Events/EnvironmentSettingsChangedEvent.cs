/*
 * Prism event whose payload is the new EnvironmentSettings instance.
 */
using Prism.Events;

namespace callerio.biOnyx.Mobile.Core.Events
{
    public class EnvironmentSettingsChangedEvent : PubSubEvent<Environment.EnvironmentSettings>
    {
    }
}
