using System;
using System.Collections.Generic;

namespace BrileLix.WaveServiceAdvanced.WaveInvokes
{
    /// <summary>
    /// Generators of the advanced waves: RS232 frames, multi-tone and multi-pulse. Amplitudes are
    /// peak to peak (Vpp) around the offset; FS is the sample rate in Sa/s.
    /// </summary>
    public class WaveAdvancedInvoke
    {
        /// <summary>
        /// One bit of idle line, then one frame per data byte at BPS bit/s: a start bit, DataLen
        /// data bits (Endian 1 LSB first, 2 MSB first), a parity bit (Verify 1 odd, 2 even, 0 none)
        /// and StopLen stop bits. RS232 levels: mark (1, the idle level) is Offset - V/2, space (0)
        /// is Offset + V/2. No data gives an empty buffer.
        /// </summary>
        public float[] TryGenerateRS232(double FS, int BPS, double V, double Offset, int DataLen, int Verify, double StopLen, int Endian, sbyte[] Data)
        {
            if (FS <= 0 || BPS <= 0 || Data == null || Data.Length == 0)
            {
                return new float[0];
            }

            // Logic levels with their lengths in bits.
            var bits = new List<(bool mark, double length)> { (true, 1) };
            foreach (var value in Data)
            {
                bits.Add((false, 1));
                int ones = 0;
                for (int i = 0; i < DataLen; i++)
                {
                    bool one = (((byte)value >> (Endian == 2 ? DataLen - 1 - i : i)) & 1) == 1;
                    ones += one ? 1 : 0;
                    bits.Add((one, 1));
                }
                if (Verify == 1 || Verify == 2)
                {
                    // Odd parity makes the count of ones odd, even parity makes it even.
                    bits.Add((Verify == 1 ? ones % 2 == 0 : ones % 2 == 1, 1));
                }
                bits.Add((true, StopLen));
            }

            double totalBits = 0;
            bits.ForEach(b => totalBits += b.length);
            var data = new float[(int)Math.Round(totalBits * FS / BPS)];
            int index = 0;
            double end = bits[0].length;
            for (int n = 0; n < data.Length; n++)
            {
                // Each sample takes the bit under its centre.
                double position = (n + 0.5) * BPS / FS;
                while (position >= end && index < bits.Count - 1)
                {
                    end += bits[++index].length;
                }
                data[n] = (float)(bits[index].mark ? Offset - V / 2 : Offset + V / 2);
            }
            return data;
        }

        /// <summary>
        /// Sum over the tones whose status is 1: tone k at MtoneStart + k * MtoneSpace Hz with
        /// BaseVoltage * 10^(dB/20) Vpp and its phase in degrees. A sum wider than Voltage peak to
        /// peak is scaled down to Voltage. Fills WaveSize points of outData; false when the
        /// arguments cannot give a wave.
        /// </summary>
        public bool TryGenerateMTone(int WaveSize, double FS, double Voltage, double BaseVoltage, double Offset, int MtoneNum, double MtoneStart, double MtoneSpace, double[] MtoneDB, double[] MtonePhase, int[] MtoneStatus, float[] outData)
        {
            if (WaveSize <= 0 || FS <= 0 || outData == null || outData.Length < WaveSize || MtoneNum < 0
                || MtoneDB.Length < MtoneNum || MtonePhase.Length < MtoneNum || MtoneStatus.Length < MtoneNum)
            {
                return false;
            }

            var sum = new double[WaveSize];
            for (int k = 0; k < MtoneNum; k++)
            {
                if (MtoneStatus[k] != 1)
                {
                    continue;
                }
                double peak = BaseVoltage / 2 * Math.Pow(10, MtoneDB[k] / 20);
                double step = 2 * Math.PI * (MtoneStart + k * MtoneSpace) / FS;
                double phase = MtonePhase[k] * Math.PI / 180;
                for (int i = 0; i < WaveSize; i++)
                {
                    sum[i] += peak * Math.Sin(step * i + phase);
                }
            }

            double max = 0, min = 0;
            foreach (var value in sum)
            {
                max = Math.Max(max, value);
                min = Math.Min(min, value);
            }
            double scale = max - min > Voltage ? Voltage / (max - min) : 1;
            for (int i = 0; i < WaveSize; i++)
            {
                outData[i] = (float)(sum[i] * scale + Offset);
            }
            return true;
        }

        /// <summary>
        /// The second entry of the multi-tone generator; it gives the same wave as TryGenerateMTone.
        /// </summary>
        public bool TryGenerateMToneByQiqiu(int WaveSize, double FS, double Voltage, double BaseVoltage, double Offset, int MtoneNum, double MtoneStart, double MtoneSpace, double[] MtoneDB, double[] MtonePhase, int[] MtoneStatus, float[] outData)
        {
            return TryGenerateMTone(WaveSize, FS, Voltage, BaseVoltage, Offset, MtoneNum, MtoneStart, MtoneSpace, MtoneDB, MtonePhase, MtoneStatus, outData);
        }

        /// <summary>
        /// Points of the multi-pulse wave: the delay and every high and low time (ns) at FS.
        /// </summary>
        public int TryGenerateMPluseSize(double FS, double Voltage, int PulseNUM, double DelayNum, double[] Ps32HPulse, double[] Ps32LPulse)
        {
            var edges = PulseEdges(FS, PulseNUM, DelayNum, Ps32HPulse, Ps32LPulse);
            return edges == null ? 0 : edges[edges.Length - 1];
        }

        /// <summary>
        /// The low level (Offset - Voltage/2) for the delay, then PulseNUM pulses each high
        /// (Offset + Voltage/2) for its high time and low for its low time, times in ns. outData
        /// must hold TryGenerateMPluseSize points.
        /// </summary>
        public bool TryGenerateMPluse(double FS, double Voltage, double Offset, int PulseNUM, double DelayNum, double[] Ps32HPulse, double[] Ps32LPulse, float[] outData)
        {
            var edges = PulseEdges(FS, PulseNUM, DelayNum, Ps32HPulse, Ps32LPulse);
            if (edges == null || outData == null || outData.Length < edges[edges.Length - 1])
            {
                return false;
            }

            int segment = 0;
            for (int i = 0; i < edges[edges.Length - 1]; i++)
            {
                while (i >= edges[segment])
                {
                    segment++;
                }
                // Segment 0 is the delay; odd segments are the high times.
                outData[i] = (float)(segment % 2 == 1 ? Offset + Voltage / 2 : Offset - Voltage / 2);
            }
            return true;
        }

        /// <summary>
        /// End points of the delay and of each high and low time, rounded from the running time so
        /// that rounding does not add up.
        /// </summary>
        private static int[] PulseEdges(double FS, int PulseNUM, double DelayNum, double[] Ps32HPulse, double[] Ps32LPulse)
        {
            if (FS <= 0 || PulseNUM <= 0 || Ps32HPulse == null || Ps32LPulse == null
                || Ps32HPulse.Length < PulseNUM || Ps32LPulse.Length < PulseNUM)
            {
                return null;
            }

            var edges = new int[2 * PulseNUM + 1];
            double time = Math.Max(DelayNum, 0);
            edges[0] = (int)Math.Round(time * FS / 1e9);
            for (int k = 0; k < PulseNUM; k++)
            {
                time += Ps32HPulse[k];
                edges[2 * k + 1] = (int)Math.Round(time * FS / 1e9);
                time += Ps32LPulse[k];
                edges[2 * k + 2] = (int)Math.Round(time * FS / 1e9);
            }
            return edges;
        }
    }
}
