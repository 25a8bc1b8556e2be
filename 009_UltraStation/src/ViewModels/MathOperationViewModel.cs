using OxyPlot;
using Prism.Commands;
using Prism.Services.Dialogs;
using System.Collections.ObjectModel;
using System.Windows;
using UltraStation.DataModels;
using UltraStation.Events.EventDatas;
using UltraStation.ViewModels.Base;

namespace UltraStation.ViewModels
{
    /// <summary>
    /// View model of the "MathOperation" dialog: MathTitle names the operation; the dialog service
    /// opens the dialog that makes the second wave.
    /// </summary>
    public class MathOperationViewModel : DialogViewModelBase
    {
        private readonly IDialogService _dialogService;

        private string _mathTitle;
        public string MathTitle
        {
            get { return _mathTitle; }
            set
            {
                SetProperty(ref _mathTitle, value);
                Title = value;
            }
        }

        public MathOperationViewModel(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        private string _fileId;
        private double _amplitude;
        private double _offset;
        private List<float> _currentDatas;
        private List<float> _waveData;

        /// <summary>
        /// Y limit of the preview: half the page's peak-to-peak amplitude beyond its offset.
        /// </summary>
        public double MaxYPoint => _amplitude / 2 + Math.Abs(_offset);

        public double MaxXPoint => _currentDatas == null ? 1 : _currentDatas.Count;

        private ObservableCollection<DataPoint> _previewPoints;
        public ObservableCollection<DataPoint> PreviewPoints
        {
            get { return _previewPoints; }
            set { SetProperty(ref _previewPoints, value); }
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters.TryGetValue("viewModel", out MathOperationViewModel model) && model != null)
            {
                MathTitle = model.MathTitle;
            }
            parameters.TryGetValue("fileId", out _fileId);
            parameters.TryGetValue("amplitude", out _amplitude);
            parameters.TryGetValue("offset", out _offset);
            parameters.TryGetValue("currentDatas", out _currentDatas);
            RaisePropertyChanged(nameof(MaxYPoint));
            RaisePropertyChanged(nameof(MaxXPoint));
        }

        /// <summary>
        /// Opens "StandardWave" for the wave type named by the parameter; its points are the second
        /// wave.
        /// </summary>
        private DelegateCommand<string> _secondWaveCommand;
        public DelegateCommand<string> SecondWaveCommand =>
            _secondWaveCommand ?? (_secondWaveCommand = new DelegateCommand<string>(SecondWaveCommandHandler));

        private void SecondWaveCommandHandler(string waveType)
        {
            IDialogParameters param = new DialogParameters();
            param.Add("waveParam", new StandardWaveParam() { PageId = _fileId });
            param.Add("isInsert", false);
            param.Add("waveType", waveType);
            _dialogService.ShowDialog("StandardWave", param, SecondWaveCallback);
        }

        private void SecondWaveCallback(IDialogResult dialogResult)
        {
            if (dialogResult.Result != ButtonResult.OK || _currentDatas == null
                || !dialogResult.Parameters.TryGetValue("waveData", out WavePointsSendData waveData) || waveData?.WavePoints == null)
            {
                return;
            }
            _waveData = Calculate(OperationOf(MathTitle), _currentDatas, waveData.WavePoints);
            PreviewPoints = new ObservableCollection<DataPoint>(_waveData.Select((y, i) => new DataPoint(i, y)));
        }

        /// <summary>
        /// "Add", "Sub" or "Mul", the language key that gave the title; Add when none matches, as
        /// MainWndViewModel defaults to it.
        /// </summary>
        private static string OperationOf(string mathTitle)
        {
            foreach (string operation in new[] { "Sub", "Mul" })
            {
                if (Equals(Application.Current.Resources["Math_Title_" + operation], mathTitle))
                {
                    return operation;
                }
            }
            return "Add";
        }

        /// <summary>
        /// Combines the section with the second wave point by point: section[i] + - or * second[i].
        /// Where the second wave is shorter, the rest of the section stays as it is; points of the
        /// second wave beyond the section are not used.
        /// </summary>
        public static List<float> Calculate(string operation, List<float> section, List<float> second)
        {
            List<float> result = new List<float>(section);
            for (int i = 0; i < Math.Min(section.Count, second.Count); i++)
            {
                switch (operation)
                {
                    case "Sub":
                        result[i] = section[i] - second[i];
                        break;
                    case "Mul":
                        result[i] = section[i] * second[i];
                        break;
                    default:
                        result[i] = section[i] + second[i];
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// OK answers the combined points for the page once a second wave was made; Cancel answers
        /// nothing.
        /// </summary>
        protected override void Close(ButtonResult result)
        {
            if (result != ButtonResult.OK)
            {
                base.Close(ButtonResult.Cancel);
                return;
            }
            if (_waveData == null)
            {
                return;
            }
            IDialogParameters param = new DialogParameters();
            param.Add("waveData", _waveData);
            param.Add("fileId", _fileId);
            Close(new DialogResult(ButtonResult.OK, param));
        }
    }
}
