using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using BrileLix.Commom.Utils;
using NLog;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using UltraStation.DataModels;
using UltraStation.Events;
using UltraStation.Services;

namespace UltraStation.ViewModels
{
    /// <summary>
    /// "WaveformDelivery": sends the page's points to one of the instruments of
    /// AddedInstrumentsInfo.ini with the channel, storage position, output state, amplitude and
    /// sample rate (or frequency) chosen within the limits of the model's entry of the instrument
    /// table. Answers with "DeliveryInstrumentParam", the chosen instrument.
    /// </summary>
    public class WaveformDeliveryViewModel : BindableBase, IDialogAware
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAgr;
        private readonly JsonFileUtil _jsonTool = JsonFileUtil.GetInstance();

        public string _instrumentInfoPath = @"InstrumentInfos.config.json";
        public string _addedinstrumentInfoPath = @"AddedInstrumentsInfo.ini";

        private List<InstrumentCommandParam> _instrumentTable;
        private WaveItemModel _waveParam;
        private float[] _points = new float[0];

        public WaveformDeliveryViewModel(IDialogService dialogService, IEventAggregator eventAgr)
        {
            _dialogService = dialogService;
            _eventAgr = eventAgr;
        }

        #region properties
        private ObservableCollection<InstrumentParam> _instruments = new ObservableCollection<InstrumentParam>();
        public ObservableCollection<InstrumentParam> Instruments
        {
            get { return _instruments; }
            set { SetProperty(ref _instruments, value); }
        }

        private InstrumentParam _selectedInstrument;
        public InstrumentParam SelectedInstrument
        {
            get { return _selectedInstrument; }
            set
            {
                SetProperty(ref _selectedInstrument, value);
                LoadCommandParam();
            }
        }

        /// <summary>
        /// The table entry of the chosen instrument's model; null when the model is not in the
        /// table. Channel, storage position and output bind to it directly.
        /// </summary>
        private InstrumentCommandParam _commandParam;
        public InstrumentCommandParam CommandParam
        {
            get { return _commandParam; }
            set { SetProperty(ref _commandParam, value); }
        }

        /// <summary>
        /// Peak-to-peak volts, above 0 and at most the entry's MaxVpp.
        /// </summary>
        public float Amplitude
        {
            get { return CommandParam?.Amplitude ?? 0; }
            set
            {
                if (CommandParam == null || value <= 0)
                {
                    return;
                }
                CommandParam.Amplitude = (float)Math.Min(value, CommandParam.MaxVpp);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Kept between the entry's MinSRate and MaxSRate; the frequency follows as sample rate
        /// over the page's point count.
        /// </summary>
        public float SampleRate
        {
            get { return CommandParam?.SampleRate ?? 0; }
            set
            {
                if (CommandParam == null)
                {
                    return;
                }
                CommandParam.SampleRate = Math.Clamp(value, CommandParam.MinSRate, CommandParam.MaxSRate);
                CommandParam.Frequency = CommandParam.SampleRate / Math.Max(_points.Length, 1);
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(Frequency));
            }
        }

        /// <summary>
        /// One period is the whole page, so setting the frequency sets the sample rate.
        /// </summary>
        public float Frequency
        {
            get { return CommandParam?.Frequency ?? 0; }
            set { SampleRate = value * Math.Max(_points.Length, 1); }
        }

        /// <summary>
        /// The sender's answer to the last send: empty on success.
        /// </summary>
        private string _message = "";
        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }
        #endregion

        #region IDialogAware
        public string Title => "";

