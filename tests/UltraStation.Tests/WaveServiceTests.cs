/*
 * Tests the wave generator services: sine sampling, RS232 frame bits, multi-tone spectra,
 * multi-pulse run lengths and parameter checks. Params checks each value's type against the
 * parameters the service loads before building the dictionary that GenerateWave and ParamsCheck
 * take. Generate fails the test with the service's ErrMsg if generation fails. Text reads the
 * expected message straight from the service assembly's resources, so error texts are compared
 * with their source, in both languages.
 */
using System.Numerics;
using System.Resources;
using BrileLix.WaveServiceAdvanced.WaveServices;
using BrileLix.WaveServiceBase.Base;
using BrileLix.WaveServiceSimple.WaveServices;

namespace UltraStation.Tests
{
    public class WaveServiceTests
    {
        // Values as the parameter form hands them on: each of its parameter's ParameterType, or an
        // array of it for the per-pulse and per-tone lists. MPulse lists no Points, yet its check
        // reads the page's Points.
        private static Dictionary<string, object> Params(IWaveService service, params (string Key, object Value)[] values)
        {
            // A key that the service does not list falls back to int; this is how MPulse's Points
            // passes.
            var configs = service.LoadWaveParams();
            foreach (var (key, value) in values)
            {
                var type = configs.SingleOrDefault(p => p.ParameterKey == key)?.ParameterType ?? typeof(int);
                // The key is the failure message, so a mistyped value names its parameter.
                Assert.True(value.GetType() == type || value.GetType() == type.MakeArrayType(), key);
            }
            return values.ToDictionary(v => v.Key, v => v.Value);
        }

        private static float[] Generate(IWaveService service, Dictionary<string, object> values)
        {
            var result = service.GenerateWave(values, "en-us");
            Assert.True(result.IsSeccess, result.ErrMsg);
            return result.WavePoints;
        }

        /// <summary>
        /// Only the sine service's text is read from the Simple resources; every other service here
        /// uses the Advanced ones.
        /// </summary>
        private static string Text(IWaveService service, string key) =>
            new ResourceManager(service is SinWaveServices ? "BrileLix.WaveServiceSimple.Resource" : "BrileLix.WaveServiceAdvanced.Resource",
                service.GetType().Assembly).GetString(key);

        [Fact]
        public void Sine_GivesPointsWithAmplitudeOffsetAndPhase()
        {
            var sine = new SinWaveServices();
            // Period 2 over 1000 points gives two cycles of 500 points each, so index 500 repeats
            // index 0.
            var wave = Generate(sine, Params(sine, ("Points", 1000), ("Amplitude", 2.0), ("Offset", 0.5), ("Period", 2), ("Phase", 90.0)));

            Assert.Equal(1000, wave.Length);
            Assert.Equal(1.5, wave[0], 4);      // 0.5 + 1 * sin(90°)
            Assert.Equal(0.5, wave[125], 4);    // a quarter of the 500-point cycle later: sin(180°)
            Assert.Equal(-0.5, wave[250], 4);
            Assert.Equal(1.5, wave[500], 4);    // second cycle
        }

        [Fact]
        public void RS232_GivesTheBitLevelsOfOneFrame()
        {
            var rs232 = new RS232WaveService();
            // 10 samples per bit; 0x35 = 0011 0101 has four ones.
            (string, object)[] values = { ("SampleRate", 1e6), ("BPS", 100000), ("Amplitude", 2.0), ("Offset", 0.0),
                ("DataLen", 8), ("Verify", 2), ("StopLen", 1.0), ("Endian", 1), ("Data", "0x35") };
            // Reads the middle sample (index 5) of each 10-sample bit, where a negative level
            // counts as '1'.
            string Bits(float[] wave) => string.Concat(Enumerable.Range(0, wave.Length / 10).Select(k => wave[k * 10 + 5] < 0 ? '1' : '0'));

            var wave = Generate(rs232, Params(rs232, values));
            // 12 bits of 10 samples each: idle, start, 8 data bits, parity and stop.
            Assert.Equal(120, wave.Length);
            Assert.Equal(new[] { -1f, 1f }, wave.Distinct().OrderBy(v => v));   // mark -V/2, space +V/2
            // idle, start, data LSB first, even parity, stop
            Assert.Equal("1" + "0" + "10101100" + "0" + "1", Bits(wave));

            // Entries 5 and 7 are Verify and Endian: odd parity makes the parity bit 1 for four
            // ones, and the data bits then come MSB first, 00110101.
            values[5] = ("Verify", 1);
            values[7] = ("Endian", 2);
            Assert.Equal("1" + "0" + "00110101" + "1" + "1", Bits(Generate(rs232, Params(rs232, values))));
        }

