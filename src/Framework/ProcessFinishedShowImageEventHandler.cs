using System.Collections.Generic;

namespace FennoTor.Halcon.Framework
{
    /// <summary>
    /// 随机分检流程结束后抛出的事件
    /// </summary>
    /// <param name="cell">cell对象，可以提取检测结果</param>
    public delegate void ProcessFinishedShowImageEventHandler(HalconDotNet.HObject Image, List<int> ngCounts, Cell cell, System.Threading.AutoResetEvent[] resetEvent, int index);
}
