/*
 * Builds a wave from whichever IWaveService the user selects. It keeps the form's typed text here
 * and turns it into typed parameters for the service's checks and generation. Opening reads the
 * page parameters and selects a wave, which loads that service's defaults, sizes list parameters
 * to their selector's count and draws a preview. Each edit comes back through OnParamChanged,
 * which stores the value, resizes dependent lists, rechecks keys and redraws. OK rechecks the
 * insert limits, generates the wave again and returns it as WavePointsSendData.
 */
using BrileLix.WaveServiceAdvanced.WaveServices;
using BrileLix.WaveServiceBase.Base;
using BrileLix.WaveServiceBase.Entities;
using BrileLix.WaveServiceBase.Enums;
using BrileLix.WaveServiceSimple.WaveServices;
using MiveVik.WpfControls.ControlModels;
using OxyPlot;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System.Collections.ObjectModel;
using System.Globalization;
using UltraStation.DataModels;
using UltraStation.Events.EventDatas;

namespace UltraStation.ViewModels
{
    /// <summary>
    /// "StandardWave": a wave from one of the wave services, for a new page or for insertion into
    /// the current one. Takes "waveParam", "isInsert" and "waveType"; OK answers with "waveData".
    /// The form's values are kept here per key, so the form (DynamicControlItem) is only built
    /// when the view asks for ParamItems.
    /// </summary>
    public class StandardWaveViewModel : BindableBase, IDialogAware
    {
        /// <summary>
        /// One instance of every IWaveService in the service assemblies, in their declared order.
        /// </summary>
        public static List<IWaveService> LoadWaveServices()
        {
            // Interfaces count as abstract, so IWaveService itself is skipped; each concrete type
            // is created through its parameterless constructor.
            return new[] { typeof(SinWaveServices).Assembly, typeof(MPulseWaveService).Assembly }
                .SelectMany(a => a.GetTypes())
                .Where(t => typeof(IWaveService).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (IWaveService)Activator.CreateInstance(t))
                .ToList();
        }

        /// <summary>
        /// Each view model gets its own set of service instances.
        /// </summary>
        private readonly List<IWaveService> _waveServices = LoadWaveServices();
        /// <summary>
        /// Null until a wave is selected; Title and BuildParamItems handle null, while Params and
        /// everything that uses it need it set.
        /// </summary>
        private IWaveService _service;
        /// <summary>
        /// Page context: PageId, IsNewPage, the insertion room MinXToEnd and the amplitude limit
        /// WaveAmplInsertLimit.
        /// </summary>
        private StandardWaveParam _waveParam = new StandardWaveParam();
        private bool _isInsert;
        // Values as typed; a list parameter holds one value per index of its selector.
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        /// <summary>
        /// Holds list parameters only; each key lives either here or in _values, and OnParamChanged
        /// and CollectParams choose the store by looking here first.
        /// </summary>
        private readonly Dictionary<string, List<string>> _lists = new Dictionary<string, List<string>>();
        /// <summary>
        /// The current error for each key; ErrorMessage shows one of them, and every key listed
        /// here is rechecked after each edit.
        /// </summary>
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
        /// <summary>
        /// Null until the view reads ParamItems; LoadService resets it, so the next read rebuilds
        /// the form for the new service.
        /// </summary>
        private ObservableCollection<DynamicControlItem> _paramItems;

        private static string Language => AppSettings.Default.Language_Type;
        /// <summary>
        /// Any language code containing cn, such as zh-cn, selects Chinese texts; every other code
        /// uses English.
        /// </summary>
        private static bool IsCn => Language.Contains("cn");

        public string Title => _service == null ? string.Empty : _service.LoadWaveDesc(IsCn ? DescTypeEm.CN : DescTypeEm.EN);

        public event Action<IDialogResult> RequestClose;

        public List<string> WaveNames => _waveServices.Select(s => s.LoadWaveName()).ToList();

