/*
 * Stores each inspected Cell in a SQL Server Cells table through Dapper, records per-hour downtime
 * in an UpTime table, copies a short result row to a control-center database, and keeps back-side
 * quality proportions in memory. Initialize hooks OnProcessFinishedAddCell to the core's
 * front-process-finished event. For each cell that handler runs UpdateUpTime, then
 * InsertCellToDataSet, whose returned identity goes into cell.Id, then CcsDbSave, which uses that
 * Id to decide whether to forward, and it ends by signalling the caller's AutoResetEvent. The
 * statistics list and both totals are static state shared by ClearCellStatCount and
 * OnBackProcessFinished under _cellStatListlock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using Microsoft.ApplicationBlocks.Data;
using FennoTor.Halcon.Framework;
using FennoTor.Halcon.Utility.Logging;
using FennoTor.Halcon.Model;

namespace FennoTor.Halcon.Ado.Net
{
    /// <summary>
    /// Aoi算法的SQL语句
    /// </summary>
    public static class SqlAoi
    {
        public static SqlDataAdapter DbAda;
        public static SqlConnection SqlCon;

        //统计结果
        static List<Stats.CellStatUnit> _cellStatList = new List<Stats.CellStatUnit>();
        static double _total = 0;
        /// <summary>
        /// _totalBack counts back-side cells with a nonzero BackQuality and is the denominator for
        /// every Proportion in _cellStatList.
        /// </summary>
        static double _totalBack = 0;
        //线程锁
        static object _cellStatListlock = new object();

        public static void AddCellStatCount(Cell cell)
        {
        }

        /// <summary>
        /// 数据库统计清空函数
        /// </summary>
        public static void ClearCellStatCount()
        {
            // Resets counts in place instead of removing entries, so each entry keeps the index
            // match with Config.Instance.StatDatabaseQualityKeyList that OnBackProcessFinished
            // relies on.
            lock (_cellStatListlock)
            {
                foreach (var item in _cellStatList)
                {
                    item.Count = 0;
                    item.Proportion = 0;
                }
                _total = 0;
                _totalBack = 0;
            }
        }

        /// <summary>
        /// Initialize
        /// </summary>
        public static void Initialize()
        {
            // Subscribes with +=, so each extra call adds another subscription and the insert
            // would run once more per cell; call it once at startup.
            CoreManager.Instance.OnFrontProcessFinished += OnProcessFinishedAddCell;
        }
        /// <summary>
        /// 创建数据库
        /// </summary>
        /// <returns></returns>
        public static void CreateDB()
        {
            // Runs a plain create database statement on the configured connection; SQL Server
            // raises an error if the database already exists, and nothing here catches it.
            string sql = "create database GardatraCellsDB";
            SqlHelper.ExecuteNonQuery(Config.Instance.ConnectionString, CommandType.Text, sql);
        }
        /// <summary>
        /// 向数据库中写入数据时会调用此函数，程序会检查当前数据库中是否存在表dbo.Cells，如果没有的话就会直接创建。
        /// </summary>
        /// <param name="time"></param>
        public static void CreateCellsTable(DateTime time)
        {
            // The yyyyMMdd suffix gives one table name per calendar day, built only from the
            // digits of the date.
            string tableName = "dbo.Cells" + time.ToString("yyyyMMdd");
            // Returns early when the day's table already exists, so repeated calls create it at
            // most once.
            if (CheckExist(tableName)) return;
            string tableAttr = " ";
            tableAttr += " Id int identity(1,1) PRIMARY KEY,";
            tableAttr += " CellId int,";
            tableAttr += " ColorClass tinyint,";
            tableAttr += " Quality tinyint,";
            tableAttr += " BackQuality tinyint,";
            tableAttr += " Width int,";
            tableAttr += " Height int,";
            tableAttr += " Phi real,";
            tableAttr += " Warpage real,";
            tableAttr += " DateTime datetime,";
            tableAttr += " Remark nvarchar,";
            tableAttr += " ColorValue1 real,";
            tableAttr += " ColorValue2 real,";
            tableAttr += " ColorValue3 real,";
            tableAttr += " FingerInterruptionMaxLength real,";
            tableAttr += " FingerInterruptionNum tinyint,";
            tableAttr += " FingerFatWidth real,";
            tableAttr += " FingerOffset real,";
            tableAttr += " BrokenChamfer tinyint,";
            tableAttr += " ChippingArea real,";
            tableAttr += " StainArea real,";
            tableAttr += " WhiteArea real,";
            tableAttr += " ColorBlockArea real,";
            tableAttr += " LatticeArea real,";
            tableAttr += " ColorNG  bit,";
            tableAttr += " CANG  bit,";
            tableAttr += " PrintNG  bit,";
            tableAttr += " StainNG  bit,";
            tableAttr += " SurfaceNG  bit,";
            tableAttr += " ChamferNG bit,";
            tableAttr += " ChippingNG bit,";
            // The last column has no trailing comma because the list is closed with a parenthesis
            // in the statement built below.
            tableAttr += " BackgroundNG bit";

            string sql = "create table ";
            // tableName is concatenated rather than parameterised because SQL Server does not
            // accept a parameter as the table name in create table.
            sql += tableName + " (" + tableAttr + ")";
            SqlHelper.ExecuteNonQuery(Config.Instance.ConnectionString, CommandType.Text, sql);
        }

        /// <summary>
        /// 删除Cells表格
        /// </summary>
        public static void DropCellsTable()
        {
            
        }

        /// <summary>
        ///检查dbo.Cells表格是否存在 
        /// </summary>
        /// <returns></returns>
        public static bool CheckExist(string tableName)
        {
            // object_id with type 'u' returns a value only for a user table of that name, so the
            // batch yields exactly one row of 1 or 0; a null tableName is sent as DBNull,
            // object_id then gives NULL, and the result is 0.
            using (SqlDataReader readSqlReader = SqlHelper.ExecuteReader(Config.Instance.ConnectionString, CommandType.Text, " if object_id( @tableName,'u') is not null select 1 else select 0", new SqlParameter("@tableName", (object)tableName ?? DBNull.Value)))
            {
                if (readSqlReader.Read())
                {
                    return readSqlReader[0].ToString() == "1";
                }
            }
            // Reached only when the reader returns no row.
            return false;
        }

        /// <summary>
        /// Returns a select-all adapter over dbo.Cells with its own connection string; the caller
        /// fills and disposes it.
        /// </summary>
        public static SqlDataAdapter GetAdapter(DateTime time)
        {
            string tableName = "dbo.Cells";
            return new SqlDataAdapter("Select * From " + tableName, Config.Instance.ConnectionString);
        }

        /// <summary>
        /// Leaves dataSet unchanged when dbo.Cells is missing; otherwise loads every row into a
        /// table named "dbo.Cells" inside it.
        /// </summary>
        public static void FillDataSet(DataSet dataSet, SqlDataAdapter ada, DateTime time)
        {
            string tableName = "dbo.Cells";
            if (!CheckExist(tableName))
            {
                return;
            }
            SqlHelper.FillDataset(Config.Instance.ConnectionString, CommandType.Text, " select * from " + tableName, dataSet, new string[] { tableName });
        }
        /// <summary>
        /// OnProcessFinished添加cell到DataSet
        /// </summary>
        public static void OnProcessFinishedAddCell(Cell e, System.Threading.AutoResetEvent[] resetEvent, int index)
        {
            // Times the whole handler, including the uptime update, for the debug log below.
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            // Must run before the insert. It measures downtime from the newest existing row, which
            // is still the previous cell; after the insert the newest row would be this cell and
            // the gap would be near zero.
            UpdateUpTime();
            // Receives -1 on a failed insert, which makes CcsDbSave return without forwarding.
            e.Id = InsertCellToDataSet(e);
            CcsDbSave(e);
            // Signalled after the insert so a waiting thread sees cell.Id set; CcsDbSave's remote
            // write runs on its own thread and is not waited for.
            resetEvent[index].Set();
            Log.Debug("DataBase Insert Elemetn End. Time = "+ sw.Elapsed.TotalMilliseconds);
            sw.Stop();
        }
        /// <summary>
        /// 背面检测结束后更新统计结果
        /// </summary>
        public static void OnBackProcessFinished(Cell cell, System.Threading.AutoResetEvent[] resetEvent, int index)
        {
            // Only nonzero back qualities are counted. Each key in StatDatabaseQualityKeyList is
            // matched against the negated BackQuality, so key 3 counts a BackQuality of -3. The
            // list must hold at least as many entries as the key list.
            if (_cellStatList.Count == 0) return;
            if (cell.BackQuality == 0) return;
            int n = Config.Instance.StatDatabaseQualityKeyList.Length;
            lock (_cellStatListlock)
            {
                // Every counted cell raises the denominator, and all proportions are recomputed,
                // not only the matched one. Example: after 4 counted cells of which one matched
                // entry i, its Proportion is 1 / 4 = 0.25; a fifth, unmatched cell lowers it to
                // 0.2.
                _totalBack += 1;
                for (int i = 0; i < n; i++)
                {
                    if (cell.BackQuality == -Config.Instance.StatDatabaseQualityKeyList[i])
                    {
                        _cellStatList[i].Count += 1;
                    }
                    _cellStatList[i].Proportion = _cellStatList[i].Count / _totalBack;
                }
            }
        }
        /// <summary>
        /// 将单元对象数据插入数据库内
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public static int InsertCellToDataSet(Cell cell)
        {
            int id;
            try
            {
                using (IDbConnection conn = new SqlConnection(Config.Instance.ConnectionString))
                {
                    // Parameters bind by name to Cell properties; the POSITION and SqlPositions
                    // columns both receive the @SqlPositions string.
                    string sql = @"INSERT INTO dbo.Cells (
CellId,
ColorClass,
Quality,
BackQuality,
Width,
Height,
Phi,
Warpage,
DateTime,
Remark,
ColorValue1,
ColorValue2,
ColorValue3,
FingerInterruptionMaxLength,
FingerInterruptionNum,
FingerFatWidth,
FingerOffset,
BrokenChamfer,
ChippingArea,
StainArea,
WhiteArea,
ColorBlockArea,
LatticeArea,
ColorNG,
CANG,
PrintNG,
StainNG,
SurfaceNG,
ChamferNG,
ChippingNG,
BackgroundNG,
FingerWidthNG,
FingerWidthMaxLength,
BatchNum,
POSITION,
NGType,
SqlPositions,
Print2NG,
Surfaces1num,
Surfaces2Area,
Surfaces2num,
Surfaces3Area,
Surfaces3num,
Surfaces4Area,
Surfaces4num,
Surfaces5Area,
Surfaces5num,
Surfaces6Area,
Surfaces6num,
Surfaces7Area,
Surfaces7num,
Surfaces8Area,
Surfaces8num,
Surfaces9Area,
Surfaces9num,
Surfaces10Area,
Surfaces10num,
XiancuNum,
XiancuHeight,
Rang,
MeanH,
MeanL,
Deviation,
Distance1,
Distance2,
Distance3,
Distance4,
ChippingNum,
Smean,
Vmean,
Srang,
Vrang,
S_V,
EdgeNG,
SurfaceDetection1NG,
SurfaceDetection2NG,
SurfaceDetection3NG,
SurfaceDetection4NG,
SurfaceDetection5NG,
SurfaceDetection6NG,
SurfaceDetection7NG,
SurfaceDetection8NG,
SurfaceDetection9NG,
SurfaceDetection10NG,
hv_Area_Value,
hv_Radius_Value,
hv_Circularity_Value,
hv_Ratio_Value,
hv_C3_Distance,
BoatId,
TubeID,
ThickValue,
RoiNG,
CraftID,
NumberOfUse,
WarmArea,
PanCakeNG
)
VALUES
	(
@CellId,
@ColorClass,
@Quality,
@BackQuality,
@Width,
@Height,
@Phi,
@Warpage,
@DateTime,
@Remark,
@ColorValue1,
@ColorValue2,
@ColorValue3,
@FingerInterruptionMaxLength,
@FingerInterruptionNum,
@FingerFatWidth,
@FingerOffset,
@BrokenChamfer,
@ChippingArea,
@StainArea,
@WhiteArea,
@ColorBlockArea,
@LatticeArea,
@ColorNG,
@CANG,
@PrintNG,
@StainNG,
@SurfaceNG,
@ChamferNG,
@ChippingNG,
@BackgroundNG,
@FingerWidthNG,
@FingerWidthMaxLength,
@BatchNum,
@SqlPositions,
@NGType,
@SqlPositions,
@Print2NG,
@Surfaces1num,
@Surfaces2Area,
@Surfaces2num,
@Surfaces3Area,
@Surfaces3num,
@Surfaces4Area,
@Surfaces4num,
@Surfaces5Area,
@Surfaces5num, 
@Surfaces6Area,
@Surfaces6num,
@Surfaces7Area,
@Surfaces7num,
@Surfaces8Area,
@Surfaces8num,
@Surfaces9Area,
@Surfaces9num,
@Surfaces10Area,
@Surfaces10num,
@XiancuNum,
@XiancuHeight,
@Rang,
@MeanH,
@MeanL,
@Deviation,
@Distance1,
@Distance2,
@Distance3,
@Distance4,
@ChippingNum,
@Smean,
@Vmean,
@Srang,
@Vrang,
@S_V,
@EdgeNG,
@SurfaceDetection1NG,
@SurfaceDetection2NG,
@SurfaceDetection3NG,
@SurfaceDetection4NG,
@SurfaceDetection5NG,
@SurfaceDetection6NG,
@SurfaceDetection7NG,
@SurfaceDetection8NG,
@SurfaceDetection9NG,
@SurfaceDetection10NG,
@hv_Area_Value,
@hv_Radius_Value,
@hv_Circularity_Value,
@hv_Ratio_Value,
@hv_C3_Distance,
@BoatId,
@TubeID,
@ThickValue,
@RoiNG,
@CraftID,
@NumberOfUse,
@WarmArea,
@PanCakeNG
	);";
                    // SCOPE_IDENTITY in the same batch returns the Id created by this insert in
                    // this scope, not one from an insert on another connection.
                    sql += "SELECT CAST(SCOPE_IDENTITY() as int)";
                    // Each position from 1 to 9 is appended as two-digit text plus a comma, and
                    // other values are skipped. Example: Positions [1, 12, 3] appends "01,03,".
                    for (int i = 0; i < cell.Positions.Count; i++)
                    {
                        switch (cell.Positions[i])
                        {
                            case 1:
                                cell.SqlPositions += "0" + cell.Positions[i] + ",";
                                break;
                            case 2:
                                cell.SqlPositions += "0" + cell.Positions[i] + ",";
                                break;
                            case 3:
                                cell.SqlPositions += "0" + cell.Positions[i] + ",";
                                break;
                            case 4:
                                cell.SqlPositions += "0" + cell.Positions[i] + ",";
                                break;
                            case 5:
                                cell.SqlPositions += "0" + cell.Positions[i] + ",";
                                break;
                            case 6:
                                cell.SqlPositions += "0" + cell.Positions[i] + ",";
                                break;
                            case 7:
                                cell.SqlPositions += "0" + cell.Positions[i] + ",";
                                break;
                            case 8:
                                cell.SqlPositions += "0" + cell.Positions[i] + ",";
                                break;
                            case 9:
                                cell.SqlPositions += "0" + cell.Positions[i] + ",";
                                break;
                        }
                    }
                    // Null means nothing was appended to a null value, and it becomes empty text;
                    // otherwise one trailing comma is cut, turning "01,03," into "01,03".
                    if (cell.SqlPositions == null)
                    {
                        cell.SqlPositions = "";
                    }
                    else
                    {
                        if (cell.SqlPositions.Substring(cell.SqlPositions.Length - 1, 1) == ",")
                        {
                            cell.SqlPositions = cell.SqlPositions.Substring(0, cell.SqlPositions.Length - 1);
                        }
                    }
                    // Stamped just before the query so the parameter object carries them; this
                    // DateTime is also what the next UpdateUpTime call reads and what CcsDbSave
                    // forwards.
                    cell.DateTime = DateTime.Now;
                    cell.BatchNum = Config.Instance.BatchNum;
                    // The batch returns one row holding the new identity, which is taken as the
                    // result.
                    id = conn.Query<int>(sql, cell).AsList()[0];
                }
            }
            catch (Exception e)
            {
                // Any failure, from connecting to a column mismatch, yields -1 instead of
                // throwing.
                id = -1;
                Log.Debug("insert into sql is error");
            }
            return id;
        }
        /// <summary>
        /// 更新UpTime=》出错的那几分钟会被计算到上个小时里
        /// </summary>
        public static void UpdateUpTime()
        {
            // For the COB form type no downtime is recorded.
            if (Config.Instance.FormType== (int)FormType.COB) return;
            try
            {
                using (IDbConnection conn = new SqlConnection(Config.Instance.ConnectionString))
                {
                    // Because this runs before the current insert, the highest Id is the previous
                    // cell, whose DateTime marks when the last row was stamped.
                    string sql = "SELECT TOP 1 * FROM Cells order by Id desc";
                    var cells = conn.Query<Cell>(sql).AsList();
                    if (cells.Count > 0)
                    {
                        string deletesql = "DELETE FROM UpTime where Hour = @hour";
                        string insertsql = "INSERT INTO UpTime (Hour,HourDownTime)VALUES(@Hour,@HourDownTime)";
                        DateTime now = DateTime.Now;
                        DateTime dt = cells[0].DateTime;
                        // Gaps of five minutes or less count as running time, and nothing is
                        // written. A longer gap from dt to now is booked as downtime and split
                        // across clock hours.
                        if ((now-dt).TotalMinutes>5)
                        {
                            string selectsql = "SELECT * FROM UpTime where Hour = @hour";
                            // Hours are keyed by the time truncated to the hour, the same value
                            // hourStart takes below.
                            var uptimes = conn.Query<UpTime>(selectsql, new { hour = dt.ToString("yyyy-MM-dd HH:00:00")}).AsList();
                            int storedDownMinutes = 0;
                            if (uptimes.Count > 0)
                            {
                                storedDownMinutes = uptimes[0].HourDownTime;
                                // Deletes the stored row for dt's hour so it can be inserted again
                                // with its old minutes plus the new ones.
                                conn.Execute(deletesql, new { hour = dt.ToString("yyyy-MM-dd HH:00:00") });
                            }
                            DateTime hourStart = new DateTime(dt.Year,dt.Month,dt.Day,dt.Hour,00,00);
                            DateTime nowHourStart = new DateTime(now.Year, now.Month, now.Day, now.Hour, 00, 00);
                            // Example: dt 10:50, now 13:20, nothing stored. The first row gets
                            // 10:00 with 10 minutes, the loop writes 11:00 and 12:00 with 60 each,
                            // and the last row gets 13:00 with 20, a total of 150 minutes. Minutes
                            // are truncated, so 9.8 becomes 9.
                            if (hourStart!=nowHourStart)
                            {
                                UpTime u = new UpTime();
                                u.Hour = hourStart;
                                hourStart = hourStart.AddHours(1);
                                TimeSpan r = hourStart - dt;
                                // Only the first hour carries minutes already stored; storedDownMinutes is
                                // reset so later hours start from zero.
                                u.HourDownTime = storedDownMinutes + (int)r.TotalMinutes;
                                storedDownMinutes = 0;
                                conn.Execute(insertsql, u);

                                // loopHourStart stays one hour behind hourStart, so each hour
                                // written in the loop spans exactly 60 minutes.
                                DateTime loopHourStart = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 00, 00).AddHours(1);
                                while (hourStart<nowHourStart)
                                {
                                    UpTime fullHour = new UpTime();
                                    fullHour.Hour = hourStart;
                                    hourStart = hourStart.AddHours(1);
                                    TimeSpan fullHourSpan = hourStart - loopHourStart;
                                    loopHourStart = loopHourStart.AddHours(1);
                                    fullHour.HourDownTime = storedDownMinutes + (int)fullHourSpan.TotalMinutes;
                                    storedDownMinutes = 0;
                                    conn.Execute(insertsql, fullHour);
                                }
                                UpTime lastHour = new UpTime();
                                lastHour.Hour = hourStart;
                                // Minutes from the start of the current hour to now.
                                TimeSpan lastHourSpan = now - hourStart;
                                lastHour.HourDownTime = storedDownMinutes + (int)lastHourSpan.TotalMinutes;
                                storedDownMinutes = 0;
                                conn.Execute(insertsql, lastHour);
                            }
                            else
                            {
                                UpTime u = new UpTime();
                                u.Hour = hourStart;
                                // Same hour: the whole gap goes into one row.
                                TimeSpan r = now - dt;
                                u.HourDownTime = storedDownMinutes + (int)r.TotalMinutes;
                                storedDownMinutes = 0;
                                conn.Execute(insertsql, u);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the cell insert that follows still runs.
                Log.Error("Update UpTime is error");
            }
        }

        /// <summary>
        /// cog数据库保存，控制中心
        /// </summary>
        /// <param name="cell"></param>
        public static void CcsDbSave(Cell cell)
        {
            #region 检查必须条件
            //未写入Cell数据库失败也不检查
            if (cell.Id < 1)
            {
                // An Id below 1 means the local insert failed or has not happened, so nothing is
                // forwarded.
                return;
            }
            if (!Config.Instance.UseContorlCenter)
            {
                return;
            }
            if (Config.Instance.IntLineNumber == 0 ||
            Config.Instance.IntLineNumber > 999)
            {
                return;
            }
            #endregion

            // Runs on a new thread so the caller returns, and signals its event, without waiting
            // on the control-center server.
            new System.Threading.Thread(() =>
            {
                try
                {
                    // The control-center IP is formatted into the {0} placeholder of CcsDbString.
                    using (IDbConnection conn = new SqlConnection(string.Format(Config.Instance.CcsDbString, Config.Instance.ContorlCenterIp)))
                    {
                        string sql = string.Format(@"INSERT INTO [dbo].[Cell{0}]([AlgorithmNameEn], [DefectNameEn], [NameCn], [DateTime], [CellId], [Quality]) VALUES (@AlgorithmNameEn, @DefectNameEn, @NameCn, @DateTime, @CellId, @Quality)", Config.Instance.IntLineNumber.ToString().PadLeft(3, '0'));
                        CcsCell ccsCell = new CcsCell();
                        ccsCell.AlgorithmNameEn = cell.AlgorithmNameEn == null ? "" : cell.AlgorithmNameEn;
                        // Null names are sent as empty text; the defect name comes from
                        // cell.Remark, and NameCn is always empty.
                        ccsCell.DefectNameEn = cell.Remark == null ? "" : cell.Remark;
                        ccsCell.NameCn = "";
                        ccsCell.DateTime = cell.DateTime;
                        ccsCell.CellId = cell.CellId;
                        ccsCell.Quality = cell.Quality;
                        conn.Execute(sql, ccsCell);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Failed in CcsDbSave:" + cell.CellId);
                    // On any failure the control center is switched off and the setting saved, so
                    // later calls return at the UseContorlCenter check until it is turned back on.
                    if (Config.Instance.UseContorlCenter)
                    {
                        Config.Instance.UseContorlCenter = false;
                        Config.Instance.SaveConfig();
                        Log.Error("Set UseContorlCenter false");
                    }
                }
            }).Start();
        }

        /// <summary>
        /// 回写图片路径到数据库中
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="path"></param>
        public static void UpdateImagePath(Cell cell, string path)
        {
            try
            {
                using (IDbConnection conn = new SqlConnection(Config.Instance.ConnectionString))
                {
                    string sql = @"UPDATE Cells 
SET ImagePath = @ImagePath 
WHERE
	Id = @Id";
                    // Targets the row whose Id came back from InsertCellToDataSet; with Id -1 no
                    // row matches and nothing changes.
                    conn.Execute(sql, new { ImagePath = path, Id = cell.Id });
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at debug level and not rethrown.
                Log.Debug("Update ImagePath is error");
            }
        }
    }
}
