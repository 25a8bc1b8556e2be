/*
 * Static entry points that turn waveform settings into float sample arrays by creating a fresh
 * WaveAdvancedInvoke for each call and forwarding the arguments to it. The RS232 path returns
 * whatever the invoke produces. The multi-tone paths allocate a buffer of the requested size and
 * hand it in. The pulse path first asks the invoke for the required length and then fills a buffer
 * of that length.
 */
using BrileLix.Commom.Enums;
using BrileLix.WaveServiceBase.Base;
using BrileLix.WaveServiceBase.Entities;
using System.Runtime.InteropServices;

namespace BrileLix.WaveServiceAdvanced.WaveInvokes
{
    public class AdvancedWaveInvokeService
    {
        #region 通信协议波形
        public static float[] GenerateRS232(double FS, int BPS, double Voltage, double Offset, int DataLen, int Verify, double StopLen, int Endian, sbyte[] Data)
        {
            WaveAdvancedInvoke invoke = new WaveAdvancedInvoke();
            // The array comes straight from TryGenerateRS232, so its length and any null result
            // are decided there; RS232WaveService treats a null or empty array as a failure.
            return invoke.TryGenerateRS232(FS, BPS, Voltage, Offset, DataLen, Verify, StopLen, Endian, Data);
        }
        #endregion

        #region 多音信号
        public static float[] GenerateMTone(int WaveSize, double FS, double Voltage, double BaseVoltage, double Offset, int MtoneNum, double MtoneStart, double MtoneSpace, [In] double[] MtoneDB, [In] double[] MtonePhase, [In] int[] MtoneStatus)
        {
            WaveAdvancedInvoke invoke = new WaveAdvancedInvoke();
            // The result always has exactly WaveSize points, whatever the call below writes; a
            // negative WaveSize makes this allocation throw OverflowException.
            float[] data = new float[WaveSize];
            invoke.TryGenerateMTone(WaveSize, FS, Voltage, BaseVoltage, Offset, MtoneNum, MtoneStart, MtoneSpace, MtoneDB, MtonePhase, MtoneStatus, data);

            return data;
        }
        public static float[] GenerateMToneByQiqiu(int WaveSize, double FS, double Voltage, double BaseVoltage, double Offset, int MtoneNum, double MtoneStart, double MtoneSpace, [In] double[] MtoneDB, [In] double[] MtonePhase, [In] int[] MtoneStatus)
        {
            WaveAdvancedInvoke invoke = new WaveAdvancedInvoke();
            float[] data = new float[WaveSize];
            invoke.TryGenerateMToneByQiqiu(WaveSize, FS, Voltage, BaseVoltage, Offset, MtoneNum, MtoneStart, MtoneSpace, MtoneDB, MtonePhase, MtoneStatus, data);
            return data;
        }
        #endregion

        #region 频率扫描脉冲信号
        /// <summary>频率扫描脉冲信号 </summary>
        /// <param name="FS">采样率</param>
        /// <param name="Voltage">幅度</param>
        /// <param name="Offset">偏置</param>
        /// <param name="PulseNUM">脉冲个数</param>
        /// <param name="DelayNum">延时点数</param>
        /// <param name="Ps32HPulse">High Pulse</param>
        /// <param name="Ps32LPulse">Low Pulse</param>
        public static float[] GenerateMPluse(double FS, double Voltage, double Offset, int PulseNUM, double DelayNum, [In] double[] Ps32HPulse, [In] double[] Ps32LPulse)
        {
            WaveAdvancedInvoke invoke = new WaveAdvancedInvoke();
            // The length must be known before the buffer can exist, so this size query has to run
            // before TryGenerateMPluse; Offset is not part of it.
            int WaveSize = invoke.TryGenerateMPluseSize(FS, Voltage, PulseNUM, DelayNum, Ps32HPulse, Ps32LPulse);
            float[] data = new float[WaveSize];
            invoke.TryGenerateMPluse(FS, Voltage, Offset, PulseNUM, DelayNum, Ps32HPulse, Ps32LPulse, data);
            return data;
        }
        #endregion
    }
}
