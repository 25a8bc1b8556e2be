/*
 * Prism pub/sub event that carries an int payload to its subscribers.
 */
using Prism.Events;

namespace UltraStation.Events
{
    public class CheckedXSyncEvent : PubSubEvent<int>
    {

    }
}
