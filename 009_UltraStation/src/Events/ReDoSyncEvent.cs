/*
 * Prism pub/sub event carrying a bool payload, with no added members.
 */
using Prism.Events;

namespace UltraStation.Events
{
    public class ReDoSyncEvent : PubSubEvent<bool>
    {
    }
}
