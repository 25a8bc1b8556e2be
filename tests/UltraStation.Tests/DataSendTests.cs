using BrileLix.Commom.Utils;
using MiveVik.Communication.Visa;
using UltraStation.DataModels;
using UltraStation.Stubs.Instrument;

namespace UltraStation.Tests
{
    /// <summary>
    /// Sender registration, the embedded instrument table, and a download through the VISA
    /// stand-in to the stand-in instrument on 127.0.0.1. Run apart from the other VISA tests:
    /// run beside them, their queries time out.
    /// </summary>
    [CollectionDefinition(nameof(DataSendTests), DisableParallelization = true)]
    [Collection(nameof(DataSendTests))]
    public class DataSendTests
    {
        private static readonly Type[] Senders =
        {
            typeof(DataSendDG800), typeof(DataSendDG900), typeof(DataSendDG1000), typeof(DataSendDG2000), typeof(DataSendDG4000),
            typeof(DataSendDG5000), typeof(DataSendMSO5000), typeof(DataSendMSO5000E), typeof(DataSendMSO8000), typeof(DataSendMSODS7000)
        };

        private static List<InstrumentCommandParam> Table()
        {
            using Stream stream = typeof(IDataSendService).Assembly.GetManifestResourceStream("UltraStation.InstrumentInfos.config.json");
            return JsonFileUtil.GetInstance().ReadJsonStreamToArrays<InstrumentCommandParam>(stream);
        }

        [Fact]
        public void RegistFindsEverySender_GetTypeInsGivesItsModels_AndTheTableHoldsEachModel()
        {
            IDataSendFactory.IRegist();
            Assert.Equal(Senders.Select(t => t.Name).OrderBy(n => n), IDataSendFactory.senders.Select(s => s.SenderType.Name).OrderBy(n => n));
            List<InstrumentCommandParam> table = Table();
            foreach (var sender in IDataSendFactory.senders)
            {
                foreach (string model in sender.SenderIns)
                {
                    Assert.IsType(sender.SenderType, IDataSendFactory.GetTypeIns(model));
                    InstrumentCommandParam entry = table.First(e => e.Model == model);
                    // Every per-position list answers for each storage position.
                    foreach (string position in entry.StoragePositionList)
                    {
                        entry.StoragePosition = position;
                        Assert.NotEmpty(entry.WaveCommand());
                        Assert.True(entry.GetMinDataLength() <= entry.GetMaxDataLength() && entry.GetMaxDataLength() <= entry.GetMaxPoints());
                    }
                }
            }
            Assert.Null(IDataSendFactory.GetTypeIns("NO-SUCH-MODEL"));
        }

        [Fact]
        public void SenderDownloadsSetupBlocksAndOutputToTheInstrument()
        {
            using var instrument = new StandInInstrument("Maker,DG4162,DG4E0001,00.01.14");
            IDataSendFactory.IRegist();
            IDataSendService sender = IDataSendFactory.GetTypeIns("DG4162");
            InstrumentCommandParam entry = Table().First(e => e.Model == "DG4162");
            // 16388 points with blocks of at most 16384 and at least 8: 16380 go first, 8 last.
            float[] points = Enumerable.Range(0, 16388).Select(i => (float)(i % 3 - 1)).ToArray();
            var address = new InstrumentParam { VisaAddress = VisaDeviceDiscovery.GetVisaAddressViaTCPIPSocket("127.0.0.1", instrument.Port.ToString(), null) };

            Assert.Equal("", sender.SendWaveCommandToInstrument(address, entry, points));

            Assert.Equal(new[]
            {
                ":SOURce1:FUNCtion ARBitrary", ":SOURce1:FUNCtion:ARBitrary:SRATe 1000000", ":SOURce1:VOLTage:AMPLitude 2", ":SOURce1:VOLTage:OFFSet 0",
                "*OPC?", ":SOURce1:TRACe:DATA:DAC16 VOLATILE,CON,#532760",
                "*OPC?", ":SOURce1:TRACe:DATA:DAC16 VOLATILE,END,#216",
                ":OUTPut1:STATe ON"
            }, instrument.Commands);
            // Amplitude 2 and code range 16383: -1, 0 and 1 give 0, 8191 and 16383, low byte first.
            byte[] Codes(int start, int count) => Enumerable.Range(start, count).SelectMany(i =>
            {
                short code = new short[] { 0, 8191, 16383 }[i % 3];
                return new[] { (byte)code, (byte)(code >> 8) };
            }).ToArray();
            Assert.Equal(2, instrument.Blocks.Count);
            Assert.Equal(Codes(0, 16380), instrument.Blocks[0]);
            Assert.Equal(Codes(16380, 8), instrument.Blocks[1]);
        }

        [Fact]
        public void OutputCommandsFillChannelAndSampleRate_AndTurnOffWhenOutputIsOff()
        {
            var param = new InstrumentCommandParam { ChannelOutputCommand = ":SOURce<n>:SRATe <srate>;:OUTPut<channel> ON", Channel = "2", Frequency = 1000, SampleRate = 5000000, IsOutput = false };
            Assert.Equal(new[] { ":SOURce2:SRATe 5000000\n", ":OUTPut2 OFF\n" }, new DataSendDG2000().GenerateOuputCommands(param));
        }
    }
}
