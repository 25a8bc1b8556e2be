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
    public class DataSendMSO8000 : DataSendBaseService
    {
        public DataSendMSO8000()
        {
            RegistKey = new List<string>() { "MSO8064", "MSO8104", "MSO8204", "MSO8074A", "MSO8154A", "MSO8304A" };
             maxLength = 2000;
        }
        /// <summary>
        /// -vpp/2 maps to 0 and +vpp/2 to MaxCode. With vpp 2 and MaxCode 1000, v 0.999 gives
        /// 999.5, which the short cast truncates to 999.
        /// </summary>
        public override short GetBinaryValue(float v, float vpp, ref InstrumentCommandParam instrumentCommandParam)
        {
            return (short)((v + (vpp / 2)) / vpp * instrumentCommandParam.MaxCode);
        }
    }
}
