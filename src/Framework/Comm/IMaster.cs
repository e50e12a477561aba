namespace FennoTor.Halcon.Framework.Comm
{
    /// <summary>
    /// 定义功能板，可插件式工作，用于通讯的主动类初始化提供接口。
    /// </summary>
    interface IMaster
    {
        /// <summary>
        /// IsOnPolling reports whether Polling is active.
        /// </summary>
        bool IsOnPolling { get; }
        void Polling();
        void StopPolling();
    }
}