        [Fact]
        public void MTone_SpectrumHoldsTheEnabledTones()
        {
            var mtone = new MToneWaveService();
            // 1000 points at 1 MHz make each DFT bin 1 kHz wide, so the tones at 10, 11 and 12 kHz
            // fall in bins 10 to 12; status 0 turns the third off.
            var wave = Generate(mtone, Params(mtone, ("Points", 1000), ("SampleRate", 1e6), ("Amplitude", 2.0), ("Offset", 0.25),
                ("BaseAmplitude", 1.0), ("MToneStart", 10000.0), ("MToneSpace", 1000.0), ("MToneNum", 3), ("ToneParam", 0),
                ("MToneDB", new[] { 0.0, -6.0, 0.0 }), ("MTonePhase", new[] { 0.0, 90.0, 0.0 }), ("MToneStatus", new[] { 1, 1, 0 })));

            Assert.Equal(1000, wave.Length);
            // Peak of the tone in bin k (1 kHz per bin): 2|X(k)| / N; bin 0 is the offset.
            double Peak(int bin) => 2 * Enumerable.Range(0, wave.Length)
                .Aggregate(Complex.Zero, (sum, n) => sum + wave[n] * Complex.Exp(new Complex(0, -2 * Math.PI * bin * n / wave.Length))).Magnitude / wave.Length;
            // Peak doubles every bin, so bin 0 reads twice the 0.25 offset, 0.5.
            Assert.Equal(0.5, Peak(0), 3);
            Assert.Equal(0.5, Peak(10), 3);
            // -6 dB scales the amplitude by 10^(-6/20), about 0.501, giving about 0.251.
            Assert.Equal(0.5 * Math.Pow(10, -6 / 20.0), Peak(11), 3);
            Assert.Equal(0, Peak(12), 3);
            Assert.Equal(0, Peak(13), 3);

            // A tone count past the stored per-tone entries makes no wave.
            var values = Params(mtone, ("Points", 1000), ("SampleRate", 1e6), ("Amplitude", 2.0), ("Offset", 0.25),
                ("BaseAmplitude", 1.0), ("MToneStart", 10000.0), ("MToneSpace", 1000.0), ("MToneNum", 4), ("ToneParam", 0),
                ("MToneDB", new[] { 0.0, -6.0, 0.0 }), ("MTonePhase", new[] { 0.0, 90.0, 0.0 }), ("MToneStatus", new[] { 1, 1, 0 }));
            var result = mtone.GenerateWave(values, "en-us");
            Assert.False(result.IsSeccess);
            Assert.Equal(Text(mtone, "Wave_Generate_Failed_en"), result.ErrMsg);
        }

