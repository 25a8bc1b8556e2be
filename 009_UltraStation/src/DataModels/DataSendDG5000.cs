/*
 * Serves the listed models and converts a sample voltage to an unsigned code from 0 to MaxCode.
 */
using System.Collections.Generic;
using UltraStation.DataModels.Enums;

namespace UltraStation.DataModels
{
    /// <summary>
    /// 服务的参数类型
    /// </summary>
    public class DataSendDG5000 : DataSendBaseService
    {
        public DataSendDG5000()
        {
            RegistKey = new List<string>() { "DG5071", "DG5072", "DG5101", "DG5102", "DG5251", "DG5252", "DG5351", "DG5352" };
            maxLength = 2000;
        }
        /// <summary>
        /// The bottom of the swing maps to 0 and the top to MaxCode. With vpp 2 and MaxCode 1000, v
        /// 0.5 gives 750; the short cast truncates.
        /// </summary>
        public override short GetBinaryValue(float v, float vpp, ref InstrumentCommandParam instrumentCommandParam)
        {
            return (short)((v + (vpp / 2)) / vpp * instrumentCommandParam.MaxCode);
        }
    }
}
