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
        ParamDynamic = 1,

        Independent = 2,//独立配置项
        Normal = 3,//常规配置项
        Special = 4,//特殊配置项
        Default = 5,//默认配置项
        Extend = 6,//扩展配置项
        Continuity = 7//连续配置项
    }
}
