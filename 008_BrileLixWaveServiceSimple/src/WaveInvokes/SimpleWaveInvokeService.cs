namespace BrileLix.WaveServiceSimple.WaveInvokes
{
    /// <summary>
    /// Static entry points that create a new WaveGenerateInvoke for each call and return its buffer
    /// as is.
    /// </summary>
    public class SimpleWaveInvokeService
    {
        /// <summary>
        /// Integer amplitude, double result and no offset, period or phase, unlike SineWaveGenerate
        /// below.
        /// </summary>
        public static double[] SinWaveGenerate(int ampl, int waveSize)
        {
            var generate = new WaveGenerateInvoke();
            return generate.TryGenerateSin(ampl, waveSize);
        }

        /// <summary>
        /// Used by SinWaveServices, which treats a null or empty result as a failed generation.
        /// </summary>
        public static float[] SineWaveGenerate(double f64WaveAmpl, double f64WaveOffset, int s32WaveSize, int s32Period, double f64Phase)
        {
            var generate = new WaveGenerateInvoke();
            // Arguments are passed on in this order: amplitude, offset, size, period, phase.
            return generate.TrySineWaveGenerate(f64WaveAmpl,f64WaveOffset,s32WaveSize,s32Period,f64Phase);
        }

        /// <summary>
        /// Generates a ramp wave signal based on the specified parameters.
        /// </summary>
        /// <param name="f64WaveAmp">The amplitude of the wave signal in voltage.</param>
        /// <param name="f64WaveOffset">The DC offset of the wave signal in voltage.</param>
        /// <param name="s32WaveSize">The number of samples in the wave buffer.</param>
        /// <param name="s32Period">The period of the wave signal.</param>
        /// <param name="f64Phase">The phase offset of the wave signal in degrees.</param>
        /// <returns>An array of floats representing the ramp wave signal buffer.</returns>
        public static float[] RampWaveGenerate(double f64WaveAmp, double f64WaveOffset, int s32WaveSize, int s32Period,
            double f64Sym, double f64Phase)
        {
            // The symmetry value f64Sym goes between period and phase in the call.
            var generate = new WaveGenerateInvoke();
            return generate.TryRampWaveGenerate(f64WaveAmp, f64WaveOffset, s32WaveSize, s32Period,  f64Sym, f64Phase);
        }

        public static float[] PulseWaveGenerate(double f64WaveAmp, double f64WaveOffset, int s32WaveSize, int s32Period,int s32Width, int s32Leading,int s32Trailing,double f64Phase)
        {
            // Width, leading and trailing edge values are passed in that order after the period,
            // followed by the phase.
            var generate = new WaveGenerateInvoke();
            return generate.TryPulseWaveGenerate(f64WaveAmp, f64WaveOffset, s32WaveSize, s32Period, s32Width,s32Leading,s32Trailing,f64Phase);
        }

        /// <summary>
        /// Generates a Gauss noise wave based on the specified parameters.
        /// </summary>
        /// <param name="f64WaveAmp">The amplitude of the wave signal in voltage.</param>
        /// <param name="f64WaveOffset">The DC offset of the wave signal in voltage.</param>
        /// <param name="s32WaveSize">The number of samples in the wave buffer.</param>
        /// <returns>An array of floats representing the Gauss noise wave signal buffer.</returns>
        public static float[] NoiseWaveGenerate(double f64WaveAmp, double f64WaveOffset,int s32WaveSize)
        {
            // Noise takes no period or phase; only amplitude, offset and size are passed.
            var generate = new WaveGenerateInvoke();
            return generate.TryNoiseWaveGenerate(f64WaveAmp, f64WaveOffset, s32WaveSize);
        }
    }
}
