/*
 * Prism pub/sub event with a string payload and no members of its own.
 */
using Prism.Events;

namespace UltraStation.Events
{
    public class LoadingOpendedEvent : PubSubEvent<string>
    {
    }
}
