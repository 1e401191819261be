/*
 * Payload-less Prism event, published and subscribed through the event aggregator.
 */
using Prism.Events;

namespace callerio.biOnyx.Mobile.Core.Events
{
    public class UpdateApTemplatesEvent : PubSubEvent
    {
    }
}
