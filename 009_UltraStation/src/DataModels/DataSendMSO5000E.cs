/*
 * Serves this one model and converts a sample voltage to an unsigned code between 0 and MaxCode.
 */
using System.Collections.Generic;
using UltraStation.DataModels.Enums;

namespace UltraStation.DataModels
{
    /// <summary>
    /// 服务的参数类型
    /// </summary>
    public class DataSendMSO5000E : DataSendBaseService
    {
        public DataSendMSO5000E()
        {
            RegistKey = new List<string>() { "MSO5152-E" };
            maxLength = 2000;
        }
        /// <summary>
        /// The sample is offset by vpp/2 and scaled by MaxCode/vpp. With vpp 2 and MaxCode 1000, v
        /// -0.5 gives 250.
        /// </summary>
        public override short GetBinaryValue(float v, float vpp, ref InstrumentCommandParam instrumentCommandParam)
        {
            return (short)((v + (vpp / 2)) / vpp * instrumentCommandParam.MaxCode);
        }
    }
}
