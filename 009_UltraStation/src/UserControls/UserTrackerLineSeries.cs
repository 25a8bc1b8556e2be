using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace UltraStation.UserControls
{
    /// <summary>
    /// Line series whose tracker text can come from a caller-supplied formatter instead of the
    /// tracker format string.
    /// </summary>
    public class UserTrackerLineSeries : LineSeries
    {
        /// <summary>
        ///   Get or sets the tracker formater function.
        ///   Now only seems to support replacing the default TrackerFormater for all data points.
        /// </summary>
        /// <value>
        /// <c>TrackerFormatter</c> is a user defined func for how to format the tracker.
        /// </value>
        public Func<DataPoint, string> TrackerFormatter { get; set; }

        /// <summary>
        /// Modified so that interpolation is always done when interpolate is set and CanTrackerInterpolatePoints is true
        /// Will also use custom TrackerFormatter if set.
        /// Done this way as the implementation in OxyPlot is done in another method, which we cannot inherit and override.
        /// 
        /// Get the nearest point to the specified position.
        /// </summary>
        /// <param name="point">
        /// The point.
        /// </param>
        /// <param name="interpolate">
        /// The interpolate.
        /// </param>
        /// <returns>
        /// A TrackerHitResult for the current hit.
        /// </returns>
        public override TrackerHitResult GetNearestPoint(ScreenPoint point, bool interpolate)
        {
            // With interpolation requested, a hidden or zero-width series, or one that cannot
            // interpolate, gives no tracker hit.
            if (interpolate)
            {
                // series must be visible for an interpolated tracker point
                if (ActualColor.IsInvisible() || StrokeThickness.Equals(0.0))
                {
                    return null;
                }

                if (!this.CanTrackerInterpolatePoints)
                {
                    return null;
                }
            }

            // if interpolating and interpolationalgorithm set, use that
            if (interpolate && InterpolationAlgorithm != null)
            {
                // The smoothed points are searched, so the hit lies on the curve as drawn, not
                // between raw points.
                var result = this.GetNearestInterpolatedPointInternal(SmoothedPoints, point);

                if (result != null)
                {
                    if(TrackerFormatter != null)
                    {
                        // The formatter gets the cursor position mapped through the model's
                        // default axes, not the hit point, and its text is prefixed with
                        // LegendKey.
                        var dp = Axis.InverseTransform(point, this.PlotModel.DefaultXAxis, this.PlotModel.DefaultYAxis);
                        result.Text = this.LegendKey + ":" + TrackerFormatter(dp);
                    }
                    else
                    {
                        // copy from LineSeries.cs
                        result.Text = StringHelper.Format(
                            this.ActualCulture,
                            this.TrackerFormatString,
                            result.Item,
                            this.Title,
                            this.XAxis.Title ?? "X",
                            this.XAxis.GetValue(result.DataPoint.X),
                            this.YAxis.Title ?? "Y",
                            this.YAxis.GetValue(result.DataPoint.Y));
                    }
                }

                return result;
            }
            else
            {
                // Without interpolation the base lookup decides the hit; only its text is replaced
                // when a formatter is set.
                var result = base.GetNearestPoint(point, interpolate);

                if (result != null && TrackerFormatter != null)
                {
                    var dp = Axis.InverseTransform(point, this.PlotModel.DefaultXAxis, this.PlotModel.DefaultYAxis);
                    result.Text = this.LegendKey + ":" + TrackerFormatter(dp);
                }

                return result;
            }
                
        }
    }
}
