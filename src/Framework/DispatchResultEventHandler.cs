namespace FennoTor.Halcon.Framework
{
    /// <summary>
    /// 分选流程结束后抛出的事件
    /// </summary>
    public delegate void DispatchResultEventHandler(SorterSender sender, object e);
    /// <summary>
    /// 系统状态发送变化抛出的事件
    /// </summary>
    /// <param name="s"></param>
    public delegate void SorterStateChangedEventHandler(SorterStatusType s);
    /// <summary>
    /// 触发信号抛出的事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="id">与触发源有一定对应关系的ID，比如APC触发线抛出的信号没有ID，则用线程ID表示</param>
    public delegate void GetTriggerEventHandler(SorterSender sender, int id);
}
