using System.Net;
using System.Net.Sockets;
using System.Windows.Input;
using BrileLix.Commom.Utils;
using MiveVik.Communication.Visa;
using Prism.Events;
using Prism.Services.Dialogs;
using UltraStation.DataModels;
using UltraStation.Events;
using UltraStation.Stubs.Instrument;
using UltraStation.ViewModels;

namespace UltraStation.Tests
{
    /// <summary>
    /// The "WaveformDelivery" view model over AddedInstrumentsInfo.ini, the instrument table and
    /// the senders, sending to stand-ins on 127.0.0.1; run apart from the other VISA tests with
    /// DataSendTests.
    /// </summary>
    [Collection(nameof(DataSendTests))]
    public class WaveformDeliveryTests : IDisposable
    {
        private static readonly string AddedPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AddedInstrumentsInfo.ini");
        private static readonly float[] Points = { -2, -1, 0, 1, 2, 0, 0, 0 };

        private readonly List<string> _shownDialogs = new List<string>();
        private readonly EventAggregator _eventAgr = new EventAggregator();

        private class DialogServiceRecorder : IDialogService
        {
            public List<string> Names;
            public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback) => Names.Add(name);
            public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback) => Names.Add(name);
        }

        public void Dispose()
        {
            File.Delete(AddedPath);
        }

        private static string Address(int port) => VisaDeviceDiscovery.GetVisaAddressViaTCPIPSocket("127.0.0.1", port.ToString(), null);

        /// <summary>
        /// Lists a first instrument and the one to use, and opens the dialog preselecting the latter,
        /// as MainWndViewModel opens it.
        /// </summary>
        private WaveformDeliveryViewModel Open(string model, string visa)
        {
            JsonFileUtil.GetInstance().WriteJson(AddedPath, new List<InstrumentParam>
            {
                new InstrumentParam { Model = "DG1062Z", ModelName = "DG1062Z", VisaAddress = "TCPIP0::127.0.0.1::inst0::INSTR" },
                new InstrumentParam { Model = model, ModelName = model, VisaAddress = visa }
            });
            IDataSendFactory.IRegist();
            var vm = new WaveformDeliveryViewModel(new DialogServiceRecorder { Names = _shownDialogs }, _eventAgr);
            var param = new DialogParameters();
            param.Add("fileId", "page1");
            param.Add("waveParam", new WaveItemModel { FileId = "page1", Amplitude = 4, SampleRate = 1000000 });
            param.Add("currentDatas", Points.ToList());
            param.Add("waveformDeliveryParam", new WaveformDeliveryParam { PageId = "page1", Instrument = visa, Model = model, ModelName = model });
            vm.OnDialogOpened(param);
            return vm;
        }

        [Fact]
        public async Task SendsThePagePointsWithTheChosenSettings_AndAnswersTheInstrument()
        {
            using var instrument = new StandInInstrument("Maker,DG4162,DG4E0001,00.01.14");
            WaveformDeliveryViewModel vm = Open("DG4162", Address(instrument.Port));
            Assert.Equal(2, vm.Instruments.Count);
            Assert.Equal(4, vm.Amplitude);
            vm.CommandParam.Channel = "2";
            vm.CommandParam.IsOutput = false;
            vm.Amplitude = 50;
            Assert.Equal(10, vm.Amplitude);     // the entry's MaxVpp
            vm.Amplitude = 4;
            vm.Frequency = 250000;      // 8 points a period: 2 MSa/s
            IDialogResult answer = null;
            vm.RequestClose += r => answer = r;

            await vm.SendAsync(IDataSendFactory.GetTypeIns(vm.SelectedInstrument.Model));
            ((ICommand)vm.CloseCommand).Execute(null);

            Assert.Equal("", vm.Message);
            Assert.Equal(new[]
            {
                ":SOURce2:FUNCtion ARBitrary", ":SOURce2:FUNCtion:ARBitrary:SRATe 2000000", ":SOURce2:VOLTage:AMPLitude 4", ":SOURce2:VOLTage:OFFSet 0",
                "*OPC?", ":SOURce2:TRACe:DATA:DAC16 VOLATILE,END,#216", ":OUTPut2:STATe OFF"
            }, instrument.Commands);
            // 4 Vpp over codes 0..16383, low byte first.
            Assert.Equal(new short[] { 0, 4095, 8191, 12287, 16383, 8191, 8191, 8191 }.SelectMany(c => new[] { (byte)c, (byte)(c >> 8) }),
                Assert.Single(instrument.Blocks));
            Assert.Equal(Address(instrument.Port), answer.Parameters.GetValue<InstrumentParam>("DeliveryInstrumentParam").VisaAddress);
        }

        [Fact]
        public async Task InstrumentThatDoesNotAnswer_GivesTheSendersMessage_AndNoPoints()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task<string> received = Task.Run(() => new StreamReader(listener.AcceptTcpClient().GetStream()).ReadToEnd());
            WaveformDeliveryViewModel vm = Open("DG4162", Address(((IPEndPoint)listener.LocalEndpoint).Port));

            await vm.SendAsync(IDataSendFactory.GetTypeIns(vm.SelectedInstrument.Model));

            Assert.Equal("IO Timeout", vm.Message);
            Assert.DoesNotContain("TRACe", await received);
            listener.Stop();
        }

        [Fact]
        public void UnknownModel_HasNoEntry_AndSendsNothing()
        {
            using var instrument = new StandInInstrument("Maker,XY-1,0,0");
            WaveformDeliveryViewModel vm = Open("XY-1", Address(instrument.Port));
            Assert.Equal("XY-1", vm.SelectedInstrument.Model);
            Assert.Null(vm.CommandParam);

            ((ICommand)vm.SendCommand).Execute(null);

            Assert.Empty(_shownDialogs);
            Assert.Equal("", vm.Message);
            Thread.Sleep(200);
            Assert.Empty(instrument.Commands);
        }
    }
}
