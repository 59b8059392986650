namespace CommonService
{
    /// <summary>
    /// 沟通接口类型
    /// </summary>
    public enum PubGoutongInterfaceType
    {
        /// <summary>
        /// 中台
        /// </summary>
        POS_PLATFORM = 1,
        /// <summary>
        /// POS基础服务
        /// </summary>
        POS_SERVICE = 2
    }
}
