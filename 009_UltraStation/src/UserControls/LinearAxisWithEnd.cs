using OxyPlot.Axes;
using System.Collections.Generic;
using System.Linq;

namespace UltraStation.UserControls
{
    /// <summary>
    /// Called by LinearAxisWithEnd at each zoom at centre; gives the value to zoom around.
    /// </summary>
    public delegate double LinearAxisZoomHandler();

    /// <summary>
    /// Linear axis that always puts a major tick and label on AbsoluteMaximum once the view reaches
    /// that end.
    /// </summary>
    public class LinearAxisWithEnd : LinearAxis
    {
        public LinearAxisWithEnd() 
        {
            FractionUnit = 1;
            FractionUnitSymbol = null;
            FormatAsFractions = false;
        }
        public override void GetTickValues(out IList<double> majorLabelValues, out IList<double> majorTickValues, out IList<double> minorTickValues)
        {
            minorTickValues = this.CreateTickValues(this.ClipMinimum, this.ClipMaximum, this.ActualMinorStep, 1000);
            majorTickValues = this.CreateTickValues(this.ClipMinimum, this.ClipMaximum, this.ActualMajorStep, 1000);

            double maxMajor = majorTickValues.Max();
            // Only when zoomed out to the absolute end and the last tick falls short of it; e.g.
            // step 10, max 95, last tick 90 is dropped and 95 is added.
            if (maxMajor < AbsoluteMaximum && ActualMaximum == AbsoluteMaximum)
            {
                if ((AbsoluteMaximum - maxMajor) < ActualMajorStep)//如果两个值的距离小于主刻度的间隔，则
                {
                    majorTickValues.Remove(maxMajor);//移除该主刻度
                }
                majorTickValues.Add(AbsoluteMaximum);
            }

            majorLabelValues = majorTickValues;
            // Labels match major ticks; minor ticks that coincide with a major one are removed.
            minorTickValues = AxisUtilities.FilterRedundantMinorTicks(majorTickValues, minorTickValues);
        }

        public LinearAxisZoomHandler ZoomHandler = null;

        public override void ZoomAtCenter(double factor) 
        {
            double center = (ActualMinimum + ActualMaximum) / 2;
            try
            {
                // The handler gives the centre, and any exception from it is ignored so the
                // zoom still happens, at the view's centre.
                if (ZoomHandler != null)
                    center = ZoomHandler();
            }
            catch (System.Exception) { }  
            // The span divided by factor around the centre, moved (not cut) inside the absolute
            // range; taken from the view, not from the transform of the last render.
            double span = (ActualMaximum - ActualMinimum) / factor;
            double min = Math.Max(Math.Min(center - span / 2, AbsoluteMaximum - span), AbsoluteMinimum);
            Zoom(min, min + span);
        }
    }
}
