/*
 * Formats a time in seconds as text with three decimals and a unit suffix. It picks the largest
 * unit that keeps the number at 1 or above: no suffix for seconds, then "m", "u", and finally "n".
 */
namespace UltraStation.Common
{
    /// <summary>
    /// 时间转换类
    /// </summary>
    public class TimerConvertUtil
    {
        #region 单位字符及对应单位值（s）

        private const string _timerUnitBase = "";
        private const string _timerUnitM = "m";
        private const string _timerUnitU = "u";
        private const string _timerUnitN = "n";

        private const int _timerRatioNTS = 1000000000;
        private const int _timerRatioUTS = 1000000;
        private const int _timerRatioMTS = 1000;
        private const int _timerRatioSTS = 1;

        private const int _timerRatioStep = 1000;

        #endregion

        /// <summary>
        /// 计算对应值
        /// </summary>
        /// <param name="point">纯数值</param>
        public static string TimerShowFun(double point)
        {
            try
            {
                double data = point;
                string unit = "";

                // Each branch scales by a larger ratio until the value reaches at least 1. For
                // example, 0.0025 fails the first test, becomes 2.5 after multiplying by 1000, and
                // is returned as "2.500m".
                if (data >= 1)
                {
                    data = point;
                    unit = _timerUnitBase;   //秒
                }
                else if (point * _timerRatioMTS >= 1)
                {
                    data = point * _timerRatioMTS;
                    unit = _timerUnitM;   //毫秒
                }
                else if (point * _timerRatioUTS >= 1)
                {
                    data = point * _timerRatioUTS;
                    unit = _timerUnitU;   //微秒
                }
                else
                {
                    // Anything below 1e-6 lands here, including zero and negative inputs. For
                    // example, -2 becomes -2000000000 with the "n" suffix.
                    unit = _timerUnitN;   //纳秒
                    data = point * _timerRatioNTS;
                }

                // Zero keeps no suffix, so an input of 0 returns "0.000".
                if (data == 0)
                {
                    unit = "";
                }
                return data.ToString("0.000") + unit;
            }
            catch (System.Exception)
            {
                // Falls back to the raw value's default text, with no unit.
                return point.ToString();
            }
        }
    }
}
