/*
 * Creates an RFID reader instance on construction and starts the current card string empty.
 */
using HFrfid;

namespace FennoTor.Halcon
{
    /// <summary>
    /// 射频卡工具类
    /// </summary>
    public class ICCardTool
    {
        private RfidReader _reader;
        private string _thisCard;
        bool bConnected = false; //记录射频卡是否连上
        /// <summary>
        /// 构造
        /// </summary>
        public ICCardTool()
        {
            _reader = new RfidReader();
            _thisCard = "";
        }
    }
}
