/*
 * Loads waveform files into WaveFileData, filling Datas with float samples and Head with whatever
 * the file's header supplies. The BIN, ARB, RAF, TXT and CSV readers each finish by setting
 * Head.DataNumber to the number of samples actually read. The binary readers compare the first
 * bytes with a text tag: a match selects the headered layout, and otherwise the file is read as
 * raw samples. The text readers recognise the 15-line header block that WaveFileWrite emits,
 * taking the amplitude from its third line and the sample rate from its sixth; otherwise each line
 * is a sample. CSV input can also carry time columns or start and step fields, from which a sample
 * rate is derived.
 */
using System.Globalization;
using System.Text;
using BrileLix.Math.Common.DataModels;
namespace BrileLix.Math.WaveFiles
{
    public class WaveFileRead
    {
        /// <summary>
        /// 读取泰克（Tektronix ）BIN格式数据
        /// </summary>
        /// <param name="fileTotalPath">文件完整路径</param>
        public static WaveFileData ReadDataFromBIN(string fileTotalPath)
        {
            WaveFileData waveData = new WaveFileData();
            waveData.Head = new FileHead();
            List<float> datas = new List<float>();
            // The file is opened with FileShare.None, so the read fails while another process
            // holds it open. It is closed when the read ends, also on an error.
            using FileStream fs = File.Open(fileTotalPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader reader = new BinaryReader(fs);
            // Starts as the file length. The raw branch turns it into the number of floats left
            // after the four probe bytes, and the headered branch replaces it with dataBytes / 4.
            int dataCount = (int)fs.Length;
            byte[] firstBytes = reader.ReadBytes(4);
            string textHeader = Encoding.UTF8.GetString(firstBytes);
            // Headered files start with a two-letter tag and a two-character version;
            // Convert.ToInt16 throws a FormatException if the version characters are not a number.
            if (textHeader.Substring(0, 2) == "RG")
            {
                int version = Convert.ToInt16(textHeader.Substring(2, 2));
                // Version 3 and later store an eight-byte field here and earlier versions a
                // four-byte one; it is skipped either way.
                if (version >= 3)
                {
                    reader.ReadInt64();
                }
                else
                {
                    reader.ReadInt32();
                }
                reader.ReadInt32(); // 转数据程序运行过程中产生的错误代码；没有错误时这里的值为0。
                reader.ReadInt32();// 用户程序在运行过程中通过 ERROR_STRING 功能返回的程序错误返回信息
                reader.ReadInt32();//  用户程序在运行过程中通过 TO_SCREEN 功能返回的要在SCREEN.TXT文件中看到的程序输出信息。
                reader.ReadInt32();//  原始数据文件包含的数据块数
                int dataBytes = reader.ReadInt32();// 转数据之后的数据文件数据块中包含实际数据的字节数。
                reader.ReadInt32();// 代表实际数据的字节在数据块中的字节偏移量，数据排列是从左到右。
                reader.ReadSingle(); // 数据槽已经使用的比例，值在 0（数据槽未用）到 1（数据槽已用完）之间
                reader.ReadDouble();// 每次采集开始的时间，以 GPS 时间表示，整数部分是秒数，小数部分（顺序可能相反）是实际数值在 2-32 范围的。
                double timeStep = reader.ReadDouble();// 相邻波形点的时间间隔，以秒为单位
                reader.ReadDouble();// 距离两个波形中心的时间（波形由 510 个点组成，而波形中心在波形的第 255 个和第 256 个之间。波形从 -255*GPS_TIMESTEP 开始。
                reader.ReadInt32();// 原始数据中每次求均值累加的波形个数，一般 1000VS 系列支持 1000次的连续累加，为了方便进行高容量传输，数据被量化成 16bit 的整形数。
                reader.ReadInt32();// 数据采集时间积分时钟时间。
                // These reads only move past header fields whose values are discarded. With them,
                // samples start at byte 168 for version 3 or later and at byte 164 otherwise, so
                // the reads must keep this order and these sizes.
                Encoding.UTF8.GetString(reader.ReadBytes(16));
                Encoding.UTF8.GetString(reader.ReadBytes(16));
                Encoding.UTF8.GetString(reader.ReadBytes(24));
                Encoding.UTF8.GetString(reader.ReadBytes(16));
                reader.ReadDouble();
                reader.ReadUInt32();
                reader.ReadInt32();
                reader.ReadInt16();
                reader.ReadInt16();
                reader.ReadInt32();
                // The loop below reads dataCount floats, four bytes each.
                dataCount = dataBytes / 4;
                // A rate that is not a multiple of 100 gets 1 added before flooring, so a computed
                // 999999.9 becomes 1000000, while an exact 1000000 stays.
                double sampleRate = 1.0 / timeStep;
                if (sampleRate % 100 != 0)
                    sampleRate += 1;
                waveData.Head.SampleRate = System.Math.Floor(sampleRate);
            }
            else
            {
                // In a raw file the four probe bytes are the first float sample, followed by
                // (length - 4) / 4 more. A 400-byte file gives 100 samples, and a trailing partial
                // float is ignored.
                datas.Add(BitConverter.ToSingle(firstBytes, 0));
                dataCount -= 4;
                dataCount = dataCount / 4;
            }
            for (int i = 0; i < dataCount; i++)
                datas.Add(reader.ReadSingle());
            reader.Close();
            waveData.Datas = datas;
            waveData.Head.DataNumber = datas.Count();
            return waveData;
        }

        /// <summary>
        /// 读取泰克数字源ARB格式数据
        /// </summary>
        /// <param name="fileTotalPath">文件完整路径</param>
        public static WaveFileData ReadDataFromARB(string fileTotalPath)
        {
            WaveFileData waveData = new WaveFileData();
            waveData.Head = new FileHead();
            List<float> datas = new List<float>();
            // This stream has no using block of its own; disposing the BinaryReader below also
            // closes it, because BinaryReader closes its stream by default.
            FileStream fs = File.Open(fileTotalPath, FileMode.Open, FileAccess.Read, FileShare.None);
            using (BinaryReader reader = new BinaryReader(fs))
            {
                int num = (int)fs.Length;
                byte[] textHead = reader.ReadBytes(4);
                string headStr = Encoding.UTF8.GetString(textHead);
                // The writer's five-byte cookie: four bytes are compared here and the fifth is
                // skipped next. TYP, AMP, NPT, MODE, rate, LEN and eight reserved ints follow,
                // which makes a 65-byte header.
                if (headStr == "RIGO")
                {
                    reader.ReadBytes(1); //A
                    waveData.Head.Cookie = "RIGOL";
                    waveData.Head.Type = Encoding.UTF8.GetString(reader.ReadBytes(3)); //TYP
                    waveData.Head.Amp = reader.ReadDouble(); //AMP
                    waveData.Head.DataNumber = reader.ReadInt32(); //NPT
                    waveData.Head.Mode = Encoding.UTF8.GetString(reader.ReadBytes(1)); //MODE                                             
                    waveData.Head.SampleRate = reader.ReadDouble(); //FREQ/SRATE
                    waveData.Head.FileHeadLength = reader.ReadInt32(); //LEN
                    for (int i = 0; i < 8; i++)
                        reader.ReadInt32();

                    // num counts bytes, two per 16-bit sample, so the loop reads exactly the
                    // DataNumber samples named in the header, whatever the file length.
                    num = waveData.Head.DataNumber * 2;
                }
                else
                {
                    waveData.Head.Cookie = "RIGOL";
                    waveData.Head.Type = "Arb";
                    waveData.Head.Amp = 1.0;
                    waveData.Head.Mode = "";
                    waveData.Head.FileHeadLength = 15;
                    // In a raw file, rewinding makes the four probe bytes the first two samples.
                    // num stays the file length, so an odd last byte is left unread, and
                    // SampleRate is never set.
                    fs.Seek(0, SeekOrigin.Begin);
                }
                for (int i = 0; i < num / 2; i++)
                {
                    short waveValue = reader.ReadInt16();
                    // Dividing by 32767 makes 32767 read as 1.0 and -32768 as slightly below -1.0.
                    // WriteDataToARB scales by 2 / Amp, so with Amp 2 a written 0.5 comes back as
                    // 16383 / 32767, about 0.49998.
                    datas.Add((float)(waveValue / 32767.0));
                }
                reader.Close();
            }
            waveData.Datas = datas;
            waveData.Head.DataNumber = datas.Count();
            return waveData;
        }

        /// <summary>
        /// 读取泰克数字源RAF格式数据
        /// </summary>
        /// <param name="fileTotalPath">文件完整路径</param>
        public static WaveFileData ReadDataFromRAF(string fileTotalPath)
        {
            WaveFileData waveData = new WaveFileData();
            waveData.Head = new FileHead();
            List<float> datas = new List<float>();
            // The file is closed when the read ends, also on an error.
            using FileStream fs = File.Open(fileTotalPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader reader = new BinaryReader(fs);
            int num = (int)fs.Length;
            byte[] textHeader = reader.ReadBytes(4);
            if (Encoding.UTF8.GetString(textHeader) == "RIGO")
            {
                reader.ReadBytes(1); //A
                waveData.Head.Cookie = "RIGOL";
                waveData.Head.Type = Encoding.UTF8.GetString(reader.ReadBytes(3)); //TYP
                waveData.Head.Amp = reader.ReadDouble(); //AMP
                waveData.Head.DataNumber = reader.ReadInt32(); //NPT
                waveData.Head.Mode = Encoding.UTF8.GetString(reader.ReadBytes(1)); //MODE                                             
                waveData.Head.SampleRate = reader.ReadDouble(); //FREQ/SRATE
                waveData.Head.FileHeadLength = reader.ReadInt32(); //LEN
                for (int i = 0; i < 8; i++)
                    reader.ReadInt32();

                // Headered RAF holds 32-bit floats, four bytes each, read DataNumber times;
                // ExtendData8 records that sample type.
                num = waveData.Head.DataNumber * 4;
                waveData.Head.ExtendData8 = "float";
                for (int i = 0; i < num / 4; i++)
                    datas.Add(reader.ReadSingle());
            }
            else
            {
                waveData.Head.ExtendData8 = "u16";
                // Bytes 4 to 7 decide between a raw stream and a file with its own binary header.
                byte[] nextBytes = reader.ReadBytes(4);
                // BitConverter.ToString formats bytes as hex pairs joined by "-": the header's
                // 16-bit words 1 and 0 read "01-00" and "00-00".
                string head0 = BitConverter.ToString(nextBytes, 0, 2);
                string head1 = BitConverter.ToString(nextBytes, 2, 2);
                if (head0 == "01-00" && head1 == "00-00") //数字源有一个48字节的数据头
                {
                    // Samples start after byte 56: eight probe bytes, 24 skipped bytes, the
                    // eight-byte sample rate and 16 more skipped bytes, hence num -= 56.
                    reader.ReadBytes(24);
                    waveData.Head.SampleRate = reader.ReadDouble();
                    reader.ReadBytes(16);
                    num -= 56;
                }
                else
                {
                    // With no inner header, the eight probe bytes are the first four samples. Each
                    // is kept as its raw UInt16 value from 0 to 65535, unscaled, like the samples
                    // read below.
                    datas.Add(BitConverter.ToUInt16(textHeader, 0));
                    datas.Add(BitConverter.ToUInt16(textHeader, 2));
                    datas.Add(BitConverter.ToUInt16(nextBytes, 0));
                    datas.Add(BitConverter.ToUInt16(nextBytes, 2));
                    num -= 8;
                }
                // num / 2 drops an odd trailing byte.
                for (int i = 0; i < num / 2; i++)
                    datas.Add(reader.ReadUInt16());
            }
            reader.Close();
            waveData.Datas = datas;
            waveData.Head.DataNumber = datas.Count();

            return waveData;
        }

        /// <summary>
        /// TXT格式
        /// </summary>
        /// <param name="fileTotalPath">文件完整路径</param>
        public static WaveFileData ReadDataFromTXT(string fileTotalPath)
        {
            WaveFileData waveData = new WaveFileData();
            waveData.Head = new FileHead();
            List<float> datas = new List<float>();
            using (StreamReader sr = new StreamReader(fileTotalPath))
            {
                string lineTitle = sr.ReadLine();
                // An empty file skips straight to the end and yields no samples, with DataNumber
                // 0.
                if (lineTitle != null)
                {
                    // Header detection compares the text before the first colon with the cookie
                    // that the binary readers set and that WaveFileWrite writes as its first line.
                    if (lineTitle.Split(':')[0].Equals("RIGOL"))
                    {
                        // Consumes the 14 lines after the cookie and keeps only i = 1 (AMP, with
                        // the Vpp unit removed) and i = 4 (Sample Rate), both parsed with the
                        // current culture. The other lines, DATA Number among them, are discarded.
                        for (int i = 0; i < 14; i++)
                        {
                            if (i == 1)
                            {
                                string[] titleAmp = sr.ReadLine().Split(':');
                                if (titleAmp.Count() == 2)
                                {
                                    waveData.Head.Amp = double.Parse(titleAmp[1].Replace("Vpp", "").Trim());
                                }
                            }
                            else if (i == 4)
                            {
                                string[] titleSampleRate = sr.ReadLine().Split(':');
                                if (titleSampleRate.Count() == 2)
                                {
                                    waveData.Head.SampleRate = double.Parse(titleSampleRate[1]);
                                }
                            }
                            else
                            {
                                sr.ReadLine();
                            }
                        }
                    }
                    else
                    {
                        // A first line without the cookie already holds the first sample, as in a
                        // file written with saveFileHeader false.
                        string[] lineSplit = lineTitle.Split(',', StringSplitOptions.RemoveEmptyEntries);
                        // Only the first comma-separated field of each line is taken as the sample
                        // value, written with the invariant culture.
                        datas.Add(Convert.ToSingle(lineSplit[0], CultureInfo.InvariantCulture));
                    }
                }
                while (!sr.EndOfStream)
                {
                    string lineString = sr.ReadLine();
                    // A blank line holds no sample and is skipped.
                    if (!string.IsNullOrWhiteSpace(lineString))
                    {
                        string[] lineSplit = lineString.Split(',', StringSplitOptions.RemoveEmptyEntries);
                        datas.Add(Convert.ToSingle(lineSplit[0], CultureInfo.InvariantCulture));
                    }
                }
            }
            waveData.Datas = datas;
            waveData.Head.DataNumber = datas.Count();
            return waveData;
        }

        /// <summary>
        /// CSV格式
        /// </summary>
        public static WaveFileData ReadDataFromCSV(string fileTotalPath)
        {
            WaveFileData waveData = new WaveFileData();
            waveData.Head = new FileHead();
            List<float> datas = new List<float>();
            using (StreamReader sr = new StreamReader(fileTotalPath))
            {
                string lineTitle = sr.ReadLine();
                if (lineTitle != null)
                {
                    bool isMultiSource = false; // 是否为多源数据源（两列数据以上），eg: 含X列数据即判定为多列数据
                    double waveStartTime = 0;
                    // -1 stands for "no step known" until a header or the time column supplies
                    // one.
                    double timeStep = -1;
                    // Set when the step must be derived from the time column rather than read from
                    // a header.
                    bool isNumberWave = false;
                    string[] titles = lineTitle.Split(':');
                    if (titles[0].Equals("RIGOL"))
                    {
                        for (int i = 0; i < 14; i++)
                        {
                            if (i == 1)
                            {
                                string[] titleAmp = sr.ReadLine().Split(':');
                                if (titleAmp.Count() == 2)
                                {
                                    waveData.Head.Amp = double.Parse(titleAmp[1].Replace("Vpp", "").Trim());
                                }
                            }
                            else if (i == 4)
                            {
                                string[] titleSampleRate = sr.ReadLine().Split(':');
                                if (titleSampleRate.Count() == 2)
                                {
                                    waveData.Head.SampleRate = double.Parse(titleSampleRate[1]);
                                }
                            }
                            else
                            {
                                sr.ReadLine();
                            }
                        }
                    }
                    else
                    {
                        // Without the cookie, the first field decides. "X" or "Time(s)" mark
                        // multi-column files whose rows are read as time and value. Otherwise a
                        // name=value step header is tried, then a bare number is kept as the first
                        // sample, and any other line is dropped.
                        titles = lineTitle.Split(',', StringSplitOptions.RemoveEmptyEntries);
                        if (titles[0].Equals("X"))
                        {
                            lineTitle = sr.ReadLine();
                            if (lineTitle != null && lineTitle.Split(',').Count() == 4)
                            {
                                waveStartTime = Convert.ToDouble(lineTitle.Split(',')[2]);
                                timeStep = Convert.ToDouble(lineTitle.Split(",")[3]);
                            }
                            isMultiSource = true;
                        }
                        else if (titles[0].Equals("Time(s)"))
                        {
                            // A last header field starting with "tlnc" means the header carries
                            // start and step as name=value fields; any other header leaves the
                            // step to be derived from the time column.
                            if (!titles.LastOrDefault().StartsWith("tlnc"))
                            {
                                isNumberWave = true; // Time (s),Channel A (V),Channel B (V) 国民波格式为XXX,XXX,XXX同时也没有具体的采样率信息
                            }
                            else
                            {
                                TryGetCsvInc(lineTitle, out waveStartTime, out timeStep);
                            }
                            isMultiSource = true;
                        }
                        else if (!TryGetCsvInc(lineTitle, out waveStartTime, out timeStep)
                            && float.TryParse(titles[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float firstValue))
                        {
                            // A file without a header starts with its first sample.
                            datas.Add(firstValue);
                        }
                    }
                    // num counts every line read after the header, blank ones included. firstTime
                    // and lastTime follow column 0 only for multi-column input and stay 0
                    // otherwise.
                    int num = 0;
                    float firstTime = 0;
                    float lastTime = 0;
                    while (!sr.EndOfStream)
                    {
                        num++;
                        string lineString = sr.ReadLine();
                        if (!string.IsNullOrWhiteSpace(lineString))
                        {
                            string[] lineSplit = lineString.Split(',', StringSplitOptions.RemoveEmptyEntries);
                            if (isMultiSource)
                            {
                                // Multi-column rows keep column 0 as time and column 1 as the
                                // value; other columns are dropped. Numbers use the invariant
                                // culture, as the writer does.
                                lastTime = Convert.ToSingle(lineSplit[0], CultureInfo.InvariantCulture);
                                datas.Add(Convert.ToSingle(lineSplit[1], CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                datas.Add(Convert.ToSingle(lineSplit[0], CultureInfo.InvariantCulture));
                            }
                            // firstTime is taken only when the very first data line is non-blank.
                            if (num == 1)
                            {
                                firstTime = lastTime;
                            }
                        }
                    }
                    if (isNumberWave)
                    {
                        // Example: times 0, 0.001 and 0.002 on three lines give (0.002 - 0) / 2 =
                        // 0.001.
                        timeStep =  (lastTime - firstTime) / (num - 1);
                    }
                    // Zero or a negative time step leaves Head.SampleRate unset.
                    if (timeStep > 0)
                    {
                        // The cast truncates, and a value that is not a multiple of 100 gets 1
                        // added. Float times can make 1 / step come out as 999.99995, which
                        // truncates to 999 and becomes 1000, while an exact 1000 stays.
                        double sampleRate = (long)(1.0 / timeStep);
                        if (sampleRate%100 != 0)
                            sampleRate += 1;
                        waveData.Head.SampleRate = sampleRate;
                    }
                }
            }
            waveData.Datas = datas;
            waveData.Head.DataNumber = datas.Count();
            return waveData;
        }

        private static bool TryGetCsvInc(string title, out double time0, out double increment)
        {
            time0 = 0;
            increment = 0;
            if (title != null)
            {
                string[] titles = title.Split(",", StringSplitOptions.RemoveEmptyEntries);
                if (titles.Length < 3)
                {
                    return false;
                }
                // A field without "=", as in a row of samples, gives false.
                if (!titles[titles.Length - 2].Contains('=') || !titles.LastOrDefault().Contains('='))
                {
                    return false;
                }
                // [1] is the text between the first and second "=", so "a=1=2" gives 1.
                string time0Str = titles[titles.Length - 2].Split("=")[1];
                string incStr = titles.LastOrDefault().Split("=")[1];
                if (time0Str.EndsWith('s') || time0Str.EndsWith('S'))
                    time0Str = time0Str.Substring(0, time0Str.Length - 1);
                time0 = Convert.ToDouble(time0Str);
                if (incStr.EndsWith('s') || incStr.EndsWith('S'))
                    incStr = incStr.Substring(0, incStr.Length - 1);
                increment = Convert.ToDouble(incStr);
                return true;
            }
            return false;
        }

        /// <summary>
        /// WFM格式，keysight波形编辑器保存波形文件格式
        /// <para>20231227</para>
        /// </summary>
        /// <param name="filePath">文件路径</param>
        public static void ReadDataFromWFM(string filePath, out List<double> times, out List<float> data)
        {
            data = new List<float>();
            times = new List<double>();

            List<string> fileTotalPath = Common.Utility.WaveFileUtil.GetFileTotalPath(filePath, Common.Enums.FileType.WFM);
            if (fileTotalPath != null && fileTotalPath.Count() > 0)
            {
                foreach (var item in fileTotalPath)
                {
                    FileStream fs = File.Open(item, FileMode.Open, FileAccess.Read, FileShare.None);
                    BinaryReader reader = new BinaryReader(fs);
                    reader.Close();
                }                
            }
        }
    }
}