        public event Action<IDialogResult> RequestClose;

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
            _eventAgr.GetEvent<UsbInstrumentRefreshEvent>().Unsubscribe(UsbInstrumentRefreshHandler);
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            _waveParam = parameters.GetValue<WaveItemModel>("waveParam");
            _points = parameters.GetValue<List<float>>("currentDatas")?.ToArray() ?? new float[0];
            _instrumentTable = ReadInstrumentTable();
            LoadInstruments(parameters.GetValue<WaveformDeliveryParam>("waveformDeliveryParam")?.Instrument);
            _eventAgr.GetEvent<UsbInstrumentRefreshEvent>().Subscribe(UsbInstrumentRefreshHandler);
        }
        #endregion

        /// <summary>
        /// The embedded table wins; the file beside the program is read only when it is missing,
        /// as in AddInstrumentsViewModel.
        /// </summary>
        private List<InstrumentCommandParam> ReadInstrumentTable()
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("UltraStation.InstrumentInfos.config.json");
            if (stream != null && stream.Length > 0)
            {
                return _jsonTool.ReadJsonStreamToArrays<InstrumentCommandParam>(stream);
            }
            return _jsonTool.ReadJsonStringToArrays<InstrumentCommandParam>(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _instrumentInfoPath));
        }

        /// <summary>
        /// Lists the saved instruments (none when the file is absent) and selects the one at the
        /// given VISA address, else the first.
        /// </summary>
        private void LoadInstruments(string visaAddress)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _addedinstrumentInfoPath);
            Instruments = new ObservableCollection<InstrumentParam>(_jsonTool.ReadJsonStringToArrays<InstrumentParam>(path));
            SelectedInstrument = Instruments.FirstOrDefault(s => s.VisaAddress == visaAddress) ?? Instruments.FirstOrDefault();
        }

        /// <summary>
        /// Takes the entry of the chosen model (the variant named by ModelName first) and starts
        /// its amplitude and sample rate from the page's.
        /// </summary>
        private void LoadCommandParam()
        {
            InstrumentParam instrument = SelectedInstrument;
            CommandParam = instrument == null ? null
                : _instrumentTable?.Find(s => s.Model == instrument.Model && s.ModelName == instrument.ModelName)
                  ?? _instrumentTable?.Find(s => s.Model == instrument.Model);
            if (_waveParam != null && _waveParam.Amplitude > 0)
            {
                Amplitude = (float)_waveParam.Amplitude;
            }
            SampleRate = _waveParam != null && _waveParam.SampleRate > 0 ? (float)_waveParam.SampleRate : SampleRate;
            RaisePropertyChanged(nameof(Amplitude));
        }

        private void UsbInstrumentRefreshHandler(string obj)
        {
            // Published from a worker thread after the USB scan has rewritten the file.
            Application.Current.Dispatcher.Invoke(() => LoadInstruments(SelectedInstrument?.VisaAddress));
        }

        #region Commands
        private DelegateCommand _addInstrumentCommand;
        public DelegateCommand AddInstrumentCommand => _addInstrumentCommand ?? (_addInstrumentCommand = new DelegateCommand(ExecuteAddInstrumentCommand));

        /// <summary>
        /// The add-instrument dialog saves the new instrument itself; its answer joins the list
        /// here and is selected.
        /// </summary>
        private void ExecuteAddInstrumentCommand()
        {
            _dialogService.ShowDialog("AddInstruments", new DialogParameters(), result =>
            {
                if (result.Result != ButtonResult.OK)
                {
                    return;
                }
                string model = result.Parameters.GetValue<string>("model");
                string visa = result.Parameters.GetValue<string>("visa");
                InstrumentParam added = Instruments.FirstOrDefault(s => s.VisaAddress == visa);
                if (added == null)
                {
                    // The GPIB answer has no "modelName".
                    added = new InstrumentParam() { Model = model, ModelName = result.Parameters.GetValue<string>("modelName") ?? model, VisaAddress = visa };
                    Instruments.Insert(0, added);
                }
                SelectedInstrument = added;
            });
        }

        private DelegateCommand _sendCommand;
        public DelegateCommand SendCommand => _sendCommand ?? (_sendCommand = new DelegateCommand(ExecuteSendCommand));

        /// <summary>
        /// Sends under the progress dialog, whose Cancel stops the sender before its next block.
        /// A model without a sender or table entry sends nothing; the view tells it.
        /// </summary>
        private void ExecuteSendCommand()
        {
            IDataSendService sender = SelectedInstrument == null ? null : IDataSendFactory.GetTypeIns(SelectedInstrument.Model);
            if (sender == null || CommandParam == null)
            {
                return;
            }
            IDialogParameters param = new DialogParameters();
            param.Add("Title", LanguageService.GetInstance().GetLanguageString("Sending_Wave_Issue_Progress_Title", ""));
            param.Add("IsShowCancel", true);
            _ = SendAsync(sender);
            _dialogService.ShowDialog("ProgressBarDialog", param, result =>
            {
                if (result.Result == ButtonResult.Cancel)
                {
                    sender.IsAborted = true;
                }
            });
        }

        /// <summary>
        /// Runs the sender off the UI thread, shows its message and closes the progress dialog.
        /// The rest runs back on the caller's thread, after the modal progress dialog has opened.
        /// </summary>
        public async Task SendAsync(IDataSendService sender)
        {
            InstrumentParam instrument = SelectedInstrument;
            InstrumentCommandParam commandParam = CommandParam;
            float[] points = _points;
            try
            {
                Message = await Task.Run(() => sender.SendWaveCommandToInstrument(instrument, commandParam, points));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "SendAsync Exception: " + ex.Message);
                Message = ex.Message;
            }
            _eventAgr.GetEvent<ProgressCloseEvent>().Publish("FINISH");
        }

        private DelegateCommand _closeCommand;
        public DelegateCommand CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand(ExecuteCloseCommand));

        private void ExecuteCloseCommand()
        {
            IDialogParameters param = new DialogParameters();
            param.Add("DeliveryInstrumentParam", SelectedInstrument);
            RequestClose?.Invoke(new DialogResult(ButtonResult.OK, param));
        }
        #endregion
    }
}
