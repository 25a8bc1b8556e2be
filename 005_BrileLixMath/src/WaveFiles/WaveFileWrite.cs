/*
 * Writes WaveFileData in the layouts that WaveFileRead parses. CSV and TXT write one
 * invariant-culture value per line after an optional 15-line text header. RAF and ARB write an
 * optional 65-byte binary header followed by little-endian 32-bit floats or 16-bit integers. In
 * the binary headers, Head.DataNumber tells the readers how many samples follow, so it must equal
 * Datas.Count for the file to read back whole. Each method creates or overwrites its target file,
 * which the using declaration closes even on an error.
 */
using System.Globalization;
using BrileLix.Math.Common.DataModels;

namespace BrileLix.Math.WaveFiles
{
    public class WaveFileWrite
    {
        /// <summary>
        /// 以CSV格式写入数据
        /// <para>20211116 支持非整数数据点的格式化输出</para>
        /// </summary>
        /// <param name="filePathName">完整路径文件名</param>
        /// <param name="waveData">待输出的数据</param>
        public static void WriteDataToCSV(string filePathName, WaveFileData waveData, bool saveFileHeader = true)
        {
            List<float> datas = waveData.Datas;
            FileHead fileHead = waveData.Head;

            //打开写入流
            using StreamWriter streamWriter = new StreamWriter(filePathName);
            //写入文件头文件
            if (saveFileHeader)
            {
                // Fifteen lines in the readers' order. The readers recognise the header only by
                // this first line, so a null Cookie writes an empty line that is not taken as a
                // header. AMP on line three and Sample Rate on line six use the current culture,
                // as does the parse that reads them back. The FileHead Length line is fixed at 15,
                // the header's line count.
                streamWriter.WriteLine(fileHead.Cookie ?? "");            //Cookie       
                streamWriter.WriteLine("TYPE:" + fileHead.Type);          //TYPE
                streamWriter.WriteLine($"AMP:{fileHead.Amp}Vpp");          //AMP
                streamWriter.WriteLine($"DATA Number:{fileHead.DataNumber}");        //DataNumber               
                streamWriter.WriteLine("MODE:" + fileHead.Mode);                          //MODE
                streamWriter.WriteLine($"Sample Rate:{fileHead.SampleRate}");      //Sample Rate
                streamWriter.WriteLine($"FileHead Length:{15}");     //FileHead Length
                // ExtendData1 to ExtendData8 fill the last eight lines; ToString is called on each
                // of them, so none may be null.
                streamWriter.WriteLine(fileHead.ExtendData1.ToString());
                streamWriter.WriteLine(fileHead.ExtendData2.ToString());
                streamWriter.WriteLine(fileHead.ExtendData3.ToString());
                streamWriter.WriteLine(fileHead.ExtendData4.ToString());
                streamWriter.WriteLine(fileHead.ExtendData5.ToString());
                streamWriter.WriteLine(fileHead.ExtendData6.ToString());
                streamWriter.WriteLine(fileHead.ExtendData7.ToString());
                streamWriter.WriteLine(fileHead.ExtendData8.ToString());
            }
            //写入数据
            for (int i = 0; i < datas.Count; i++)
            {
                // The invariant culture keeps a decimal comma out of the comma-separated fields.
                streamWriter.WriteLine(datas[i].ToString(CultureInfo.InvariantCulture));
            }
            streamWriter.Close();
        }

        /// <summary>
        /// 以TXT格式写入数据
        /// <para>20211116 支持非整数数据点的格式化输出</para>
        /// </summary>
        /// <param name="filePathName">完整路径文件名</param>
        /// <param name="waveData">待输出的数据</param>
        public static void WriteDataToTXT(string filePathName, WaveFileData waveData, bool saveFileHeader = true)
        {
            // Same layout as WriteDataToCSV; the two text formats differ only in the path the
            // caller gives.
            List<float> datas = waveData.Datas;
            FileHead fileHead = waveData.Head;

            //打开写入流            
            using StreamWriter streamWriter = new StreamWriter(filePathName);
            //写入文件头文件
            if (saveFileHeader)
            {
                streamWriter.WriteLine(fileHead.Cookie ?? "");            //Cookie       
                streamWriter.WriteLine("TYPE:" + fileHead.Type);          //TYPE
                streamWriter.WriteLine($"AMP:{fileHead.Amp}Vpp");          //AMP
                streamWriter.WriteLine($"DATA Number:{fileHead.DataNumber}");        //DataNumber               
                streamWriter.WriteLine("MODE:" + fileHead.Mode);                          //MODE
                streamWriter.WriteLine($"Sample Rate:{fileHead.SampleRate}");      //Sample Rate
                streamWriter.WriteLine($"FileHead Length:{15}");     //FileHead Length
                streamWriter.WriteLine(fileHead.ExtendData1.ToString());
                streamWriter.WriteLine(fileHead.ExtendData2.ToString());
                streamWriter.WriteLine(fileHead.ExtendData3.ToString());
                streamWriter.WriteLine(fileHead.ExtendData4.ToString());
                streamWriter.WriteLine(fileHead.ExtendData5.ToString());
                streamWriter.WriteLine(fileHead.ExtendData6.ToString());
                streamWriter.WriteLine(fileHead.ExtendData7.ToString());
                streamWriter.WriteLine(fileHead.ExtendData8.ToString());
            }
            //写入数据
            for (int i = 0; i < datas.Count; i++)
            {
                streamWriter.WriteLine(datas[i].ToString(CultureInfo.InvariantCulture));
            }
            streamWriter.Close();
        }

