/*
 * Edits and displays one waveform page whose samples are fetched from the shared WavePointPool
 * under PageId; the edit code writes changes into the list that fetch returns. Navigation resets
 * the selection and history and calls AfterPointsChanged, which rescales the axes, clamps the
 * X1/X2 markers, redraws the main series (thinned when long) and the overview strip, and resyncs
 * the overview frame. Edits made from commands or by mouse drawing are recorded as WaveEdit
 * entries on the undo stack, and undo and redo replay them against the same list before AfterEdit
 * flags the page as edited and publishes undo/redo availability. Marker, checked-marker and
 * section-zoom changes go out through the event aggregator so the ribbon follows this page, while
 * every X-axis change feeds OnMainViewChanged to move the overview slider and frame.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using MiveVik.WpfCommon.Utils;
using System.Windows.Controls;
using System.Windows.Input;
using UltraStation.Common;
using UltraStation.DataModels;
using UltraStation.DataModels.Enums;
using UltraStation.Events;
using UltraStation.Events.EventDatas;
using UltraStation.Services;
using UltraStation.UserControls;
using UltraStation.ViewModels.Base;

namespace UltraStation.ViewModels
{
    /// <summary>
    /// One wave page: draws the page's points from WavePointPool, keeps its markers, edits the
    /// points with undo and redo, and drives the zoom and the overview strip.
    /// </summary>
    public class OxyWaveItemViewModel : ViewModelBase, INavigationAware
    {
        private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly WavePointPool _wavePool = WavePointPool.GetInstance();
        private readonly WaveUtil _waveUtil = WaveUtil.GetInstance();

        /// <summary>
        /// 复制的点，所有页面共用，可粘贴到其他页面
        /// </summary>
        private static List<float> _copiedPoints;

        /// <summary>
        /// One undone/redone edit: a drawn edit is kept as its WaveformDifference, any other edit
        /// as the points it removed and inserted at Start.
        /// </summary>
        private class WaveEdit
        {
            /// <summary>
            /// Index in the wave where the edit begins; for a drawn edit it equals
            /// Difference.startIndex.
            /// </summary>
            public int Start;
            /// <summary>
            /// Null for a drawn edit; ApplyEdit checks Difference first and never reads these two
            /// arrays in that case.
            /// </summary>
            public float[] Removed;
            public float[] Inserted;
            public WaveformDifference Difference;
        }

        /// <summary>
        /// Both stacks hold edits in the order they were applied, and each one refers to indices
        /// valid only for the wave as it stood at that moment, so they must be replayed strictly in
        /// stack order; any new edit empties the redo stack in PushEdit.
        /// </summary>
        private readonly Stack<WaveEdit> _undoEdits = new Stack<WaveEdit>();
        private readonly Stack<WaveEdit> _redoEdits = new Stack<WaveEdit>();

        private readonly LinearAxisWithEnd _xAxis;
        private readonly LinearAxisWithEnd _yAxis;
        private readonly UserTrackerLineSeries _waveSeries;
        private readonly ScatterSeries _userPointSeries;
        private readonly LineAnnotation _x1Line;
        private readonly LineAnnotation _x2Line;
        private readonly LineAnnotation _y1Line;
        private readonly LineAnnotation _y2Line;
        private readonly PolylineAnnotation _drawLine;
        private readonly UltraLineSeries _overviewSeries;

        /// <summary>
        /// Which marker (1 or 2) a plain left click moves and a button zoom centres on; SetCheckedX
        /// maps any value other than 2 to 1.
        /// </summary>
        private int _checkedX = 1;
        private WaveEditType _waveEditType = WaveEditType.Insert;
        private WaveDrawType _waveDrawType = WaveDrawType.NONE;
        private XAxisType _xAxisType = XAxisType.point;
        private bool _pointLink = true;
        private bool _gridsIsShow = true;
        /// <summary>
        /// _sectionZoomChecked mirrors the ribbon's section-zoom toggle; _sectionZooming is latched
        /// at mouse press, so only a zoom that started from a press while the toggle was on
        /// switches the toggle off again.
        /// </summary>
        private bool _sectionZoomChecked;
        private bool _sectionZooming;
        /// <summary>
        /// Y marker values are free amplitudes, set on navigation and from the Y boxes, and are
        /// never clamped to the wave.
        /// </summary>
        private double _y1Value;
        private double _y2Value;

        // 鼠标绘图状态
        private DataPoint? _drawStart;
        private DataPoint _drawPrevious;
        /// <summary>
        /// First value of each index touched during one stroke; DrawSegment needs it non-null, and
        /// FinishDrawing consumes and clears it.
        /// </summary>
        private Dictionary<int, float> _drawOldValues;

        // 概览条状态
        private double _canvasWidth;
        /// <summary>
        /// True while OnMainViewChanged writes OverviewStartX, so the slider's ValueChanged echo
        /// does not zoom the axis back.
        /// </summary>
        private bool _isSyncingOverview;

        public OxyWaveItemViewModel(IDialogService dialogService, IEventAggregator eventAgr)
            : base(dialogService, eventAgr)
        {
            OxyColor axisColor = OxyColor.Parse("#FFA54F");
            OxyColor gridColor = OxyColor.Parse("#393939");
            MainPlotModel = new PlotModel
            {
                PlotAreaBackground = OxyColor.Parse("#000000"),
                PlotAreaBorderColor = OxyColor.Parse("#595959"),
            };
            _xAxis = new LinearAxisWithEnd
            {
                Position = AxisPosition.Bottom,
                AbsoluteMinimum = 0,
                TextColor = axisColor,
                TicklineColor = axisColor,
                MajorGridlineColor = gridColor,
                MinorGridlineColor = gridColor,
            };
            _yAxis = new LinearAxisWithEnd
            {
                Position = AxisPosition.Left,
                TextColor = axisColor,
                TicklineColor = axisColor,
                MajorGridlineColor = gridColor,
                MinorGridlineColor = gridColor,
            };
            // 按钮缩放时以当前标识为中心
            _xAxis.ZoomHandler = CenterOnCheckedX;
#pragma warning disable CS0618 // OxyPlot marks its element events obsolete; they are its only hooks for these
            // Every pan or zoom re-thins long waves and moves the overview frame through this
            // handler.
            _xAxis.AxisChanged += XAxis_AxisChanged;
            MainPlotModel.Axes.Add(_xAxis);
            MainPlotModel.Axes.Add(_yAxis);

            // The tracker text goes through FormatX, so it shows either the point index or the
            // time, as the axis does.
            _waveSeries = new UserTrackerLineSeries
            {
                Color = OxyColor.Parse("#F2E63F"),
                StrokeThickness = 1,
                MarkerFill = OxyColor.Parse("#F2E63F"),
                MarkerSize = 2,
                TrackerFormatter = dp => $"X: {FormatX(dp.X)}  Y: {FormatY(dp.Y)}",
            };
            // Holds the clicked points of Point draw mode; its last point is where the next
            // click's segment starts.
            _userPointSeries = new ScatterSeries { MarkerType = MarkerType.Circle, MarkerSize = 4, MarkerFill = OxyColors.DeepSkyBlue };
            MainPlotModel.Series.Add(_waveSeries);
            MainPlotModel.Series.Add(_userPointSeries);

            _x1Line = new LineAnnotation { Type = LineAnnotationType.Vertical, Color = OxyColors.LimeGreen, Text = "X1", TextColor = OxyColors.LimeGreen };
            _x2Line = new LineAnnotation { Type = LineAnnotationType.Vertical, Color = OxyColors.DeepPink, Text = "X2", TextColor = OxyColors.DeepPink };
            _y1Line = new LineAnnotation { Type = LineAnnotationType.Horizontal, Color = OxyColors.Cyan, LineStyle = LineStyle.Dash, Text = "Y1", TextColor = OxyColors.Cyan };
            _y2Line = new LineAnnotation { Type = LineAnnotationType.Horizontal, Color = OxyColors.Orange, LineStyle = LineStyle.Dash, Text = "Y2", TextColor = OxyColors.Orange };
            // Rubber-band preview for Line mode: two points, the press point and the current mouse
            // point.
            _drawLine = new PolylineAnnotation { Color = OxyColors.DeepSkyBlue, LineStyle = LineStyle.Dash };
            MainPlotModel.Annotations.Add(_x1Line);
            MainPlotModel.Annotations.Add(_x2Line);
            MainPlotModel.Annotations.Add(_y1Line);
            MainPlotModel.Annotations.Add(_y2Line);
            MainPlotModel.Annotations.Add(_drawLine);

            // In draw modes the handlers set e.Handled, which keeps OxyPlot's own pan and zoom
            // from also acting on the same press.
            MainPlotModel.MouseDown += MainPlot_MouseDown;
            MainPlotModel.MouseMove += MainPlot_MouseMove;
            MainPlotModel.MouseUp += MainPlot_MouseUp;
#pragma warning restore CS0618

            // The overview axes have zoom and pan disabled, so the strip always shows the whole
            // wave behind the frame.
            OverviewPlotModel = new PlotModel { PlotAreaBackground = OxyColor.Parse("#000000"), PlotAreaBorderThickness = new OxyThickness(0), Padding = new OxyThickness(0) };
            OverviewPlotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, IsAxisVisible = false, IsZoomEnabled = false, IsPanEnabled = false });
            OverviewPlotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left, IsAxisVisible = false, IsZoomEnabled = false, IsPanEnabled = false });
            _overviewSeries = new UltraLineSeries { Color = OxyColor.Parse("#F2E63F"), StrokeThickness = 1 };
            OverviewPlotModel.Series.Add(_overviewSeries);

            // The field initializers only record these flags; these calls apply the matching grid
            // and line styles to the axes and series.
            SetGridsIsShow(true);
            SetPointLink(true);
        }

        #region 页面

        private string _pageTitle;
        private WaveItemModel _currentWave;
        private bool _isInitialized;

        public PlotModel MainPlotModel { get; }

        public PlotModel OverviewPlotModel { get; }

        /// <summary>
        /// 页面ID，即WavePointPool中的键
        /// </summary>
        public string PageId { get; set; }

        public string PageTitle
        {
            get { return _pageTitle; }
            set { SetProperty(ref _pageTitle, value); }
        }

        public WaveItemModel CurrentWave
        {
            get { return _currentWave; }
            set { SetProperty(ref _currentWave, value); }
        }

        public bool IsInitialized
        {
            get { return _isInitialized; }
            set { SetProperty(ref _isInitialized, value); }
        }

        /// <summary>
        /// 待插入点位：新点插入或覆盖的起点，X1与X2中较小者
        /// </summary>
        public int MinX => Math.Min(X1Point, X2Point);

        /// <summary>
        /// MinX到终点的点数
        /// </summary>
        public int MinXToEnd => Math.Max(PointsCount - MinX, 0);

        /// <summary>
        /// X1与X2之间（含两端）的点数
        /// </summary>
        public int AbsX => Math.Abs(X2Point - X1Point) + 1;

        /// <summary>
        /// Fetched from the pool on every access and may be null when the pool holds nothing for
        /// PageId, so callers check it or fall back to an empty list.
        /// </summary>
        private List<float> Datas => _wavePool.GetCurrentWaveDatas(PageId);

        private int PointsCount => Datas?.Count ?? 0;

        /// <summary>
        /// 关闭页面
        /// </summary>
        private DelegateCommand _removeWavePageCommand;
        /// <summary>
        /// Only publishes CurrentWave; closing the page is up to the event's subscriber.
        /// </summary>
        public DelegateCommand RemoveWavePageCommand =>
            _removeWavePageCommand ?? (_removeWavePageCommand = new DelegateCommand(() => _eventAgr.GetEvent<RemoveWavePageEvent>().Publish(CurrentWave)));

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            var waveItem = navigationContext.Parameters.GetValue<WaveItemModel>("WaveItem");
            // A case-insensitive FileId match lets Prism reuse this instance for the same file; a
            // page never navigated to has a null PageId and never matches.
            return waveItem != null && PageId != null && PageId.Equals(waveItem.FileId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The pool already holds the page's points (new, or read again from its file), so the
        /// page starts over from them with no history.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var waveItem = navigationContext.Parameters.GetValue<WaveItemModel>("WaveItem");
            if (waveItem == null)
            {
                return;
            }
            CurrentWave = waveItem;
            PageId = waveItem.FileId;
            PageTitle = waveItem.FileName;
            // The history is cleared because its indices belong to the points the page held
            // before.
            _undoEdits.Clear();
            _redoEdits.Clear();
            _userPointSeries.Points.Clear();
            var datas = Datas ?? new List<float>();
            // 新页面的选区为整个波形
            X1Point = 0;
            // The selection becomes the whole wave: with 1000 points X1 = 0 and X2 = 999; an empty
            // wave gives 0 and 0.
            X2Point = Math.Max(datas.Count - 1, 0);
            // Y1 starts at the highest sample and Y2 at the lowest, or both at 0 when there are no
            // points.
            _y1Value = datas.Count > 0 ? datas.Max() : 0;
            _y2Value = datas.Count > 0 ? datas.Min() : 0;
            // Any zoom from the previous content is dropped before AfterPointsChanged sets the new
            // limits.
            _xAxis.Reset();
            _yAxis.Reset();
            AfterPointsChanged();
            IsInitialized = true;
            _eventAgr.GetEvent<WavePageInitEvent>().Publish(PageId);
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// 页面关闭时清除编辑历史及其点
        /// </summary>
        public void RemoveHistory()
        {
            _undoEdits.Clear();
            _redoEdits.Clear();
            // Removes the page's points from the pool as well, so the page needs a new navigation
            // to show anything again.
            _wavePool.RemoveWaveData(PageId);
            IsInitialized = false;
        }

        public override void ReloadLanguageSource()
        {
            // The X title is chosen by axis type, which is why SetMainViewXAxisType calls this
            // method again.
            _xAxis.Title = LanguageService.GetInstance().GetLanguageString(_xAxisType == XAxisType.timer ? "Wave_Axis_Time" : "Wave_Axis_Point", "");
            _yAxis.Title = LanguageService.GetInstance().GetLanguageString("Wave_Axis_Ampl", "");
            MainPlotModel.InvalidatePlot(false);
        }

        #endregion

        #region 绘图

        /// <summary>
        /// X text as shown on the chosen axis: the point index, or its time at the page's sample
        /// rate in TimerConvertUtil's form (e.g. "2.500m").
        /// </summary>
        private string FormatX(double x)
        {
            // In timer mode the index is turned into seconds with TimeStep before formatting;
            // otherwise the index is rounded and shown as a whole number.
            if (_xAxisType == XAxisType.timer)
            {
                return TimerConvertUtil.TimerShowFun(x * TimeStep);
            }
            return Math.Round(x).ToString();
        }

        private static string FormatY(double y) => Math.Round(y, 6).ToString();

        /// <summary>
        /// Seconds per point as 1 / SampleRate; with no wave or a rate that is not positive it is
        /// 1, which avoids a division by zero.
        /// </summary>
        private double TimeStep => CurrentWave != null && CurrentWave.SampleRate > 0 ? 1 / CurrentWave.SampleRate : 1;

        /// <summary>
        /// Reads an X text in the axis's form; only a point of the wave is accepted.
        /// </summary>
        private bool TryParseX(string text, out int x)
        {
            x = 0;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            double value;
            if (_xAxisType == XAxisType.timer)
            {
                // Timer text is read with the unit "s" and then divided by TimeStep to turn
                // seconds back into a point index.
                if (!_waveUtil.GetNumericValueFromFormattedString(text.Trim(), out value, "s"))
                {
                    return false;
                }
                value /= TimeStep;
            }
            else if (!double.TryParse(text.Trim(), out value))
            {
                return false;
            }
            // The value is rounded to the nearest point and checked against 0..PointsCount-1; on
            // an empty wave the upper bound is -1, so every text is refused.
            value = Math.Round(value);
            if (value < 0 || value > PointsCount - 1)
            {
                return false;
            }
            x = (int)value;
            return true;
        }

        /// <summary>
        /// Whole waves up to WaveUtil.MaxShowPointCount points are drawn point by point; longer
        /// ones are thinned by WaveUtil over the visible range.
        /// </summary>
        private void RefreshWave()
        {
            var datas = Datas;
            if (datas == null)
            {
                return;
            }
            var points = new List<DataPoint>();
            // A snapshot of the samples is taken, so the thinning works on a fixed array.
            float[] samples = datas.ToArray();
            // Short waves are converted in full; the visible range is not needed because every
            // point is drawn.
            if (samples.Length <= WaveUtil.MaxShowPointCount)
            {
                points = _waveUtil.ConvertToPointsFromFloats(samples) ?? points;
            }
            else
            {
                int start = 0;
                int end = samples.Length - 1;
                // Before the first render the actual range is not yet set, so the whole wave is
                // used.
                if (_xAxis.ActualMaximum > _xAxis.ActualMinimum)
                {
                    // Example: a visible range of 10.4..20.6 gives start 10 and end 21, and the
                    // end is clamped to the last index.
                    start = (int)Math.Max(Math.Floor(_xAxis.ActualMinimum), 0);
                    end = (int)Math.Min(Math.Ceiling(_xAxis.ActualMaximum), samples.Length - 1);
                }
                // The visible range and the display cap are passed so that only the shown part is
                // thinned.
                _waveUtil.AddFloatingPoints(samples, points, samples.Length, WaveAmplitude(samples), WaveUtil.MaxShowPointCount, start, end);
            }
            // Points is replaced under the model's SyncRoot so the render thread never sees a
            // half-filled series.
            lock (MainPlotModel.SyncRoot)
            {
                _waveSeries.Points.Clear();
                _waveSeries.Points.AddRange(points);
            }
            // true asks OxyPlot to update series data; the marker and style refreshes pass false
            // because only the drawing changes.
            MainPlotModel.InvalidatePlot(true);
        }

        private double WaveAmplitude(float[] samples)
        {
            // The wave's own amplitude wins when it is set and positive; otherwise the
            // peak-to-peak range is used, floored at 1e-6 so a flat wave never yields zero, and an
            // empty wave yields 1.
            if (CurrentWave != null && CurrentWave.Amplitude > 0)
            {
                return CurrentWave.Amplitude;
            }
            return samples.Length > 0 ? Math.Max(samples.Max() - samples.Min(), 1e-6) : 1;
        }

        /// <summary>
        /// After the points change: the page size, the X limits, the Y range, the markers kept on
        /// the wave (a moved marker is sent to the ribbon), the plot and the overview.
        /// </summary>
        private void AfterPointsChanged()
        {
            var datas = Datas ?? new List<float>();
            int count = datas.Count;
            if (CurrentWave != null)
            {
                // The point count is written back to the wave model so other views see the new
                // size.
                CurrentWave.PointsCount = count;
            }
            // The limit is kept at least 1 so a one-point or empty wave still has a non-zero axis
            // span.
            _xAxis.AbsoluteMaximum = Math.Max(count - 1, 1);
            _xAxis.Minimum = 0;
            _xAxis.Maximum = Math.Max(count - 1, 1);
            double max = count > 0 ? datas.Max() : 1;
            double min = count > 0 ? datas.Min() : -1;
            // A 10 % margin keeps the trace off the plot border: samples from -2 to 3 give a
            // margin of 0.5 and an axis of -2.5..3.5; a flat wave gets a margin of 1, and an empty
            // one gets -1.2..1.2.
            double margin = max > min ? (max - min) * 0.1 : 1;
            _yAxis.Minimum = min - margin;
            _yAxis.Maximum = max + margin;

            // The old marker values are kept so that only markers moved by the clamp are published
            // to the ribbon.
            int x1 = X1Point, x2 = X2Point;
            X1Point = Math.Clamp(X1Point, 0, Math.Max(count - 1, 0));
            X2Point = Math.Clamp(X2Point, 0, Math.Max(count - 1, 0));
            RefreshMarkers();
            if (X1Point != x1)
            {
                PublishXPoint(1);
            }
            if (X2Point != x2)
            {
                PublishXPoint(2);
            }

            RefreshWave();
            float[] samples = datas.ToArray();
            var overviewPoints = new List<DataPoint>();
            // The overview is always thinned over the whole wave, from 0 to the last index.
            _waveUtil.AddFloatingPoints(samples, overviewPoints, samples.Length, WaveAmplitude(samples), WaveUtil.MaxShowPointCount, 0, samples.Length - 1, 1, true);
            lock (OverviewPlotModel.SyncRoot)
            {
                _overviewSeries.Points.Clear();
                _overviewSeries.Points.AddRange(overviewPoints);
            }
            OverviewPlotModel.InvalidatePlot(true);
            // The overview slider and frame are resynced last, after the axis limits have been
            // updated.
            OnMainViewChanged();
        }

        private void RefreshMarkers()
        {
            // Only the annotations and text properties are updated here; the ribbon is told
            // through PublishXPoint by the callers that need it.
            _x1Line.X = X1Point;
            _x2Line.X = X2Point;
            _y1Line.Y = _y1Value;
            _y2Line.Y = _y2Value;
            X1Position = FormatX(X1Point);
            X2Position = FormatX(X2Point);
            Y1Position = FormatY(_y1Value);
            Y2Position = FormatY(_y2Value);
            RaisePropertyChanged(nameof(X1PointFormat));
            RaisePropertyChanged(nameof(X2PointFormat));
            MainPlotModel.InvalidatePlot(false);
        }

        public void SetGridsIsShow(bool gridsIsShow)
        {
            _gridsIsShow = gridsIsShow;
            foreach (var axis in new[] { _xAxis, _yAxis })
            {
                // With grids shown, major lines are solid and minor lines dotted; hiding them sets
                // both to None.
                axis.MajorGridlineStyle = gridsIsShow ? LineStyle.Solid : LineStyle.None;
                axis.MinorGridlineStyle = gridsIsShow ? LineStyle.Dot : LineStyle.None;
            }
            MainPlotModel.InvalidatePlot(false);
        }

        public bool GetGridsIsShow() => _gridsIsShow;

        /// <summary>
        /// 点之间连线，或只画点
        /// </summary>
        public void SetPointLink(bool pointLink)
        {
            _pointLink = pointLink;
            // Linked points draw a line without markers; unlinked points draw markers only.
            _waveSeries.LineStyle = pointLink ? LineStyle.Solid : LineStyle.None;
            _waveSeries.MarkerType = pointLink ? MarkerType.None : MarkerType.Circle;
            MainPlotModel.InvalidatePlot(false);
        }

        public bool GetPointLink() => _pointLink;

        /// <summary>
        /// The X labels and marker texts follow the axis type; the ribbon gets both markers again.
        /// </summary>
        public void SetMainViewXAxisType(XAxisType xAxisType)
        {
            _xAxisType = xAxisType;
            if (xAxisType == XAxisType.timer)
            {
                // Point mode clears the formatter so OxyPlot's default numeric labels return.
                _xAxis.LabelFormatter = x => FormatX(x);
            }
            else
            {
                _xAxis.LabelFormatter = null;
            }
            RefreshMarkers();
            // Both markers are published because their text form changes with the axis type even
            // when the points stay the same.
            PublishXPoint(1);
            PublishXPoint(2);
            RaisePropertyChanged(nameof(OverviewStartXString));
            // X轴标题随类型改变
            ReloadLanguageSource();
        }

        public XAxisType GetXAxisType() => _xAxisType;

        #endregion

        #region 标识

        private int _x1Point;
        private int _x2Point;
        private string _x1Position;
        private string _x2Position;
        private string _y1Position;
        private string _y2Position;

        public int X1Point
        {
            get { return _x1Point; }
            private set { SetProperty(ref _x1Point, value); }
        }

        public int X2Point
        {
            get { return _x2Point; }
            private set { SetProperty(ref _x2Point, value); }
        }

        public string X1PointFormat => FormatX(X1Point);

        public string X2PointFormat => FormatX(X2Point);

        public string X1Position
        {
            get { return _x1Position; }
            set { SetProperty(ref _x1Position, value); }
        }

        public string X2Position
        {
            get { return _x2Position; }
            set { SetProperty(ref _x2Position, value); }
        }

        public string Y1Position
        {
            get { return _y1Position; }
            set { SetProperty(ref _y1Position, value); }
        }

        public string Y2Position
        {
            get { return _y2Position; }
            set { SetProperty(ref _y2Position, value); }
        }

        /// <summary>
        /// Moves marker 1 or 2 to the point the text names. A text that is no number, or no
        /// point of the wave, is refused: the marker stays and its value is sent back again.
        /// </summary>
        public void SetXPoint(int checkedX, string pointStr)
        {
            if (TryParseX(pointStr, out int x))
            {
                MoveXPoint(checkedX, x);
                return;
            }
            // The refused branch rewrites the page's texts and resends the current value, so the
            // boxes show the marker's real position again.
            RefreshMarkers();
            PublishXPoint(checkedX);
        }

        private void MoveXPoint(int checkedX, int x)
        {
            // No range check is done here; TryParseX and the mouse handler only pass valid
            // indices.
            if (checkedX == 1)
            {
                X1Point = x;
            }
            else
            {
                X2Point = x;
            }
            RefreshMarkers();
            PublishXPoint(checkedX);
        }

        private void PublishXPoint(int checkedX)
        {
            _eventAgr.GetEvent<XPointUpdateEvent>().Publish(new XPointUpdateEventData
            {
                CheckedX = checkedX,
                NewXPoint = checkedX == 1 ? X1PointFormat : X2PointFormat
            });
        }

        /// <summary>
        /// The page's own X boxes also make their marker the checked one.
        /// </summary>
        public void X1EnterKeyPressed(string text)
        {
            CheckXFromPage(1);
            SetXPoint(1, text);
        }

        public void X2EnterKeyPressed(string text)
        {
            CheckXFromPage(2);
            SetXPoint(2, text);
        }

        private void CheckXFromPage(int checkedX)
        {
            // Publishes only on a real change, so the ribbon's own sync does not echo back.
            if (_checkedX != checkedX)
            {
                _checkedX = checkedX;
                _eventAgr.GetEvent<CheckedXSyncEvent>().Publish(checkedX);
            }
        }

        public void Y1EnterKeyPressed(string text)
        {
            // Parsed in the current culture; a text that fails leaves the value unchanged, and
            // RefreshMarkers then rewrites the box with the current value.
            if (double.TryParse(text, out double y))
            {
                _y1Value = y;
            }
            RefreshMarkers();
        }

        public void Y2EnterKeyPressed(string text)
        {
            if (double.TryParse(text, out double y))
            {
                _y2Value = y;
            }
            RefreshMarkers();
        }

        public void SetCheckedX(int checkedX)
        {
            // Set by the ribbon, so nothing is published back.
            _checkedX = checkedX == 2 ? 2 : 1;
        }

        public int GetCheckedX() => _checkedX;

        #endregion

        #region 编辑

        public bool UndoEnable => _undoEdits.Count > 0;

        public bool RedoEnable => _redoEdits.Count > 0;

        public void SetWaveEditType(WaveEditType waveEditType)
        {
            _waveEditType = waveEditType;
        }

        public WaveEditType GetWaveEditType() => _waveEditType;

        public void SetWaveDrawType(WaveDrawType waveDrawType)
        {
            _waveDrawType = waveDrawType;
            // A stroke in progress is dropped when the draw mode changes.
            _drawStart = null;
            // Drawing and section zoom both use a left press, so entering a draw mode turns
            // section zoom off and tells the ribbon.
            if (waveDrawType != WaveDrawType.NONE && _sectionZoomChecked)
            {
                _sectionZoomChecked = false;
                _eventAgr.GetEvent<SectionZoomCheckedSyncEvent>().Publish(false);
            }
        }

        public WaveDrawType GetWaveDrawType() => _waveDrawType;

        /// <summary>
        /// 在MinX处按当前编辑模式插入或覆盖新点；覆盖超出终点的部分接在末尾
        /// </summary>
        public void WavePointInsert(List<float> wavePoints)
        {
            var datas = Datas;
            if (datas == null || wavePoints == null || wavePoints.Count == 0)
            {
                return;
            }
            // The start may equal Count, which appends at the end of the wave.
            int start = Math.Clamp(MinX, 0, datas.Count);
            // Cover removes only as many points as exist from start onward: with 10 points, MinX 8
            // and 5 new points it removes 2 and inserts 5, leaving 13 points; Insert removes none.
            int removeCount = _waveEditType == WaveEditType.Cover ? Math.Min(wavePoints.Count, datas.Count - start) : 0;
            ReplaceSection(start, removeCount, wavePoints);
        }

        /// <summary>
        /// 选区：X1与X2之间（含两端），两者顺序不限
        /// </summary>
        private bool GetSection(out int start, out int count)
        {
            int last = PointsCount - 1;
            // Both markers are clamped to the last index; X1 = 7 and X2 = 3 give start 3 and count
            // 5.
            start = Math.Clamp(Math.Min(X1Point, X2Point), 0, Math.Max(last, 0));
            count = Math.Clamp(Math.Max(X1Point, X2Point), 0, Math.Max(last, 0)) - start + 1;
            // An empty wave returns false, so the callers do nothing.
            return last >= 0;
        }

        public void ClearWavePoints()
        {
            if (GetSection(out int start, out int count))
            {
                // Replacing the section with no points deletes it, and the wave shortens by count.
                ReplaceSection(start, count, new List<float>());
            }
        }

        public void CopyWavePoints()
        {
            if (GetSection(out int start, out int count))
            {
                _copiedPoints = Datas.GetRange(start, count);
            }
        }

        public void PasteWavePoints()
        {
            if (_copiedPoints != null)
            {
                // Pasting goes through WavePointInsert, so it follows the current Insert or Cover
                // mode at MinX.
                WavePointInsert(new List<float>(_copiedPoints));
            }
        }

        /// <summary>
        /// 水平镜像：选区内的点左右翻转
        /// </summary>
        public void HorizontalMirrorWavePoints()
        {
            if (GetSection(out int start, out int count))
            {
                var section = Datas.GetRange(start, count);
                section.Reverse();
                ReplaceSection(start, count, section);
            }
        }

        /// <summary>
        /// 垂直镜像：选区内的点上下翻转（取反）
        /// </summary>
        public void VerticalMirrorWavePoints()
        {
            if (GetSection(out int start, out int count))
            {
                // Each point is negated, so 0.5 becomes -0.5 and the mirror is taken about zero,
                // not about the section's mean.
                ReplaceSection(start, count, Datas.GetRange(start, count).Select(s => -s).ToList());
            }
        }

        private void ReplaceSection(int start, int removeCount, List<float> newPoints)
        {
            var datas = Datas;
            // The removed points are captured before the list changes; start + removeCount must
            // not pass Count, which the callers ensure.
            var edit = new WaveEdit
            {
                Start = start,
                Removed = datas.GetRange(start, removeCount).ToArray(),
                Inserted = newPoints.ToArray()
            };
            Replace(datas, start, edit.Removed.Length, edit.Inserted);
            PushEdit(edit);
        }

        private static void Replace(List<float> datas, int start, int removeCount, float[] points)
        {
            // Equal lengths are overwritten in place, which avoids shifting the rest of the list;
            // other lengths remove and then insert at the same index.
            if (removeCount == points.Length)
            {
                for (int i = 0; i < points.Length; i++)
                {
                    datas[start + i] = points[i];
                }
                return;
            }
            datas.RemoveRange(start, removeCount);
            datas.InsertRange(start, points);
        }

        private void PushEdit(WaveEdit edit)
        {
            _undoEdits.Push(edit);
            // A new edit makes the redo stack invalid because its indices assume the older
            // content.
            _redoEdits.Clear();
            AfterEdit();
        }

        private void AfterEdit()
        {
            // The page is flagged as edited after undo too, even when that returns it to its
            // loaded content.
            _wavePool.SetEditFlag(PageId, true);
            AfterPointsChanged();
            _eventAgr.GetEvent<UnDoSyncEvent>().Publish(UndoEnable);
            _eventAgr.GetEvent<ReDoSyncEvent>().Publish(RedoEnable);
        }

        public void UndoWaveform()
        {
            if (_undoEdits.Count == 0 || Datas == null)
            {
                return;
            }
            var edit = _undoEdits.Pop();
            // The edit moves to the redo stack only after it has been reverted, so the stacks stay
            // in step with the data.
            ApplyEdit(edit, false);
            _redoEdits.Push(edit);
            AfterEdit();
        }

        public void RedoWaveform()
        {
            if (_redoEdits.Count == 0 || Datas == null)
            {
                return;
            }
            var edit = _redoEdits.Pop();
            ApplyEdit(edit, true);
            _undoEdits.Push(edit);
            AfterEdit();
        }

        private void ApplyEdit(WaveEdit edit, bool forward)
        {
            var datas = Datas;
            if (edit.Difference != null)
            {
                // Drawn edits store new minus old for each index from Start, so redo adds the
                // values back and undo subtracts them.
                float[] difference = edit.Difference.difference;
                for (int i = 0; i < difference.Length; i++)
                {
                    datas[edit.Start + i] += forward ? difference[i] : -difference[i];
                }
                return;
            }
            // Replace edits swap roles: inserting 3 points at 5 has Removed empty, so redo removes
            // 0 and inserts 3, and undo removes 3 and restores none.
            if (forward)
            {
                Replace(datas, edit.Start, edit.Removed.Length, edit.Inserted);
            }
            else
            {
                Replace(datas, edit.Start, edit.Inserted.Length, edit.Removed);
            }
        }

        /// <summary>
        /// 清除描点模式下用户添加的点，下一个点重新开始连线
        /// </summary>
        public void UserPointClearFun()
        {
            // Only the markers are cleared; the values already drawn stay in the wave.
            _userPointSeries.Points.Clear();
            MainPlotModel.InvalidatePlot(false);
        }

        /// <summary>
        /// Writes the line a-b over the wave's points; each touched point's first value is kept.
        /// </summary>
        private void DrawSegment(DataPoint a, DataPoint b)
        {
            var datas = Datas;
            // Swapping the ends makes writing always run left to right from the smaller X.
            if (a.X > b.X)
            {
                (a, b) = (b, a);
            }
            // Equal X gives only b.Y; otherwise the values from GetLineDatasByPoint are followed
            // by b.Y and written from index a.X onward.
            var values = a.X == b.X ? new List<float>() : _waveUtil.GetLineDatasByPoint(a, b);
            values.Add((float)b.Y);
            int start = (int)a.X;
            for (int i = 0; i < values.Count; i++)
            {
                // TryAdd keeps the value from before the stroke, so passing over the same index
                // again in a Free stroke still yields one correct difference.
                _drawOldValues.TryAdd(start + i, datas[start + i]);
                datas[start + i] = values[i];
            }
        }

        /// <summary>
        /// Records the drawn points as one WaveformDifference over the touched range.
        /// </summary>
        private void FinishDrawing(WaveDrawType drawType, DataPoint pre, DataPoint current)
        {
            var oldValues = _drawOldValues;
            _drawOldValues = null;
            if (oldValues == null || oldValues.Count == 0)
            {
                return;
            }
            var datas = Datas;
            // The recorded range runs from the smallest to the largest touched index; any index in
            // between that was not touched keeps a difference of 0.
            int start = oldValues.Keys.Min();
            int end = oldValues.Keys.Max();
            var difference = new float[end - start + 1];
            foreach (var item in oldValues)
            {
                // Example: old values {4: 1.0, 5: 2.0} that now hold 1.5 and 1.0 give Start 4 and
                // the difference [0.5, -1.0].
                difference[item.Key - start] = datas[item.Key] - item.Value;
            }
            PushEdit(new WaveEdit
            {
                Start = start,
                Difference = new WaveformDifference
                {
                    DrawType = drawType.ToString(),
                    PreLinePoint = pre,
                    CurrentPoint = current,
                    startIndex = start,
                    EndIndex = end,
                    difference = difference
                }
            });
        }

        private DataPoint ToWavePoint(ScreenPoint position)
        {
            // X is rounded to a whole point and clamped to a valid index, so every drawing write
            // lands inside the wave; Y is kept unrounded.
            double x = Math.Clamp(Math.Round(_xAxis.InverseTransform(position.X)), 0, Math.Max(PointsCount - 1, 0));
            return new DataPoint(x, _yAxis.InverseTransform(position.Y));
        }

        /// <summary>
        /// With no draw mode a left click moves the checked marker and the plot keeps the mouse;
        /// in a draw mode the page takes it: Point joins each click to the last, Line draws from
        /// press to release, Free follows the mouse.
        /// </summary>
        private void MainPlot_MouseDown(object sender, OxyMouseDownEventArgs e)
        {
            if (e.ChangedButton != OxyMouseButton.Left || PointsCount == 0)
            {
                return;
            }
            var point = ToWavePoint(e.Position);
            switch (_waveDrawType)
            {
                case WaveDrawType.NONE:
                    // The toggle is latched at press time so XAxis_AxisChanged can tell a box zoom
                    // that began here.
                    _sectionZooming = _sectionZoomChecked;
                    double x = Math.Round(_xAxis.InverseTransform(e.Position.X));
                    // In section-zoom mode a click does not move a marker, and returning before
                    // e.Handled leaves the press to OxyPlot's zoom box.
                    if (!_sectionZoomChecked && x >= 0 && x <= PointsCount - 1)
                    {
                        MoveXPoint(_checkedX, (int)x);
                    }
                    return;
                case WaveDrawType.Point:
                    // The first click has no previous point, so pre equals the click and a single
                    // point is written; every click becomes its own undo step.
                    var pre = _userPointSeries.Points.Count > 0 ? new DataPoint(_userPointSeries.Points.Last().X, _userPointSeries.Points.Last().Y) : point;
                    _userPointSeries.Points.Add(new ScatterPoint(point.X, point.Y));
                    _drawOldValues = new Dictionary<int, float>();
                    DrawSegment(pre, point);
                    FinishDrawing(WaveDrawType.Point, pre, point);
                    break;
                case WaveDrawType.Line:
                    _drawStart = point;
                    _drawLine.Points.Clear();
                    // Two equal points are added so MouseMove can replace the second one as the
                    // mouse moves.
                    _drawLine.Points.Add(point);
                    _drawLine.Points.Add(point);
                    MainPlotModel.InvalidatePlot(false);
                    break;
                case WaveDrawType.Free:
                    _drawStart = point;
                    _drawPrevious = point;
                    _drawOldValues = new Dictionary<int, float>();
                    DrawSegment(point, point);
                    // During a Free stroke only the main series is redrawn; the overview and the
                    // axes follow in AfterEdit when FinishDrawing records the stroke.
                    RefreshWave();
                    break;
            }
            e.Handled = true;
        }

        private void MainPlot_MouseMove(object sender, OxyMouseEventArgs e)
        {
            if (_drawStart == null)
            {
                return;
            }
            var point = ToWavePoint(e.Position);
            if (_waveDrawType == WaveDrawType.Line)
            {
                // Line mode only moves the preview; the wave itself is not changed until release.
                _drawLine.Points[1] = point;
                MainPlotModel.InvalidatePlot(false);
            }
            else if (_waveDrawType == WaveDrawType.Free)
            {
                DrawSegment(_drawPrevious, point);
                _drawPrevious = point;
                RefreshWave();
            }
            e.Handled = true;
        }

        private void MainPlot_MouseUp(object sender, OxyMouseEventArgs e)
        {
            if (_drawStart == null)
            {
                return;
            }
            var start = _drawStart.Value;
            _drawStart = null;
            var point = ToWavePoint(e.Position);
            if (_waveDrawType == WaveDrawType.Line)
            {
                _drawLine.Points.Clear();
                _drawOldValues = new Dictionary<int, float>();
                // The whole line is written once at release and recorded as a single edit.
                DrawSegment(start, point);
                FinishDrawing(WaveDrawType.Line, start, point);
            }
            else if (_waveDrawType == WaveDrawType.Free)
            {
                // The stroke's points are already written; only the record of them is made here,
                // with the press and the last mouse point.
                FinishDrawing(WaveDrawType.Free, start, _drawPrevious);
            }
            e.Handled = true;
        }

        #endregion

        #region 缩放与概览

        private double _overviewStartX;
        private double _overviewMaxStartX;
        private double _rectangleWidth;

        /// <summary>
        /// 拖动概览选择框时为true，此时不再回写选择框位置
        /// </summary>
        public bool isRectangleMoving;

        /// <summary>
        /// Set by the view: places the overview frame at leftPercent of the canvas and returns the
        /// canvas width.
        /// </summary>
        public event Func<double, double, double> RefreshRectangleLeftWidth;

        public void SetSectionZoomChecked(bool sectionZoomChecked)
        {
            _sectionZoomChecked = sectionZoomChecked;
            // _sectionZooming is reset so a stale latch from a press made before the toggle
            // changed cannot switch section zoom off.
            _sectionZooming = false;
        }

        public bool GetSectionZoomChecked() => _sectionZoomChecked;

        /// <summary>
        /// Equals the last index for waves of two or more points: 1000 points give 999.
        /// </summary>
        private double WholeSpan => Math.Max(_xAxis.AbsoluteMaximum - _xAxis.AbsoluteMinimum, 1);

        /// <summary>
        /// Before the first render the actual range is unset, so the whole span is used.
        /// </summary>
        private double ViewSpan => _xAxis.ActualMaximum > _xAxis.ActualMinimum ? _xAxis.ActualMaximum - _xAxis.ActualMinimum : WholeSpan;

        /// <summary>
        /// 主视图显示整个波形时不能再缩小
        /// </summary>
        public bool IsZoomResetToDefaultRatio => ViewSpan >= WholeSpan;

        /// <summary>
        /// 再缩小一步即超出整个波形
        /// </summary>
        public bool IsZoomOutBeyondCriticalValue => ViewSpan * 2 >= WholeSpan;

        /// <summary>
        /// The checked marker, the centre of a button zoom, so the marker stays in view.
        /// </summary>
        private double CenterOnCheckedX()
        {
            // Set as the X axis's ZoomHandler in the constructor.
            return _checkedX == 1 ? X1Point : X2Point;
        }

        public void MainViewZoomInOrOut(string zoomType)
        {
            if ("ZoomIn".Equals(zoomType))
            {
                // A factor of 2 halves the visible span and 0.5 doubles it.
                _xAxis.ZoomAtCenter(2);
            }
            else if ("ZoomOut".Equals(zoomType))
            {
                if (IsZoomOutBeyondCriticalValue)
                {
                    // A zoom-out that would overshoot shows the whole wave instead of stopping
                    // partway.
                    MainViewZoomLockedPointReload();
                    return;
                }
                _xAxis.ZoomAtCenter(0.5);
            }
            MainPlotModel.InvalidatePlot(false);
        }

        /// <summary>
        /// The view is locked to the whole wave.
        /// </summary>
        public void MainViewZoomLockedPointReload()
        {
            // Zooming to the absolute limits shows every point.
            _xAxis.Zoom(_xAxis.AbsoluteMinimum, _xAxis.AbsoluteMaximum);
            MainPlotModel.InvalidatePlot(false);
        }

        public void MainViewZoomReset()
        {
            // Dropping the user zoom on both axes returns the view to the limits set in
            // AfterPointsChanged.
            _xAxis.Reset();
            _yAxis.Reset();
            RefreshWave();
            OnMainViewChanged();
        }

        private void XAxis_AxisChanged(object sender, AxisChangedEventArgs e)
        {
            // Short waves are drawn in full, so only long ones need thinning again for the new
            // visible range.
            if (PointsCount > WaveUtil.MaxShowPointCount)
            {
                RefreshWave();
            }
            OnMainViewChanged();
            // A box zoom ends section zoom; the ribbon is told.
            if (_sectionZooming && e.ChangeType == AxisChangeTypes.Zoom)
            {
                _sectionZooming = false;
                _sectionZoomChecked = false;
                _eventAgr.GetEvent<SectionZoomCheckedSyncEvent>().Publish(false);
            }
        }

        private void ZoomX(double start)
        {
            double span = ViewSpan;
            // The span is kept and the start clamped so the end stays within the wave: whole 999,
            // span 200 and start 900 give start 799.
            start = Math.Clamp(start, _xAxis.AbsoluteMinimum, Math.Max(_xAxis.AbsoluteMaximum - span, 0));
            _xAxis.Zoom(start, start + span);
            MainPlotModel.InvalidatePlot(false);
        }

        /// <summary>
        /// The slider, the start text and the frame follow the main view.
        /// </summary>
        private void OnMainViewChanged()
        {
            _isSyncingOverview = true;
            // Before the first render the start is taken as 0.
            double start = _xAxis.ActualMaximum > _xAxis.ActualMinimum ? _xAxis.ActualMinimum : 0;
            // The slider's maximum is the largest start that still fits the current span.
            OverviewMaxStartX = Math.Max(WholeSpan - ViewSpan, 0);
            OverviewStartX = start;
            RaisePropertyChanged(nameof(OverviewStartXString));
            _isSyncingOverview = false;
            if (!isRectangleMoving && RefreshRectangleLeftWidth != null)
            {
                // The view receives fractions of the whole: start 250 and span 200 of 1000 give
                // 0.25 and 0.2, and its returned width is kept for later calls.
                _canvasWidth = RefreshRectangleLeftWidth(start / WholeSpan, ViewSpan / WholeSpan);
            }
            // The frame width uses the last known canvas width, which is 0 until the view or
            // OnWindowSizeChanged supplies one.
            RectangleWidth = Math.Min(ViewSpan / WholeSpan, 1) * _canvasWidth;
        }

        public double OverviewStartX
        {
            get { return _overviewStartX; }
            set { SetProperty(ref _overviewStartX, value); }
        }

        public double OverviewMaxStartX
        {
            get { return _overviewMaxStartX; }
            set { SetProperty(ref _overviewMaxStartX, value); }
        }

        public double RectangleWidth
        {
            get { return _rectangleWidth; }
            set { SetProperty(ref _rectangleWidth, value); }
        }

        /// <summary>
        /// 主视图可选的显示点数
        /// </summary>
        public List<int> OverviewStepXList { get; } = new List<int> { 256, 1024, 4096, 16384, 65536, 262144, 1048576 };

        /// <summary>
        /// Start of the main view in the axis's form; a text that names no point is refused.
        /// </summary>
        public string OverviewStartXString
        {
            get { return FormatX(OverviewStartX); }
            set
            {
                if (TryParseX(value, out int x))
                {
                    ZoomX(x);
                }
                // Raised even when the text is refused, so the box reverts to the current start.
                RaisePropertyChanged(nameof(OverviewStartXString));
            }
        }

        public void OverviewStartX_ValueChanged(double startX)
        {
            // Values written by OnMainViewChanged itself are ignored, so the slider does not drive
            // the axis in a loop.
            if (!_isSyncingOverview)
            {
                ZoomX(startX);
            }
        }

        public void OverviewRectangle_MouseMove(object sender, MouseEventArgs e, double leftPercent, double widthPercent)
        {
            // The frame's left fraction is scaled to the whole span without rounding: 0.4 of 999
            // gives a start of 399.6.
            ZoomX(leftPercent * WholeSpan);
        }

        /// <summary>
        /// The main view shows the chosen number of points from its current start.
        /// </summary>
        public void OverviewStepXComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox)?.SelectedItem is int step)
            {
                double start = OverviewStartX;
                // The end is capped at the last point: start 900 with step 256 and a maximum of
                // 999 shows 900..999, fewer points than the chosen step.
                _xAxis.Zoom(start, Math.Min(start + step, _xAxis.AbsoluteMaximum));
                MainPlotModel.InvalidatePlot(false);
            }
        }

        public void OnWindowSizeChanged(double canvasWidth)
        {
            // The stored width is used whenever the view's callback is absent or a frame drag is
            // in progress.
            _canvasWidth = canvasWidth;
            OnMainViewChanged();
        }

        #endregion
    }
}
