/*
 * Payload of XPointUpdateEvent: an int CheckedX plus NewXPoint, kept as a string.
 */
using OxyPlot;

namespace UltraStation.Events.EventDatas
{
    public class XPointUpdateEventData
    {
		public XPointUpdateEventData()
		{
		}

		public int CheckedX { get; set; }

		public string NewXPoint { get; set; }

	}
}
