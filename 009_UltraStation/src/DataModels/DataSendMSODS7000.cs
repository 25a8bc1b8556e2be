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
    public class DataSendMSODS7000 : DataSendBaseService
    {
        public DataSendMSODS7000()
        {
            RegistKey = new List<string>() { "MSO7014", "MSO7024", "MSO7034", "MSO7054", "DS7014", "DS7024", "DS7034", "DS7054" };
            maxLength = 2000;
        }
        /// <summary>
        /// The sample is shifted by half of vpp and scaled linearly onto 0…MaxCode. With vpp 10 and
        /// MaxCode 1000, v 2.5 gives 750.
        /// </summary>
        public override short GetBinaryValue(float v, float vpp, ref InstrumentCommandParam instrumentCommandParam)
        {
            return (short)((v + (vpp / 2)) / vpp * instrumentCommandParam.MaxCode);
        }
    }
}
