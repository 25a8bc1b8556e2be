/*
 * A line series whose UltraUpdate reruns UpdateData while holding its plot model's SyncRoot lock,
 * so it must first belong to a model.
 */
using OxyPlot;
using OxyPlot.Series;

namespace UltraStation.UserControls
{
    public class UltraLineSeries : LineSeries
    {
        public UltraLineSeries()
            :base()
        {
        }

        public void UltraUpdate()
        {
            lock (PlotModel.SyncRoot)
            {
                UpdateData();
            }
        }
    }


}
