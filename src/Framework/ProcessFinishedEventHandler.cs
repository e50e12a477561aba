namespace FennoTor.Halcon.Framework
{
    /// <summary>
    /// 随机分检流程结束后抛出的事件
    /// </summary>
    /// <param name="e">cell对象，可以提取检测结果</param>
    public delegate void ProcessFinishedEventHandler(Cell e, System.Threading.AutoResetEvent[] autoEvents, int autoEventsIndex);
}
