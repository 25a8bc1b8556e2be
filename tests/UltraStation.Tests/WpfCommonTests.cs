/*
 * Exercises WaveUtil's unit-prefix parsing and formatting, its building of plot points for a
 * visible range, a CSV and RAF write-and-read round trip under a comma-decimal culture, and
 * DynamicControlItem's validation and grouped values. WaveUtil comes from GetInstance in each
 * test. DynamicControlItem is built without its constructor so that no WPF type has to load, and
 * the helper gives it the defaults these paths need.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using BrileLix.Commom.Enums;
using MiveVik.WpfCommon;
using MiveVik.WpfCommon.Utils;
using MiveVik.WpfControls.ControlModels;
using OxyPlot;

namespace UltraStation.Tests
{
    public class WpfCommonTests
    {
        [Fact]
        public void FormattedTextWithUnitsGivesNumberAndBack()
        {
            var util = WaveUtil.GetInstance();
            // Each case parses the text to the number and then formats the number back to the same
            // text; for example, "2.5M" with "Hz" gives 2.5e6, which formats back to "2.5M".
            foreach (var (text, unit, number) in new[] { ("2.5M", "Hz", 2.5e6), ("20m", "Vpp", 0.02), ("3u", "s", 3e-6), ("1.5G", "Hz", 1.5e9) })
            {
                Assert.True(util.GetNumericValueFromFormattedString(text, out double value, unit));
                Assert.Equal(number, value);
                Assert.Equal(text, util.GetNumericValueFormatString(value, unit));
            }
            // For a waveform length K means 1024, so "2K" gives 2048 rather than 2000.
            Assert.True(util.GetWaveLengthVauleFromFormattedString("2K", out double length));
            Assert.Equal(2048, length);
            // A time string may have a space between the number and its unit.
            Assert.True(util.GetNumericValueFromATimeString("20 ms", out double time));
            Assert.Equal(0.02, time);
        }

        [Fact]
        public void PrefixesAreReadOnlyForUnitsThatTakeThem_BadTextGivesZero()
        {
            var util = WaveUtil.GetInstance();
            // With unit "pts" the prefix "k" is refused, so parsing returns false and sets the
            // value to 0.
            Assert.False(util.GetNumericValueFromFormattedString("1k", out double value, "pts"));
            Assert.Equal(0, value);
            // A non-numeric number part also fails, again leaving 0.
            Assert.False(util.GetNumericValueFromFormattedString("abcM", out value, "Hz"));
            Assert.Equal(0, value);
            // With an empty unit the value is written plainly, with no prefix.
            Assert.Equal("0.5", util.GetNumericValueFormatString(0.5, ""));
        }

        [Fact]
        public void ShortVisibleRangeGivesOnlyItsPoints()
        {
            // Each sample equals its index, so the expected DataPoints have Y equal to X.
            float[] samples = Enumerable.Range(0, 5000).Select(i => (float)i).ToArray();
            var points = new List<DataPoint>();
            WaveUtil.GetInstance().AddFloatingPoints(samples, points, samples.Length, 5000, 100, 10, 20);
            // The range 10 to 20 is inclusive at both ends, giving 11 points.
            Assert.Equal(Enumerable.Range(10, 11).Select(i => new DataPoint(i, i)), points);
        }

        [Fact]
        public void CsvAndRafFilesWrittenToAFolderReadBack()
        {
            // A fresh folder per run, ending in a separator, since the file methods take the
            // folder and the file name separately.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            var culture = CultureInfo.CurrentCulture;
            // A culture that writes a decimal comma, the CSV field separator.
            CultureInfo.CurrentCulture = MathTests.CommaDecimalCulture();
            try
            {
                var times = new List<double> { 0, 1e-6, 2e-6 };
                var data = new List<float> { 0.5f, -1.25f, 3f };
                ReadWriteFile.WriteDataToCSV(dir, "wave.csv", times, data);
                ReadWriteFile.WriteDataToRAF(dir, "wave.raf", data);

                // The readers take only the folder and find the file written there.
                ReadWriteFile.ReadDataFromCSV(dir, out var csvTimes, out var csvData);
                Assert.Equal(times, csvTimes);
                Assert.Equal(data, csvData);
                ReadWriteFile.ReadDataFromRAF(dir, out var rafData);
                Assert.Equal(data, rafData);
                // No ARB file was written to the folder, so no path is found.
                Assert.Equal("", ReadWriteFile.GetFileTotalPath(dir, MiveVik.WpfCommon.Enums.WaveFileType.ARB));
            }
            finally
            {
                // Runs even when an assertion fails, so later tests keep the original culture and
                // no folder is left behind.
                CultureInfo.CurrentCulture = culture;
                Directory.Delete(dir, true);
            }
        }

        // The constructor also builds a list of a WPF combo box item type, which cannot load here;
        // the item is made without it and given the constructor's defaults that these paths read.
        private static DynamicControlItem NewItem()
        {
            // Every field not set below keeps its zero or null default.
            var item = (DynamicControlItem)RuntimeHelpers.GetUninitializedObject(typeof(DynamicControlItem));
            item.ControlType = DynamicControlTypes.Edit;
            item.IsRequired = true;
            item.Label = "Freq";
            return item;
        }

        [Fact]
        public void ValueRefusedByItsValidationHandlerIsKeptWithTheHandlersMessage()
        {
            var item = NewItem();
            var changed = new List<string>();
            item.ErrorsChanged += (s, e) => changed.Add(e.PropertyName);
            // Always fills msg with the value, but accepts only values that do not start with '-'.
            item.checkEventHandler = (string value, ref string msg) =>
            {
                msg = value + " is out of range";
                return !value.StartsWith("-");
            };

            // The refused value is still stored, with one error and one ErrorsChanged event, both
            // under CurrentValue.
            item.CurrentValue = "-5";
            Assert.True(item.HasErrors);
            Assert.Equal(new[] { "-5 is out of range" }, item.GetErrors("CurrentValue").Cast<string>());
            Assert.Equal(new[] { "CurrentValue" }, changed);
            Assert.Equal("-5", item.CurrentValue);
            // A valid value then clears the error of the refused one.
            item.CurrentValue = "5";
            Assert.False(item.HasErrors);

            var accepted = NewItem();
            accepted.checkEventHandler = item.checkEventHandler;
            accepted.CurrentValue = "5";
            Assert.False(accepted.HasErrors);
        }

        [Fact]
        public void GroupCountGrowsAndShrinksEveryChildsGroupValues()
        {
            var child = NewItem();
            // New group slots take this value, as the regrown third slot shows at the end.
            child.DeGroupValue = "1";
            var group = NewItem();
            group.ControlType = DynamicControlTypes.MultiGroupBoxes;
            group.GroupControls = new ObservableCollection<DynamicControlItem> { child };

            // Four groups give indexes "1" to "4", and the group's own value reads "0".
            group.GroupCount = 4;
            Assert.Equal(new[] { "1", "2", "3", "4" }, group.GroupIndexs.Select(g => g.Text));
            Assert.Equal("0", group.CurrentValue);
            for (int i = 0; i < 4; i++)
            {
                // Switches the slot that the child's CurrentValue writes to.
                child.UpGroupChildenIndex(i);
                child.CurrentValue = "v" + i;
            }
            Assert.Equal(new[] { "v0", "v1", "v2", "v3" }, child.GroupValues);

            // Selecting the second index before shrinking shows that the selection survives when
            // the count drops to 2.
            group.GroupIndex = group.GroupIndexs[1];
            group.GroupCount = 2;
            Assert.Equal(new[] { "v0", "v1" }, child.GroupValues);
            Assert.Equal(2, group.GroupIndexs.Count);
            Assert.Equal("2", group.GroupIndex.EnumKey);

            // Growing keeps the existing values and fills the new slot with the default "1".
            group.GroupCount = 3;
            Assert.Equal(new[] { "v0", "v1", "1" }, child.GroupValues);
        }
    }
}
