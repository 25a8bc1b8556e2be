namespace BrileLix.WaveServiceBase.Enums
{
    /// <summary>
    /// Marks whether a parameter comes from the shared base set or is added dynamically.
    /// </summary>
    public enum ParamOptionTypeEm
    {
        /// <summary>
        /// 参数基础配置项
        /// </summary>
        ParamBase = 0,

        /// <summary>
        /// 参数动态配置项
        /// </summary>
        ParamDynamic = 1
    }
}
