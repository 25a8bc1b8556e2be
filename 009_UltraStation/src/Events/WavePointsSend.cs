/*
 * Prism pub/sub event that publishes a WavePointsSendData payload to its subscribers.
 */
using Prism.Events;
using UltraStation.Events.EventDatas;

namespace UltraStation.Events
{
    public class WavePointsSend : PubSubEvent<WavePointsSendData>
    {
    }
}
