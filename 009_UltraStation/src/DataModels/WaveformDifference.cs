/*
 * Plain data record: a draw type, two OxyPlot points, an index range and a float array.
 */
using OxyPlot;

namespace UltraStation.DataModels
{
    public class WaveformDifference
    {
        public string DrawType { get; set; }
        public DataPoint PreLinePoint { get; set; }
        public DataPoint CurrentPoint { get; set; }
        public int startIndex { get; set; }
        public int EndIndex { get; set; }
        public float[] difference { get; set; }
    }
}
