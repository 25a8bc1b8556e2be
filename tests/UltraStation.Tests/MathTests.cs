/*
 * Covers the formula parser and evaluator, the wave file writers and readers in four text and
 * binary formats, and the wave resampling, normalization and file listing helpers. Formula tests
 * turn a formula into a postfix token stack once with InfixToPostfix and evaluate that stack at
 * several x, so parsing and evaluation are checked apart. Wave file tests write a file, read it
 * back with the reader for the same extension and compare the header fields and points. The binary
 * tests build raw byte buffers at fixed offsets for the readers to parse, and every test deletes
 * its temporary files in a finally block.
 */
using System.Globalization;
using BrileLix.Math.Algorithms;
using BrileLix.Math.Common.DataModels;
using BrileLix.Math.Common.Enums;
using BrileLix.Math.Common.Utility;
using BrileLix.Math.WaveFiles;

namespace UltraStation.Tests
{
    public class MathTests
    {
        /// <summary>
        /// A culture whose decimal separator is a comma.
        /// </summary>
        internal static CultureInfo CommaDecimalCulture()
        {
            // Cloning the invariant culture gives a writable copy, so only the decimal separator
            // changes and the shared invariant instance stays untouched.
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = ",";
            return culture;
        }

        /// <summary>
        /// Fails the test at once if conversion is refused, so callers always get a stack that
        /// parsed.
        /// </summary>
        private static Stack<object> Postfix(string formula)
        {
            var tokens = new Stack<object>();
            Assert.True(FormulaCalculation.InfixToPostfix(formula, ref tokens));
            return tokens;
        }

        /// <summary>
        /// Parses once and evaluates the same stack for every x, to 9 decimal places, so the stack
        /// can be reused across evaluations.
        /// </summary>
        private static void AssertFormula(string formula, Func<double, double> expected, params double[] xs)
        {
            var tokens = Postfix(formula);
            foreach (double x in xs)
                Assert.Equal(expected(x), Convert.ToDouble(FormulaCalculation.Evaluate(x, tokens)), 9);
        }

        [Fact]
        public void Formula_EvaluatesOverSeveralX()
        {
            AssertFormula("2*sin(x)+x^2", x => 2 * Math.Sin(x) + x * x, -1.5, 0, 0.5, 2);
        }

        [Fact]
        public void Formula_NestedFunctionsAndPrecedence()
        {
            // 3%2 is evaluated as the remainder 1, which is why the expected value ends in -8 - 1.
            AssertFormula("-log2(exp(x)+1)*sin(x)^2+sinh(cos(x))/4-8-3%2",
                x => -(Math.Log2(Math.Exp(x) + 1) * Math.Pow(Math.Sin(x), 2)) + Math.Sinh(Math.Cos(x)) / 4 - 8 - 1, -0.7, 0.3, 1.2);
            // x = 0.3 and 0.8 keep asin, acos, ln, log and sqrt in their domains and tan, sin and
            // cos away from zero for cot, csc and sec. int truncates toward zero: at 0.8, -x*2 =
            // -1.6 gives -1, where floor would give -2. log is compared with base 10 and ln with
            // the natural log.
            AssertFormula("tanh(x)+atan(x)+asin(x)*acos(x)+floor(x*3)+ceil(x)+int(-x*2)+sign(x)+cot(x)+csc(x)+sec(x)+ln(x)+log(x)+tan(x)+abs(x-1)+sqrt(x)+cosh(x)",
                x => Math.Tanh(x) + Math.Atan(x) + Math.Asin(x) * Math.Acos(x) + Math.Floor(x * 3) + Math.Ceiling(x) + Math.Truncate(-x * 2) + Math.Sign(x)
                    + 1 / Math.Tan(x) + 1 / Math.Sin(x) + 1 / Math.Cos(x) + Math.Log(x) + Math.Log10(x) + Math.Tan(x) + Math.Abs(x - 1) + Math.Sqrt(x) + Math.Cosh(x), 0.3, 0.8);
        }

