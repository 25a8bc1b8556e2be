/*
 * Prism event with a bool payload; SectionZoomChecked is state on the event instance and is not
 * sent by Publish.
 */
using Prism.Events;

namespace UltraStation.Events
{
    public class SectionZoomCheckedSyncEvent : PubSubEvent<bool>
    {
        public bool SectionZoomChecked { get; set; }
    }
}