        /// <summary>
        /// 以RAF格式写入数据
        /// </summary>
        /// <param name="filePathName">完整路径文件名</param>
        /// <param name="waveData">待输出的数据</param>
        public static void WriteDataToRAF(string filePathName, WaveFileData waveData, bool saveFileHeader = true)
        {
            List<float> datas = waveData.Datas;
            FileHead fileHead = waveData.Head;

            using BinaryWriter binaryWriter = new BinaryWriter(new FileStream(filePathName, FileMode.Create));

            //写入文件头文件            
            if (saveFileHeader)
            {
                System.Text.Encoding utf8 = System.Text.Encoding.UTF8;
                // Writing five bytes matches the four-byte tag plus one skipped byte that
                // ReadDataFromRAF expects.
                byte[] bytes = utf8.GetBytes("RIGOL");
                binaryWriter.Write(bytes, 0, 5);//0-4 "RIGOL" 5 bytes

                // Exactly three bytes of Type are written. A Type whose UTF-8 form is shorter than
                // three bytes throws, and a longer one is cut; "Arb" fits exactly.
                bytes = utf8.GetBytes(fileHead.Type);
                binaryWriter.Write(bytes, 0, 3);//5-7 "Arb" 3 bytes

                binaryWriter.Write(fileHead.Amp);//8-15 AMP 8 bytes
                // The readers take this as the number of samples to read, so it must equal
                // datas.Count.
                binaryWriter.Write(fileHead.DataNumber);//16-19 DataNumber 4 bytes

                // One MODE byte, the first of Mode (0 when empty); the readers store it as a
                // one-character string.
                binaryWriter.Write(string.IsNullOrEmpty(fileHead.Mode) ? (byte)0 : utf8.GetBytes(fileHead.Mode)[0]);//20
                binaryWriter.Write(fileHead.SampleRate);//21-28 SampleRate 8 bytes
                // 15 and eight zero ints fill the LEN field and the 32 bytes that the readers
                // skip, which completes the 65-byte header.
                binaryWriter.Write(15);//29-32 FileHead Length 4 bytes
                binaryWriter.Write(0);//33-36 4 bytes
                binaryWriter.Write(0);
                binaryWriter.Write(0);
                binaryWriter.Write(0);
                binaryWriter.Write(0);
                binaryWriter.Write(0);
                binaryWriter.Write(0);
                binaryWriter.Write(0);
            }
            //写入数据
            foreach (float value in datas)
            {
                // Each float is written as four little-endian bytes, the layout that
                // ReadDataFromRAF reads back with ReadSingle when the header is present.
                binaryWriter.Write(value);
            }
            binaryWriter.Close();
        }

        /// <summary>
        /// 以ARB格式写入数据
        /// </summary>
        /// <param name="filePathName">完整路径文件名</param>
        /// <param name="waveData">待输出的数据</param>
        public static void WriteDataToARB(string filePathName, WaveFileData waveData, bool saveFileHeader = true)
        {
            List<float> datas = waveData.Datas;
            FileHead fileHead = waveData.Head;

            using BinaryWriter binaryWriter = new BinaryWriter(new FileStream(filePathName, FileMode.Create));

            //写入文件头文件            
            if (saveFileHeader)
            {
                System.Text.Encoding utf8 = System.Text.Encoding.UTF8;
                // Same 65-byte header as WriteDataToRAF; ReadDataFromARB reads the samples that
                // follow as DataNumber 16-bit values.
                byte[] bytes = utf8.GetBytes("RIGOL");
                binaryWriter.Write(bytes, 0, 5);//0-4 "RIGOL" 5 bytes

                bytes = utf8.GetBytes(fileHead.Type);
                binaryWriter.Write(bytes, 0, 3);//5-7 "Arb" 3 bytes

                binaryWriter.Write(fileHead.Amp);//8-15 AMP 8 bytes
                binaryWriter.Write(fileHead.DataNumber);//16-19 DataNumber 4 bytes

                binaryWriter.Write(string.IsNullOrEmpty(fileHead.Mode) ? (byte)0 : utf8.GetBytes(fileHead.Mode)[0]);//20
                binaryWriter.Write(fileHead.SampleRate);//21-28 SampleRate 8 bytes
                binaryWriter.Write(15);//29-32 FileHead Length 4 bytes
                binaryWriter.Write(0);//33-36 4 bytes
                binaryWriter.Write(0);
                binaryWriter.Write(0);
                binaryWriter.Write(0);
                binaryWriter.Write(0);
                binaryWriter.Write(0);
                binaryWriter.Write(0);
                binaryWriter.Write(0);
            }
            // ARB格式固定为2Vpp格式，否则不会修改幅度参数
            double amplitude = fileHead.Amp;
            // A non-positive Amp is replaced by 1, which avoids dividing by zero or flipping the
            // sign.
            if (amplitude <= 0)
                amplitude = 1;
            //写入数据
            foreach (float value in datas)
            {
                // PA500方波数据及功能验证用方波数据单位为Vpp，这一步负责换算成ARB格式

                double scaled = (2 * value / amplitude) * 32767;
                // scaled maps ±Amp/2 to ±32767: with Amp 2, a value of 0.5 gives 16383.5, which
                // the cast truncates toward zero to 16383. Values outside the short range are
                // clamped before the cast.
                if (scaled > 32767)
                    scaled = 32767;
                if (scaled < -32768)
                    scaled = -32768;
                short writeValue = (short)scaled;
                binaryWriter.Write(writeValue);
            }
            binaryWriter.Close();
        }
    }
}
