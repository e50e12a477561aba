/*
 * Checks two start-up pieces against a fresh folder from TestEnv.Fresh. The log writer puts each
 * entry in a per-day file under Constants.LOG_DIR. AoiStartup.Init, given no settings, leaves a
 * written Config.xml, a loaded recipe and the sorter waiting for the front.
 */
using System;
using System.IO;
using FennoTor.Halcon.Constant;
using FennoTor.Halcon.Utility.Logging;
using Xunit;

namespace FennoTor.Halcon.Tests
{
    public class StartupTests
    {
        [Fact]
        public void LogWritesALineIntoTodaysFile()
        {
            TestEnv.Fresh();
            Log.Initialize();
            Log.Error("disk is full", "SaveImage");

            string file = Path.Combine(Constants.LOG_DIR, "log" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            Assert.Contains("[Error] [SaveImage] disk is full", File.ReadAllText(file));
        }

        [Fact]
        public void InitOnAnEmptySettingsFolderLeavesConfigAndDefaultRecipe()
        {
            string dir = TestEnv.Fresh();
            AoiStartup.Init();

            Assert.True(File.Exists(Path.Combine(dir, "Config.xml")));
            Assert.NotNull(CoreManager.Instance.Recipe);
            Assert.Equal(Framework.SorterStatusType.FrontWaiting, CoreManager.Instance.SorterStatus);
        }
    }
}
