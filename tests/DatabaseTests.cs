/*
 * Runs the core's database work against the SQLite-backed SQL Server from the stubs folder, which
 * the TestEnv helpers set up and query directly. The tests seed or clear the tables they read, set
 * and save configuration, rebuild the managers and call Init or a SqlAoi or CommDataTool method,
 * then check rows, files or configuration. Results bound for the control-centre database or the
 * config file can appear only later, so those checks poll with SpinWait for up to ten seconds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FennoTor.Halcon.Ado.Net;
using FennoTor.Halcon.Framework;
using HalconDotNet;
using Xunit;

namespace FennoTor.Halcon.Tests
{
    /// <summary>
    /// The jobs that read or write the results database, run against the SQL Server stand-in.
    /// </summary>
    public class DatabaseTests
    {
        [Fact]
        public void InitReadsCodesSaveNamesPrioritiesAndTimeLimitFromTheDatabase()
        {
            TestEnv.WithDatabase();
            TestEnv.NewManagers();
            // Clears the tables Init reads so that only the rows below are seen; the INSERT with
            // its trailing SELECT of SCOPE_IDENTITY returns the new row's id.
            TestEnv.Sql("DELETE FROM FuncNameId; DELETE FROM RcpShowName; DELETE FROM PlPriority; DELETE FROM Config");
            int id = TestEnv.Sql<int>("INSERT INTO FuncNameId (Classification, FuncName, Priority) VALUES (@c, @f, 4) SELECT CAST(SCOPE_IDENTITY() as int)", new { c = "Print", f = "DarkSpots" })[0];
            // Only the type 0 name is expected in _opSaveName; the type 1 row must be left out.
            TestEnv.Sql("INSERT INTO RcpShowName (Classification, FuncName, Type, ShowName) VALUES (@c, @f, @t, @n)",
                new[] { new { c = "Print", f = "DarkSpots", t = 0, n = "印刷" }, new { c = "Roi", f = "BrightPart", t = 1, n = "ignored" } });
            TestEnv.Sql("INSERT INTO PlPriority (Name, NameEn, Priority, ProLevel, Classification) VALUES ('印刷', 'Print', 2, 1, 'Print')");
            // Key has to be bracketed, since the bare keyword is rejected with error 156.
            TestEnv.Sql("INSERT INTO Config ([Key], [Value], Remark) VALUES (@k, @v, '')",
                new[] { new { k = "UseAlgorithmThreadTimeLimit", v = "True" }, new { k = "AlgorithmThreadTimeLimit", v = "750" } });

            CoreManager core = CoreManager.Instance;
            core.Init();

            // opDic keys are Classification.FuncName and values are id|priority, here the new id
            // followed by |4.
            Assert.Equal(new Dictionary<string, string> { ["Print.DarkSpots"] = $"{id}|4" }, core.opDic);
            Assert.Equal(new Dictionary<string, string> { ["Print.DarkSpots"] = "印刷" }, Parts.Private("_opSaveName"));
            Assert.Equal(2, core.opPriority["Print"].Priority);
            // The Config rows' text values come back parsed, as bool true and int 750.
            Assert.Equal(true, Parts.Private("_useAlgorithmThreadTimeLimit"));
            Assert.Equal(750, Parts.Private("_algorithmThreadTimeLimit"));
        }

        [Fact]
        public void AFinishedPartIsStoredWithItsIdDowntimeAndControlCentreCopy()
        {
            TestEnv.WithDatabase();
            TestEnv.NewManagers();
            Config.Instance.UseContorlCenter = true;
            Config.Instance.IntLineNumber = 1;
            Config.Instance.BatchNum = "B42";
            Config.Instance.SaveConfig();
            TestEnv.Sql("DELETE FROM Cells; DELETE FROM UpTime");
            TestEnv.Sql("DELETE FROM Cell001", database: "CCS");
            // The line last produced a part 90 minutes ago.
            DateTime last = DateTime.Now.AddMinutes(-90);
            TestEnv.Sql("INSERT INTO Cells (CellId, Quality, DateTime) VALUES (1, 1, @last)", new { last });
            CoreManager core = CoreManager.Instance;
            core.Init();
            var cell = new Cell { CellId = 31, PrintNG = true, Remark = "print", Positions = new List<int> { 3, 12, 7 } };

            // A print-NG cell is expected to be stored with quality 2, the configured batch number
            // and positions 3, 12 and 7 written as "03,07", and cell.Id is expected to hold the
            // new row's id.
            core.FrontProcess(new HObject(8, 8, 1, new byte[64]), 31, cell);

            var row = TestEnv.Sql<(int, int, int, string, string)>("SELECT Id, CellId, Quality, BatchNum, SqlPositions FROM Cells WHERE CellId = 31").Single();
            Assert.Equal((cell.Id, 31, 2, "B42", "03,07"), row);
            // The 90 minutes of downtime are split over the hours they fall in.
            var hours = TestEnv.Sql<(DateTime, int)>("SELECT Hour, HourDownTime FROM UpTime ORDER BY Hour");
            Assert.Equal(new DateTime(last.Year, last.Month, last.Day, last.Hour, 0, 0), hours[0].Item1);
            // The total may fall up to two minutes short of the 90.
            Assert.InRange(hours.Sum(h => h.Item2), 88, 90);
            // The control-centre row is polled for, since it can be written after FrontProcess
            // returns.
            Assert.True(SpinWait.SpinUntil(() => TestEnv.Sql<int>("SELECT COUNT(*) FROM Cell001 WHERE CellId = 31 AND Quality = 2", database: "CCS")[0] == 1, 10000));
        }

        [Fact]
        public void AFailedInsertGivesIdMinusOneAndAFailedCopySwitchesTheControlCentreOff()
        {
            TestEnv.WithDatabase();
            Config.Instance.UseContorlCenter = true;
            // The control centre has no table for line 2.
            Config.Instance.IntLineNumber = 2;
            Config.Instance.SaveConfig();
            var cell = new Cell { CellId = 5, Quality = 2 };

            // The main insert still succeeds and gives a positive id, while the copy to the
            // missing table fails.
            SqlAoi.OnProcessFinishedAddCell(cell, new[] { new AutoResetEvent(false) }, 0);

            Assert.True(cell.Id > 0);
            // The flag is cleared before SaveConfig writes the file, so wait for the file itself.
            string file = Path.Combine(Config.AppDataPath, "Config.xml");
            Assert.True(SpinWait.SpinUntil(() => File.Exists(file) && ReadShared(file).Contains("<UseContorlCenter>false</UseContorlCenter>"), 10000));
            Assert.False(Config.Instance.UseContorlCenter);

            // With a database that does not exist, InsertCellToDataSet returns -1 instead of
            // throwing.
            Config.Instance.ConnectionString = TestEnv.ConnectionString("NoSuchDatabase");
            Assert.Equal(-1, SqlAoi.InsertCellToDataSet(new Cell()));
        }

        [Fact]
        public void ABoatFolderImagePathIsWrittenBackToTheCellsRow()
        {
            string dir = TestEnv.WithDatabase();
            TestEnv.NewManagers();
            // With these settings the test expects each front image to be saved as a JPEG in a
            // folder named after the boat id with a sub-folder A, and that path to be written to
            // the part's row.
            Config.Instance.FormType = 7;
            Config.Instance.SaveImageFrontEnable = true;
            Config.Instance.SaveImageFrontAll = true;
            Config.Instance.SaveImageFormat = 2;
            Config.Instance.SaveImageFrontPath = Path.Combine(dir, "Front");
            Config.Instance.SaveConfig();
            CoreManager core = CoreManager.Instance;
            core.Init();
            var cell = new Cell { CellId = 17, BoatId = "K9" };

            core.FrontProcess(new HObject(8, 8, 1, new byte[64]), 17, cell);

            string path = TestEnv.Sql<string>("SELECT ImagePath FROM Cells WHERE Id = @Id", new { cell.Id }).Single();
            Assert.EndsWith(Path.Combine("K9", "A", "1.jpeg"), path);
            Assert.True(File.Exists(path));
        }

        [Fact]
        public void CreateDbAndTheDaysCellsTableOnAnEmptyServerThenReadCellsIntoADataSet()
        {
            string data = Path.Combine(TestEnv.Fresh(), "data");
            // Port 0 has the server choose its port, which the test reads as the last
            // colon-separated part of the server's first output line.
            var server = Process.Start(new ProcessStartInfo("dotnet", $"\"{StandInServer()}\" --port 0 --data \"{data}\"") { RedirectStandardOutput = true, UseShellExecute = false });
            try
            {
                string port = server.StandardOutput.ReadLine().Split(':').Last();
                Config.Instance.ConnectionString = $"Data Source=127.0.0.1,{port};Initial Catalog=master;User ID=sa;Password=test";
                // The database is created through master, then the connection switches to the new
                // catalog for the table checks.
                SqlAoi.CreateDB();
                Config.Instance.ConnectionString = Config.Instance.ConnectionString.Replace("master", "GardatraCellsDB");
                DateTime day = new DateTime(2024, 3, 5);

                Assert.False(SqlAoi.CheckExist("dbo.Cells20240305"));
                // A second call for the same day must not fail, and the day's table exists
                // afterwards.
                SqlAoi.CreateCellsTable(day);
                SqlAoi.CreateCellsTable(day);
                Assert.True(SqlAoi.CheckExist("dbo.Cells20240305"));

                // No dbo.Cells yet: the data set is left as it was.
                var dataSet = new DataSet();
                SqlAoi.FillDataSet(dataSet, SqlAoi.GetAdapter(day), day);
                Assert.Empty(dataSet.Tables);
            }
            finally
            {
                server.Kill();
            }

            // The rest runs on the usual test database, where dbo.Cells exists.
            TestEnv.WithDatabase();
            TestEnv.Sql("DELETE FROM Cells; INSERT INTO Cells (CellId, Quality) VALUES (3, 1), (4, 2)");
            var cells = new DataSet();
            // With a null adapter FillDataSet still loads dbo.Cells under that table name, and the
            // day's adapter reads the same two rows.
            SqlAoi.FillDataSet(cells, null, DateTime.Now);
            Assert.Equal(new[] { 3, 4 }, cells.Tables["dbo.Cells"].Rows.Cast<DataRow>().Select(r => (int)r["CellId"]));
            var table = new DataTable();
            SqlAoi.GetAdapter(DateTime.Now).Fill(table);
            Assert.Equal(2, table.Rows.Count);
        }

        [Fact]
        public void LinkSettingsGoIntoTheDatabaseAndComeBackForTheNewCommMode()
        {
            string dir = TestEnv.WithDatabase();
            string file = Path.Combine(dir, "config");
            CommConfig.CommName = "Line1";
            CommConfig.CommType = "Tcp";
            CommConfig.LocIP = "127.0.0.1";
            CommConfig.LocPort = "5020";
            CommConfig.RemIP = "127.0.0.2";
            CommConfig.RemPort = "5021";
            CommConfig.OpenCommAction = "1";
            CommConfig.CloseCommAction = "2";
            CommConfig.CallBackAction = "3";
            CommConfig.AperiodicAction = "4";
            // Each receive property gets its own number from 1 upward and each send property that
            // number plus 20, so a value stored under the wrong property or side would change the
            // saved file.
            int n = 0;
            foreach (PropertyInfo p in typeof(MsgSetting).GetProperties())
            {
                p.SetValue(CommConfig.ReceiveMsgSetting, (++n).ToString());
                p.SetValue(CommConfig.SendMsgSetting, (n + 20).ToString());
            }
            CommConfig.ActionSettings = new List<ActionSetting> { new ActionSetting { Index = 0, ActionIndex = 5 }, new ActionSetting { Index = 1, ActionIndex = 6 } };
            Assert.True(CommConfig.SaveConfig(file));
            string saved = File.ReadAllText(file);

            CommDataTool.ConfigToSQL(file);
            // Stored twice, the settings replace the first copy.
            CommDataTool.ConfigToSQL(file);
            CommConfig.LoadConfig(Path.Combine(dir, "none"));
            CommDataTool.SQLToConfig("Line1");

            // The second save must match the first exactly, so every setting has to come back from
            // the database after the empty load.
            Assert.True(CommConfig.SaveConfig(Path.Combine(dir, "back")));
            Assert.Equal(saved, File.ReadAllText(Path.Combine(dir, "back")));
            // Two CommMsgSetting rows, one per side, are expected for Line1 even after storing
            // twice.
            Assert.Equal(2, TestEnv.Sql<int>("SELECT COUNT(*) FROM CommMsgSetting t2 JOIN CcCommunications t1 ON t1.MsgSettingID = t2.Id WHERE t1.Name = 'Line1'")[0]);

            CommConfig.LoadConfig(Path.Combine(dir, "none"));
            // With the new comm mode and Line1 as the default, Initialize is expected to load the
            // link settings from the database, bringing LocPort back to 5020.
            Config.Instance.UseNewComm = true;
            Config.Instance.DefaultCommName = "Line1";
            TestEnv.NewManagers();
            CommManager.Instance.Initialize();
            Assert.Equal("CommonCommunicationDll", CommManager.Instance.AvlComms.DisplayName);
            Assert.Equal("5020", CommConfig.LocPort);
        }

        /// <summary>
        /// Gives "" when the file is locked or being written, so the poll simply tries again.
        /// </summary>
        private static string ReadShared(string file)
        {
            try { return File.ReadAllText(file); }
            catch (IOException) { return ""; }
        }

        /// <summary>
        /// The server build is found two folders above the test output directory, under
        /// stubs/SqlServer.
        /// </summary>
        private static string StandInServer() =>
            Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "stubs", "SqlServer", "bin", "Release", "SqlServer.dll"));
    }
}
