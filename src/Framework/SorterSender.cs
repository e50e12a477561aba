namespace FennoTor.Halcon.Framework
{
    /// <summary>
    /// 事件发送者
    /// </summary>
    public enum SorterSender
    {
        /// <summary>
        /// Tells the handler whether the front or the back station raised the event.
        /// </summary>
        Front,
        Back
    }
}
