/*
 * Stores SQL text for communication settings, each filtered by a @Name parameter the caller must
 * bind. A communication is a set of CcCommunications rows that share one Name. Rows whose
 * ParamName is ReceiveMsgSetting or SendMsgSetting point through MsgSettingID to a CommMsgSetting
 * row. Delete the message settings before the communication rows, because the settings are found
 * only by joining through those rows.
 */
using System;


namespace FennoTor.Halcon.Constant
{
    public static class Sql
    {
        #region CommunicationService

        /// <summary>
        /// 通过名字查询通信参数和消息体
        /// </summary>
        public static string SQL_SELECT_COMM_ALL_BY_NAME = @"SELECT
	t1.Id,
	t1.Name,
	t1.SequenceIndex,
	t1.ActionIndex,
	t1.ParamName,
	t1.[Value],
	t1.Remark,
	t2.Id AS MesId,
	t2.MessageLength,
	t2.Identification,
	t2.ReceivedValue,
	t2.SendingValue,
	t2.IDLength,
	t2.IDStartingPosition,
	t2.ColorPosition,
	t2.ResultPosition,
	t2.Special1,
	t2.Special2,
	t2.Special3,
	t2.Type 
FROM
	CcCommunications t1
	LEFT JOIN CommMsgSetting t2 ON t1.MsgSettingID = t2.Id 
WHERE
	Name = @Name 
ORDER BY
	t1.SequenceIndex";

        /// <summary>
        /// 通过名字查询通信参数
        /// </summary>
        public static string SQL_SELECT_COMM_BY_NAME = @"SELECT
	* 
FROM
	CcCommunications t 
WHERE
	t.Name = @Name";

        /// <summary>
        /// 通过名字查询消息体
        /// </summary>
        public static string SQL_SELECT_MSGSETTING_BY_NAME = @"SELECT
	t2.* 
FROM
	CcCommunications t1
	JOIN CommMsgSetting t2 ON t1.MsgSettingID = t2.Id 
WHERE
	t1.Name = @Name 
	AND (t1.ParamName = 'ReceiveMsgSetting' 
	OR t1.ParamName = 'SendMsgSetting')";

        /// <summary>
        /// 查询所有通信名
        /// </summary>
        public static string SQL_SELECT_ALL_COMMNAME = @"SELECT DISTINCT
	( t.Name ) 
FROM
	CcCommunications t";

        /// <summary>
        /// 删除消息体
        /// </summary>
        public static string SQL_DELETE_MSGSETTING_BY_NAME = @"DELETE t2 
FROM
	CcCommunications t1
	JOIN CommMsgSetting t2 ON t1.MsgSettingID = t2.Id 
WHERE
	t1.Name = @Name 
	AND (t1.ParamName = 'ReceiveMsgSetting' 
	OR t1.ParamName = 'SendMsgSetting')";

        /// <summary>
        /// 删除通信
        /// </summary>
        public static string SQL_DELETE_COMM_BY_NAME = @"DELETE 
FROM
	CcCommunications
WHERE
	Name = @Name";

        /// <summary>
        /// Binds 13 parameters, one per column. PhotoFinishedValue is written here but is not read
        /// by the joined select above.
        /// </summary>
        public static string SQL_INSERT_MSGSETTING = @"INSERT INTO CommMsgSetting(MessageLength,Identification,ReceivedValue,PhotoFinishedValue,SendingValue,IDLength,IDStartingPosition,ColorPosition,ResultPosition,Special1,Special2,Special3,Type) VALUES(@MessageLength,@Identification,@ReceivedValue,@PhotoFinishedValue,@SendingValue,@IDLength,@IDStartingPosition,@ColorPosition,@ResultPosition,@Special1,@Special2,@Special3,@Type)";

        /// <summary>
        /// Returns the row with the highest Id. That is the row just inserted only if no other
        /// insert happened in between.
        /// </summary>
        public static string SQL_SELECT_LAST_MSGSETTING = @"SELECT TOP 1 * FROM CommMsgSetting order by Id desc";

        /// <summary>
        /// MsgSettingID must hold a CommMsgSetting Id, such as the one read back by the query
        /// above, so the joins can find the setting.
        /// </summary>
        public static string SQL_INSERT_COMM = @"INSERT INTO CcCommunications(Name,SequenceIndex,ActionIndex,ActionInTest,ParamName,Value,MsgSettingID) VALUES(@Name,@SequenceIndex,@ActionIndex,@ActionInTest,@ParamName,@Value,@MsgSettingID)";
        #endregion
    }

}
