/*
 * Writes a list of records to a temporary file with JsonFileUtil and reads it back, then shows
 * that an emptied file and a deleted file both read back as an empty list instead of throwing.
 */
using BrileLix.Commom.Utils;

namespace UltraStation.Tests
{
    public class JsonFileUtilTests
    {
        public record Entry(string Name, int Count);

        [Fact]
        public void WritesListAndReadsItBack_EmptyOrMissingReadsEmpty()
        {
            var util = JsonFileUtil.GetInstance();
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            var entries = new List<Entry> { new("DG4000", 2), new("MSO5000", 4) };
            try
            {
                util.WriteJsonArrays(path, entries);
                // Records compare by value, so this checks every name and count in order.
                Assert.Equal(entries, util.ReadJsonStringToArrays<Entry>(path));

                File.WriteAllText(path, "");
                Assert.Empty(util.ReadJsonStringToArrays<Entry>(path));
            }
            finally { File.Delete(path); }
            Assert.Empty(util.ReadJsonStringToArrays<Entry>(path));
        }
    }
}
