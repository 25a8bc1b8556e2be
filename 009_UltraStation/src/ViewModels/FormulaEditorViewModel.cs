using BrileLix.Math.Algorithms;
using OxyPlot;
using Prism.Commands;
using Prism.Services.Dialogs;
using System.Collections.ObjectModel;
using UltraStation.ViewModels.Base;

namespace UltraStation.ViewModels
{
    /// <summary>
    /// View model of the "FormulaEditor" dialog: a formula in x gives one point for each of the
    /// page's absX points, x being the point's time at the page's sample rate.
    /// </summary>
    public class FormulaEditorViewModel : DialogViewModelBase
    {
        private string _fileId;
        private int _absX;
        private double _amplitude;
        private double _offset;
        private double _sampleRate;
        private List<float> _waveData;

        public FormulaEditorViewModel()
        {
            Title = "Formula";
        }

        private string _formula = string.Empty;
        public string Formula
        {
            get { return _formula; }
            set { SetProperty(ref _formula, value); }
        }

        private string _errorMsg = string.Empty;
        public string ErrorMsg
        {
            get { return _errorMsg; }
            set { SetProperty(ref _errorMsg, value); }
        }

        /// <summary>
        /// Y limit of the preview: half the page's peak-to-peak amplitude beyond its offset.
        /// </summary>
        public double MaxYPoint => _amplitude / 2 + Math.Abs(_offset);

        public double MaxXPoint => _absX;

        private ObservableCollection<DataPoint> _previewPoints;
        public ObservableCollection<DataPoint> PreviewPoints
        {
            get { return _previewPoints; }
            set { SetProperty(ref _previewPoints, value); }
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            parameters.TryGetValue("fileId", out _fileId);
            parameters.TryGetValue("absX", out _absX);
            parameters.TryGetValue("amplitude", out _amplitude);
            parameters.TryGetValue("offset", out _offset);
            parameters.TryGetValue("sampleRate", out _sampleRate);
            RaisePropertyChanged(nameof(MaxYPoint));
            RaisePropertyChanged(nameof(MaxXPoint));
        }

        /// <summary>
        /// Evaluates the formula for x = i / sampleRate (x = i when the page has no sample rate, as a
        /// file without a header), i from 0 to absX - 1. A formula that does
        /// not parse, or a point it cannot evaluate, gives null and the error to show.
        /// </summary>
        private List<float> Calculate()
        {
            Stack<Object> expression = new Stack<Object>();
            List<float> points = new List<float>(_absX);
            try
            {
                if (FormulaCalculation.InfixToPostfix(Formula ?? string.Empty, ref expression))
                {
                    for (int i = 0; i < _absX; i++)
                    {
                        Object value = FormulaCalculation.Evaluate(_sampleRate > 0 ? i / _sampleRate : i, expression);
                        if (value == null)
                        {
                            break;
                        }
                        points.Add(Convert.ToSingle(value));
                    }
                    if (points.Count == _absX)
                    {
                        ErrorMsg = string.Empty;
                        return points;
                    }
                }
                ErrorMsg = "The formula is not valid.";
            }
            catch (Exception ex)
            {
                ErrorMsg = "The formula is not valid: " + ex.Message;
            }
            return null;
        }

        private DelegateCommand _previewCommand;
        public DelegateCommand PreviewCommand =>
            _previewCommand ?? (_previewCommand = new DelegateCommand(PreviewCommandHandler));

        private void PreviewCommandHandler()
        {
            _waveData = Calculate();
            PreviewPoints = _waveData == null ? null : new ObservableCollection<DataPoint>(_waveData.Select((y, i) => new DataPoint(i, y)));
        }

        /// <summary>
        /// OK answers the formula's points for the page; a formula that gives none keeps the dialog
        /// open with its error. Cancel answers nothing.
        /// </summary>
        protected override void Close(ButtonResult result)
        {
            if (result != ButtonResult.OK)
            {
                base.Close(ButtonResult.Cancel);
                return;
            }
            _waveData = Calculate();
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
