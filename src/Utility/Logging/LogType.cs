/*
 * Log severity levels, declared in order from Debug up to Fatal.
 */
namespace FennoTor.Halcon.Utility.Logging
{
    /// <summary>
    /// 定义日志等级分类
    /// </summary>
    public enum LogType
    {
        Debug,
        Info,
        Warning,
        Error,
        Fatal
    }
}