        private string _selectedWaveName;
        public string SelectedWaveName
        {
            get { return _selectedWaveName; }
            set
            {
                SetProperty(ref _selectedWaveName, value);
                // Runs even when the name is unchanged, so assigning the same name again resets
                // every value to its default.
                LoadService(value);
            }
        }

        private string _errorMessage = string.Empty;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value); }
        }

        private ObservableCollection<DataPoint> _previewPoints = new ObservableCollection<DataPoint>();
        public ObservableCollection<DataPoint> PreviewPoints
        {
            get { return _previewPoints; }
            set { SetProperty(ref _previewPoints, value); }
        }

        private double _previewMaxX = 1;
        public double PreviewMaxX
        {
            get { return _previewMaxX; }
            set { SetProperty(ref _previewMaxX, value); }
        }

        public ObservableCollection<DynamicControlItem> ParamItems => _paramItems ?? (_paramItems = BuildParamItems());

        private DelegateCommand _okCommand;
        public DelegateCommand OkCommand => _okCommand ?? (_okCommand = new DelegateCommand(ExecuteOkCommand));

        private DelegateCommand _cancelCommand;
        /// <summary>
        /// Cancel closes with no parameters.
        /// </summary>
        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(() => RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel))));

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // A missing key leaves the default: a null page parameter, false for insert, and a
            // null wave type.
            parameters.TryGetValue("waveParam", out StandardWaveParam waveParam);
            parameters.TryGetValue("isInsert", out _isInsert);
            parameters.TryGetValue("waveType", out string waveType);
            _waveParam = waveParam ?? new StandardWaveParam();
            // Falls back to the first wave when none is given; the assignment triggers
            // LoadService.
            SelectedWaveName = waveType ?? WaveNames.FirstOrDefault();
        }

        /// <summary>
        /// The form's change handler: keeps the value, follows list counts, checks the value and
        /// again each other key still in error with the service, and redraws the preview.
        /// </summary>
        public void OnParamChanged(string key, string value, ref string valid, int groupIndex, bool skipPreview)
        {
            // The typed text is returned unchanged; problems are reported through SetError
            // instead.
            valid = value;
            if (_lists.TryGetValue(key, out var list))
            {
                // An index outside the list is ignored, so an edit with an out-of-range group
                // index does nothing.
                if (groupIndex >= 0 && groupIndex < list.Count)
                {
                    list[groupIndex] = value;
                }
            }
            else
            {
                _values[key] = value;
            }
            // Editing a count key resizes the lists of every selector that depends on it.
            foreach (var selector in Params().Where(p => IsSelector(p) && p.ListDependKey == key))
            {
                ResizeLists(selector.ParameterKey);
            }
            // A new selector index is passed to each dependent list item; choosing 2, for example,
            // targets the third value of each list.
            if (_paramItems != null && IsSelector(Param(key)) && int.TryParse(value, out int index))
            {
                foreach (var child in _paramItems.Where(i => i.ListDependentKey == key))
                {
                    child.UpGroupChildenIndex(index);
                }
            }
            Check(key);
            // The keys are copied first because Check changes _errors inside the loop; rechecking
            // the other keys clears errors that this edit has resolved.
            foreach (var errorKey in _errors.Keys.Where(k => k != key).ToList())
            {
                Check(errorKey);
            }
            // When skipPreview is true, the wave is not generated again.
            if (!skipPreview)
            {
                Preview();
            }
        }

        private void LoadService(string waveType)
        {
            // An unknown name falls back to the first service.
            _service = _waveServices.FirstOrDefault(s => s.LoadWaveName() == waveType) ?? _waveServices.First();
            // Clearing all three stores drops the previous wave's keys, so none of them reach the
            // new service.
            _values.Clear();
            _lists.Clear();
            _errors.Clear();
            ErrorMessage = string.Empty;
            foreach (var p in Params())
            {
                if (IsList(p))
                {
                    _lists[p.ParameterKey] = new List<string>();
                }
                else
                {
                    // Selectors start at index 0; other scalars start at their default written as
                    // invariant text.
                    _values[p.ParameterKey] = IsSelector(p) ? "0" : DefaultText(p);
                }
            }
            // This runs after all scalars are stored, because ResizeLists reads each selector's
            // count from _values.
            foreach (var selector in Params().Where(IsSelector))
            {
                ResizeLists(selector.ParameterKey);
            }
            _paramItems = null;
            RaisePropertyChanged(nameof(ParamItems));
            RaisePropertyChanged(nameof(Title));
            Preview();
        }

        private List<WaveParameter> Params() => _service.LoadWaveParams();

        private WaveParameter Param(string key) => Params().FirstOrDefault(p => p.ParameterKey == key);

        // A selector picks an index of a count (PulseParam of PulseNUM); a list holds one value
        // per index of a selector (HPulseTime of PulseParam).
        private bool IsSelector(WaveParameter p) => p?.ListDependKey != null && Param(p.ListDependKey)?.ListDependKey == null;

        /// <summary>
        /// Differs from IsSelector only in whether the parent key itself has a ListDependKey.
        /// </summary>
        private bool IsList(WaveParameter p) => p?.ListDependKey != null && Param(p.ListDependKey)?.ListDependKey != null;

        private static string DefaultText(WaveParameter p) => Convert.ToString(p.DefaultValue, CultureInfo.InvariantCulture) ?? string.Empty;

        /// <summary>
        /// Gives the lists of a selector as many values as its count, new ones at their default.
        /// </summary>
        private void ResizeLists(string selectorKey)
        {
            // A count that is not a number, or is below 1, leaves the lists as they are.
            if (!double.TryParse(_values[Param(selectorKey).ListDependKey], NumberStyles.Float, CultureInfo.InvariantCulture, out double count) || count < 1)
            {
                return;
            }
            // A fractional count is truncated: 3.7 gives 3 groups.
            int n = (int)count;
            foreach (var p in Params().Where(p => p.ListDependKey == selectorKey))
            {
                var list = _lists[p.ParameterKey];
                if (list.Count > n)
                {
                    // Shrinking drops trailing values; going from a count of 5 to 3 removes
                    // indexes 3 and 4.
                    list.RemoveRange(n, list.Count - n);
                }
                while (list.Count < n)
                {
                    list.Add(DefaultText(p));
                }
            }
            // The selector index is reset to 0 when it is not a number or no longer fits; with n
            // of 3, index 3 becomes 0 and index 2 stays.
            if (!int.TryParse(_values[selectorKey], out int index) || index >= n)
            {
                _values[selectorKey] = "0";
            }
            // The form item is updated only once the form has been built.
            var selectorItem = _paramItems?.FirstOrDefault(i => i.DataSourceKey == selectorKey);
            if (selectorItem != null)
            {
                selectorItem.GroupCount = n;
            }
        }

        /// <summary>
        /// The service's check of one key; in insert mode Points and Amplitude keep to the room
        /// left after the insertion point and to the amplitude limit.
        /// </summary>
        private void Check(string key)
        {
            // Clears this key first, so an error the service no longer reports disappears.
            SetError(key, string.Empty);
            // The service checks all collected values and may return errors for other keys, which
            // are recorded as well.
            var errors = _service.ParamsCheck(CollectParams(), Language, key);
            if (errors != null)
            {
                foreach (var error in errors)
                {
                    SetError(error.Key, error.Value.message);
                }
            }
            // Only Points and Amplitude have a limit; 0 means no extra check.
            double limit = key == "Points" ? _waveParam.MinXToEnd : key == "Amplitude" ? _waveParam.WaveAmplInsertLimit : 0;
            // Unparsable text counts as exceeding the limit; with MinXToEnd at 1000, Points of
            // 1200 gives the exceeds error and replaces any service error on that key.
            if (_isInsert && limit > 0 && _values.TryGetValue(key, out string text)
                && (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) || value > limit))
            {
                string label = IsCn ? Param(key).ParameterDescCn : Param(key).ParameterDescEn;
                SetError(key, ExceedsMessage(label, limit));
            }
        }

        /// <summary>
        /// The message of a value past the page's room or limit.
        /// </summary>
        private string ExceedsMessage(string label, double limit)
        {
            // string.Format without a provider writes the limit in the current culture.
            return string.Format(IsCn ? "{0}不能大于 {1}" : "{0} must not exceed {1}", label, limit);
        }

        private void SetError(string key, string message)
        {
            // An empty message means the key has no error, and the key is removed.
            if (string.IsNullOrEmpty(message))
            {
                _errors.Remove(key);
            }
            else
            {
                _errors[key] = message;
            }
            var item = _paramItems?.FirstOrDefault(i => i.DataSourceKey == key);
            if (item != null)
            {
                if (string.IsNullOrEmpty(message))
                {
                    item.ErrorClear();
                }
                else
                {
                    item.ErrorSet(message);
                }
            }
            // Shows one error at a time, or an empty message once none remain.
            ErrorMessage = _errors.Values.FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// The values as the services read them: each of its ParameterType, an array of it for a
        /// list, null when empty or not of that type.
        /// </summary>
        private Dictionary<string, object> CollectParams()
        {
            var waveParams = new Dictionary<string, object>();
            foreach (var p in Params())
            {
                if (_lists.TryGetValue(p.ParameterKey, out var list))
                {
                    // Null entries from ToType become the element type's default in a value-type
                    // array, for example 0 for double.
                    var array = Array.CreateInstance(p.ParameterType, list.Count);
                    for (int i = 0; i < list.Count; i++)
                    {
                        array.SetValue(ToType(list[i], p.ParameterType), i);
                    }
                    waveParams[p.ParameterKey] = array;
                }
                else
                {
                    // Scalars become null when blank or not convertible to the parameter's type.
                    waveParams[p.ParameterKey] = ToType(_values[p.ParameterKey], p.ParameterType);
                }
            }
            // MPulse lists no Points, yet checks its widths against the page's room; a new wave has
            // no room to keep to.
            if (!waveParams.ContainsKey("Points"))
            {
                waveParams["Points"] = _isInsert ? _waveParam.MinXToEnd : int.MaxValue;
            }
            return waveParams;
        }

        private static object ToType(string text, Type type)
        {
            try
            {
                // Blank text gives null without trying to convert; "abc" for an int parameter
                // fails to convert and also gives null.
                return string.IsNullOrWhiteSpace(text) ? null : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void Preview()
        {
            var result = _service.GenerateWave(CollectParams(), Language);
            var points = new ObservableCollection<DataPoint>();
            // A failed or empty generation gives zero points and clears the preview.
            int count = result.IsSeccess && result.WavePoints != null ? result.WavePoints.Length : 0;
            // The preview shows at most about 4096 of the points.
            for (int i = 0; i < count; i += Math.Max(1, count / 4096))
            {
                // The step is count / 4096 in integer division: 10000 points give a step of 2, so
                // 5000 points are drawn.
                points.Add(new DataPoint(i, result.WavePoints[i]));
            }
            // X keeps the full wave's sample indexes, so the axis spans 0 to count - 1 even when
            // points are skipped; it is at least 1, so an empty wave still has a range.
            PreviewMaxX = Math.Max(1, count - 1);
            PreviewPoints = points;
        }

        private void ExecuteOkCommand()
        {
            if (_isInsert)
            {
                // Stored errors only cover keys checked so far, and LoadService checks nothing, so
                // untouched defaults could still exceed the room or limit.
                Check("Points");
                Check("Amplitude");
            }
            if (_errors.Count > 0)
            {
                // Shows the first stored error and keeps the dialog open.
                ErrorMessage = _errors.Values.First();
                return;
            }
            var waveParams = CollectParams();
            // Generates again from the current values rather than reusing the preview's result.
            var result = _service.GenerateWave(waveParams, Language);
            if (!result.IsSeccess || result.WavePoints == null)
            {
                ErrorMessage = result.ErrMsg;
                return;
            }
            // RS232 and MPulse list no Points: their generated length keeps to the room left.
            if (_isInsert && _waveParam.MinXToEnd > 0 && result.WavePoints.Length > _waveParam.MinXToEnd)
            {
                ErrorMessage = ExceedsMessage(IsCn ? "点数" : "Points", _waveParam.MinXToEnd);
                return;
            }
            // A standard key that is missing or null becomes 0 through Number; Frequency is
            // truncated, so 1000.9 gives 1000.
            var waveData = new WavePointsSendData
            {
                FileId = _waveParam.PageId,
                IsNewPage = _waveParam.IsNewPage,
                Offset = Number(waveParams, BaseWaveParamKey.WaveOffset),
                Ampl = Number(waveParams, BaseWaveParamKey.WaveAmpl),
                Frequency = (int)Number(waveParams, BaseWaveParamKey.WaveFreq),
                SampleRate = Number(waveParams, BaseWaveParamKey.WaveSRate),
                WaveLength = result.WavePoints.Length,
                WavePoints = result.WavePoints.ToList()
            };
            var param = new DialogParameters();
            param.Add("waveData", waveData);
            RequestClose?.Invoke(new DialogResult(ButtonResult.OK, param));
        }

        private static double Number(Dictionary<string, object> waveParams, string key)
        {
            // Converts with invariant culture, treating a missing or null value as 0.
            return waveParams.TryGetValue(key, out var value) && value != null ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : 0;
        }

        /// <summary>
        /// The form: one DynamicControlItem per parameter, label and unit in the current language;
        /// a selector's items are the lists that depend on it.
        /// </summary>
        private ObservableCollection<DynamicControlItem> BuildParamItems()
        {
            var items = new ObservableCollection<DynamicControlItem>();
            // With no service loaded, the form is empty.
            if (_service == null)
            {
                return items;
            }
            foreach (var p in Params())
            {
                var item = new DynamicControlItem
                {
                    DataSourceKey = p.ParameterKey,
                    Label = IsCn ? p.ParameterDescCn : p.ParameterDescEn,
                    Unit = p.ParamUnit,
                    IsRequired = p.IsRequired,
                    ControlType = p.ControlType,
                    ListDependentKey = p.ListDependKey
                };
                if (p.SelectOptions != null)
                {
                    item.SingleItemsSource = new ObservableCollection<DataSourceItem>(p.SelectOptions.Select(o => new DataSourceItem
                    {
                        EnumKey = o.OptionKey,
                        EnumValue = o.OptionValue,
                        Text = IsCn ? o.OptionKey : o.OptionKeyEn ?? o.OptionKey,
                        IsEnable = true
                    }));
                    // Selects the option whose value matches the stored text, or the first option
                    // when none matches.
                    item.Selection = item.SingleItemsSource.FirstOrDefault(s => s.EnumValue == _values[p.ParameterKey]) ?? item.SingleItemsSource.FirstOrDefault();
                }
                else if (_lists.TryGetValue(p.ParameterKey, out var list))
                {
                    // List items get their stored list and the parameter's default text.
                    item.DeGroupValue = DefaultText(p);
                    item.GroupValues = list;
                }
                else if (!IsSelector(p))
                {
                    item.CurrentValue = _values[p.ParameterKey];
                }
                items.Add(item);
            }
            foreach (var selector in items.Where(i => IsSelector(Param(i.DataSourceKey))))
            {
                selector.GroupControls = new ObservableCollection<DynamicControlItem>(items.Where(i => i.ListDependentKey == selector.DataSourceKey));
                // The group count is the size of the first dependent list, or 1 when the selector
                // has no dependent items.
                selector.GroupCount = selector.GroupControls.FirstOrDefault()?.GroupValues.Count ?? 1;
                foreach (var child in selector.GroupControls)
                {
                    child.UpGroupChildenIndex(int.Parse(selector.CurrentValue));
                }
            }
            foreach (var item in items)
            {
                // Every item's edits are routed to OnParamChanged.
                item.changedHandler = OnParamChanged;
            }
            return items;
        }
    }
}
