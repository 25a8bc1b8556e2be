/*
 * Resamples and rescales waveform sample arrays. LineSampleWaveData shortens a series by linear
 * interpolation at evenly spaced fractional positions and inserts the global minimum or maximum
 * where the series passes it. SplineInsertPoint solves for knot slopes with a tridiagonal sweep,
 * then evaluates a cubic Hermite curve at each requested x. NormalizationWaveDatas shrinks samples
 * about an offset in place. SplineInsertPoint's interval search expects SplinePoint knots in
 * ascending x, while DeSortX returns them in descending x.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrileLix.Math.Common.Utility
{
    public class WaveTools
    {
        /// <summary>
        /// 插值法扩充召回波形数据
        /// </summary>
        /// <param name="sourcesWave">召回波形数据</param>
        /// <param name="targetLength">扩充长度</param>
        /// <returns>扩充波形数据</returns>
        public static List<float> LineSampleWaveData(float[] sourcesWave, int targetLength)
        {
            // Only shrinks: a null array, a non-positive targetLength or a source shorter than
            // targetLength returns an empty list. Example: 10 source points and targetLength 4
            // give sampleInter 2.5. Point 1 lies at 2.5, halfway between sources 2 and 3; point 2
            // at 5.0 is source 5; point 3 is the last source, 9. The inserted extremes can make
            // the output up to two values longer than targetLength.
            List<float> sampleWaveData = new List<float>();
            if (sourcesWave == null || targetLength <= 0 || sourcesWave.Length < targetLength)
                return sampleWaveData;

            float minValue = 0;
            int minIndex = 0;
            float maxValue = 0;
            int maxIndex = 0;
            int sourcesLen = sourcesWave.Length; //原数据长度
            var sampleInter = (float)(1.0 * sourcesLen / (1.0 * targetLength));  //1倍插值
            //计算最大最小值    (用于后续插值时该数能单独存在)               
            for (int i = 0; i < sourcesLen; i++)
            {
                // The first sample seeds both extremes; the strict comparisons keep the earliest
                // index on ties.
                if (i == 0)
                {
                    minValue = sourcesWave[i];
                    maxValue = sourcesWave[i];
                }
                else
                {
                    if (minValue > sourcesWave[i])
                    {
                        minValue = sourcesWave[i];
                        minIndex = i;
                    }
                    if (maxValue < sourcesWave[i])
                    {
                        maxValue = sourcesWave[i];
                        maxIndex = i;
                    }
                }
            }
            //对原数据进行插值
            for (int i = 0; i < targetLength; i++)
            {
                if (i == 0)
                {
                    sampleWaveData.Add(sourcesWave[i]);     //第一个点保留
                }
                else if (i == targetLength - 1)
                {
                    sampleWaveData.Add(sourcesWave[sourcesLen - 1]);    //最后一个点保留
                }
                else
                {
                    // For each middle i, i * sampleInter is at most sourcesLen - 2 * sampleInter,
                    // so indexMax stays inside the array. When the position is whole, floor equals
                    // ceiling and the extreme checks below cannot match.
                    int indexMin = (int)System.Math.Floor(i * sampleInter);
                    int indexMax = (int)System.Math.Ceiling(i * sampleInter);

                    // An extreme is inserted just before the interpolated value when its index
                    // equals indexMin of a fractional position. With sampleInter 2.5, a minimum at
                    // index 2 is added at point 1.
                    if (minIndex >= indexMin && minIndex < indexMax)
                        sampleWaveData.Add(minValue);
                    if (maxIndex >= indexMin && maxIndex < indexMax)
                        sampleWaveData.Add(maxValue);
                    var y0 = (double)sourcesWave[indexMin];
                    var deltaY = (float)(sourcesWave[indexMax] - y0);
                    var interpolated = y0 + deltaY * (i * sampleInter - indexMin);
                    sampleWaveData.Add((float)interpolated);
                }
            }

            return sampleWaveData;
        }

        /// <summary>
        /// 样条插值
        /// <para>20230620</para>
        /// </summary>
        /// <param name="points">点对</param>
        /// <param name="xs">插值横坐标</param>
        /// <param name="chf">采样频率</param>
        /// <returns>插值波形数据</returns>
        public float[] SplineInsertPoint(SplinePoint[] points, double[] xs, int chf)
        {
            // h and d hold each interval's width and secant slope. lambda, mu and g form the
            // equation lambda[i]*m[i-1] + 2*m[i] + mu[i]*m[i+1] = g[i] for the slope m at each
            // inner knot.
            int N = points.Length;

            double[] h = new double[N];
            double[] lambda = new double[N];
            double[] mu = new double[N];

            double[] d = new double[N];
            double[] g = new double[N];
            for (int i = 0; i < N - 1; i++)
            {
                h[i] = points[i + 1].x - points[i].x;
                d[i] = (points[i + 1].y - points[i].y) / h[i];
            }

            for (int i = 1; i < N - 1; i++)
            {
                lambda[i] = h[i] / (h[i - 1] + h[i]);
                mu[i] = h[i - 1] / (h[i - 1] + h[i]);
                g[i] = 3.0f * (lambda[i] * d[i - 1] + mu[i] * d[i]);
            }

            double[] sweepFactors = new double[N];
            double[] sweepValues = new double[N];
            double[] slopes = new double[N];
            double g0 = 0, gn = 0;//补偿边界

            g0 = (points[0].y - points[1].y) / (points[0].x - points[1].x);
            gn = (points[N - 1].y - points[N - 2].y) / (points[N - 1].x - points[N - 2].x);
            // The end slopes set below are known, so they move to the right-hand side of the first
            // and last equations.
            g[1] -= lambda[1] * 3 * d[0] / 2;
            g[N - 2] -= mu[N - 2] * gn;

            // Forward sweep of a tridiagonal (Thomas) solve: each row is reduced to m[i] =
            // sweepValues[i] - sweepFactors[i] * m[i+1], and the back substitution below applies
            // this from knot N-2 down to 1.
            sweepFactors[1] = mu[1] / 2.0f;
            for (int i = 2; i < N - 2; i++)
            {
                sweepFactors[i] = mu[i] / (2.0f - sweepFactors[i - 1] * lambda[i]);
            }
            sweepValues[1] = g[1] / 2.0f;
            for (int i = 2; i < N - 1; i++)
            {
                sweepValues[i] = (g[i] - lambda[i] * sweepValues[i - 1]) / (2.0f - lambda[i] * sweepFactors[i - 1]);
            }

            slopes[N - 2] = sweepValues[N - 2];
            for (int i = N - 3; i > 0; i--)
            {
                slopes[i] = (sweepValues[i] - sweepFactors[i] * slopes[i + 1]);
            }
            slopes[0] = 3 * d[0] / 2;
            slopes[N - 1] = gn;

            int numCount = xs.Length;
            float[] ys = new float[numCount];

            for (int i = 0; i < numCount; i++)
            {
                // j ends as the last knot whose x is not above xs[i]. With knots at 0, 1 and 2, xs
                // = 1.5 stops at j = 2 and becomes 1, which is the interval [1, 2]. A value below
                // the first knot throws. A value at or past the last knot yields the last y only
                // when it equals that knot's x, and throws otherwise.
                int j = 0;
                for (j = 0; j < N; j++)
                {
                    if (xs[i] < points[j].x)
                        break;
                }
                j--;
                if (j == -1 || j == points.Length - 1)
                {
                    if (j == -1)
                        throw new Exception("插值下边界超出");
                    else if (j == points.Length - 1 && xs[i] == points[j].x)
                    {
                        ys[i] = (float)points[j].y;
                    }
                    else
                        throw new Exception("插值下边界超出");
                }
                else
                {
                    // Hermite basis: t1 and t3 are normalized distances to the right and left
                    // knots, and slopes holds the slope at each knot.
                    double t1 = (xs[i] - points[j + 1].x) / (points[j].x - points[j + 1].x);
                    // At xs = points[j].x, t2 is 1 and t3 is 0, so the value is points[j].y and
                    // both slope terms vanish; the curve passes through every knot.
                    double t2 = t1 * t1;
                    double t3 = (xs[i] - points[j].x) / (points[j + 1].x - points[j].x);
                    t3 = t3 * t3;
                    double valueTerms = t2 * (1.0f + 2.0f * (xs[i] - points[j].x) / (points[j + 1].x - points[j].x)) * points[j].y
                        + t3 * (1.0f + 2.0f * (xs[i] - points[j + 1].x) / (points[j].x - points[j + 1].x)) * points[j + 1].y;
                    double slopeTerms = t2 * (xs[i] - points[j].x) * slopes[j] + t3 * (xs[i] - points[j + 1].x) * slopes[j + 1];
                    ys[i] = (float)(valueTerms + slopeTerms);
                }
            }
            return ys;

        }

        /// <summary>
        /// 波形数据归一化处理
        /// </summary>
        /// <param name="waveDatas">波形数据集</param>
        /// <param name="maxValue">若波形数居中最大绝对值大于此值则按比率缩小</param>
        /// <param name="offset">幅值偏置值，波形的归一化处理是基于该偏移值操作</param>
        public float[] NormalizationWaveDatas(float[] waveDatas, double maxValue, double offset = 0)
        {
            // 波形数据归一化
            if (maxValue - offset <= 0)
                return waveDatas;
            // Scales in place and returns the same array. The array is returned unchanged when
            // maxValue is not above offset, when it is null or empty, or when no sample deviates
            // from offset by more than maxValue.
            if (waveDatas == null || waveDatas.Length == 0)
                return waveDatas;
            var maxValueDetect = waveDatas.Max(w => System.Math.Abs(w - offset));
            if (maxValueDetect <= maxValue)
                return waveDatas;
            // Example: with offset 1 and maxValue 3, a sample of 5 deviates by 4, so rate is (3 -
            // 1) / 4 = 0.5 and the sample becomes (5 - 1) * 0.5 + 1 = 3.
            var rate = (maxValue - offset) / maxValueDetect;
            for (int i = 0; i < waveDatas.Length; i++)
            {
                waveDatas[i] =(float)((waveDatas[i] - offset) * rate + offset);
            }
            return waveDatas;
        }
    }

    /// <summary>
    /// 样条点对象
    /// </summary>
    public class SplinePoint
    {
        /// <summary>
        /// SplineInsertPoint divides by differences of neighbouring x values, so two knots with
        /// equal x give infinite or NaN slopes.
        /// </summary>
        public double x;
        public double y;

        public SplinePoint()
        {
            x = 0;
            y = 0;
        }

        /// <summary>
        /// 根据点对横坐标逆排序返回新的点对集
        /// </summary>
        /// <param name="points">点对集</param>
        public static SplinePoint[] DeSortX(SplinePoint[] points)
        {
            // Returns null for a null or empty array. OrderByDescending is stable, so knots with
            // equal x keep their input order, and the new array holds the same SplinePoint
            // objects.
            if (points == null || points.Length == 0)
                return null;
            return points.OrderByDescending(p=>p.x).ToArray();
        }
    }
}
