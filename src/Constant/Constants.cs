/*
 * Holds global settings as public static fields rather than constants, so any code can reassign
 * them at run time. The log paths are built once from the Windows Forms startup folder, when the
 * class is first used.
 */
using System;
using System.Windows.Forms;

namespace FennoTor.Halcon.Constant
{
    public static class Constants
    {
        #region 通用参数

        /// <summary>
        /// 通信名
        /// </summary>
        public static string COMM_GARDATRA_TOOL_SYSTEM_NAME = "Gardatra";

        /// <summary>
        /// 发布日期
        /// </summary>
        public static string COMM_RELEASE_DATE = "2020/11/21";

        #endregion

        #region 数据库参数

        public static string SQL_DBNAME = "GardatraTool";

        public static bool SQL_ISRUNTRANS = false;

        /// <summary>
        /// The Data Source is relative, so the database file is found from the process working
        /// directory, which may differ from the startup folder the log paths use.
        /// </summary>
        public static string SQL_SQLITECONNSTRING = @"Data Source=.\GardatraTool.db;Version=3";

        public static bool SQL_AUTOCOMMIT = false;

        #endregion

        #region Log参数

        public static string LOG_DIR = Application.StartupPath + "\\Log";

        public static string LOG_DIR4_LONG = Application.StartupPath + "\\Log\\LogForLong";

        public static string LOG_FILENAME = "log(今天).txt";

        /// <summary>
        /// Must match the text inside LOG_FILENAME exactly, or a replacement of it there finds
        /// nothing.
        /// </summary>
        public static string LOG_REPLACE_STR = "(今天)";

        public static string LOG_UNIVERSAL_TIME_FORMAT = "yyyyMMdd";

        public static string LOG_UNIVERSAL_TIME_FORMAT_2 = "yyyy-MM-dd HH:mm:ss fff";

        public static int LOG_KEEP_OLD_LOGS = 25;

        #endregion

        public static DateTime DayTime = new DateTime(2020, 1, 1, 8, 30, 0);

        public static DateTime NightTime = new DateTime(2020, 1, 1, 20, 30, 0);

    }
}
