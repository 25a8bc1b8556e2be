/*
 * Turns float sample arrays into OxyPlot DataPoints for drawing, keeping plotted point counts low
 * on long ranges. It splits a range into parallel partitions, keeps step edges and some flat
 * points, and then thins large partitions with slope sampling and optionally Douglas-Peucker. It
 * also generates sine and DC test waveforms, expands a list of corner points into evenly spaced
 * sample values, and converts numbers to and from strings with unit suffixes. Callers reach all of
 * this through the instance from GetInstance; the static lock serializes ConvertToPointsFromFloats
 * calls.
 */
using OxyPlot;
using OxyPlot.Series;
using System.Collections;
using System.Collections.Concurrent;
using System.Windows.Media.Media3D;

namespace MiveVik.WpfCommon.Utils
{
    /// <summary>
    /// 模拟数字仪器，绘制曲线时使用
    /// 曲线绘制按最优化的所绘点数 16384 即16Kpts点作为标尺，并考虑到折线图的算法缺陷，超过13Kpts一般就卡顿
    /// 更高的点数在绘图显示时，精度反而变差
    /// 通常采样率，如100M，计算依据为1K的采集时长最好，即10us
    /// 采样率 20M，适合50us；
    /// </summary>
    public class WaveUtil
    {
        // 最大显示点数，可由16Kpts，修改为8Kpts，精度提高，但所需精度更高
        public const int MaxShowPointCount = 16384;
        /// <summary>
        /// Shared instance, created on the first GetInstance call.
        /// </summary>
        private static volatile WaveUtil _instance = null;
        /// <summary>
        /// Held by ConvertToPointsFromFloats, so only one conversion runs at a time across all
        /// callers.
        /// </summary>
        private static Object lockObj = new Object();
        //计数器
        private static long cnt = 0;

        /// <summary>
        /// 获取唯一实例
        /// 如果__instance为null则表示第一次生成它
        /// 否则可直接应用现有的__intance
        /// </summary>
        /// <returns>唯一的WaveUtil实例</returns>
        public static WaveUtil GetInstance()
        {
            if (_instance == null)
            {
                _instance = new WaveUtil();
            }
            return _instance;
        }
        
        /// <summary>
        /// 通过指定最小与最大点的数值，生成两个点的线段坐标集合
        /// 位置和数值分别包含在X和Y值中， x的 min,max即为位置，对应y即数值，故参数传参为4个
        /// 其实两个属性X，和Y分别包含两个数据：x/y轴的位置和数值
        /// </summary>
        /// <param name="minX">最小转折点X值</param>
        /// <param name="minY">最小转折点Y值</param>
        /// <param name="maxX">最大转折点X值</param>
        /// <param name="maxY">最大转折点Y值</param>
        /// <returns>线图坐标组</returns>
        public List<DataPoint> BuildLinePoints(double minX, double minY, double maxX, double maxY)
        {
            // The two points keep the order given and are not sorted by X.
            return new List<DataPoint>() { new DataPoint(minX, minY), new DataPoint(maxX, maxY) };
        }
        
