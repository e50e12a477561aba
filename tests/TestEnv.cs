using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using System.IO;
using System.Reflection;
using FennoTor.Halcon.Constant;

namespace FennoTor.Halcon.Tests
{
    /// <summary>
    /// Gives each test a fresh settings folder and log folders, and points the database settings
    /// at the SQL Server stand-in that tests/run.sh starts on the port in AOI_SQL_PORT.
    /// </summary>
    public static class TestEnv
    {
        /// <summary>
        /// A new empty folder as Config.AppDataPath and log folder; Config.Instance starts over
        /// with its defaults.
        /// </summary>
        public static string Fresh()
        {
            string dir = Path.Combine(Path.GetTempPath(), "aoi-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Config.AppDataPath = dir;
            Constants.LOG_DIR = Path.Combine(dir, "Log");
            Constants.LOG_DIR4_LONG = Path.Combine(dir, "Log", "LogForLong");
            typeof(Config).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return dir;
        }

        /// <summary>
        /// Fresh(), with Config.xml written to use the stand-in database and control centre.
        /// </summary>
        public static string WithDatabase()
        {
            string dir = Fresh();
            Config.Instance.ConnectionString = ConnectionString();
            Config.Instance.CcsDbString = "Data Source={0};Initial Catalog=CCS;User ID=sa;Password=test;Connect Timeout=3";
            Config.Instance.ContorlCenterIp = SqlServer;
            Config.Instance.SaveConfig();
            return dir;
        }

        /// <summary>
        /// New CoreManager, CommManager and CameraManager, so no link or handler of an earlier
        /// test is still joined to them.
        /// </summary>
        public static void NewManagers()
        {
            foreach (Type type in new[] { typeof(CoreManager), typeof(CommManager), typeof(CameraManager) })
            {
                type.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        /// <summary>
        /// Runs SQL on the stand-in database and returns its first result set.
        /// </summary>
        public static List<T> Sql<T>(string sql, object param = null, string database = "GardatraCellsDB")
        {
            using var conn = new SqlConnection(ConnectionString(database));
            return conn.Query<T>(sql, param).ToList();
        }

        public static int Sql(string sql, object param = null, string database = "GardatraCellsDB")
        {
            using var conn = new SqlConnection(ConnectionString(database));
            return conn.Execute(sql, param);
        }

        public static string SqlServer => "127.0.0.1," + (Environment.GetEnvironmentVariable("AOI_SQL_PORT") ?? "14330");

        public static string ConnectionString(string database = "GardatraCellsDB") =>
            $"Data Source={SqlServer};Initial Catalog={database};User ID=sa;Password=test;Connect Timeout=3";
    }
}
