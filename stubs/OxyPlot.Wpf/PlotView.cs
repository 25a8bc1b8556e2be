// Stand-in for OxyPlot.Wpf's PlotView: a plain WPF control that holds the plot model and
// controller. It draws the model through the OxyPlot.SkiaSharp package into a bitmap the size of
// the control (which also gives the axes their screen transform) and passes the mouse to the
// controller.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using OxyPlot.SkiaSharp;
using SkiaSharp;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Unlike OxyPlot.Wpf's PlotView, this stub passes no key presses or touch gestures to the
    /// controller, only mouse input.
    /// </summary>
    public class PlotView : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, OnModelChanged));

        private PlotModel _actualModel;

        private IPlotController _defaultController;

        private WriteableBitmap _bitmap;

        private OxyRect? _zoomRectangle;

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// A plain property here, not a dependency property as in OxyPlot.Wpf, so XAML bindings and
        /// styles cannot set it.
        /// </summary>
        public IPlotController Controller { get; set; }

        /// <summary>
        /// The model, kept in a field so that a redraw asked for from another thread can reach it.
        /// </summary>
        public PlotModel ActualModel => _actualModel;

        Model IView.ActualModel => _actualModel;

        /// <summary>
        /// The controller that is set, or a default one.
        /// </summary>
        private IPlotController ActualController => this.Controller ?? (_defaultController ??= new PlotController());

        IController IView.ActualController => this.ActualController;

        OxyRect IView.ClientArea => new OxyRect(0, 0, this.ActualWidth, this.ActualHeight);

        /// <summary>
        /// A model serves one view: the old model is let go before the new one is attached.
        /// </summary>
        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (PlotView)d;
            ((IPlotModel)e.OldValue)?.AttachPlotView(null);
            ((IPlotModel)e.NewValue)?.AttachPlotView(view);
            view._actualModel = (PlotModel)e.NewValue;
            view.InvalidatePlot(true);
        }

        /// <summary>
        /// Updates the model (and its data when asked) and has it drawn again on the UI thread.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            PlotModel model = _actualModel;
            if (model == null)
            {
                return;
            }
            lock (model.SyncRoot)
            {
                ((IPlotModel)model).Update(updateData);
            }
            if (Dispatcher.CheckAccess())
            {
                InvalidateVisual();
            }
            else
            {
                Dispatcher.InvokeAsync(InvalidateVisual);
            }
        }

        /// <summary>
        /// Renders the model into a bitmap the size of the control and shows it, with the zoom
        /// rectangle on top while one is shown. WPF renders again when the size changes.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            int width = (int)this.ActualWidth;
            int height = (int)this.ActualHeight;
            PlotModel model = _actualModel;
            if (model == null || width <= 0 || height <= 0)
            {
                return;
            }
            if (_bitmap == null || _bitmap.PixelWidth != width || _bitmap.PixelHeight != height)
            {
                _bitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Pbgra32, null);
            }
            _bitmap.Lock();
            using (var surface = SKSurface.Create(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul), _bitmap.BackBuffer, _bitmap.BackBufferStride))
            {
                surface.Canvas.Clear(SKColors.Transparent);
                using var renderContext = new SkiaRenderContext { SkCanvas = surface.Canvas, RenderTarget = RenderTarget.Screen };
                lock (model.SyncRoot)
                {
                    ((IPlotModel)model).Render(renderContext, new OxyRect(0, 0, width, height));
                }
            }
            _bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
            _bitmap.Unlock();
            drawingContext.DrawImage(_bitmap, new Rect(0, 0, width, height));
            if (_zoomRectangle is OxyRect r)
            {
                drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(0x40, 0xFF, 0xFF, 0x00)), new Pen(Brushes.Black, 1), new Rect(r.Left, r.Top, r.Width, r.Height));
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Handled)
            {
                return;
            }
            Focus();
            CaptureMouse();
            var args = new OxyMouseDownEventArgs { ChangedButton = ToOxyButton(e.ChangedButton), ClickCount = e.ClickCount, Position = ToScreenPoint(e), ModifierKeys = ToOxyModifierKeys() };
            e.Handled = this.ActualController.HandleMouseDown(this, args);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Handled)
            {
                return;
            }
            e.Handled = this.ActualController.HandleMouseMove(this, ToOxyMouseEventArgs(e));
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Handled)
            {
                return;
            }
            ReleaseMouseCapture();
            e.Handled = this.ActualController.HandleMouseUp(this, ToOxyMouseEventArgs(e));
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Handled)
            {
                return;
            }
            var args = new OxyMouseWheelEventArgs { Delta = e.Delta, Position = ToScreenPoint(e), ModifierKeys = ToOxyModifierKeys() };
            e.Handled = this.ActualController.HandleMouseWheel(this, args);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (e.Handled)
            {
                return;
            }
            e.Handled = this.ActualController.HandleMouseEnter(this, ToOxyMouseEventArgs(e));
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (e.Handled)
            {
                return;
            }
            e.Handled = this.ActualController.HandleMouseLeave(this, ToOxyMouseEventArgs(e));
        }

        private ScreenPoint ToScreenPoint(MouseEventArgs e)
        {
            Point position = e.GetPosition(this);
            return new ScreenPoint(position.X, position.Y);
        }

        private OxyMouseEventArgs ToOxyMouseEventArgs(MouseEventArgs e)
        {
            return new OxyMouseEventArgs { Position = ToScreenPoint(e), ModifierKeys = ToOxyModifierKeys() };
        }

        private static OxyMouseButton ToOxyButton(MouseButton button)
        {
            switch (button)
            {
                case MouseButton.Left:
                    return OxyMouseButton.Left;
                case MouseButton.Middle:
                    return OxyMouseButton.Middle;
                case MouseButton.Right:
                    return OxyMouseButton.Right;
                case MouseButton.XButton1:
                    return OxyMouseButton.XButton1;
                case MouseButton.XButton2:
                    return OxyMouseButton.XButton2;
                default:
                    return OxyMouseButton.None;
            }
        }

        private static OxyModifierKeys ToOxyModifierKeys()
        {
            ModifierKeys keys = Keyboard.Modifiers;
            OxyModifierKeys result = OxyModifierKeys.None;
            if (keys.HasFlag(ModifierKeys.Shift))
            {
                result |= OxyModifierKeys.Shift;
            }
            if (keys.HasFlag(ModifierKeys.Control))
            {
                result |= OxyModifierKeys.Control;
            }
            if (keys.HasFlag(ModifierKeys.Alt))
            {
                result |= OxyModifierKeys.Alt;
            }
            if (keys.HasFlag(ModifierKeys.Windows))
            {
                result |= OxyModifierKeys.Windows;
            }
            return result;
        }

        /// <summary>
        /// Does nothing here; OxyPlot.Wpf's PlotView hides its tracker control.
        /// </summary>
        void IPlotView.HideTracker()
        {
        }

        /// <summary>
        /// Does nothing here, so no tracker appears; OxyPlot.Wpf's PlotView shows the hit result in
        /// a tracker control.
        /// </summary>
        void IPlotView.ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        /// <summary>
        /// Ignores the text; OxyPlot.Wpf's PlotView puts it on the clipboard.
        /// </summary>
        void IPlotView.SetClipboardText(string text)
        {
        }

        /// <summary>
        /// Ignores the cursor type; OxyPlot.Wpf's PlotView changes the mouse cursor, as during
        /// panning or zooming.
        /// </summary>
        void IView.SetCursorType(CursorType cursorType)
        {
        }

        void IView.HideZoomRectangle()
        {
            _zoomRectangle = null;
            InvalidateVisual();
        }

        void IView.ShowZoomRectangle(OxyRect rectangle)
        {
            _zoomRectangle = rectangle;
            InvalidateVisual();
        }
    }
}
