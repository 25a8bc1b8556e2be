/*
 * Sends a float waveform to an instrument over VISA as one or more binary-block write commands and
 * returns the outcome as a string, which is empty on success. SendWaveCommandToInstrumentInternal
 * first validates the address and the point count, then opens a VisaDeviceManager session and
 * sends the setup commands built by GenerateWaveParamentCommands. For each block it waits for
 * *OPC? to answer 1, builds the buffer with GenerateWaveCommand, fills it with GetBinaryValue
 * codes and writes it. After the blocks it sends the GenerateOuputCommands list. The session, the
 * ready flag and the abort flag are instance state shared by every call on the same object.
 */
using MiveVik.Communication.Visa;
using UltraStation.Services;

namespace UltraStation.DataModels
{
    public abstract class DataSendBaseService : IDataSendService
    {
        /// <summary>
        /// Instrument keys this service registers for; GetInsType returns this same list.
        /// </summary>
        public List<string> RegistKey;

        /// <summary>
        /// Set when *OPC? answers with a leading 1 and cleared after each block's write attempt, so
        /// each block waits for its own confirmation.
        /// </summary>
        protected bool InstrumentReady { get; set; } = false;

        public int maxLength = 1000;

        /// <summary>
        /// Session for the send in progress; every path after the open attempt sets it back to null
        /// before returning.
        /// </summary>
        private VisaDeviceManager client = null;

        /// <summary>
        /// Localized format templates; {0} is filled with the limit taken from
        /// InstrumentCommandParam.
        /// </summary>
        private string ExceedMaxPoints => LanguageService.GetInstance().GetLanguageString("Exceed_Max_Points", "");
        private string LessThanMinimumPoints => LanguageService.GetInstance().GetLanguageString("Less_Than_Minimum_Points", "");
        /// <summary>
        /// Checked between blocks; set through IsAborted and also by an *OPC? timeout. Nothing in
        /// this class clears it, so it stays set for later sends on the same instance until
        /// IsAborted is assigned false.
        /// </summary>
        protected bool isAbort = false;

        public bool IsAborted { get => isAbort; set => isAbort = value; }
        
        public List<string> GetInsType()
        {
            return RegistKey;
        }

        /// <summary>
        /// Public entry point; overriding the virtual Internal method replaces the whole send.
        /// </summary>
        public string SendWaveCommandToInstrument(InstrumentParam instrumentParam, InstrumentCommandParam instrumentCommandParam, float[] dataPoints)
        {
            return SendWaveCommandToInstrumentInternal(instrumentParam, instrumentCommandParam, dataPoints);
        }

