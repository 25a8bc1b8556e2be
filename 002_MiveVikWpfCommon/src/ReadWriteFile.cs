/*
 * Reads and writes single-channel waveform files. Each reader takes a directory and asks
 * GetFileTotalPath for the first file in it with the matching extension. It then fills out-lists:
 * RAF is a bare stream of 32-bit floats, BIN is a fixed header followed by floats whose times come
 * from the header's x increment and origin, and CSV is a header line followed by time,value rows.
 * The writers take a directory and a file name joined as plain strings, and they produce the RAF
 * and CSV layouts that the matching readers accept.
 */
using System.Globalization;
using System.Text;
using MiveVik.WpfCommon.Enums;

namespace MiveVik.WpfCommon
{
    public class ReadWriteFile
    {
        // 获取波形文件的全路径
        public static string GetFileTotalPath(string filePath, WaveFileType fileType)
        {
            // An empty string comes back when the directory holds no file with the wanted
            // extension; the readers below then pass that empty path to File.Open or StreamReader,
            // which throw on it.
            string totalPath = string.Empty;
            DirectoryInfo directory = new DirectoryInfo(filePath);
            FileInfo[] files;
            // WaveFileType.CSV and any value not listed here fall to the default branch and search
            // for *.csv.
            switch (fileType)
            {
                case WaveFileType.ARB:
                    files = directory.GetFiles("*.arb");
                    break;
                case WaveFileType.RAF:
                    files = directory.GetFiles("*.raf");
                    break;
                case WaveFileType.BIN:
                    files = directory.GetFiles("*.bin");
                    break;
                case WaveFileType.WFM:
                    files = directory.GetFiles("*.wfm");
                    break;
                default:
                    files = directory.GetFiles("*.csv");
                    break;
            }
            // When several files match, only the first one that GetFiles returns is used.
            if (files.Count() > 0)
            {
                totalPath = files[0].FullName;
            }
            return totalPath;
        }

