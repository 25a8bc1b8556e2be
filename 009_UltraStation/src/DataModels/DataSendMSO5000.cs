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
    public class DataSendMSO5000 : DataSendBaseService
    {
        public DataSendMSO5000()
        {
            RegistKey = new List<string>() { "MSO5072", "MSO5074", "MSO5102", "MSO5104", "MSO5204", "MSO5354" };
            maxLength = 2000;
        }
        /// <summary>
        /// The midpoint of the swing maps to half of MaxCode. With vpp 2 and MaxCode 1000, v 0
        /// gives 500; the fraction is dropped by the cast.
        /// </summary>
        public override short GetBinaryValue(float v, float vpp, ref InstrumentCommandParam instrumentCommandParam)
        {
            return (short)((v + (vpp / 2)) / vpp * instrumentCommandParam.MaxCode);
        }
    }
}