        [Fact]
        public void Formula_MalformedIsRejected()
        {
            // Seeding the stack with a leftover item shows that a refused conversion leaves it
            // empty rather than partly filled.
            var tokens = new Stack<object>(new object[] { "stale" });
            Assert.False(FormulaCalculation.InfixToPostfix("2*(x+1", ref tokens));
            Assert.Empty(tokens);
            // A formula of only spaces is refused as well, and the empty stack it leaves evaluates
            // to null instead of throwing.
            Assert.False(FormulaCalculation.InfixToPostfix("  ", ref tokens));
            Assert.Null(FormulaCalculation.Evaluate(1, tokens));
            // Assert.Throws needs the exact type Exception, so both the negative square root and
            // the unknown variable y must throw the base type.
            Assert.Throws<Exception>(() => FormulaCalculation.Evaluate(-1, Postfix("sqrt(x)")));
            Assert.Throws<Exception>(() => FormulaCalculation.Evaluate(1, Postfix("y+1")));
            // A minus straight after another operator leaves "*" one operand short.
            Assert.Null(FormulaCalculation.Evaluate(1, Postfix("2*-3")));
        }

        [Fact]
        public void Formula_NullFindOptSearchesEveryOperator()
        {
            // With null, every operator is searched, and the first match is "+" at index 1;
            // limited to "(", the match is at index 5, in "2+sin(".
            Assert.Equal(1, FormulaUtil.FindOperator("2+sin(x)", null));
            Assert.Equal(5, FormulaUtil.FindOperator("2+sin(x)", "("));
        }

        [Theory]
        [InlineData(".csv")]
        [InlineData(".txt")]
        [InlineData(".raf")]
        [InlineData(".arb")]
        public void WaveFile_WrittenFileReadsBack(string ext)
        {
            var points = new List<float> { 0.5f, -0.25f, 1f, 0f };
            // Amp, SampleRate and DataNumber are the header values checked after reading back.
            var head = new FileHead { Cookie = "RIGOL", Type = "Arb", Amp = 2, Mode = "Insert", SampleRate = 1250, DataNumber = 4, FileHeadLength = 15,
                ExtendData1 = "", ExtendData2 = "", ExtendData3 = "", ExtendData4 = "", ExtendData5 = "", ExtendData6 = "", ExtendData7 = "", ExtendData8 = "" };
            // The writer and reader tables are keyed by the same extensions, so each theory case
            // writes and reads with a matching pair.
            var write = new Dictionary<string, Action<string, WaveFileData, bool>> { [".csv"] = WaveFileWrite.WriteDataToCSV,
                [".txt"] = WaveFileWrite.WriteDataToTXT, [".raf"] = WaveFileWrite.WriteDataToRAF, [".arb"] = WaveFileWrite.WriteDataToARB };
            var read = new Dictionary<string, Func<string, WaveFileData>> { [".csv"] = WaveFileRead.ReadDataFromCSV,
                [".txt"] = WaveFileRead.ReadDataFromTXT, [".raf"] = WaveFileRead.ReadDataFromRAF, [".arb"] = WaveFileRead.ReadDataFromARB };
            // A fresh GUID name keeps the theory cases from sharing a file, and the extension is
            // kept so it matches the format.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ext);
            var culture = CultureInfo.CurrentCulture;
            // Switching to a comma-decimal culture makes any text written or parsed with the
            // current culture show up in the round trip. The caller's culture is put back in
            // finally.
            CultureInfo.CurrentCulture = CommaDecimalCulture();
            try
            {
                write[ext](path, new WaveFileData { Head = head, Datas = points }, true);
                WaveFileData back = read[ext](path);
                Assert.Equal(2, back.Head.Amp);
                Assert.Equal(1250, back.Head.SampleRate);
                Assert.Equal(4, back.Head.DataNumber);
                // The points are compared within 1e-4 rather than exactly.
                Assert.Equal(points, back.Datas, (a, b) => Math.Abs(a - b) < 1e-4);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                File.Delete(path);
            }
        }

