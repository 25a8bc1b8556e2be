/*
 * Code-behind for a waveform plot view: it switches OxyPlot mouse bindings according to view-model
 * state and lets the user drag a selection rectangle across an overview canvas. Text boxes pass
 * their text to the view model on lost focus and then show the value the view model kept. While
 * dragging, the rectangle's position is turned into fractions of the canvas width for the view
 * model. The view model places the rectangle by calling RefreshRectangleLeftWidth, which is
 * subscribed on Loaded. Every handler casts DataContext to OxyWaveItemViewModel, so that view
 * model must be set before events arrive.
 */
using MathNet.Numerics;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using MiveVik.WpfCommon;
using MiveVik.WpfCommon.Utils.Extensions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using BrileLix.Commom;
using UltraStation.Common;
using UltraStation.Resources;
using UltraStation.UserControls;
using UltraStation.ViewModels;
using Point = System.Windows.Point;
using SizeChangedEventArgs = System.Windows.SizeChangedEventArgs;

namespace UltraStation.Views
{
    /// <summary>
    /// OxyWaveItem.xaml 的交互逻辑
    /// </summary>
    public partial class OxyWaveItem : UserControl
    {
        /// <summary>
        /// Set true the first time section zoom is seen off and is never reset; until then, moves
        /// with section zoom on leave rectangle zoom unbound.
        /// </summary>
        private bool IsMouseMoveUnbind = false;
        /// <summary>
        /// Tracks whether wheel zoom is currently removed, so MainViewZoomLockedPointReload runs
        /// only once per lock.
        /// </summary>
        private bool IsMouseWheelUnbind = false;

        // 用于存储拖动状态的变量  
        bool isDragging = false;
        // 用于存储鼠标相对于矩形起始位置的偏移量  
        Point clickPosition;

        public OxyWaveItem()
        {
            InitializeComponent();

            // 禁用左键缩放绑定
            MPlotView.Controller = new PlotController();
            // A fresh controller is given to this plot, and left drag no longer draws a zoom
            // rectangle until MPlotView_MouseMove binds it back.
            MPlotView.Controller.Unbind(PlotCommands.ZoomRectangle);
        }

        private void MPlotView_MouseMove(object sender, MouseEventArgs e)
        {
            // With section zoom on and the flag set, rectangle zoom is rebound to the left button
            // on every move; with it off, the binding is removed and the event still reaches the
            // plot.
            if ((this.DataContext as OxyWaveItemViewModel).GetSectionZoomChecked() == true)
            {
                if (IsMouseMoveUnbind)
                {
                    MPlotView.Controller.BindMouseDown(OxyMouseButton.Left, PlotCommands.ZoomRectangle);
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                MPlotView.Controller.Unbind(PlotCommands.ZoomRectangle);
                IsMouseMoveUnbind = true;
                e.Handled = false;
                return;
            }
        }

        // 当鼠标滚轮事件发生时，判断是否放开缩放事件。
        private void MPlotView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            OxyWaveItemViewModel viewModel = this.DataContext as OxyWaveItemViewModel;

            // 缩放后停留在标尺对应的细节范围，不能继续往左下方向缩放
            if (viewModel.IsZoomResetToDefaultRatio && e.Delta < 0)
            {
                e.Handled = true;
                return;
            }

            // Past the critical zoom-out: wheel up restores wheel zoom and lets the plot zoom in;
            // the first wheel-down removes wheel zoom, reloads the locked point and swallows the
            // event; later wheel-downs are swallowed until a wheel up.
            if (viewModel.IsZoomOutBeyondCriticalValue)
            {
                if (e.Delta > 0)
                {
                    MPlotView.Controller.BindMouseWheel(PlotCommands.ZoomWheel);
                    IsMouseWheelUnbind = false;
                    e.Handled = false;
                    return;
                }

                if (IsMouseWheelUnbind == false)
                {
                    MPlotView.Controller.Unbind(PlotCommands.ZoomWheel);
                    IsMouseWheelUnbind = true;

                    viewModel.MainViewZoomLockedPointReload();
                    e.Handled = true;
                    return;
                }
                e.Handled = true;
                return;
            }
            // In the normal range, wheel zoom is bound and the event passes through to the plot.
            MPlotView.Controller.BindMouseWheel(PlotCommands.ZoomWheel);
            IsMouseWheelUnbind = false;
            e.Handled = false;
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //判断textBox是否存在焦点
            if (Keyboard.FocusedElement is TextBox)
            {
                // Moving focus off the text box raises its LostFocus, which commits the typed
                // value to the view model.
                btnArrawRight.Focus();
            }
        }
        /// <summary>
        /// 点击x1Position输入框，添加键盘回车事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void X1Position_LostFocus(object sender, RoutedEventArgs e)
        {
            (this.DataContext as OxyWaveItemViewModel).X1EnterKeyPressed((sender as TextBox).Text);
            (sender as TextBox).Text = (this.DataContext as OxyWaveItemViewModel).X1Position;
        }
        /// <summary>
        /// 点击x2Position输入框，添加键盘回车事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void X2Position_LostFocus(object sender, RoutedEventArgs e)
        {
            (this.DataContext as OxyWaveItemViewModel).X2EnterKeyPressed((sender as TextBox).Text);
            (sender as TextBox).Text = (this.DataContext as OxyWaveItemViewModel).X2Position;
        }
        /// <summary>
        /// 点击y1Position输入框，添加键盘回车事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Y1Position_LostFocus(object sender, RoutedEventArgs e)
        {
            (this.DataContext as OxyWaveItemViewModel).Y1EnterKeyPressed((sender as TextBox).Text);
            (sender as TextBox).Text = (this.DataContext as OxyWaveItemViewModel).Y1Position;
        }
        /// <summary>
        /// 点击y2Position输入框，添加键盘回车事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Y2Position_LostFocus(object sender, RoutedEventArgs e)
        {
            (this.DataContext as OxyWaveItemViewModel).Y2EnterKeyPressed((sender as TextBox).Text);
            (sender as TextBox).Text = (this.DataContext as OxyWaveItemViewModel).Y2Position;
        }

