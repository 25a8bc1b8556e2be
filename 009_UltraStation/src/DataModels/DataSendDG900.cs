/*
 * Serves the listed models and turns a sample voltage into a signed code centred on zero, with a
 * limit of 2000.
 */
using System.Collections.Generic;

namespace UltraStation.DataModels
{
    /// <summary>
    /// 服务的参数类型
    /// </summary>
    public class DataSendDG900 : DataSendBaseService
    {
        public DataSendDG900()
        {
            RegistKey = new List<string>() { "DG952", "DG972", "DG992", "DG902 Pro", "DG912 Pro", "DG922 Pro", "DG5252 Pro", "DG5352 Pro", "DG5502 Pro" };
            maxLength = 2000;     
        }
        /// <summary>
        /// v is normalised to -1…1 against half of vpp. Positive values scale by MaxCode and
        /// negative ones by MaxCode+1. With vpp 2 and MaxCode 32767, v -0.5 gives -16384.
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
