/*
 * Plain record describing a saved waveform file: its paths, identifier, folder and last edit time.
 */
namespace UltraStation.DataModels
{
	public class WaveFileModel
	{
		public string FilePath { get; set; }
		public string FileName { get; set; }
		public string FileId { get; set; }
		public DateTime LastEditTime { get; set; }
		public string FormatPath { get; set; }
		public string Folder { get; set; }
		public string FolderPath { get; set; }
	}
}