        /// <summary>
        /// Reading the property back right after setting it shows the value the view model actually
        /// stored, not the raw text.
        /// </summary>
        private void OverviewStartX_LostFocus(object sender, RoutedEventArgs e)
        {
            (this.DataContext as OxyWaveItemViewModel).OverviewStartXString = (sender as TextBox).Text;
            (sender as TextBox).Text = (this.DataContext as OxyWaveItemViewModel).OverviewStartXString;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            (this.DataContext as OxyWaveItemViewModel).OverviewStartX_ValueChanged(e.NewValue);
        }

        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var rectangle = sender as Rectangle;

            // The view model is told a drag is under way through isRectangleMoving; it is cleared
            // on button up.
            isDragging = true;
            (this.DataContext as OxyWaveItemViewModel).isRectangleMoving = true;
            // The grab point is stored relative to the rectangle so the same spot stays under the
            // cursor: grabbed 20 px in, cursor at canvas x 150, gives left 130.
            clickPosition = e.GetPosition(rectangle);
            rectangle.CaptureMouse();
        }

        private void Rectangle_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                var rectangle = sender as Rectangle;
                var parentCanvas = VisualTreeHelper.GetParent(rectangle) as Canvas;
                Point currentPoint = e.GetPosition(parentCanvas);

                double left = currentPoint.X - clickPosition.X;
                if (left < 0)
                {
                    left = 0;
                }
                double top = currentPoint.Y - clickPosition.Y;

                // Horizontal clamp: a negative left was already set to 0, and a right edge past
                // the canvas pins left at ActualWidth minus Width, e.g. canvas 400, width 100,
                // left 350 becomes 300.
                if (left >= 0 && (left + rectangle.Width) <= parentCanvas.ActualWidth)
                {
                    Canvas.SetLeft(rectangle, left);
                }
                else if ((left >= 0 && (left + rectangle.Width) > parentCanvas.ActualWidth))
                {
                    left = parentCanvas.ActualWidth - rectangle.Width;
                    Canvas.SetLeft(rectangle, left);
                }

                // Vertical moves are applied only when the whole rectangle stays inside; otherwise
                // top keeps its last value.
                if (top >= 0 && (top + rectangle.Height) <= parentCanvas.ActualHeight)
                {
                    Canvas.SetTop(rectangle, top);
                }

                // After clamping this holds only when the rectangle is wider than the canvas,
                // which makes left negative; the drag then stops without reporting.
                if (left < 0 || ((left + rectangle.Width) > parentCanvas.ActualWidth))
                {
                    e.Handled = true;
                    isDragging = false;
                    return;

                }

                // Both values are fractions of the canvas width: left 100 and width 50 on a 400 px
                // canvas give 0.25 and 0.125.
                var leftPercent = Canvas.GetLeft(rectangle) / parentCanvas.ActualWidth;
                var widthPercent = rectangle.Width / parentCanvas.ActualWidth;
                (this.DataContext as OxyWaveItemViewModel).OverviewRectangle_MouseMove(sender, e, leftPercent, widthPercent);
            }
        }

        private void Rectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var rectangle = sender as Rectangle;
            isDragging = false;
            // Releasing capture lets other elements receive mouse events again after the drag.
            rectangle.ReleaseMouseCapture();
            (this.DataContext as OxyWaveItemViewModel).isRectangleMoving = false;
        }

        public void OverviewStepXComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedItem != null)
            {
                (this.DataContext as OxyWaveItemViewModel).OverviewStepXComboBox_SelectionChanged(sender, e);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded comes again on each tab switch; the handler is kept once.
            (this.DataContext as OxyWaveItemViewModel).RefreshRectangleLeftWidth -= RefreshRectangleLeftWidth;
            (this.DataContext as OxyWaveItemViewModel).RefreshRectangleLeftWidth += RefreshRectangleLeftWidth;
        }

        /// <summary>
        /// 根据参数刷新选择框的偏移
        /// </summary>
        /// <param name="leftPercent"></param>
        /// <param name="widthPercent"></param>
        /// <returns>canvas最大宽度</returns>
        public double RefreshRectangleLeftWidth(double leftPercent, double widthPercent)
        {
            // Invoke is synchronous, so the frame is placed and the width read on the UI thread
            // before this returns, whichever thread calls it.
            return Application.Current.Dispatcher.Invoke(() =>
            {
                double left = leftPercent * canvas.ActualWidth;
                Canvas.SetLeft(draggableRectangle, left);
                // Canvas width is returned so the caller can convert between fractions and pixels.
                return canvas.ActualWidth;
            });

        }

        /// <summary>
        /// 当窗口大小改变时，重新刷新选择框的宽度/位置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            (this.DataContext as OxyWaveItemViewModel).OnWindowSizeChanged(canvas.ActualWidth);
        }
    }
}
