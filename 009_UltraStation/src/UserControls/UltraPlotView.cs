/*
 * PlotView that drops mouse-wheel events whose scroll speed changes too abruptly and passes the
 * rest to PlotView's own handling.
 */
using System.Windows.Input;

namespace UltraStation.UserControls
{
    public class UltraPlotView : OxyPlot.Wpf.PlotView
    {
        private DateTime _lastScrollTime = DateTime.Now;
        private double _lastVelocity = 0;
        private const int MaxWheelAcceleration = 500;

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            try
            {
                DateTime currentTime = DateTime.Now;
                double timeDelta = (currentTime - _lastScrollTime).TotalMilliseconds / 1000;

                double currentVelocity = 0.0;
                if (timeDelta > 0)
                {
                    currentVelocity = e.Delta / timeDelta;
                }

                // Velocity is Delta per second, and acceleration is its change per second. Delta
                // 120 after 2 s gives 60/s, which is accepted from rest; another 120 after 0.1 s
                // gives 1200/s and (1200−60)/0.1 = 11400 ≥ 500, so that event is dropped. Dropped
                // events leave the stored time unchanged, so the gap grows until an event passes.
                if (Math.Abs((currentVelocity - _lastVelocity) / timeDelta) >= MaxWheelAcceleration)
                {
                    e.Handled = true; // Ignore this event
                    return;
                }

                _lastScrollTime = currentTime;
                _lastVelocity = currentVelocity;

                // Call the base class implementation if the event is intentional
                base.OnMouseWheel(e);
            }
            catch (Exception)
            {
            }
        }
    }

}