        // 将浮点数据逐个转换为绘图点，length大于0时只转换前length个点
        public List<DataPoint> ConvertToPointsFromFloats(float[] datas, int length = 0)
        {
            // X is the array index and Y the sample value. A null array throws inside the try, so
            // the outer catch returns null instead of a list.
            try
            {
                lock (lockObj)
                {
                    List<DataPoint> points = new List<DataPoint>();
                    points.Clear();
                    if (datas.Length == 0)
                    {
                        return points;
                    }

                    // A length of 0 or less converts the whole array, and a length past the end is
                    // clamped: with a 10-element array, length 4 gives X 0 to 3 and length 20
                    // gives all 10 points.
                    int waveLength = datas.Length;
                    if (length > 0)
                    {
                        waveLength = length;
                    }
                    if (waveLength > datas.Length)
                    {
                        waveLength = datas.Length;
                    }

                    for (int i = 0; i < waveLength; i++)
                    {
                        try
                        {
                            // 把每一个数据点转为DataPoint点
                            cnt++;
                            // Count of points converted by all calls so far, kept in the shared
                            // static field.
                            DataPoint point = new DataPoint(i, datas[i]);
                            
                            points.Add(point);
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                    
                   return points;
                }
            }
            catch (System.Exception)
            {
                return null;
            }
            finally
            {
                // A full garbage collection runs after every call, including the early return for
                // an empty array.
                GC.Collect();
            }
        }

        // 点数较多时按区间自适应采样，用Parallel分片处理
        public void AddFloatingPoints(float[] originalPoints, List<DataPoint> targetPoints, int waveSize, double amplitude, int targetLength,  int startPointIndex, int endPointIndex, double step = 1, bool lowAccuracy = false)
        {
            // On a null or empty source, or with start after end, the method returns and
            // targetPoints is left as it was.
            if (originalPoints == null || originalPoints.Length == 0 || startPointIndex > endPointIndex)
            {
                return;
            }
            if (targetPoints == null)
            {
                targetPoints = new List<DataPoint>();
            }
            else
            {
                // An existing list is cleared, so afterwards it holds only this call's output.
                targetPoints.Clear();
            }     
            
            var length = originalPoints.Length;
            if(startPointIndex < 0)
            {
                startPointIndex = 0;
            }
            // An end that is non-positive, not after start, or past the array becomes the last
            // index: with 5000 samples, start 100 and end 0 become 100 to 4999.
            if(endPointIndex <= 0 || endPointIndex <= startPointIndex || endPointIndex >= length)
            {
                endPointIndex = length - 1;
            }
            // 为保证低分辨率下高波形频率时也无毛刺感，再加上步长很长导致插点得来的值可能不准确
            if(targetLength > 1024 || endPointIndex - startPointIndex > 1024)
            {
                AdaptiveSampling(originalPoints, targetPoints, startPointIndex, endPointIndex, amplitude, step, lowAccuracy);
            }
            else
            {
                for (var i = startPointIndex; i <= endPointIndex; ++ i)
                {
                    targetPoints.Add(new DataPoint(i * step, originalPoints[i]));
                }
            }
        }

        /// <summary>
        /// Splits the range into partitions processed in parallel. Each partition keeps its first
        /// and last point, every change of sample value, and, unless lowAccuracy is set, every
        /// fifth repeat of a flat value. Partitions with more than 10000 kept points are thinned
        /// further. The results are merged and sorted by X into targetPoints.
        /// </summary>
        private void AdaptiveSampling(float[] originalPoints, List<DataPoint> targetPoints, int startPointIndex, int endPointIndex, double amplitude, double step = 1, bool lowAccuracy = false)
        {
            if (originalPoints == null)
            {
                return;
            }
            var pointsCount = originalPoints.Length;
            // showPointsCount is taken before the range is widened, so partition sizes are based
            // on the visible range alone.
            var showPointsCount = endPointIndex - startPointIndex + 1;
            // 显示区间前后增加缓冲点，绘图时减小误差
            var cachePointsCount = (int)(showPointsCount * 0.1);
            if (cachePointsCount < 10)
            {
                cachePointsCount = 10;
            }
            startPointIndex -= cachePointsCount;
            endPointIndex += cachePointsCount;
            if (startPointIndex < 0)
            {
                startPointIndex = 0;
            }
            if (endPointIndex >= pointsCount)
            {
                endPointIndex = pointsCount - 1;
            }
            // Fewer than 32768 visible points use one partition. Above that, the divisor doubles
            // with each size band: 200000 points fall in the 131072 to 262144 band and give 200000
            // / 65536 = 3 partitions. 3000000 points skip every else-if band and keep 3000000 /
            // 1048576 = 2.
            var numberOfPartitions = 1;
            if (showPointsCount > 2097152)
            {
                numberOfPartitions = showPointsCount / 1048576;
            }
            if (showPointsCount > 1048576 && showPointsCount <= 2097152)
            {
                numberOfPartitions = showPointsCount / 524288;
            }
            else if (showPointsCount > 524288 && showPointsCount <= 1048576)
            {
                numberOfPartitions = showPointsCount / 262144;
            }
            else if (showPointsCount > 262144 && showPointsCount <= 524288)
            {
                numberOfPartitions = showPointsCount / 131072;
            }
            else if (showPointsCount > 131072 && showPointsCount <= 262144)
            {
                numberOfPartitions = showPointsCount / 65536;
            }
            else if(showPointsCount > 65536 && showPointsCount <= 131072)
            {
                numberOfPartitions = showPointsCount / 32768;
            }
            else if (showPointsCount >= 32768 && showPointsCount <= 65536)
            {
                numberOfPartitions = showPointsCount / 32768;
            }
            // Every partition but the last covers partitionSize points from the widened start; the
            // last one runs to the widened end and takes the remainder and the trailing margin.
            var partitionSize = showPointsCount / numberOfPartitions;
            var concurrentPoints = new ConcurrentBag<DataPoint>();
            // A jump larger than 1% of amplitude counts as significant: an amplitude of 2 gives
            // 0.02.
            var threshold = 0.01 * amplitude;
            Parallel.For(0, numberOfPartitions, (index) =>
            {
                var start = startPointIndex + index * partitionSize;
                var end = index == numberOfPartitions - 1
                    ? endPointIndex
                    : start + partitionSize - 1;
                var localPoints = new List<DataPoint>();
                // Identical X,Y pairs are added only once within a partition, because every
                // addition goes through this set.
                var localSet = new HashSet<DataPoint>();
                var firstPoint = new DataPoint(start * step, originalPoints[start]);
                if (localSet.Add(firstPoint))
                {
                    localPoints.Add(firstPoint);
                }
                var previousPoint = localPoints.Last();
                var sameYValueCount = 0;
                for (var j = start + 1; j <= end; ++ j)
                {
                    var nextPoint = new DataPoint(j * step, originalPoints[j]);
                    // 由于精度不足，最大下降段或者最大上升段
                    if (Math.Abs(nextPoint.Y - previousPoint.Y) > threshold || j > start && originalPoints[j] != originalPoints[j - 1])
                    {
                        // 周期性波形时，PtCount + 波形振幅较高时，会导致因精度问题，拐点处差生直线毛刺，但此波形也不规范，一般忽略不计
                        if (originalPoints[j] != originalPoints[j - 1])
                        {
                            var tempPreviousPoint = new DataPoint((j - 1) * step, previousPoint.Y);
                            if (localSet.Add(tempPreviousPoint))
                            {
                                localPoints.Add(tempPreviousPoint);
                            }
                            if (localSet.Add(nextPoint))
                            {
                                localPoints.Add(nextPoint);
                            }
                            sameYValueCount = 0;
                        }
                        else if (localSet.Add(nextPoint))
                        {
                            localPoints.Add(nextPoint);
                        }
                        previousPoint = nextPoint;
                    }
                    // 绘图可调节精度，避免file top定时器中根据大点数进行的优化处理
                    // 当曲线变平处理，每个点都画也无问题
                    else if(!lowAccuracy && nextPoint.Y == previousPoint.Y)
                    {
                        // The counter resets only when a value changes, so a run of 12 equal
                        // samples after a change adds points at its 5th and 10th repeat. With
                        // lowAccuracy, flat runs add nothing between their ends.
                        ++ sameYValueCount;
                        if (sameYValueCount % 5 == 0 && localSet.Add(nextPoint))
                        {
                            localPoints.Add(nextPoint);
                        }
                    }
                }
                // The partition's last sample is always kept, so neighbouring partitions join
                // without a gap.
                var lastPoint = new DataPoint(end * step, originalPoints[end]);
                if (localSet.Add(lastPoint))
                {
                    localPoints.Add(lastPoint);
                }
                if (localPoints.Count > 10000)
                {
                    // With a coefficient and a resolution of 0.1 each, the slope threshold equals
                    // the amplitude; lowAccuracy then thins the slope-sampled points again, using
                    // the 1%-of-amplitude distance.
                    var slopeThreshold = CalculateSlopeThreshold(amplitude, 0.1, 0.1);
                    var sampledPoints = SlopeSampling(localPoints, slopeThreshold);
                    if (lowAccuracy)
                    {
                        var dpSampledPoints = new List<DataPoint>();
                        DouglasPeuckerSampling(sampledPoints, dpSampledPoints, threshold);
                        foreach (var point in dpSampledPoints)
                        {
                            concurrentPoints.Add(point);
                        }
                    }
                    else
                    {
                        foreach (var point in sampledPoints)
                        {
                            concurrentPoints.Add(point);
                        }
                    }
                }
                else
                {
                    foreach (var point in localPoints)
                    {
                        concurrentPoints.Add(point);
                    }
                }
            });
            // ConcurrentBag gives no order across partitions, so the merged points are sorted by X
            // before they are appended.
            targetPoints.AddRange(concurrentPoints.OrderBy(p => p.X));
        }
        
        /// <summary>
        /// Keeps the first and last point and walks each point with its two neighbours. A point is
        /// kept when the slope changes by more than threshold, flips sign, or either neighbouring
        /// slope exceeds half the threshold; otherwise only points at even indices are kept. Flat
        /// runs contribute their start and end points.
        /// </summary>
        private List<DataPoint> SlopeSampling(List<DataPoint> points, double threshold)
        {
            if (points == null || points.Count == 0)
            {
                return new List<DataPoint>();
            }
            var sampledPoints = new List<DataPoint> { points[0] };
            var previousPoint = points[0];
            var currentPoint = points[1];
            var inHorizontalRun = false;
            var horizontalRunStart = previousPoint;
            for (var i = 1; i < points.Count - 1; ++ i)
            {
                var nextPoint = points[i + 1];
                // Slopes are plain dy/dx between neighbours: with threshold 2, slopes 0.5 and 0.6
                // differ by 0.1, keep their sign and stay under 1, so the point is kept only when
                // i is even.
                var slope1 = (currentPoint.Y - previousPoint.Y) / (currentPoint.X - previousPoint.X);
                var slope2 = (nextPoint.Y - currentPoint.Y) / (nextPoint.X - currentPoint.X);
                if (currentPoint.Y == previousPoint.Y)
                {
                    if (!inHorizontalRun)
                    {
                        inHorizontalRun = true;
                        horizontalRunStart = previousPoint;
                    }
                }
                else
                {
                    // When a flat run ends, its first point and its last flat point are both
                    // added, so the plateau keeps its full width.
                    if (inHorizontalRun)
                    {
                        sampledPoints.Add(horizontalRunStart);
                        sampledPoints.Add(previousPoint);
                        inHorizontalRun = false;
                    }
                    if (i + 1 == points.Count - 1 && currentPoint.Y == nextPoint.Y)
                    {
                        sampledPoints.Add(currentPoint);
                    }
                }
                if (Math.Abs(slope2 - slope1) > threshold * 1 || slope1 * slope2 < 0 || Math.Abs(slope1) > threshold * 0.5 || Math.Abs(slope2) > threshold * 0.5)
                {
                    sampledPoints.Add(currentPoint);
                }
                else if(i % 2 == 0)
                {
                    sampledPoints.Add(currentPoint);
                }
                previousPoint = currentPoint;
                currentPoint = nextPoint;
            }
            if (inHorizontalRun)
            {
                sampledPoints.Add(horizontalRunStart);
            }
            // The last input point is appended unconditionally.
            sampledPoints.Add(points[^1]);

            return sampledPoints;
        }

        private double CalculateSlopeThreshold(double amplitude, double coefficient, double resolution)
        {
            // With coefficient 0.1 and resolution 0.1, an amplitude of 5 gives a threshold of 5.
            return amplitude * coefficient / resolution;            
        }

        /// <summary>
        /// Iterative Douglas-Peucker using an explicit stack of index ranges instead of recursion.
        /// Each range keeps its farthest interior point when that point lies more than threshold
        /// from the chord, and both halves are pushed for further splitting. Kept points are
        /// emitted in their original order. A list with fewer than three points adds nothing to
        /// targetPoints.
        /// </summary>
        private void DouglasPeuckerSampling(List<DataPoint> points, List<DataPoint> targetPoints, double threshold)
        {
            if (points == null || points.Count < 3)
            {
                return;
            }
            var keepPoints = new BitArray(points.Count);
            var stack = new Stack<Tuple<int, int>>();
            stack.Push(new Tuple<int, int>(0, points.Count - 1));
            keepPoints[0] = true;
            keepPoints[^1] = true;
            while(stack.Count > 0)
            {
                var item = stack.Pop();
                var first = item.Item1;
                var last = item.Item2;
                double maxDistance = 0;
                var maxDistanceIndex = first;
                for (var i = first + 1; i < last; ++ i)
                {
                    var distance = PerpendicularDistance(points[first], points[last], points[i]);
                    if (distance > maxDistance)
                    {
                        maxDistanceIndex = i;
                        maxDistance = distance;
                    }
                }
                if (maxDistance > threshold)
                {
                    keepPoints[maxDistanceIndex] = true;

                    stack.Push(new Tuple<int, int>(first, maxDistanceIndex));
                    stack.Push(new Tuple<int, int>(maxDistanceIndex, last));
                }
            }
            for (var i = 0; i < points.Count; ++ i)
            {
                if (keepPoints[i])
                {
                    targetPoints.Add(points[i]);
                }
            }
        }

        private double PerpendicularDistance(DataPoint point1, DataPoint point2, DataPoint point)
        {
            // Twice the triangle area (shoelace formula) divided by the base length is the height:
            // for a line from (0,0) to (4,0) and a point (2,3), the area is 6 and the distance is
            // 6 / 4 * 2 = 3.
            var area = Math.Abs(0.5 * (point1.X * point2.Y + point2.X * point.Y + point.X * point1.Y - point2.X * point1.Y - point.X * point2.Y - point1.X * point.Y));
            var lineLength = Math.Sqrt(Math.Pow(point1.X - point2.X, 2) + Math.Pow(point1.Y - point2.Y, 2));
            return area / lineLength * 2;
        }

        //通过pointCount数据点数目和cycle周期数生成[-1,1]坐标的次数
        public List<double> GenerateDoublePointsForSin(int pointCount, double cycle = 1, double offset = 0, double amplitude = 1.0, double phase = 0)
        {
            // Dividing by pointCount - 1 puts the last point exactly at the end of cycle periods.
            // Phase is given in cycles, and amplitude is halved, so it acts as peak-to-peak: 5
            // points over 1 cycle give offset, offset + a/2, about offset, offset - a/2, about
            // offset.
            double step = 2 * Math.PI * cycle / (pointCount - 1);
            List<double> points = new List<double>();
            for (int i = 0; i < pointCount; i++)
            {
                points.Add(Math.Sin(i * step + phase * Math.PI * 2) * (amplitude / 2) + offset);
            }
            return points;
        }
        
        public List<DataPoint> GenerateDataPointsForSin(int pointCount, double cycle = 1, double offset = 0, double amplitude = 1.0, double phase = 0)
        {
            double step = 2 * Math.PI * cycle / (pointCount - 1);
            List<DataPoint> points = new List<DataPoint>();
            for (int i = 0; i < pointCount; i++)
            {
                // Unlike GenerateDoublePointsForSin, amplitude is not halved here, so it is the
                // peak value; X is the point index.
                DataPoint point = new DataPoint(i, Math.Sin(i * step + phase * Math.PI * 2) * amplitude + offset);
                points.Add(point);
            }
            return points;
        }

        /// <summary>
        /// Returns pointCount points at X 0 to pointCount - 1, all with Y equal to offset.
        /// </summary>
        public List<DataPoint> GenerateDataPointsForDC(int pointCount, double offset = 0.0)
        {
            List<DataPoint> points = new List<DataPoint>();
            for (int i = 0; i < pointCount; i++)
            {
                DataPoint point = new DataPoint(i, offset);
                points.Add(point);
            }
            return points;
        }

        public List<double> GenerateDoublePointsForDC(int pointCount, double offset = 0.0)
        {
            List<double> points = new List<double>();
            for (int i = 0; i < pointCount; i++)
            {
                points.Add(offset);
            }
            return points;
        }

        public List<float> GenerateFloatingPointsForDC(int pointCount, double offset = 0.0)
        {
            List<float> points = new List<float>();
            for (int i = 0; i < pointCount; i++)
            {
                points.Add((float)offset);
            }
            return points;
        }

        // 根据两个绘图点，生成中间每个点的数值，即先直线上点数值，后用次数处理，返回直线上每个点
        public List<DataPoint> GetLinePointsByPoint(DataPoint point1, DataPoint point2)
        {
            // Returns point1 plus one interpolated point at each integer X strictly between the
            // two points, without point2, so consecutive segments share no point: (0,0) to (3,6)
            // gives (0,0),(1,2),(2,4). When X values are equal, point2 is added as well; when
            // point2.X is smaller, only point1 comes back.
            List<DataPoint> points = new List<DataPoint>();
            
            // 第一个点一定被保留
            points.Add(point1);

            if (point1.X == point2.X)
            {
                points.Add(point2);
                return points;
            }

            var slope = (point2.Y - point1.Y) / (point2.X - point1.X);
            // The start is truncated to an integer, so a point1.X of 1.5 starts the interior
            // points at 2.
            for(int i = (int)point1.X + 1; i < point2.X; i++)
            {
                var y = slope * (i - point1.X) + point1.Y;
                points.Add(new DataPoint(i, y));
            }
            return points;
        }

        public double GetDistence(DataPoint point1, DataPoint point2)
        {
            // Axis-aligned pairs return the plain coordinate difference; other pairs use the
            // Euclidean distance.
            if(point1.X == point2.X)
            {
                return Math.Abs(point1.Y - point2.Y);
            }
            else if(point1.Y == point2.Y)
            {
                return Math.Abs(point1.X - point2.X);
            }
            return Math.Sqrt((point1.X - point2.X) * (point1.X - point2.X) + (point1.Y - point2.Y) * (point1.Y - point2.Y));
        }

        // 根据两个绘图点，生成中间每个点的数值，即先直线上点数值，后用次数处理，返回直线上每个点
        // 使用浮点数序列， 否则数据过大
        public List<float> GetLineDatasByPoint(DataPoint point1, DataPoint point2)
        {
            // Same interpolation as GetLinePointsByPoint but returns only the Y values as floats,
            // and equal X values return just point1.Y.
            List<float> points = new List<float>();

            // 第一个点一定被保留
            points.Add((float)point1.Y);

            if (point1.X == point2.X)
            {
                return points;
            }

            var slope = (point2.Y - point1.Y) / (point2.X - point1.X);
            for (int i = (int)point1.X + 1; i < point2.X; i++)
            {
                var y = (float)(slope * (i - point1.X) + point1.Y);
                points.Add(y);
            }
            return points;
        }

        // 根据点序列， 生成内存数据序列（等间距采样序列数值）
        public List<float> GetMemeryDataByPointsSimple(List<DataPoint> points)
        {
            List<float> memDatas = new List<float>();

            // A null or empty list returns an empty result and leaves the caller's list untouched.
            if (points == null || !points.Any())
            {
                return memDatas;
            }            
            // Sorts the caller's list in place by X, points of equal X keeping their order. Each
            // segment adds its start and interior integer positions, and the last Y is appended
            // once. Points at X 0, 2, 4 with Y 0, 2, 0 give 0, 1, 2, 1, 0.
            var sortedPoints = points.OrderBy(point => point.X).ToList();
            points.Clear();
            points.AddRange(sortedPoints);

            // 逐个绘制为直线斜率序列，而后转换为原始数据列表
            int i = 0;
            for (; i < points.Count - 1; i++)
            {
                var point1 = points[i];
                var point2 = points[i + 1];

                var memDataList = GetLineDatasByPoint(point1, point2);
                memDatas.AddRange(memDataList);
            }

            // The last corner's Y closes the sequence, because each segment stops before its end
            // point.
            memDatas.Add((float)points.Last().Y);

            return memDatas;
        }

        // 计算两个点的斜率，这里因为比例可能不一致导致，所以需要进行标定和归一化，避免因为点阵的缩放导致忽略了高频信号
        // 即将二维点，退化为一维数据， stepX, stepX:StepY比Y更重要
        public double CalculateSlope(DataPoint point1, DataPoint point2,  int stepX, double stepY)
        {
            // A vertical pair returns the fixed value 99 instead of dividing by zero.
            if (point2.X == point1.X) //垂线情况返回一个很大的值，高频信号
            {
                return 99;
            }
            // The Y difference is scaled by stepX / stepY before dividing by the X difference:
            // (0,0) to (2,1) with stepX 10 and stepY 0.5 gives 1 * 20 / 2 = 10.
            return Math.Abs((point2.Y - point1.Y) * (stepX / stepY) / (point2.X - point1.X));
        }

        // 字符转换为数值
        // 1.几种时间单位偏移量表示：us, ms, s
        // 2.数值与文本型转换，包括有无left前缀，其实本质意思就是有无时间单位，即解决文本和数值型转键型序列的转换
        public bool GetNumericValueFromATimeString(string xValue, out double xTimeValue)
        {
            // 如果有时间单位，即是1，则使用单位，有则乘以系数
            double kValue = 1;
            // The input is lowercased first, so the unit suffixes match in any case; a null input
            // throws here.
            xValue = xValue.ToLower();
            string newValue = xValue;
            // us and ms are tested before s because both also end in s. Replace removes every
            // occurrence of the unit text, not only the suffix: "250 us" becomes "250" and gives
            // 2.5e-4.
            if (xValue.EndsWith("us"))
            {
                kValue = 1e-6;
                newValue = xValue.Replace("us", "");
            }
            else if (xValue.EndsWith("ms"))
            {
                kValue = 1e-3;
                newValue = xValue.Replace("ms", "");
            }
            else if (xValue.EndsWith("s"))
            {
                kValue = 1;
                newValue = xValue.Replace("s", "");
            }
            newValue = newValue.Trim();
            // Parsing uses the current culture, so the decimal separator follows the machine's
            // settings.
            if (double.TryParse(newValue, out xTimeValue))
            {
                xTimeValue *= kValue;
                return true;
            }

            // 如果没有时间单位，且数值型没直接转换成功，则数值为 对应 0，即对应为无方向且视为无ns级的数值
            // 程序不崩溃即可，正常应无时间单位带入
            xTimeValue = 0;
            return false;
        }

        // 获取波形长度，即采样点数，返回浮点型数值
        // 为处理10M，100M的采样率，设置step Value的设置，
        // 而10M及100M时因时间是计算出的，会带有E-07E-10等指数计算
        public string GetWaveLengthFromFormattedString(string value)
        {
            string newValue = value;
            double kValue = 1;
            // A null or empty string is returned unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // 如果存在几种单位，则移除单位，并采用系数转换。
            if (value.EndsWith("M") || value.EndsWith("m"))
            { 
                newValue = value.Substring(0, value.Length - 1);
                kValue = Math.Pow(1024, 2);
            }
            else if (value.EndsWith("K") || value.EndsWith("k"))
            {
                newValue = value.Substring(0, value.Length - 1);
                kValue = 1024;
            }
            if (double.TryParse(newValue, out double outValue))
            {
                outValue = (outValue * kValue);
                return Math.Round(outValue, 6).ToString();
            }
            return value;
        }

        // 获取波形长度数值，与 GetWaveLengthFromFormattedString获取波形长度的函数，几乎可通用
        public bool GetWaveLengthVauleFromFormattedString(string value, out double lengthVaule)
        {
            string newValue = value;
            double kValue = 1;
            // An empty input counts as success with length 0, while a string that fails to parse
            // returns false with 0.
            if (string.IsNullOrEmpty(value))
            {
                lengthVaule = 0;
                return true;
            }

            // 如果存在几种单位，则移除单位，并采用系数转换。
            if (value.EndsWith("M") || value.EndsWith("m"))
            {
                newValue = value.Substring(0, value.Length - 1);
                kValue = Math.Pow(1024, 2);
            }
            else if (value.EndsWith("K") || value.EndsWith("k"))
            {
                newValue = value.Substring(0, value.Length - 1);
                kValue = 1024;
            }
            if (double.TryParse(newValue, out double outValue))
            {
                outValue = (outValue * kValue);
                lengthVaule = Math.Round(outValue, 6);
                return true;
            }
            lengthVaule = 0;
            return false;
        }

        // 处理srate采样率处理，获取其数字单位
        public string GetSampleRateFormatString(double srate)
        {
            // Picks the largest prefix the rate reaches, with lowercase k for thousands: 2.5e8
            // gives "250M" and 1500 gives "1.5k". Values below 1000, including negatives, are
            // printed plainly.
            if (srate >= 1e9)
            {
                return (srate / 1e9).ToString() + "G";
            }
            else if (srate >= 1e6)
            {
                return (srate / 1e6).ToString() + "M";
            }
            else if (srate >= 1e3)
            {
                return (srate / 1e3).ToString() + "k";
            }
            else
            {
                return srate.ToString();
            }
        }

        /// <summary>
        /// 字符型转换为数字, 如 1K  -->  1000, 
        /// 因为可能出现1E-6的类型， 导致出现异常
        /// </summary>
        /// <param name="value"></param>
        /// <param name="outVaule"></param>
        /// <param name="unitName">单位内容</param>
        /// <returns></returns>
        public bool GetNumericValueFromFormattedString(string value, out double outVaule, string unitName, int k = 1000)
        {
            string newValue = value;
            double kValue = 1;
            // 非数值字符，如时间           
            if(string.IsNullOrEmpty(unitName) || 
               (!unitName.Equals("Vpp", StringComparison.CurrentCultureIgnoreCase) && 
                !unitName.Equals("Hz", StringComparison.CurrentCultureIgnoreCase) &&
                !unitName.Equals("s", StringComparison.CurrentCultureIgnoreCase)))
            {
                // 非数值的，如时间，则直接转换
                if (double.TryParse(newValue, out double result))
                {
                    result *= kValue;
                    outVaule = Math.Round(result, 9);
                    return true;
                }
                else
                {
                    outVaule = 0;
                    return false;
                }
            }

            // Past the unit check, an empty value returns false with 0.
            if (string.IsNullOrEmpty(value))
            {
                outVaule = 0;
                return false;
            }

            // 如果存在几种单位，则移除单位，并采用系数转换。
            if (value.EndsWith("G"))
            {
                newValue = value.Substring(0, value.Length - 1);
                kValue = k * k * k; //10^9
            }
            else if (value.EndsWith("M"))
            {
                newValue = value.Substring(0, value.Length - 1);
                kValue = Math.Pow(k, 2); // 10^6
            }
            else if (value.EndsWith("K") || value.EndsWith("k"))
            {
                newValue = value.Substring(0, value.Length - 1);
                kValue = k; //10^3
            }
            else if (value.EndsWith("m"))
            {
                newValue = value.Substring(0, value.Length - 1);
                kValue = 1.0 / k; //10^-3
            }
            else if (value.EndsWith("u"))
            {
                newValue = value.Substring(0, value.Length - 1);
                kValue = (1.0 / k) / k; //10^-6
            }
            else if(value.EndsWith("n"))
            {
                newValue = value.Substring(0, value.Length - 1);
                kValue = (1.0 / k) / k / k; //10^-9
            }
            if (double.TryParse(newValue, out double outValue))
            {
                outValue = (outValue * kValue);
                outVaule = Math.Round(outValue, 9);
                return true;
            }
            // 不报错， 但无法转换，归零处理
            outVaule = 0;
            return false;
        }

        // 以G, M, K, u, n作为数值单位，来格式化数值，如 1000000 --> 1M
        public string GetNumericValueFormatString(double value, string unitName)
        {
            // 非数值字符，如时间
            if (!string.IsNullOrEmpty(unitName) &&
               (unitName.Equals("Vpp", StringComparison.CurrentCultureIgnoreCase) ||
                unitName.Equals("Hz", StringComparison.CurrentCultureIgnoreCase) ||
                unitName.Equals("s", StringComparison.CurrentCultureIgnoreCase)))
            {
                // 如果存在几种单位，则移除单位，并采用系数转换。
                if (value >= 1e9)
                {
                    return (value / 1e9).ToString() + "G";
                }
                else if (value >= 1e6)
                {
                    return (value / 1e6).ToString() + "M";
                }
                else if (value >= 1e3)
                {
                    return (value / 1e3).ToString() + "k";
                }
                else if (value >= 1)
                {
                    return value.ToString();
                }
                else if (value >= 1e-3)
                {
                    return (value * 1e3).ToString() + "m";
                }
                else if (value >= 1e-6)
                {
                    return (value * 1e6).ToString() + "u";
                }
                else if (value >= 1e-9)
                {
                    return (value * 1e9).ToString() + "n";
                }
            }
            return value.ToString();
        }
    }
}
