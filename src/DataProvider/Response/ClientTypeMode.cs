namespace DataProvider.Response
{
    /// <summary>
    /// 应用客户端类别模式
    /// </summary>
    public enum ClientTypeMode
    {
        /// <summary>
        /// 前端客户端(正常客户端)
        /// </summary>
        Normal = 1,
        /// <summary>
        /// RD客户端
        /// </summary>
        RD = 2
    }
}