        [Fact]
        public void WaveFile_BinaryWithoutHeaderAndTaggedBin()
        {
            string path = Path.GetTempFileName();
            try
            {
                ushort[] samples = { 0, 1, 1000, 65535, 32767, 7 };
                // Six raw 16-bit words with no header are read as u16 samples, ExtendData8 is set
                // to "u16", and each word becomes a float of the same value, 65535 included.
                File.WriteAllBytes(path, samples.SelectMany(BitConverter.GetBytes).ToArray());
                WaveFileData raf = WaveFileRead.ReadDataFromRAF(path);
                Assert.Equal("u16", raf.Head.ExtendData8);
                Assert.Equal(samples.Select(s => (float)s), raf.Datas);

                // A headerless RAF may carry a 48-byte source header: words 1 and 0, then the
                // sample rate at byte 32.
                byte[] sourced = new byte[56 + 4];
                BitConverter.TryWriteBytes(sourced.AsSpan(4), 1);
                BitConverter.TryWriteBytes(sourced.AsSpan(32), 2e6);
                BitConverter.TryWriteBytes(sourced.AsSpan(56), (ushort)7);
                BitConverter.TryWriteBytes(sourced.AsSpan(58), (ushort)9);
                File.WriteAllBytes(path, sourced);
                raf = WaveFileRead.ReadDataFromRAF(path);
                Assert.Equal(2e6, raf.Head.SampleRate);
                Assert.Equal(new[] { 7f, 9f }, raf.Datas);

                // A version 3 BIN header is 168 bytes; its data size field counts bytes.
                byte[] bin = new byte[168 + 12];
                "RG03"u8.CopyTo(bin);
                BitConverter.TryWriteBytes(bin.AsSpan(28), 12);
                // The field at byte 48 is read as a sample interval: 1e-6 here comes back as a
                // SampleRate of 1 / 1e-6 = 1e6.
                BitConverter.TryWriteBytes(bin.AsSpan(48), 1e-6);
                new[] { 1.5f, -2f, 0.25f }.SelectMany(BitConverter.GetBytes).ToArray().CopyTo(bin, 168);
                File.WriteAllBytes(path, bin);
                WaveFileData data = WaveFileRead.ReadDataFromBIN(path);
                Assert.Equal(new[] { 1.5f, -2f, 0.25f }, data.Datas);
                Assert.Equal(1e6, data.Head.SampleRate);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void WaveTools_ResampleKeepsEndsAndNormalizeScalesAboutOffset()
        {
            // The squares 0 to 81 are not linear, so only the end points, 0 and 81, are asserted
            // after resampling to 4.
            float[] source = Enumerable.Range(0, 10).Select(i => (float)(i * i)).ToArray();
            List<float> resampled = WaveTools.LineSampleWaveData(source, 4);
            Assert.Equal(4, resampled.Count);
            Assert.Equal(source[0], resampled[0]);
            Assert.Equal(source[9], resampled[3]);

            // Around 1, the deviations are 0, 4 and -4; the largest, 4, maps to 2, so 5 becomes 3,
            // -3 becomes -1, and 1 stays put.
            Assert.Equal(new[] { 1f, 3f, -1f }, new WaveTools().NormalizationWaveDatas(new[] { 1f, 5f, -3f }, 3, 1));
        }

        [Fact]
        public void WaveFileUtil_ListsTxtFiles()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                File.WriteAllText(Path.Combine(dir, "a.txt"), "1");
                File.WriteAllText(Path.Combine(dir, "b.csv"), "1");
                // Only the .txt file is listed, as a full path; the .csv beside it is left out.
                Assert.Equal(new[] { Path.Combine(dir, "a.txt") }, WaveFileUtil.GetFileTotalPath(dir, FileType.TXT));
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
