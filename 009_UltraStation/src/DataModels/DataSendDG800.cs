/*
 * Serves the listed models and turns a sample voltage into a signed code centred on zero.
 */
using System.Collections.Generic;

namespace UltraStation.DataModels
{
    /// <summary>
    /// 服务的参数类型
    /// </summary>
    public class DataSendDG800 : DataSendBaseService
    {
        public DataSendDG800()
        {
            RegistKey = new List<string>() { "DG811", "DG812", "DG821", "DG822", "DG831", "DG832", "DG821 Pro", "DG822 Pro", "DG852 Pro" };

        }
        /// <summary>
        /// Negative samples use MaxCode+1 so both extremes reach the ends of the signed range. With
        /// MaxCode 32767, v = vpp/2 gives 32767 and v = -vpp/2 gives -32768.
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
