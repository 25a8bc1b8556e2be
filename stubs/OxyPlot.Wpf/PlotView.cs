// Stand-in for OxyPlot.Wpf's PlotView: a plain WPF control that draws nothing. It holds the plot
// model and controller, and updates the model when the model asks for a redraw.
using System.Windows;
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    public class PlotView : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, OnModelChanged));

        private PlotModel _actualModel;

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public IPlotController Controller { get; set; }

        /// <summary>
        /// The model, kept in a field so that a redraw asked for from another thread can reach it.
        /// </summary>
        public PlotModel ActualModel => _actualModel;

        Model IView.ActualModel => _actualModel;

        IController IView.ActualController => this.Controller;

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
        /// Updates the model (and its data when asked); nothing is drawn.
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
        }

        void IPlotView.HideTracker()
        {
        }

        void IPlotView.ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        void IPlotView.SetClipboardText(string text)
        {
        }

        void IView.SetCursorType(CursorType cursorType)
        {
        }

        void IView.HideZoomRectangle()
        {
        }

        void IView.ShowZoomRectangle(OxyRect rectangle)
        {
        }
    }
}
