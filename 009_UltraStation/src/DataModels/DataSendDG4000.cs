/*
 * Serves the listed models and converts a sample voltage to an unsigned code between 0 and
 * MaxCode.
 */
using System.Collections.Generic;
using UltraStation.DataModels.Enums;

namespace UltraStation.DataModels
{
    /// <summary>
    /// 服务的参数类型
    /// </summary>
    public class DataSendDG4000 : DataSendBaseService
    {
        public DataSendDG4000()
        {
            RegistKey = new List<string>() { "DG4062", "DG4102", "DG4162", "DG4202" };
            maxLength = 2000;
        }
        /// <summary>
        /// The sample is shifted by vpp/2, then divided by vpp. With vpp 4 and MaxCode 1000, v 1
        /// gives 3/4 of MaxCode, so 750.
        /// </summary>
        public override short GetBinaryValue(float v, float vpp, ref InstrumentCommandParam instrumentCommandParam)
        {
            return (short)((v + (vpp / 2)) / vpp * instrumentCommandParam.MaxCode);
        }
    }
}
