using HalconDotNet;

namespace FennoTor.Halcon.Framework
{
    /// <summary>
    /// 给类库提供接口
    /// </summary>
    public interface IElement
    {
        /// <summary>
        /// 类库显示的名称
        /// </summary>
        string DisplayName { get; }
    }

    /// <summary>
    /// 定义相机接口
    /// </summary>
    public interface IFrameGrabber : IElement
    {
        /// <summary>
        /// 相机每次拉高拉低都可以触发一个事件
        /// </summary>
        bool IsCameraOn { get; }

        /// <summary>
        /// 使能相机接收源
        /// </summary>
        bool EnableGrab { get; set; }

        /// <summary>
        /// 表明相机是否正在接收下一行
        /// </summary>
        bool Grabing { get; set; }

        /// <summary>
        /// 打开相机
        /// </summary>
        /// <returns></returns>
        bool OpenCamera();

        /// <summary>
        /// 关闭相机
        /// </summary>
        /// <returns></returns>
        bool CloseCamera();

        /// <summary>
        /// 采集图片。扫描式采集，采集图片要设置好行高。
        /// </summary>
        /// <returns>返回采集到的图片</returns>
        HObject GrabImage();
    }

    /// <summary>
    /// 算法模块接口
    /// </summary>
    public interface IProcessModule : IElement
    {
        /// <summary>
        /// 处理完毕后返回一个处理时间
        /// </summary>
        double ProcessTime { get; }

        /// <summary>
        /// 处理输入图像
        /// </summary>
        /// <param name="inputImage">输入图像</param>
        /// <param name="outputImage">输出图像</param>
        /// <param name="cell">产品</param>
        void Process(HObject inputImage, out HObject outputImage, Cell cell);
    }
}
