using System.Net;
using System.Net.Sockets;

namespace FennoTor.Halcon.Framework.Comm
{
    /// <summary>
    /// 定义网络传输的抽象层，实现此接口的类在Ethernet接口编号中最小。
    /// </summary>
    interface IIp
    {
        /// <summary>
        /// 网络连接的地址
        /// </summary>
        IPAddress Address { get; set; }

        /// <summary>
        /// 网络连接的客户端
        /// </summary>
        TcpClient Client { get; set; }

        /// <summary>
        /// 如果连接正常那么为真
        /// </summary>
        bool IsCommOpened { get; }

        /// <summary>
        /// 停用此网络连接
        /// </summary>
        bool EnableCommOpen { get; set; }

        /// <summary>
        /// 打开连接
        /// </summary>
        /// <returns></returns>
        bool OpenIp();

        /// <summary>
        /// 关闭连接
        /// </summary>
        /// <returns></returns>
        bool CloseIp();
    }
}
