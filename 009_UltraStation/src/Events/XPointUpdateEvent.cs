/*
 * Prism pub/sub event that publishes an XPointUpdateEventData payload to its subscribers.
 */
using Prism.Events;
using UltraStation.Events.EventDatas;

namespace UltraStation.Events
{
    public class XPointUpdateEvent : PubSubEvent<XPointUpdateEventData>
    {
    }
}
