/*
 * Initializes the core, communication and camera managers through their singleton instances, in
 * that order, when Init is called.
 */
using FennoTor.Halcon.Model;

namespace FennoTor.Halcon
{
    /// <summary>
    /// 负责初始化
    /// </summary>
    public static class AoiStartup
    {
        /// <summary>
        /// 初始化服务器
        /// </summary>
        public static void Init()
        {
            CoreManager.Instance.Init();
            CommManager.Instance.Initialize();
            CameraManager.Instance.Initialize();
        }
    }
}
