using BrileLix.WaveServiceSimple.WaveServices;
using Prism.Services.Dialogs;
using UltraStation.DataModels;
using UltraStation.Events.EventDatas;
using UltraStation.Properties;
using UltraStation.ViewModels;

namespace UltraStation.Tests
{
    public class StandardWaveTests
    {
        // Opens the dialog as MainWndViewModel does and enters values the way its form hands them on.
        private static StandardWaveViewModel Open(string waveType, StandardWaveParam waveParam, bool isInsert = false)
        {
            AppSettings.Default.Language_Type = "en-us";
            var viewModel = new StandardWaveViewModel();
            var param = new DialogParameters();
            param.Add("waveParam", waveParam);
            param.Add("isInsert", isInsert);
            if (waveType != null)
            {
                param.Add("waveType", waveType);
            }
            viewModel.OnDialogOpened(param);
            return viewModel;
        }

        private static void Enter(StandardWaveViewModel viewModel, string key, string value, int groupIndex = 0)
        {
            string valid = string.Empty;
            viewModel.OnParamChanged(key, value, ref valid, groupIndex, false);
        }

        private static WavePointsSendData Ok(StandardWaveViewModel viewModel)
        {
            IDialogResult result = null;
            viewModel.RequestClose += r => result = r;
            viewModel.OkCommand.Execute();
            if (result == null)
            {
                return null;
            }
            Assert.Equal(ButtonResult.OK, result.Result);
            Assert.True(result.Parameters.TryGetValue("waveData", out WavePointsSendData waveData));
            return waveData;
        }

        [Fact]
        public void DefaultsWithTheAskedSizeAndAmplitudeGiveASineForANewPage()
        {
            var viewModel = Open("Sine", new StandardWaveParam { IsNewPage = true });
            Enter(viewModel, "Points", "1000");
            Enter(viewModel, "Amplitude", "4");
            Assert.Equal(1000, viewModel.PreviewPoints.Count);

            var waveData = Ok(viewModel);
            Assert.True(waveData.IsNewPage);
            Assert.Null(waveData.FileId);
            Assert.Equal(1000, waveData.WaveLength);
            Assert.Equal(1000, waveData.WavePoints.Count);
            Assert.Equal(4, waveData.Ampl);
            Assert.Equal(0, waveData.Offset);
            // Default offset 0, phase 0 and one period: the peak is a quarter of the way in.
            Assert.Equal(0f, waveData.WavePoints[0], 4);
            Assert.Equal(2f, waveData.WavePoints[250], 4);
            Assert.Equal(-2f, waveData.WavePoints[750], 4);
        }

        [Fact]
        public void ValueOutOfRangeShowsTheServicesErrorAndGivesNoWave()
        {
            var viewModel = Open("Sine", new StandardWaveParam { IsNewPage = true });
            Enter(viewModel, "Points", "1000");
            Enter(viewModel, "Phase", "400");
            string phaseError = new SinWaveServices().ParamsCheck(new() { ["Phase"] = 400d }, "en-us", "Phase")["Phase"].message;
            Assert.NotEmpty(phaseError);
            Assert.Equal(phaseError, viewModel.ErrorMessage);
            Assert.Null(Ok(viewModel));
            Assert.Equal(phaseError, viewModel.ErrorMessage);

            // Once the phase is right, the generator's own error (no Points) is shown instead.
            Enter(viewModel, "Phase", "90");
            Enter(viewModel, "Points", "");
            Assert.Equal("", viewModel.ErrorMessage);
            Assert.Null(Ok(viewModel));
            Assert.Equal("ParameterKey [Points] is required.", viewModel.ErrorMessage);
        }

        [Fact]
        public void ADependentErrorClearsOnceItsFieldIsCorrected()
        {
            // RS232's baud rate is checked against a sample rate not yet given.
            var viewModel = Open("RS232", new StandardWaveParam { IsNewPage = true });
            Enter(viewModel, "BPS", "9600");
            Assert.NotEqual("", viewModel.ErrorMessage);

            Enter(viewModel, "SampleRate", "1e6");
            Assert.Equal("", viewModel.ErrorMessage);
            Assert.NotNull(Ok(viewModel));
        }

        [Fact]
        public void InsertKeepsToTheRoomLeftAndAnswersForThePage()
        {
            // Insert passes no wave type: the first service's form is shown.
            var viewModel = Open(null, new StandardWaveParam { PageId = "page1", MinXToEnd = 500 }, true);
            Enter(viewModel, "Points", "600");
            Assert.Equal("Points must not exceed 500", viewModel.ErrorMessage);
            Assert.Null(Ok(viewModel));

            Enter(viewModel, "Points", "500");
            var waveData = Ok(viewModel);
            Assert.Equal("page1", waveData.FileId);
            Assert.False(waveData.IsNewPage);
            Assert.Equal(500, waveData.WavePoints.Count);
        }

        [Fact]
        public void RS232LongerThanTheRoomLeftIsRefused()
        {
            // RS232 has no Points to keep to the room: its generated length is checked on OK.
            var viewModel = Open("RS232", new StandardWaveParam { PageId = "page1", MinXToEnd = 100 }, true);
            Enter(viewModel, "SampleRate", "1e6");
            Assert.Null(Ok(viewModel));
            Assert.Equal("Points must not exceed 100", viewModel.ErrorMessage);
        }

        [Fact]
        public void PerPulseListsFollowTheCountAndReachTheServiceAsArrays()
        {
            // MPulse checks its widths against the room the page leaves.
            var page = new StandardWaveParam { PageId = "page1", MinXToEnd = 4096 };
            int twoPulses = Ok(Open("MPulse", page, true)).WaveLength;

            // A third pulse, its high width (index 2 of the pulse selector) three times the default.
            var viewModel = Open("MPulse", page, true);
            Enter(viewModel, "PulseNUM", "3");
            Enter(viewModel, "PulseParam", "2");
            Enter(viewModel, "HPulseTime", "3e-5", 2);
            Assert.Equal("", viewModel.ErrorMessage);
            var waveData = Ok(viewModel);
            // Each default width is 1e-5 s, 100 points at the default 10 MHz.
            Assert.Equal(twoPulses + 400, waveData.WaveLength);
            Assert.Equal(1e7, waveData.SampleRate);

            Enter(viewModel, "HPulseTime", "1e-3", 2);
            Assert.StartsWith("High pulse width", viewModel.ErrorMessage);
            Assert.Null(Ok(viewModel));
        }

        [Fact]
        public void NewMPulseWithAChangedPulseCountGivesAWave()
        {
            // A new page has no room to keep to: three default pulses of 100 + 100 points.
            var viewModel = Open("MPulse", new StandardWaveParam { IsNewPage = true });
            Enter(viewModel, "PulseNUM", "3");
            Assert.Equal("", viewModel.ErrorMessage);
            Assert.Equal(600, Ok(viewModel).WaveLength);
        }
    }
}
