/*
 * Prism event carrying an int payload through the event aggregator.
 */
using Prism.Events;

namespace callerio.biOnyx.Mobile.Core.Events
{
    public class UpdateProgressEvent : PubSubEvent<int>
    {
    }
}
