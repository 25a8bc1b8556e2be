/*
 * Prism pub/sub event that hands subscribers a WaveItemModel; it adds no members.
 */
using Prism.Events;
using UltraStation.DataModels;

namespace UltraStation.Events
{
    public  class RemoveWavePageEvent : PubSubEvent<WaveItemModel>
    {
    }
}