        public virtual string SendWaveCommandToInstrumentInternal(InstrumentParam instrumentParam, InstrumentCommandParam instrumentCommandParam, float[] dataPoints)
        {
            string outMsg = "";
            // Checks run in this order: empty address, too many points, too few points. Each
            // failure returns a message before any connection is opened.
            if (string.IsNullOrEmpty(instrumentParam.VisaAddress))
            {
                return LanguageService.GetInstance().GetLanguageString("VISA_Address_Empty", "");
            }

            if (dataPoints.Length > instrumentCommandParam.GetMaxPoints())
            {
                return string.Format(ExceedMaxPoints, instrumentCommandParam.GetMaxPoints());
            }

            if (dataPoints.Length < instrumentCommandParam.GetMinDataLength())
            {
                return string.Format(LessThanMinimumPoints, instrumentCommandParam.GetMinDataLength().ToString());
            }

            bool isUsb = false;
            // Any address starting with USB, in any case, skips DoClose at every exit; such a
            // session is only dropped by nulling the field.
            if (instrumentParam.VisaAddress.StartsWith("USB", StringComparison.OrdinalIgnoreCase))
            {
                isUsb = true;
            }

            try
            {
                // Sets a 2 s I/O timeout, turns off the termination character and sends no device
                // clear on open; any failure here returns the connection-failed message.
                client = new VisaDeviceManager();
                client.IOTimeoutMS = 2000;
                client.TerminationCharacterEnabled = false;
                client.SendClearOnConnect = false;
                client.BytesToRead = 1024;
                client.DoOpen(instrumentParam.VisaAddress);
            }
            catch (Exception)
            {
                client = null;
                return LanguageService.GetInstance().GetLanguageString("Failed_Connect_Instrument", "");
            }

            // offsetInClrwfmGenerator is the index of the next unsent point, and restPts counts
            // the points still to send.
            long totalSendPoints = dataPoints.Length;
            long sendPoints = 0;
            long offsetInClrwfmGenerator = 0;
            long restPts = totalSendPoints;
            byte[] waveCommandToSend;
            string endFlag = string.Empty;
            float ampl = instrumentCommandParam.Amplitude;

            try
            {
                // Sends each setup command with a 50 ms gap, then pauses 1 s before the first
                // *OPC? query.
                foreach (var setWaveCommand in GenerateWaveParamentCommands(instrumentCommandParam))
                {
                    client.Command(setWaveCommand);
                    Thread.Sleep(50);
                }
                Thread.Sleep(1000);
                while (restPts > 0)
                {
                    // Polls *OPC? at least once and at most 20 times, sleeping 50 ms times the
                    // poll count after each poll, so a silent instrument is given up to
                    // 50·(1+…+20) = 10500 ms.
                    int opcPolls = 0;
                    do
                    {
                        string ret = client.Query("*OPC?\n", true);
                        if (ret != null)
                        {
                            if (ret.StartsWith("1"))
                            {
                                InstrumentReady = true;
                            }
                        }
                        opcPolls++;
                        Thread.Sleep(50 * opcPolls);
                    }
                    while (InstrumentReady == false && opcPolls < 20);
                    // A timeout also sets the abort flag and returns "IO Timeout" without sending
                    // the output commands.
                    if (InstrumentReady == false)
                    {
                        outMsg = "IO Timeout";
                        isAbort = true;
                        if (!isUsb)
                        {
                            client.DoClose();
                        }
                        client = null;
                        return outMsg;
                    }

                    // Abort is honoured only here, between blocks; blocks already written stay
                    // written. An aborted send is no success, so it answers with a message.
                    if (isAbort)
                    {
                        if (string.IsNullOrEmpty(outMsg))
                        {
                            outMsg = "Aborted";
                        }
                        if (!isUsb)
                        {
                            client.DoClose();
                        }
                        client = null;
                        return outMsg;
                    }

                    // Block sizing keeps the final block at least GetMinDataLength points. With
                    // max 16384 and min 8, 16390 points left gives 16390−16384 = 6 < 8, so this
                    // block takes 16382 and the last block takes 8. 20000 points left gives blocks
                    // of 16384 and 3616. Every block but the last carries ContinueFlag; the last
                    // carries EndFlag.
                    if (restPts > instrumentCommandParam.GetMaxDataLength())
                    {
                        if (restPts - instrumentCommandParam.GetMaxDataLength() < instrumentCommandParam.GetMinDataLength())
                        {
                            sendPoints = restPts - instrumentCommandParam.GetMinDataLength();
                        }
                        else
                        {
                            sendPoints = instrumentCommandParam.GetMaxDataLength();
                        }
                        endFlag = instrumentCommandParam.ContinueFlag;
                    }
                    else
                    {
                        sendPoints = restPts;
                        endFlag = instrumentCommandParam.EndFlag;
                    }
                    string dataLength = (sendPoints * 2).ToString();//visa用2字节表示一个点位
                    // Builds an IEEE 488.2 definite-length block header: #, then the digit count
                    // of the byte count, then the byte count. 1000 points gives 2000 bytes and
                    // "#42000".
                    string dataHeader = "#" + dataLength.Length.ToString() + dataLength;
                    long offsetInCommandStr = 0;
                    // Returns a buffer with the command text at its start and room after it for
                    // the points and a trailing newline; offsetInCommandStr receives the index
                    // where the binary data begins.
                    waveCommandToSend = GenerateWaveCommand(instrumentParam, instrumentCommandParam, endFlag, dataHeader, sendPoints, ref offsetInCommandStr);
                    //二进制数据，每个点位用2位表示
                    for (long i = 0; i < sendPoints; i++)
                    {
                        // dataPoints is read from the running offset, so each block continues
                        // where the previous block stopped.
                        Int16 v = GetBinaryValue(dataPoints[i + offsetInClrwfmGenerator], ampl,ref instrumentCommandParam);
                        //小端2个字节存储
                        waveCommandToSend[offsetInCommandStr + i * 2] = (byte)(v & 0x00ff);
                        waveCommandToSend[offsetInCommandStr + i * 2 + 1] = (byte)(v >> 8);
                    }
                    //最后一个字节为换行
                    waveCommandToSend[offsetInCommandStr + sendPoints * 2] = (byte)'\n';

                    // The offset advances before the write, so a block whose write fails is not
                    // sent again.
                    offsetInClrwfmGenerator += sendPoints;
                    restPts -= sendPoints;

                    try
                    {
                        client.Write(waveCommandToSend, waveCommandToSend.Length);
                        Thread.Sleep(50);
                    }
                    catch (Exception e)
                    {
                        // An "IO Timeout" write error keeps the loop running, with the message
                        // kept in outMsg. Any other error ends the loop, but the output commands
                        // below still run and the message is returned.
                        outMsg = e.Message;
                        if (e.Message != "IO Timeout")
                        {
                            break;
                        }
                    }
                    InstrumentReady = false;
                }

                // Output commands run only when ChannelOutputCommand is set, with a 100 ms pause
                // after each.
                if (!string.IsNullOrEmpty(instrumentCommandParam.ChannelOutputCommand))
                {
                    var strList = GenerateOuputCommands(instrumentCommandParam);
                    if (strList != null && strList.Count > 0)
                    {
                        foreach (var cmd in strList)
                        {
                            client.Command(cmd);
                            Thread.Sleep(100);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // An exception from any command or query ends up here; its message becomes the
                // result, and the session is still closed below.
                outMsg = e.Message;
            }

            // Closes non-USB sessions and drops the field on both the success path and the error
            // path.
            if (client != null)
            {
                if (!isUsb)
                {
                    client.DoClose();
                }
                client = null;
            }
            return outMsg;
        }

        /// <summary>
        /// 计算写入仪器的码值
        /// </summary>
        public virtual Int16 GetBinaryValue(float v, float vpp, ref InstrumentCommandParam instrumentCommandParam)
        {
            // Maps a point from −vpp/2..+vpp/2 onto 0..MaxCode. With vpp 2 and MaxCode 32767, −1
            // gives 0, 0 gives 16383 after truncation, and 1 gives 32767.
            return (Int16)((v + vpp / 2) / vpp * instrumentCommandParam.MaxCode);
        }

        public byte[] GenerateWaveCommand(InstrumentParam instrumentParam, InstrumentCommandParam instrumentCommandParam, string flag, string dataHeader, long packPoints, ref long binaryDataOffset)
        {
            // Fills the template's placeholders: <channel> and <n> both take Channel, and <data>
            // and <binary_block_data> both take the block header. Numbers are formatted with
            // float.ToString() in the current culture.
            string waveCommand = instrumentCommandParam.WaveCommand();
            waveCommand = waveCommand.Replace("<channel>", instrumentCommandParam.Channel);
            waveCommand = waveCommand.Replace("<n>", instrumentCommandParam.Channel);
            waveCommand = waveCommand.Replace("<flag>", flag);
            waveCommand = waveCommand.Replace("<data>", dataHeader);
            waveCommand = waveCommand.Replace("<binary_block_data>", dataHeader);
            waveCommand = waveCommand.Replace("<amplitude>", instrumentCommandParam.Amplitude.ToString());
            waveCommand = waveCommand.Replace("<frequency>", instrumentCommandParam.Frequency.ToString());
            // The string length serves as a byte offset because ASCII encoding writes one byte per
            // char.
            binaryDataOffset = waveCommand.Length;

            //+1表示写完命令字符串后还要留一个换行符，如VISA库文件里说的那样
            byte[] cmdByte = new byte[waveCommand.Length + packPoints * 2 + 1];
            //int位4字节，但每个点位用2个字节，因此只需要packPoints*2
            //CLRWFM:GENERATOR:DATA[1|2|3|4]，的数据应该是2字节整数，窗口里显示的是浮点数
            Array.Copy(System.Text.Encoding.ASCII.GetBytes(waveCommand), cmdByte, waveCommand.Length);

            return cmdByte;
        }

        public List<string> GenerateWaveParamentCommands(InstrumentCommandParam instrumentCommandParam)
        {
            List<string> ret = new List<string>();
            var list = instrumentCommandParam.GetWaveParameterCommandList();
            foreach (var cmd in list)
            {
                // Applies <n>, <frequency>, <srate> and <amplitude> to each setup command and ends
                // each with a newline; <channel> is not replaced here, unlike in the other two
                // builders.
                var command = cmd;
                command = command.Replace("<n>", instrumentCommandParam.Channel);
                command = command.Replace("<frequency>", instrumentCommandParam.Frequency.ToString());
                command = command.Replace("<srate>", instrumentCommandParam.SampleRate.ToString());
                command = command.Replace("<amplitude>", instrumentCommandParam.Amplitude.ToString());
                if (!command.EndsWith('\n'))
                {
                    command += '\n';
                }
                ret.Add(command);
            }
            return ret;
        }

        public List<string> GenerateOuputCommands(InstrumentCommandParam instrumentCommandParam)
        {
            List<string> ret = new List<string>();
            var outputString = instrumentCommandParam.ChannelOutputCommand;
            if (string.IsNullOrEmpty(outputString))
            {
                return ret;
            }
            // Split keeps empty parts, so a trailing ';' adds a command that is only a newline.
            var splitArr = outputString.Split(';');
            foreach (var cmd in splitArr)
            {
                var command = cmd;
                command = command.Replace("<channel>", instrumentCommandParam.Channel);
                command = command.Replace("<n>", instrumentCommandParam.Channel);
                command = command.Replace("<frequency>", instrumentCommandParam.Frequency.ToString());
                command = command.Replace("<srate>", instrumentCommandParam.SampleRate.ToString());
                command = command.Replace("<amplitude>", instrumentCommandParam.Amplitude.ToString());
                // When output is off, every case-sensitive "ON" substring becomes "OFF", including
                // an "ON" inside another word.
                if (!instrumentCommandParam.IsOutput)
                {
                    command = command.Replace("ON", "OFF");
                }
                if (!command.EndsWith('\n'))
                {
                    command += '\n';
                }
                ret.Add(command);
            }
            return ret;
        }


    }
}