        // 读取arb波形文件
        public static void ReadDataFromARB(string filePath, out List<float> data)
        {
            FileStream stream = File.Open(GetFileTotalPath(filePath, WaveFileType.ARB), FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader reader = new BinaryReader(stream);
            long length = stream.Length;
            data = new List<float>();
            reader.Close();
        }

        // 读取raf波形文件
        public static void ReadDataFromRAF(string filePath, out List<float> data)
        {
            FileStream stream = File.Open(GetFileTotalPath(filePath, WaveFileType.RAF), FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader reader = new BinaryReader(stream);
            // The stream is read as consecutive little-endian 32-bit floats, so the sample count
            // is the byte length divided by 4 and leftover bytes are ignored: a 1000-byte file
            // gives 250 samples, and a 1002-byte file also gives 250.
            int length = (int)stream.Length;
            data = new List<float>();
            for (int i = 0; i < length / 4; i++)
            {
                data.Add(reader.ReadSingle());
            }
            reader.Close();
        }

        // 将波形数据写入raf文件中
        public static void WriteDataToRAF(string filePath, string fileName, List<float> data)
        {
            // filePath and fileName are joined as written, so filePath must end with its
            // separator; FileMode.Create replaces an existing file. Each float takes 4 bytes, the
            // layout ReadDataFromRAF reads back.
            BinaryWriter writer = new BinaryWriter(new FileStream(filePath + fileName, FileMode.Create));
            foreach (var v in data)
            {
                writer.Write(v);
            }
            writer.Close();
        }

        // 读取bin波形文件
        public static void ReadDataFromBIN(string filePath, out List<double> times, out List<float> data)
        {
            using FileStream stream = File.Open(GetFileTotalPath(filePath, WaveFileType.BIN), FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader reader = new BinaryReader(stream);
            int length = (int)stream.Length;
            // The header opens with two 2-byte text fields. The second holds the version as
            // decimal digits, and Convert.ToInt16 throws if those bytes are not a number. Version
            // 3 or higher widens the next field from 4 to 8 bytes.
            var head = Encoding.UTF8.GetString(reader.ReadBytes(2));
            string version = Encoding.UTF8.GetString(reader.ReadBytes(2));
            if (Convert.ToInt16(version) >= 3)
            {
                reader.ReadInt64();//bits32内存中对齐所占字节大小
            }
            else
            {
                reader.ReadInt32();//bits32内存中对齐所占字节大小
            }
            // The header fields are read in their fixed order so the stream reaches the sample
            // data; freeSize, WaveformBufferSize, xInc and xOrigin feed the sample count and the
            // time axis below.
            var freeSize = reader.ReadInt32();//总,用了几个空闲段
            var segIndex = reader.ReadInt32();//当前段索引
            var waveformCount = reader.ReadInt32();
            var allWaveformCount = reader.ReadInt32();
            var waveArrayCount = reader.ReadInt32();
            var waveIndex = reader.ReadInt32();
            var maxValue = reader.ReadSingle();
            var xInc = reader.ReadDouble();
            var xOrigin = reader.ReadDouble();
            var xReference = reader.ReadDouble();
            var dataType = reader.ReadInt32();
            var timeType = reader.ReadInt32();
            var windowString = Encoding.UTF8.GetString(reader.ReadBytes(16));
            var timeBaseStr = Encoding.UTF8.GetString(reader.ReadBytes(16));
            var labelString = Encoding.UTF8.GetString(reader.ReadBytes(24));
            var cursorMarker = Encoding.UTF8.GetString(reader.ReadBytes(16));
            var offset = reader.ReadDouble();
            var checkSum = reader.ReadUInt32();
            var WaveformBufferSize = reader.ReadInt32();
            var cntType = reader.ReadInt16();
            var srcType = reader.ReadInt16();
            var segId = reader.ReadInt32();
            // Version 3 or higher skips 4 more header bytes and subtracts a larger fixed amount
            // from the byte length; what remains, divided by 4, is the number of floats read.
            if (Convert.ToInt16(version) >= 3)
            {
                reader.ReadBytes(4);
                length -= 16 + freeSize + WaveformBufferSize;
            }
            else
            {
                length -= 12 + freeSize + WaveformBufferSize;
            }           
            data = new List<float>();
            times = new List<double>();
            // Each sample's time is its index times xInc plus xOrigin: with xInc 1e-6 and xOrigin
            // -0.001, sample 3 gets -0.000997.
            for (int i = 0; i < length / 4; i++)
            {
                times.Add(i * xInc + xOrigin);
                data.Add(reader.ReadSingle());
            }
            reader.Close();
        }

        // 读取CSV文件
        public static void ReadDataFromCSV(string filePath, out List<double> times, out List<float> data)
        {
            var path = GetFileTotalPath(filePath, WaveFileType.CSV);
            data = new List<float>();
            times = new List<double>();
            using (StreamReader reader = new StreamReader(path))
            {
                // The first line is a header and is skipped. Each later row needs time in column 0
                // and value in column 1, parsed with the invariant culture as written. A row with
                // fewer columns throws.
                var dataHead = reader.ReadLine().Split(',');
                while (!reader.EndOfStream)
                {
                    var rowData = reader.ReadLine().Split(',');
                    if (rowData != null)
                    {
                        data.Add(Convert.ToSingle(rowData[1], CultureInfo.InvariantCulture));
                        times.Add(Convert.ToDouble(rowData[0], CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        // 将数据写入CSV文件中
        public static void WriteDataToCSV(string filePath, string fileName, List<double> times, List<float> data)
        {
            // The path is built by plain concatenation, and StreamWriter replaces any existing
            // file with that name.
            StreamWriter writer = new StreamWriter(filePath + fileName);
            // Column order matches what ReadDataFromCSV expects. Numbers are written with the
            // invariant culture, so a decimal comma never meets the field separator. Only as many
            // rows as the shorter list holds are written.
            writer.WriteLine("Time(s),CH1V");
            var Min_Count = Math.Min(times.Count, data.Count);
            for (int i = 0; i < Min_Count; i++)
            {
                writer.WriteLine(times[i].ToString(CultureInfo.InvariantCulture) + "," + data[i].ToString(CultureInfo.InvariantCulture));
            }
            writer.Close();
        }
    }
}
