using System;

namespace BrileLix.WaveServiceSimple.WaveInvokes
{
    /// <summary>
    /// Generators of the simple waves. Amplitudes are peak to peak (Vpp) around the offset, the
    /// buffer of s32WaveSize points holds s32Period cycles, and the phase (degrees) shifts every
    /// cycle. A size of zero or less gives an empty buffer.
    /// </summary>
    public class WaveGenerateInvoke
    {
        /// <summary>
        /// One sine cycle over waveSize points with ampl as its peak value and no offset.
        /// </summary>
        public double[] TryGenerateSin(int ampl, int waveSize)
        {
            var data = new double[Math.Max(waveSize, 0)];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = ampl * Math.Sin(2 * Math.PI * i / waveSize);
            }
            return data;
        }

        public float[] TrySineWaveGenerate(double f64WaveAmpl, double f64WaveOffset, int s32WaveSize, int s32Period, double f64Phase)
        {
            return GenerateCycles(f64WaveAmpl, f64WaveOffset, s32WaveSize, s32Period, f64Phase, t => Math.Sin(2 * Math.PI * t));
        }

        /// <summary>
        /// Ramp from the low to the high level over f64Sym percent of each cycle, then back down.
        /// </summary>
        public float[] TryRampWaveGenerate(double f64WaveAmp, double f64WaveOffset, int s32WaveSize, int s32Period, double f64Sym, double f64Phase)
        {
            double sym = Math.Clamp(f64Sym, 0, 100) / 100.0;
            return GenerateCycles(f64WaveAmp, f64WaveOffset, s32WaveSize, s32Period, f64Phase,
                t => t < sym ? -1 + 2 * t / sym : 1 - 2 * (t - sym) / (1 - sym));
        }

        /// <summary>
        /// Pulse whose width, leading and trailing edges are percentages of one cycle: the level
        /// rises over the leading edge, stays high until the width has passed, falls over the
        /// trailing edge and stays low for the rest of the cycle.
        /// </summary>
        public float[] TryPulseWaveGenerate(double f64WaveAmp, double f64WaveOffset, int s32WaveSize, int s32Period, int s32Width, int s32Leading, int s32Trailing, double f64Phase)
        {
            double width = Math.Clamp(s32Width, 0, 100) / 100.0;
            double leading = Math.Min(Math.Max(s32Leading, 0) / 100.0, width);
            double trailing = Math.Min(Math.Max(s32Trailing, 0) / 100.0, 1 - width);
            return GenerateCycles(f64WaveAmp, f64WaveOffset, s32WaveSize, s32Period, f64Phase, t =>
                t < leading ? -1 + 2 * t / leading
                : t < width ? 1
                : t < width + trailing ? 1 - 2 * (t - width) / trailing
                : -1);
        }

        /// <summary>
        /// Gaussian noise with a standard deviation of one sixth of the amplitude, clipped to the
        /// amplitude, around the offset.
        /// </summary>
        public float[] TryNoiseWaveGenerate(double f64WaveAmp, double f64WaveOffset, int s32WaveSize)
        {
            var random = new Random();
            var data = new float[Math.Max(s32WaveSize, 0)];
            for (int i = 0; i < data.Length; i++)
            {
                // Box-Muller: one normal value from two uniform ones.
                double gauss = Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble());
                data[i] = (float)(f64WaveAmp / 2 * Math.Clamp(gauss / 3, -1, 1) + f64WaveOffset);
            }
            return data;
        }

        /// <summary>
        /// Fills the buffer from shape, which maps the position in a cycle (0 to 1) to a level
        /// between -1 and 1.
        /// </summary>
        private static float[] GenerateCycles(double amplitude, double offset, int waveSize, int period, double phase, Func<double, double> shape)
        {
            var data = new float[Math.Max(waveSize, 0)];
            for (int i = 0; i < data.Length; i++)
            {
                double t = (double)period * i / waveSize + phase / 360.0;
                data[i] = (float)(amplitude / 2 * shape(t - Math.Floor(t)) + offset);
            }
            return data;
        }
    }
}
