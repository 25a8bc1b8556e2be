/*
 * Plain settings record naming a page, an instrument, a model and a model name.
 */
namespace UltraStation.DataModels
{
	public class WaveformDeliveryParam
	{
		public string PageId { get; set; }
		public string Instrument { get; set; }
		public string Model { get; set; }
		public string ModelName { get; set; }
  }
}
