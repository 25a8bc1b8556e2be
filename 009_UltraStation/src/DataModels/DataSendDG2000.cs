/*
 * Serves the listed models and turns a sample voltage into a signed code centred on zero.
 */
using System.Collections.Generic;
using UltraStation.DataModels.Enums;

namespace UltraStation.DataModels
{
    /// <summary>
    /// 服务的参数类型
    /// </summary>
    public class DataSendDG2000 : DataSendBaseService
    {
        public DataSendDG2000()
        {
            RegistKey = new List<string>() { "DG2052", "DG2072", "DG2102" };
            maxLength = 2000;
        }
        /// <summary>
        /// v/(vpp/2) lies in -1…1. Positive values scale by MaxCode and negative ones by MaxCode+1,
        /// so with MaxCode 32767 a full swing spans 32767 down to -32768.
        /// </summary>
        public override short GetBinaryValue(float v, float vpp, ref InstrumentCommandParam instrumentCommandParam)
        {
            float halfVpp = vpp / 2;
            float normalized = v / halfVpp;
            float scale = normalized >= 0 ? instrumentCommandParam.MaxCode : instrumentCommandParam.MaxCode + 1;
            return (short)(normalized * scale);
        }
    }
}
