/*
 * Payload of the WavePointsSend event: the point values plus the amplitude, offset, sample rate,
 * frequency, length and selected instrument that go with them.
 */
using OxyPlot;

namespace UltraStation.Events.EventDatas
{
    public class WavePointsSendData
    {
		public bool IsNewPage { get; set; }
		public string FileId { get; set; }
		public double Ampl { get; set; }
		public int WaveLength { get; set; }
		public double Offset { get; set; }
		public double SampleRate { get; set; }
		public int Frequency { get; set; }
		public string SelectedIns { get; set; }
		public List<float> WavePoints { get; set; }
	}
}
