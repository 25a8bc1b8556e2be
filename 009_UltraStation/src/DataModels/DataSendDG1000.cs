/*
 * Serves the listed models and turns a sample voltage into an unsigned code.
 */
using System.Collections.Generic;
using UltraStation.DataModels.Enums;

namespace UltraStation.DataModels
{
    /// <summary>
    /// 服务的参数类型
    /// </summary>
    public class DataSendDG1000 : DataSendBaseService
    {
        public DataSendDG1000()
        {
            RegistKey = new List<string>() { "SG-4262", "DG1022", "DG1022U", "DG1022Z", "DG1032Z", "DG1062Z" };
            maxLength = 2000;
        }
        /// <summary>
        /// Maps -vpp/2…+vpp/2 onto 0…MaxCode. With vpp 2 and MaxCode 1000, v -1 gives 0, 0 gives
        /// 500, and 1 gives 1000; the cast drops any fraction.
        /// </summary>
        public override short GetBinaryValue(float v, float vpp, ref InstrumentCommandParam instrumentCommandParam)
        {
            return (short)((v + (vpp / 2)) / vpp * instrumentCommandParam.MaxCode);
     
        }
    }
}
