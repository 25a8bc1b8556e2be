/*
 * Wraps an OxyPlot chart in a templated WPF control that draws one waveform as a line over a fixed
 * X range. The constructor builds the PlotModel with one series and two linear axes, and
 * OnApplyTemplate gives that model to the template's PlotView with mouse zoom and drag turned off.
 * Dependency properties carry the data, colours and axis limits; each change callback edits the
 * shared model under one lock, then invalidates it. Setting DataPoints copies the points into the
 * series and recomputes both axes, and changes to MaxXPoint or MaxYPoint rerun that computation.
 */
using Newtonsoft.Json.Linq;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlTypes;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace UltraStation.UserControls
{
    public class SingleWaveControl : ContentControl
    {
        // 创建一个锁对象，用于同步访问模型
        private readonly object modelLock = new object();

        /// <summary>
        /// Only assigning a different collection runs the callback; adding to or editing the same
        /// ObservableCollection does not refresh the plot, since this class subscribes to no
        /// collection events.
        /// </summary>
        public static readonly DependencyProperty DataPointsProperty =
            DependencyProperty.Register("DataPoints", typeof(ObservableCollection<DataPoint>), typeof(SingleWaveControl),
                new PropertyMetadata(null, new PropertyChangedCallback(DataPointsChanged)));

        static SingleWaveControl()
        {
            // Points WPF at the style keyed by this type, whose template must supply the PlotView
            // named MPlotView.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SingleWaveControl), new FrameworkPropertyMetadata(typeof(SingleWaveControl)));
        }

        private OxyPlot.Wpf.PlotView MPlotView;

        private LineSeries _lineSeries;

        private int _maxXPointCount;

        private double _minYPoint;

        private LinearAxis _xLinearAxis;

        private LinearAxis _yLinearAxis;

        /// <summary>
        /// 拿到模板化种的画布比如轴
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The template must contain a PlotView named MPlotView; otherwise the cast yields null
            // and the next line throws.
            MPlotView = GetTemplateChild("MPlotView") as OxyPlot.Wpf.PlotView;

            // A fresh controller replaces the view's default input bindings, and the unbinds below
            // leave the chart unresponsive to rectangle zoom, mouse drags and the wheel.
            MPlotView.Controller = new OxyPlot.PlotController();
            // 禁用框选缩放
            MPlotView.Controller.Unbind(PlotCommands.ZoomRectangle);
            // 禁用右键拖动
            MPlotView.Controller.UnbindMouseDown(OxyMouseButton.Right);
            // 禁用左键拖动
            MPlotView.Controller.UnbindMouseDown(OxyMouseButton.Left);
            // 禁用鼠标滚轮
            MPlotView.Controller.UnbindMouseWheel();

            // The model already exists from the constructor, so data or colours set before the
            // template loads are shown once it is attached.
            MPlotView.Model = MyPlotModel;
        }

        public SingleWaveControl()
        {
            // Default colours; the colour dependency properties replace them when they change.
            OxyColor plotAreaBackgroundColor = OxyColor.Parse("#000000");
            OxyColor plotAreaBorderColor = OxyColor.Parse("#595959");
            OxyColor waveColor = OxyColor.Parse("#F2E63F");
            OxyColor axisLinearColor = OxyColor.Parse("#FFA54F");
            OxyColor tickColor = OxyColor.Parse("#595959");
            OxyColor majorGridlineColor = OxyColor.Parse("#393939");
            // 初始化图像
            MyPlotModel = new PlotModel();

            // 设置数据区背景色和边框
            MyPlotModel.PlotAreaBackground = plotAreaBackgroundColor;
            MyPlotModel.PlotAreaBorderColor = plotAreaBorderColor;
            // Set before the X axis is built, because the axis reads it for its starting Maximum
            // and AbsoluteMaximum of 4096.
            MaxXPointCount = 4096;

            _lineSeries = new LineSeries() // 初始化线性图表
            {
                Color = waveColor,// 设置线条颜色和粗细
                StrokeThickness = 1,
                TrackerFormatString = ""
            };
            MyPlotModel.Series.Add(_lineSeries);

            XLinearAxis = new LinearAxis() // 初始化x轴，下轴线性轴
            {
                MajorGridlineStyle = OxyPlot.LineStyle.None,// 移除主要网格线
                MinorGridlineStyle = OxyPlot.LineStyle.None, // 移除次要网格线
                MajorStep = 100,// 主要网格线间距
                MinorStep = 100, // 次要网格线间距，与主要网格线相同
                Position = AxisPosition.Bottom,  // 轴线位置在底部
                Minimum = 0,
                Maximum = MaxXPointCount,  // 由输入决定
                AbsoluteMaximum = MaxXPointCount, // 禁用x轴缩放超出限制
                IsZoomEnabled = false, // 禁用缩放
                IsPanEnabled = false, // 禁用x轴移动
                Layer = AxisLayer.AboveSeries, // 轴线图层置于曲线之上
                TextColor = axisLinearColor, // 标签文本颜色
                TicklineColor = tickColor, // 设置刻度线颜色
                TickStyle = OxyPlot.Axes.TickStyle.None, // 不显示刻度线
                MajorGridlineColor = majorGridlineColor,
                MajorGridlineThickness = 0.5d,
                LabelFormatter = x =>  // 隐藏横轴标签
                {
                    return string.Empty; // 返回空字符串
                }
            };
            MyPlotModel.Axes.Add(XLinearAxis);  // 将x轴添加到PlotModel中

            // No Minimum or Maximum is set here, so OxyPlot picks the Y range automatically until
            // DataPointsChanged first runs.
            YLinearAxis = new LinearAxis() // 初始化y轴，左轴线性轴
            {
                MajorGridlineStyle = OxyPlot.LineStyle.Solid,// 主要网格线为实线
                MinorGridlineStyle = OxyPlot.LineStyle.None,// 移除次要网格线
                MajorStep = 0.2, // 主要网格线间距
                MinorStep = 0.2, // 次要网格线间距，与主要网格线相同
                Position = AxisPosition.Left, // 轴线位置在左侧
                
                IsZoomEnabled = false, // 禁用缩放
                TextColor = axisLinearColor, // 标签文本颜色
                TicklineColor = tickColor, // 设置刻度线颜色
                MajorGridlineColor = majorGridlineColor,
                MajorGridlineThickness = 0.5d,
            };
            MyPlotModel.Axes.Add(YLinearAxis); // 将y轴添加到PlotModel中
        }
        /// <summary>
        /// Only the constructor reads this, for the starting X limits; once data or MaxXPoint
        /// changes, the axis follows MaxXPoint instead.
        /// </summary>
        public int MaxXPointCount
        {
            get { return _maxXPointCount; }
            set
            {
                _maxXPointCount = value;
            }
        }

        /// <summary>
        /// A plain property, so setting it triggers no redraw; it is read only when flat data needs
        /// a fallback Y spread, where 0 means use -MaxYPoint as the lower bound.
        /// </summary>
        public double MinYPoint
        {
            get { return _minYPoint; }
            set
            {
                _minYPoint = value;
            }
        }

        /// <summary>
        /// Created once in the constructor with a private setter, so the view and every handler
        /// share this one instance.
        /// </summary>
        public PlotModel MyPlotModel { get; private set; }

        public LinearAxis XLinearAxis
        {
            get { return _xLinearAxis; }
            set
            {
                _xLinearAxis = value;

            }
        }
        public LinearAxis YLinearAxis
        {
            get { return _yLinearAxis; }
            set
            {
                _yLinearAxis = value;
            }
        }


        #region 数据
        public ObservableCollection<DataPoint> DataPoints
        {
            get { return (ObservableCollection<DataPoint>)GetValue(DataPointsProperty); }
            set { SetValue(DataPointsProperty, value); }
        }

        private static void DataPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SingleWaveControl).DataPointsChanged();
        }

        /// <summary>
        /// Runs when DataPoints is replaced and after MaxXPoint or MaxYPoint changes; ReDrow alone
        /// does not reread the collection.
        /// </summary>
        protected void DataPointsChanged()
        {
            lock (modelLock)  // 进入锁定状态
            {
                // Any exception in this block is caught and dropped, leaving the axes as far as
                // they got and skipping the redraw.
                try
                {
                    // The series gets its own copy of the points at this moment, so later edits to
                    // the collection are not drawn until this runs again.
                    this._lineSeries.Points.Clear();
                    if (DataPoints != null)
                    {
                        this._lineSeries.Points.AddRange(DataPoints);
                    }

                    // Defaults used with null or empty data: a range of -0.5 to 0.5 and a 0.2
                    // step; with MaxYPoint 1 they give an axis from -1.1 to 1.1.
                    double wMax = 0.5d;
                    double wMin = -0.5d;
                    double toStep = 0.2d;
                    double step = 0.2d;
                    if (DataPoints != null && DataPoints.Count > 0)
                    {

                        wMax = DataPoints.Max(x => x.Y);
                        wMin = DataPoints.Min(x => x.Y);
                        double spread = wMax - wMin;
                        // Flat data has no spread, so the range falls back to MaxYPoint down to
                        // MinYPoint, or down to -MaxYPoint when MinYPoint is 0: all Y at 0.5 with
                        // MaxYPoint 1 gives spread 2 and step round(0.333, 1) = 0.3.
                        if (spread <= 0)
                        {
                            spread = MaxYPoint - (MinYPoint == 0 ? -MaxYPoint : MinYPoint);
                        }
                        // Aims for about six grid intervals rounded to one decimal, e.g. data from
                        // -0.3 to 0.9 gives spread 1.2 and step 0.2.
                        toStep = spread / 6;
                        step = Math.Round(toStep, 1);
                        // Still zero or negative only when the fallback spread was too, such as
                        // MaxYPoint 0 with MinYPoint 0.
                        if (spread <= 0)
                        {
                            step = 0.2;
                        }

                    }

                    // Steps below 0.05 round to 0 at one decimal, so more decimals are tried, up
                    // to five: a toStep of 0.01 becomes 0.01 at two decimals.
                    for (int i = 2; i < 6; i++)
                    {
                        if (step > 0)
                        {
                            break;
                        }
                        step = Math.Round(toStep, i);
                    }
                    // A toStep under 0.000005 still rounds to 0; this minimum keeps the axis from
                    // getting a zero MajorStep.
                    if (step <= 0)
                    {
                        step = 0.01d;
                    }

                    // The axis hugs the data only when the data minimum sits more than five steps
                    // above -MaxYPoint; otherwise it runs to -MaxYPoint, and either way half a
                    // step of margin is added. Data from 0.1 to 0.16 with step 0.01 and MaxYPoint
                    // 1 gives a minimum of 0.095.
                    if (-MaxYPoint - wMin < -step * 5)
                    {
                        YLinearAxis.Minimum = wMin - step / 2;
                    }
                    else
                    {
                        YLinearAxis.Minimum = -MaxYPoint - step / 2;
                    }

                    // Same rule for the top: with that data, 1 - 0.16 exceeds 0.05, so the maximum
                    // is 0.165; data reaching 0.9 with step 0.2 gives 1 + 0.1 = 1.1.
                    if (MaxYPoint - wMax > step * 5)
                    {
                        YLinearAxis.Maximum = wMax + step / 2;
                    }
                    else
                    {
                        YLinearAxis.Maximum = MaxYPoint + step / 2;
                    }

                    _yLinearAxis.MajorStep = step;



                    // X limits come from MaxXPoint, and the grid step from the points just copied
                    // into the series.
                    XLinearAxis.Maximum = MaxXPoint;
                    XLinearAxis.AbsoluteMaximum = MaxXPoint;
                    XLinearAxis.MajorStep = CalculateMajorStep(_lineSeries);
                    XLinearAxis.MinorStep = XLinearAxis.MajorStep;

                    MyPlotModel.InvalidatePlot(true);
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region 绘图区背景
        public Brush PlotAreaBorderColor
        {
            get { return (Brush)GetValue(PlotAreaBorderColorProperty); }
            set { SetValue(PlotAreaBorderColorProperty, value); }
        }

        public static readonly DependencyProperty PlotAreaBorderColorProperty =
           DependencyProperty.Register("PlotAreaBorderColor", typeof(Brush), typeof(SingleWaveControl),
               new PropertyMetadata(null, new PropertyChangedCallback(PlotAreaBorderColorPropertyChanged)));

        private static void PlotAreaBorderColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SingleWaveControl).PlotAreaBorderColorChanged();
        }

        protected void PlotAreaBorderColorChanged()
        {
            lock (modelLock)  // 进入锁定状态
            {
                // A null or non-colour brush becomes transparent through ConvertFromBrush.
                MyPlotModel.PlotAreaBorderColor = ConvertFromBrush(PlotAreaBorderColor);
                MyPlotModel.InvalidatePlot(true);
            }
        }

        public Brush PlotAreaBackground
        {
            get { return (Brush)GetValue(PlotAreaBackgroundProperty); }
            set { SetValue(PlotAreaBackgroundProperty, value); }
        }
        public static readonly DependencyProperty PlotAreaBackgroundProperty =
           DependencyProperty.Register("PlotAreaBackground", typeof(Brush), typeof(SingleWaveControl),
               new PropertyMetadata(null, new PropertyChangedCallback(PlotAreaBackgroundPropertyChanged)));

        private static void PlotAreaBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SingleWaveControl).PlotAreaBackgroundChanged();
        }

        protected void PlotAreaBackgroundChanged()
        {
            lock (modelLock)  // 进入锁定状态
            {
                MyPlotModel.PlotAreaBackground = ConvertFromBrush(PlotAreaBackground);
                MyPlotModel.InvalidatePlot(true);
            }
        }
        #endregion

        #region 轴线颜色
        public Brush AxisLinearColor
        {
            get { return (Brush)GetValue(AxisLinearColorProperty); }
            set { SetValue(AxisLinearColorProperty, value); }
        }

        public static readonly DependencyProperty AxisLinearColorProperty =
           DependencyProperty.Register("AxisLinearColor", typeof(Brush), typeof(SingleWaveControl), new PropertyMetadata(null, new PropertyChangedCallback(AxisLinearColorPropertyChanged)));
        private static void AxisLinearColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SingleWaveControl).AxisLinearColorChanged();
        }

        protected void AxisLinearColorChanged()
        {
            lock (modelLock)  // 进入锁定状态
            {
                // One brush sets both label text and tick lines on both axes, overriding the
                // separate tick colour set in the constructor.
                OxyColor color = ConvertFromBrush(AxisLinearColor);
                XLinearAxis.TextColor = color;
                XLinearAxis.TicklineColor = color;
                YLinearAxis.TextColor = color;
                YLinearAxis.TicklineColor = color;
                MyPlotModel.InvalidatePlot(true);
            }
        }
        #endregion

        #region 波形颜色
        public Brush WaveColor
        {
            get { return (Brush)GetValue(WaveColorProperty); }
            set { SetValue(WaveColorProperty, value); }
        }

        public static readonly DependencyProperty WaveColorProperty =
           DependencyProperty.Register("WaveColor", typeof(Brush), typeof(SingleWaveControl), new PropertyMetadata(null, new PropertyChangedCallback(WaveColorPropertyChanged))); 
        
        private static void WaveColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SingleWaveControl).WaveColorChanged();
        }

        protected void WaveColorChanged()
        {
            lock (modelLock)  // 进入锁定状态
            {
                OxyColor color = ConvertFromBrush(WaveColor);
                _lineSeries.Color = color;
                MyPlotModel.InvalidatePlot(true);
            }
        }
        #endregion

        #region 表格颜色
        public Brush GridLineColor
        {
            get { return (Brush)GetValue(GridLineColorProperty); }
            set { SetValue(GridLineColorProperty, value); }
        }

        public static readonly DependencyProperty GridLineColorProperty =
           DependencyProperty.Register("GridLineColor", typeof(Brush), typeof(SingleWaveControl), new PropertyMetadata(null, new PropertyChangedCallback(GridLineColorPropertyChanged))); 
        
        private static void GridLineColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SingleWaveControl).GridLineColorChanged();
        }

        protected void GridLineColorChanged()
        {
            lock (modelLock)  // 进入锁定状态
            {
                OxyColor color = ConvertFromBrush(GridLineColor);
                // Only major gridlines take this colour, and the X axis draws none because its
                // gridline style is None, so in effect only the Y grid changes.
                XLinearAxis.MajorGridlineColor = color;
                YLinearAxis.MajorGridlineColor = color;
                MyPlotModel.InvalidatePlot(true);
            }
        }
        #endregion

        #region 重绘
        /// <summary>
        /// Only invalidates the current model; it does not reread DataPoints or recompute the axes,
        /// and it takes no lock.
        /// </summary>
        public void ReDrow()
        {
            MyPlotModel.InvalidatePlot(true);
        }
        #endregion

        #region 染色，brush->OxyColor
        private OxyColor ConvertFromBrush(Brush brush)
        {
            try
            {
                // A SolidColorBrush prints as #AARRGGBB text, which OxyColor.Parse reads; a null
                // brush throws here and brushes whose text is not a colour fail to parse, and both
                // end as transparent.
                var str = brush.ToString();
                if (string.IsNullOrEmpty(str))
                    return OxyColors.Transparent;
                return OxyColor.Parse(str);
            }
            catch
            {
                return OxyColors.Transparent;
            }
        }
        #endregion

        #region X轴限制
        public double MaxXPoint
        {
            get { return (double)GetValue(MaxXPointProperty); }
            set { SetValue(MaxXPointProperty, value); }
        }

        /// <summary>
        /// The default of 4096 matches the constructor's starting X limit; the callback runs only
        /// when another value is set.
        /// </summary>
        public static readonly DependencyProperty MaxXPointProperty =
           DependencyProperty.Register("MaxXPoint", typeof(double), typeof(SingleWaveControl), new PropertyMetadata((double)4096, new PropertyChangedCallback(MaxXPointPropertyChanged)));
        
        private static void MaxXPointPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SingleWaveControl).MaxXPointChanged();
        }

        protected void MaxXPointChanged()
        {
            lock (modelLock)  // 进入锁定状态
            {

                // Sets the X limits here and again inside DataPointsChanged, which also redoes the
                // Y axis for the current data.
                XLinearAxis.Maximum = MaxXPoint;
                XLinearAxis.AbsoluteMaximum = MaxXPoint;
                XLinearAxis.MajorStep = CalculateMajorStep(_lineSeries);
                XLinearAxis.MinorStep = XLinearAxis.MajorStep;

                MyPlotModel.InvalidatePlot(true);
            }
            // Called after the lock is released; DataPointsChanged takes the same lock itself.
            DataPointsChanged();
        }
        #endregion

        #region Y轴限制
        public double MaxYPoint
        {
            get { return (double)GetValue(MaxYPointProperty); }
            set { SetValue(MaxYPointProperty, value); }
        }

        /// <summary>
        /// The default of 1 makes -1 and 1 the outer Y bounds for flat or empty data.
        /// </summary>
        public static readonly DependencyProperty MaxYPointProperty =
           DependencyProperty.Register("MaxYPoint", typeof(double), typeof(SingleWaveControl), new PropertyMetadata((double)1, new PropertyChangedCallback(MaxYPointPropertyChanged)));
        
        private static void MaxYPointPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SingleWaveControl).MaxYPointChanged();
        }

        protected void MaxYPointChanged()
        {
            lock (modelLock)  // 进入锁定状态
            {

                // DataPointsChanged, called below, recomputes both Y limits and replaces this
                // maximum.
                YLinearAxis.Maximum = MaxYPoint;

                MyPlotModel.InvalidatePlot(true);
            }
            DataPointsChanged();
        }

        /// <summary>
        /// Aims for ten X grid intervals across the span between the first and last point: 4096
        /// points with X from 0 to 4095 give 409.5. With fewer than ten points the span is divided
        /// by the point count, so 5 points from 0 to 8 give 1.6. Zero or one point gives 1.
        /// </summary>
        private double CalculateMajorStep(LineSeries series)
        {
            if (series.Points.Count == 0 || series.Points.Count == 1)
            {
                return 1;
            } 
            
            int gridIntervals = 10;

            if (series.Points.Count < gridIntervals)
            {
                return (series.Points[series.Points.Count - 1].X - series.Points[0].X) / series.Points.Count;
            }
            else
            {
                return (series.Points[series.Points.Count - 1].X - series.Points[0].X) / gridIntervals;
            }
        }
        #endregion
    }
}
