/*
 * Moves one named communication configuration between the static CommConfig object and SQL Server
 * tables through Dapper. SQLToConfig reads the rows for a name and fills CommConfig's connection
 * parameters, special actions, ordered action list and receive and send message settings.
 * ConfigToSQL does the reverse after CommConfig.LoadConfig has read a file. Both use the same
 * encoding: parameter rows carry SequenceIndex -99 and a ParamName, SequenceIndex -1, -2, -3 and
 * -10 hold the open, close, callback and aperiodic actions, non-negative indices hold the action
 * list, and an empty Special value is stored as -1.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using FennoTor.Halcon.Model;
using System.Data;
using FennoTor.Halcon.Constant;
namespace FennoTor.Halcon
{
    /// <summary>
    /// 通讯配置工具
    /// </summary>
    public static class CommDataTool
    {
        /// <summary>
        /// 从sql中加载配置到CommConfig中
        /// </summary>
        /// <param name="CommName"></param>
        public static void SQLToConfig(string CommName)
        {
            // The connection is disposed when the block ends, and both queries below run on it.
            using (IDbConnection db = new SqlConnection(Config.Instance.ConnectionString))
            {
                // Rows are materialised into an array so they can be indexed. Their order comes
                // from the query, and the action list built below depends on that order.
                var ccs = db.Query<CcCommunications>(Sql.SQL_SELECT_COMM_BY_NAME, new { Name = CommName }).ToArray();
                // Only ActionSettings is cleared. Other CommConfig fields keep their previous
                // values unless a matching row overwrites them, so a name with no rows leaves the
                // earlier configuration in place.
                CommConfig.ActionSettings.Clear();
                // i is the next expected action-list position. It advances only when a row with
                // exactly that SequenceIndex is seen.
                int i = 0;
                for (int j = 0; j < ccs.Length; j++)
                {
                    // A non-empty ParamName marks a parameter row, and a null or empty one marks
                    // an action row. Names with no branch below are ignored, including the
                    // ReceiveMsgSetting and SendMsgSetting rows that ConfigToSQL writes.
                    if(!string.IsNullOrEmpty(ccs[j].ParamName))
                    {

                        // If several rows carry the same ParamName, the last one in query order
                        // wins.
                        if(ccs[j].ParamName=="CommName")
                        {
                            CommConfig.CommName = ccs[j].Value;
                        }
                        else if(ccs[j].ParamName=="CommType")
                        {
                            CommConfig.CommType = ccs[j].Value;
                        }
                        else if(ccs[j].ParamName=="LocIP")
                        {
                            CommConfig.LocIP = ccs[j].Value;
                        }
                        else if(ccs[j].ParamName=="LocPort")
                        {
                            CommConfig.LocPort = ccs[j].Value;
                        }
                        else if(ccs[j].ParamName=="RemIP")
                        {
                            CommConfig.RemIP = ccs[j].Value;
                        }
                        else if(ccs[j].ParamName=="RemPort")
                        {
                            CommConfig.RemPort = ccs[j].Value;
                        }
                    }
                    else
                    {
                        // -99 is the SequenceIndex ConfigToSQL gives to parameter rows, so an
                        // action row with that value is skipped.
                        if (ccs[j].SequenceIndex != -99)
                        {
                            // ActionIndex is an int and is turned back into a string here.
                            // ConfigToSQL stores -1 when the action string did not parse, so an
                            // unset action comes back as "-1" rather than null.
                            if(ccs[j].SequenceIndex==-1)
                            {
                                CommConfig.OpenCommAction = ccs[j].ActionIndex.ToString();
                            }
                            else if(ccs[j].SequenceIndex==-2)
                            {
                                CommConfig.CloseCommAction = ccs[j].ActionIndex.ToString();
                            }
                            else if(ccs[j].SequenceIndex==-3)
                            {
                                CommConfig.CallBackAction = ccs[j].ActionIndex.ToString();
                            }
                            else if(ccs[j].SequenceIndex==-10)
                            {
                                CommConfig.AperiodicAction = ccs[j].ActionIndex.ToString();
                            }

                            // The negative special indices never equal i, which starts at 0. With
                            // query order 0,1,2 three entries are added. With 0,2 only entry 0 is
                            // added, because i stays at 1. With 1,0 only entry 0 is added too,
                            // because 1 arrives while i is still 0.
                            if(ccs[j].SequenceIndex==i)
                            {
                                // Index takes the counter value, which equals the row's
                                // SequenceIndex because of the check above.
                                CommConfig.ActionSettings.Add(new ActionSetting()
                                {
                                    Index = i,
                                    ActionIndex = ccs[j].ActionIndex
                                }
                                );
                                i++;
                            }
                            
                           
                        }
                    }
                }

               // Message settings are looked up by the same name on the still-open connection.
               var cMsg = db.Query<CommMsgSetting>(Sql.SQL_SELECT_MSGSETTING_BY_NAME, new { Name = CommName }).ToArray();
               for(int i2 =0;i2<cMsg.Length;i2++)
               {
                    // Type 0 is the receive setting and Type 1 the send setting, matching what
                    // ConfigToSQL writes. Other types are ignored, and a later row of the same
                    // type replaces an earlier one.
                    if(cMsg[i2].Type==0)
                    {
                        // If no Type 0 row exists, ReceiveMsgSetting keeps whatever it held before
                        // this call.
                        CommConfig.ReceiveMsgSetting = new MsgSetting();
                        // Integer columns become strings because MsgSetting holds text.
                        // ConfigToSQL parses them back with int.Parse.
                        CommConfig.ReceiveMsgSetting.MessageLength = cMsg[i2].MessageLength.ToString();
                        CommConfig.ReceiveMsgSetting.Identification = cMsg[i2].Identification.ToString();
                        CommConfig.ReceiveMsgSetting.ReceivedValue = cMsg[i2].ReceivedValue.ToString();
                        CommConfig.ReceiveMsgSetting.SendingValue = cMsg[i2].SendingValue.ToString();
                        CommConfig.ReceiveMsgSetting.PhotoFinishValue = cMsg[i2].PhotoFinishedValue.ToString();
                        CommConfig.ReceiveMsgSetting.IDStartingPosition = cMsg[i2].IDStartingPosition.ToString();
                        CommConfig.ReceiveMsgSetting.IDLength = cMsg[i2].IDLength.ToString();
                        CommConfig.ReceiveMsgSetting.ColorPosition = cMsg[i2].ColorPosition.ToString();
                        CommConfig.ReceiveMsgSetting.ResultPosition = cMsg[i2].ResultPosition.ToString();

                        // -1 is the stored marker for an unset special value and maps back to an
                        // empty string. For example, 5 becomes "5" and -1 becomes "".
                        if (cMsg[i2].Special1 != -1)
                        {
                            CommConfig.ReceiveMsgSetting.Special1 = cMsg[i2].Special1.ToString();
                        }
                        else
                        {
                            CommConfig.ReceiveMsgSetting.Special1 = "";
                        }

                        if (cMsg[i2].Special2 != -1)
                        {
                            CommConfig.ReceiveMsgSetting.Special2 = cMsg[i2].Special2.ToString();
                        }
                        else
                        {
                            CommConfig.ReceiveMsgSetting.Special2 = "";
                        }
                        if (cMsg[i2].Special3 != -1)
                        {
                            CommConfig.ReceiveMsgSetting.Special3 = cMsg[i2].Special3.ToString();
                        }
                        else
                        {
                            CommConfig.ReceiveMsgSetting.Special3 = "";
                        }

                    }
                    else if(cMsg[i2].Type==1)
                    {
                        // Same conversion as the receive branch, written into a new
                        // SendMsgSetting.
                        CommConfig.SendMsgSetting = new MsgSetting();
                        CommConfig.SendMsgSetting.MessageLength = cMsg[i2].MessageLength.ToString();
                        CommConfig.SendMsgSetting.Identification = cMsg[i2].Identification.ToString();
                        CommConfig.SendMsgSetting.ReceivedValue = cMsg[i2].ReceivedValue.ToString();
                        CommConfig.SendMsgSetting.SendingValue = cMsg[i2].SendingValue.ToString();
                        CommConfig.SendMsgSetting.PhotoFinishValue = cMsg[i2].PhotoFinishedValue.ToString();
                        CommConfig.SendMsgSetting.IDStartingPosition = cMsg[i2].IDStartingPosition.ToString();
                        CommConfig.SendMsgSetting.IDLength = cMsg[i2].IDLength.ToString();
                        CommConfig.SendMsgSetting.ColorPosition = cMsg[i2].ColorPosition.ToString();
                        CommConfig.SendMsgSetting.ResultPosition = cMsg[i2].ResultPosition.ToString();

                        if (cMsg[i2].Special1 != -1)
                        {
                            CommConfig.SendMsgSetting.Special1 = cMsg[i2].Special1.ToString();
                        }
                        else
                        {
                            CommConfig.SendMsgSetting.Special1 = "";
                        }

                        if (cMsg[i2].Special2 != -1)
                        {
                            CommConfig.SendMsgSetting.Special2 = cMsg[i2].Special2.ToString();
                        }
                        else
                        {
                            CommConfig.SendMsgSetting.Special2 = "";
                        }
                        if (cMsg[i2].Special3 != -1)
                        {
                            CommConfig.SendMsgSetting.Special3 = cMsg[i2].Special3.ToString();
                        }
                        else
                        {
                            CommConfig.SendMsgSetting.Special3 = "";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 从指定路径加载配置文件后存入数据库中,仅在配置工具中使用
        /// </summary>
        /// <param name="configPath"></param>
        public static void ConfigToSQL(string configPath)
        {
            // If LoadConfig reports failure, nothing is read or written. Everything below reads
            // CommConfig as LoadConfig left it.
            if(CommConfig.LoadConfig(configPath))
            {
                string[] allCommNames = null;
                // This connection serves only the name list and is closed before any deletion or
                // insert.
                using (IDbConnection db = new SqlConnection(Config.Instance.ConnectionString))
                {
                    allCommNames = db.Query<string>(Sql.SQL_SELECT_ALL_COMMNAME).ToArray();
                }

                if (allCommNames != null)
                {
                    foreach (var commName in allCommNames)
                    {
                        // String == is an ordinal, case-sensitive comparison, so a name that
                        // differs only in case is treated as new and nothing is deleted.
                        if (commName == CommConfig.CommName)
                        {
                            using (IDbConnection db2 = new SqlConnection(Config.Instance.ConnectionString))
                            {
                                // Message settings are deleted before the communication rows for
                                // the same name, and the loop then stops after the first match.
                                // Removing the old copy makes the inserts below replace the
                                // configuration rather than duplicate it.
                                db2.Execute(Sql.SQL_DELETE_MSGSETTING_BY_NAME, new { Name = CommConfig.CommName });
                                db2.Execute(Sql.SQL_DELETE_COMM_BY_NAME, new { Name = CommConfig.CommName });
                            }
                            break;
                        }
                    }
                }
                // All inserts share this one connection and run as separate statements. A failure
                // part way leaves the deletion above already done and only some rows inserted.
                using (IDbConnection dbconnection = new SqlConnection(Config.Instance.ConnectionString))
                {
                    CommMsgSetting cMsg = new CommMsgSetting();
                    // int.Parse throws FormatException on non-numeric text and
                    // ArgumentNullException on null. Either ends the method before any insert.
                    cMsg.MessageLength = int.Parse(CommConfig.ReceiveMsgSetting.MessageLength);
                    cMsg.Identification = int.Parse(CommConfig.ReceiveMsgSetting.Identification);
                    cMsg.ReceivedValue = int.Parse(CommConfig.ReceiveMsgSetting.ReceivedValue);
                    cMsg.PhotoFinishedValue = int.Parse(CommConfig.ReceiveMsgSetting.PhotoFinishValue);
                    cMsg.SendingValue = int.Parse(CommConfig.ReceiveMsgSetting.SendingValue);
                    cMsg.IDLength = int.Parse(CommConfig.ReceiveMsgSetting.IDLength);
                    cMsg.IDStartingPosition = int.Parse(CommConfig.ReceiveMsgSetting.IDStartingPosition);
                    cMsg.ColorPosition = int.Parse(CommConfig.ReceiveMsgSetting.ColorPosition);
                    cMsg.ResultPosition = int.Parse(CommConfig.ReceiveMsgSetting.ResultPosition);

                    // A null or empty Special string is stored as -1, the marker SQLToConfig turns
                    // back into an empty string.
                    if (!string.IsNullOrEmpty(CommConfig.ReceiveMsgSetting.Special1))
                    {
                        cMsg.Special1 = int.Parse(CommConfig.ReceiveMsgSetting.Special1);
                    }
                    else
                    {
                        cMsg.Special1 = -1;
                    }
                    if (!string.IsNullOrEmpty(CommConfig.ReceiveMsgSetting.Special2))
                    {
                        cMsg.Special2 = int.Parse(CommConfig.ReceiveMsgSetting.Special2);
                    }
                    else
                    {
                        cMsg.Special2 = -1;
                    }
                    if (!string.IsNullOrEmpty(CommConfig.ReceiveMsgSetting.Special3))
                    {
                        cMsg.Special3 = int.Parse(CommConfig.ReceiveMsgSetting.Special3);
                    }
                    else
                    {
                        cMsg.Special3 = -1;
                    }
                    // Type 0 marks the receive setting. SQLToConfig relies on this value to tell
                    // the two settings apart.
                    cMsg.Type = 0;
                    dbconnection.Execute(Sql.SQL_INSERT_MSGSETTING, cMsg);
                    // The id of the row just inserted is read back with a separate query, and [0]
                    // throws if that query returns nothing. This id links the ReceiveMsgSetting
                    // parameter row to the message setting.
                    var msgItem = dbconnection.Query<CommMsgSetting>(Sql.SQL_SELECT_LAST_MSGSETTING).ToArray()[0];
                    int receiveMsgID = msgItem.Id;

                    CommMsgSetting cMsg2 = new CommMsgSetting();
                    cMsg2.MessageLength = int.Parse(CommConfig.SendMsgSetting.MessageLength);
                    cMsg2.Identification = int.Parse(CommConfig.SendMsgSetting.Identification);
                    cMsg2.ReceivedValue = int.Parse(CommConfig.SendMsgSetting.ReceivedValue);
                    cMsg2.PhotoFinishedValue = int.Parse(CommConfig.SendMsgSetting.PhotoFinishValue);
                    cMsg2.SendingValue = int.Parse(CommConfig.SendMsgSetting.SendingValue);
                    cMsg2.IDLength = int.Parse(CommConfig.SendMsgSetting.IDLength);
                    cMsg2.IDStartingPosition = int.Parse(CommConfig.SendMsgSetting.IDStartingPosition);
                    cMsg2.ColorPosition = int.Parse(CommConfig.SendMsgSetting.ColorPosition);
                    cMsg2.ResultPosition = int.Parse(CommConfig.SendMsgSetting.ResultPosition);

                    if (!string.IsNullOrEmpty(CommConfig.SendMsgSetting.Special1))
                    {
                        cMsg2.Special1 = int.Parse(CommConfig.SendMsgSetting.Special1);
                    }
                    else
                    {
                        cMsg2.Special1 = -1;
                    }
                    if (!string.IsNullOrEmpty(CommConfig.SendMsgSetting.Special2))
                    {
                        cMsg2.Special2 = int.Parse(CommConfig.SendMsgSetting.Special2);
                    }
                    else
                    {
                        cMsg2.Special2 = -1;
                    }
                    if (!string.IsNullOrEmpty(CommConfig.SendMsgSetting.Special3))
                    {
                        cMsg2.Special3 = int.Parse(CommConfig.SendMsgSetting.Special3);
                    }
                    else
                    {
                        cMsg2.Special3 = -1;
                    }
                    // Type 1 marks the send setting.
                    cMsg2.Type = 1;
                    dbconnection.Execute(Sql.SQL_INSERT_MSGSETTING, cMsg2);
                    // Read back the same way, giving the id for the SendMsgSetting parameter row.
                    var msgItem2 = dbconnection.Query<CommMsgSetting>(Sql.SQL_SELECT_LAST_MSGSETTING).ToArray()[0];
                    int sendMsgID = msgItem2.Id;

                    // Every parameter row uses SequenceIndex -99 and ActionIndex -1, so
                    // SQLToConfig treats it as a parameter and not an action. MsgSettingID is -1
                    // except on the two rows that point at message settings.
                    CcCommunications ccComm = new CcCommunications();
                    ccComm.Name = CommConfig.CommName;
                    ccComm.SequenceIndex = -99;
                    ccComm.ActionIndex = -1;
                    ccComm.ActionInTest = false;
                    ccComm.ParamName = "ReceiveMsgSetting";
                    ccComm.Value = "";
                    ccComm.MsgSettingID = receiveMsgID;
                    dbconnection.Execute(Sql.SQL_INSERT_COMM, ccComm);

                    ccComm = new CcCommunications();
                    ccComm.Name = CommConfig.CommName;
                    ccComm.SequenceIndex = -99;
                    ccComm.ActionIndex = -1;
                    ccComm.ActionInTest = false;
                    ccComm.ParamName = "SendMsgSetting";
                    ccComm.Value = "";
                    ccComm.MsgSettingID = sendMsgID;
                    dbconnection.Execute(Sql.SQL_INSERT_COMM, ccComm);

                    ccComm = new CcCommunications();
                    ccComm.Name = CommConfig.CommName;
                    ccComm.SequenceIndex = -99;
                    ccComm.ActionIndex = -1;
                    ccComm.ActionInTest = false;
                    ccComm.ParamName = "CommName";
                    // SQLToConfig restores CommName from this row's Value, separately from the
                    // Name column it uses for lookup.
                    ccComm.Value = CommConfig.CommName;
                    ccComm.MsgSettingID = -1;
                    dbconnection.Execute(Sql.SQL_INSERT_COMM, ccComm);

                    ccComm = new CcCommunications();
                    ccComm.Name = CommConfig.CommName;
                    ccComm.SequenceIndex = -99;
                    ccComm.ActionIndex = -1;
                    ccComm.ActionInTest = false;
                    ccComm.ParamName = "CommType";
                    ccComm.Value = CommConfig.CommType;
                    ccComm.MsgSettingID = -1;
                    dbconnection.Execute(Sql.SQL_INSERT_COMM, ccComm);

                    ccComm = new CcCommunications();
                    ccComm.Name = CommConfig.CommName;
                    ccComm.SequenceIndex = -99;
                    ccComm.ActionIndex = -1;
                    ccComm.ActionInTest = false;
                    ccComm.ParamName = "LocIP";
                    ccComm.Value = CommConfig.LocIP;
                    ccComm.MsgSettingID = -1;
                    dbconnection.Execute(Sql.SQL_INSERT_COMM, ccComm);

                    ccComm = new CcCommunications();
                    ccComm.Name = CommConfig.CommName;
                    ccComm.SequenceIndex = -99;
                    ccComm.ActionIndex = -1;
                    ccComm.ActionInTest = false;
                    ccComm.ParamName = "LocPort";
                    ccComm.Value = CommConfig.LocPort;
                    ccComm.MsgSettingID = -1;
                    dbconnection.Execute(Sql.SQL_INSERT_COMM, ccComm);

                    ccComm = new CcCommunications();
                    ccComm.Name = CommConfig.CommName;
                    ccComm.SequenceIndex = -99;
                    ccComm.ActionIndex = -1;
                    ccComm.ActionInTest = false;
                    ccComm.ParamName = "RemIP";
                    ccComm.Value = CommConfig.RemIP;
                    ccComm.MsgSettingID = -1;
                    dbconnection.Execute(Sql.SQL_INSERT_COMM, ccComm);

                    ccComm = new CcCommunications();
                    ccComm.Name = CommConfig.CommName;
                    ccComm.SequenceIndex = -99;
                    ccComm.ActionIndex = -1;
                    ccComm.ActionInTest = false;
                    ccComm.ParamName = "RemPort";
                    ccComm.Value = CommConfig.RemPort;
                    ccComm.MsgSettingID = -1;
                    dbconnection.Execute(Sql.SQL_INSERT_COMM, ccComm);

                    // Special action rows have a null ParamName, so SQLToConfig routes them to its
                    // action branch. SequenceIndex -1 holds the open action.
                    ccComm = new CcCommunications();
                    ccComm.Name = CommConfig.CommName;
                    ccComm.SequenceIndex = -1;
                    int action = -1;
                    // An action string that is null, empty or not an integer is stored as -1. For
                    // example, "3" is stored as 3 and "" as -1.
                    if(int.TryParse(CommConfig.OpenCommAction,out action))
                    {
                        ccComm.ActionIndex = action;
                    }
                    else
                    {
                        ccComm.ActionIndex = -1;
                    }
                    
                    ccComm.ActionInTest = false;
                    ccComm.ParamName = null;
                    ccComm.Value = null;
                    ccComm.MsgSettingID = -1;
                    dbconnection.Execute(Sql.SQL_INSERT_COMM, ccComm);

                    ccComm = new CcCommunications();
                    ccComm.Name = CommConfig.CommName;
                    // SequenceIndex -2 holds the close action.
                    ccComm.SequenceIndex = -2;
                    if (int.TryParse(CommConfig.CloseCommAction, out action))
                    {
                        ccComm.ActionIndex = action;
                    }
                    else
                    {
                        ccComm.ActionIndex = -1;
                    }
                    ccComm.ActionInTest = false;
                    ccComm.ParamName = null;
                    ccComm.Value = null;
                    ccComm.MsgSettingID = -1;
                    dbconnection.Execute(Sql.SQL_INSERT_COMM, ccComm);

                    ccComm = new CcCommunications();
                    ccComm.Name = CommConfig.CommName;
                    // SequenceIndex -3 holds the callback action.
                    ccComm.SequenceIndex = -3;
                    if (int.TryParse(CommConfig.CallBackAction, out action))
                    {
                        ccComm.ActionIndex = action;
                    }
                    else
                    {
                        ccComm.ActionIndex = -1;
                    }
                    ccComm.ActionInTest = false;
                    ccComm.ParamName = null;
                    ccComm.Value = null;
                    ccComm.MsgSettingID = -1;
                    dbconnection.Execute(Sql.SQL_INSERT_COMM, ccComm);

                    ccComm = new CcCommunications();
                    ccComm.Name = CommConfig.CommName;
                    // SequenceIndex -10 holds the aperiodic action.
                    ccComm.SequenceIndex = -10;
                    if (int.TryParse(CommConfig.AperiodicAction, out action))
                    {
                        ccComm.ActionIndex = action;
                    }
                    else
                    {
                        ccComm.ActionIndex = -1;
                    }
                    ccComm.ActionInTest = false;
                    ccComm.ParamName = null;
                    ccComm.Value = null;
                    ccComm.MsgSettingID = -1;
                    dbconnection.Execute(Sql.SQL_INSERT_COMM, ccComm);

                    // Each list entry keeps its Index as SequenceIndex. SQLToConfig rebuilds the
                    // list only while indices arrive as 0,1,2,… in query order, so non-contiguous
                    // Index values are not all restored.
                    foreach(var act in CommConfig.ActionSettings)
                    {
                        ccComm = new CcCommunications();
                        ccComm.Name = CommConfig.CommName;
                        ccComm.SequenceIndex = act.Index;
                        ccComm.ActionIndex = act.ActionIndex;
                        ccComm.ActionInTest = false;
                        ccComm.ParamName = null;
                        ccComm.Value = null;
                        ccComm.MsgSettingID = -1;
                        dbconnection.Execute(Sql.SQL_INSERT_COMM, ccComm);
                    }

                   
                }
            }
        }
        

    }
}
