/*
 * Serializable description of an instrument; the send code shown uses only VisaAddress, and keeps
 * sessions open for USB addresses.
 */
namespace UltraStation.DataModels
{
	[Serializable]
	public class InstrumentParam
	{
		
		public string Model { get; set; }
		public string ModelName { get; set; }
		public List<string> ChannelList { get; set; }

		public string IpAddress { get; set; }
		public int Port { get; set; }
		public string VisaAddress { get; set; }
		public string ID { get; set; }
	}
}
