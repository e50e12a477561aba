/*
 * Machine states: waiting, ready, busy, acquiring, evaluation and error, declared once for the
 * front and once for the back.
 */
namespace FennoTor.Halcon.Framework
{
    /// <summary>
    /// 主要的机器状态
    /// </summary>
    public enum SorterStatusType
    {
        FrontWaiting,
        FrontReady,
        FrontBusy,
        FrontAcquiring,
        FrontEvaluation,
        FrontError,
        BackWaiting,
        BackReady,
        BackBusy,
        BackAcquiring,
        BackEvaluation,
        BackError
    }
}
