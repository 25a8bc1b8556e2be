/*
 * Holds per-model waveform command settings. The index of StoragePosition in StoragePositionList
 * selects the matching entry in WaveCommandList, MaxDataLength, MinDataLength, MaxPoints and
 * WaveParameterCommandList.
 */
namespace UltraStation.DataModels
{
	[Serializable]
	public class InstrumentCommandParam
	{
		public string Model { get; set; }
		public string ModelName { get; set; }
		public List<string> ChannelList { get; set; }
		public string Channel { get; set; }
		public bool IsOutput { get; set; }
		public string Option { get; set; }
		public string OptionQuery { get; set; }
		public string OptionResponse { get; set; }
		public string ChannelOutputCommand { get; set; }
		
		public List<string> StoragePositionList { get; set; }
		public string StoragePosition { get; set; }
		public List<string> WaveCommandList { get; set; }
		public List<int> MaxDataLength { get; set; }
		public List<int> MinDataLength { get; set; }
		public List<long> MaxPoints { get; set; }
		public string ContinueFlag { get; set; }
		public string EndFlag { get; set; }
		public float Amplitude { get; set; }
		public float Frequency { get; set; }
		public float SampleRate{ get; set; }
		public long MaxSRate { get; set; }
		public long MinSRate { get; set; }
		/// <summary>
		/// The full-scale code that GetBinaryValue maps the top of the amplitude range to.
		/// </summary>
		public long MaxCode { get; set; } = 32767;
		public double MaxVpp { get; set; }
		
		public string WaveCommand()
		{
			// An unknown StoragePosition gives an empty template; a known one expects
			// WaveCommandList to have an entry at the same index.
			var index = this.StoragePositionList.IndexOf(StoragePosition);
			if (index < 0)
			{
				return "";
			}
			return WaveCommandList[index];
		}

		public int GetMaxDataLength()
		{
			var index = StoragePositionList.IndexOf(StoragePosition);
			// Fallbacks when StoragePosition is not found: 16384 points per block here, and 8 for
			// both the minimum and the total point limit.
			if (index < 0)
			{
				return 16384;
			}
			return MaxDataLength[index];
		}
		public int GetMinDataLength()
		{
			var index = StoragePositionList.IndexOf(StoragePosition);
			if (index < 0)
			{
				return 8;
			}
			return MinDataLength[index];
		}
		public long GetMaxPoints()
		{
			var index = StoragePositionList.IndexOf(StoragePosition);
			if (index < 0)
			{
				return 8;
			}
			return MaxPoints[index];
		}

		public List<string> WaveParameterCommandList { get; set; } = new List<string>();
		public List<string> GetWaveParameterCommandList()
		{
			var index = StoragePositionList.IndexOf(StoragePosition);
			// A matching entry is a single ';'-separated string that is split into commands;
			// otherwise the whole list is returned unsplit, one command per entry.
			if (index >= 0 && index < WaveParameterCommandList.Count)
			{
				return WaveParameterCommandList[index].Split(';').ToList();
			}
			return WaveParameterCommandList;
		}

	}
}