        [Fact]
        public void MPulse_GivesTheHighAndLowRuns()
        {
            var mpulse = new MPulseWaveService();
            // 10 MHz: 100 ns per point.
            var values = Params(mpulse, ("Points", 4096), ("SampleRate", 1e7), ("Amplitude", 2.0), ("Offset", 1.0), ("PulseNUM", 2),
                ("DelayTime", 1e-6), ("PulseParam", 0), ("HPulseTime", new[] { 2e-6, 1e-6 }), ("LPulseTime", new[] { 1e-6, 1e-5 }));
            var wave = Generate(mpulse, values);

            // Compresses the wave into runs of equal level, each stored as level and length.
            var runs = new List<(float Level, int Length)>();
            foreach (var v in wave)
            {
                if (runs.Count > 0 && runs[^1].Level == v) runs[^1] = (v, runs[^1].Length + 1);
                else runs.Add((v, 1));
            }
            Assert.Equal(new (float, int)[] { (0, 10), (2, 20), (0, 10), (2, 10), (0, 100) }, runs);

            // The widths are checked against the Points the wave is made for: with 130 points the
            // first high time has 1.3e-5 - 1.1e-5 (the other pulse) - 1e-6 (its low time) left.
            Assert.Equal("", mpulse.ParamsCheck(values, "en-us", "HPulseTime")["HPulseTime"].message);
            values["Points"] = 130;
            var error = mpulse.ParamsCheck(values, "en-us", "HPulseTime")["HPulseTime"];
            // The first high width, 2e-6, is over the 1e-6 maximum, so the message is the invalid
            // text formatted with min and max.
            Assert.Equal(1e-6, error.max, 12);
            Assert.Equal(string.Format(Text(mpulse, "MPulse_HPulseTime_Invalid_en"), error.min, error.max), error.message);

            // A third pulse with no widths stored yet counts at the 1e-5 s default that
            // generation pads with: 4e-5 - 1.1e-5 - 2e-5 - 1e-6 is left for the first high time.
            values["Points"] = 400;
            values["PulseNUM"] = 3;
            error = mpulse.ParamsCheck(values, "en-us", "HPulseTime")["HPulseTime"];
            Assert.Equal("", error.message);
            // 2e-6 fits under the new 8e-6 maximum, so the message is empty.
            Assert.Equal(8e-6, error.max, 12);
        }

        [Fact]
        public void MissingRequiredParameter_FailsTheGeneration()
        {
            var sine = new SinWaveServices();
            // Only Amplitude is given, so generation fails and the message names the missing
            // Points.
            var result = sine.GenerateWave(Params(sine, ("Amplitude", 1.0)), "en-us");
            Assert.False(result.IsSeccess);
            Assert.Contains("Points", result.ErrMsg);
        }

        /// <summary>
        /// Each row holds a service, the values it is given, the key it checks, the resource key
        /// without its language suffix, and the argument formatted into the text.
        /// </summary>
        public static TheoryData<IWaveService, Dictionary<string, object>, string, string, object> Invalid => new()
        {
            // missing parameters that the check depends on
            { new RS232WaveService(), new() { ["BPS"] = 9600 }, "BPS", "SRate_Incorrect", null },
            { new MToneWaveService(), new() { ["BaseAmplitude"] = 1.0 }, "BaseAmplitude", "Amplitude_Incorrect", null },
            { new MPulseWaveService(), new() { ["PulseNUM"] = 2 }, "PulseNUM", "SampleRate_Incorrect", null },
            // values out of range
            { new SinWaveServices(), new() { ["Phase"] = 360.0 }, "Phase", "Phase_Invalid", null },
            { new RS232WaveService(), new() { ["SampleRate"] = 1e6, ["BPS"] = 600000 }, "BPS", "RS232_BPS_Invalid", 500000.0 },
            { new RS232WaveService(), new() { ["Data"] = "0x1G" }, "Data", "RS232_Data_Invalid", null },
            { new MToneWaveService(), new() { ["SampleRate"] = 1e6, ["MToneStart"] = 500000.0 }, "MToneStart", "MTone_Start_Invalid", 400000.0 },
            { new MToneWaveService(), new() { ["MToneDB"] = new[] { 0.0, -30.0 }, ["ToneParam"] = 1 }, "MToneDB", "MTone_Gain_Invalid", null },
            { new MPulseWaveService(), new() { ["DelayTime"] = 2.0 }, "DelayTime", "MPulse_DelayTime_Invalid", null },
        };

        [Theory, MemberData(nameof(Invalid))]
        public void CheckGivesTheServiceOwnTextInBothLanguages(IWaveService service, Dictionary<string, object> values, string key, string textKey, object arg)
        {
            // Each language code is paired with the suffix of the resource key holding its text.
            foreach (var (language, suffix) in new[] { ("zh-cn", "_cn"), ("en-us", "_en") })
            {
                string text = Text(service, textKey + suffix);
                Assert.False(string.IsNullOrEmpty(text));
                // string.Format with a null argument leaves texts that have no placeholder
                // unchanged.
                Assert.Equal(string.Format(text, arg), service.ParamsCheck(values, language, key)[key].message);
            }
        }
    }
}
