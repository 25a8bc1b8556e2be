/*
 * Prism pub/sub event with an untyped object payload, so subscribers must cast it.
 */
using Prism.Events;

namespace UltraStation.Events
{
    public class WavePageInitEvent : PubSubEvent<object>
    {
    }
}
