namespace FennoTor.Halcon.Framework.Comm
{
    /// <summary>
    /// 定义功能板，可插件式工作，为从属通讯方式。
    /// </summary>
	//Slave
    interface ISlave
    {
		//是否开始监听
        bool IsOnListening { get; set; }
		//监听函数
        void Listen();
		//停止监听函数
		void StopListen();
    }
}
