/*
 * These tests open both IO cards and check GetDIBit, where a channel reads on when its input bit
 * is 0. Each test first sets the card's input word through an environment variable, then clears
 * it. The driverless case runs in a separate application domain without the .so files. The log
 * folders are passed into that domain, and a result string comes back, so the failure lines land
 * in the log file this class reads.
 */
using System;
using System.IO;
using FennoTor.Halcon.Constant;
using Xunit;

namespace FennoTor.Halcon.Tests
{
    /// <summary>
    /// The IO cards through their tools, on the driver stand-ins of stubs/Native, whose input word
    /// comes from FY4405_INPUT / FY5400L_INPUT; the RFID card tool on the reader stand-in.
    /// </summary>
    public class IoCardTests
    {
        [Fact]
        public void FY4405OpensAndAChannelIsOnWhenItsLevelIsLow()
        {
            TestEnv.Fresh();
            // 0x800001 sets bits 0 and 23 high, so channels 0 and 23 are off and channel 1, whose
            // bit is clear, is on.
            Environment.SetEnvironmentVariable("FY4405_INPUT", "0x800001");
            Assert.True(FY4405Tool.OpenDevice());
            Assert.False(FY4405Tool.GetDIBit(0));
            Assert.True(FY4405Tool.GetDIBit(1));
            Assert.False(FY4405Tool.GetDIBit(23));
            Environment.SetEnvironmentVariable("FY4405_INPUT", null);
            // With the variable cleared, channel 1 no longer reads on.
            Assert.False(FY4405Tool.GetDIBit(1));
            Assert.Contains("[OpenDevice] Open FY4405Tool success", LogText());
        }

        [Fact]
        public void FY5400LOpensAndAChannelIsOnWhenItsLevelIsLow()
        {
            TestEnv.Fresh();
            // 0x7F sets bits 0 to 6; bit 7 is clear, so channel 7 is on and channel 0 is off.
            Environment.SetEnvironmentVariable("FY5400L_INPUT", "0x7F");
            Assert.True(FY5400LTool.OpenDevice());
            Assert.False(FY5400LTool.GetDIBit(0));
            Assert.True(FY5400LTool.GetDIBit(7));
            Environment.SetEnvironmentVariable("FY5400L_INPUT", null);
            Assert.False(FY5400LTool.GetDIBit(7));
            Assert.Contains("Open FY5400Y success", LogText());
        }

        /// <summary>
        /// A loaded native library stays loaded, so the tools run once more in a new application
        /// domain based in a folder with this folder's files but not the .so libraries.
        /// </summary>
        [Fact]
        public void WithoutTheDriversOpenDeviceIsFalseAndTheErrorIsLogged()
        {
            string app = Path.Combine(TestEnv.Fresh(), "app");
            Directory.CreateDirectory(app);
            // Every file except the .so libraries is copied, so the new domain loads the same
            // assemblies but finds no driver.
            foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                if (!f.EndsWith(".so"))
                {
                    File.Copy(f, Path.Combine(app, Path.GetFileName(f)));
                }
            }
            AppDomain domain = AppDomain.CreateDomain("without drivers", null, new AppDomainSetup { ApplicationBase = app });
            try
            {
                // The new domain has its own static fields, so the log folders must be handed over
                // for its log lines to reach this domain's file.
                domain.SetData("log", new[] { Constants.LOG_DIR, Constants.LOG_DIR4_LONG });
                domain.DoCallBack(OpenBothCards);
                Assert.Equal("False False False False", domain.GetData("result"));
            }
            finally
            {
                // Unloaded in finally so a failed assert doesn't leave the domain loaded.
                AppDomain.Unload(domain);
            }
            Assert.Contains("[OpenDevice] Failed to open FY4405Tool exception", LogText());
            Assert.Contains("[Error] Failed to open FY5400Y exception", LogText());
        }

        /// <summary>
        /// Runs inside the new domain; the four results come back as one string set with SetData.
        /// </summary>
        private static void OpenBothCards()
        {
            string[] log = (string[])AppDomain.CurrentDomain.GetData("log");
            Constants.LOG_DIR = log[0];
            Constants.LOG_DIR4_LONG = log[1];
            AppDomain.CurrentDomain.SetData("result", $"{FY4405Tool.OpenDevice()} {FY4405Tool.GetDIBit(0)} {FY5400LTool.OpenDevice()} {FY5400LTool.GetDIBit(0)}");
        }

        [Fact]
        public void ICCardToolCreatesItsReader()
        {
            Assert.NotNull(new ICCardTool());
        }

        private static string LogText() =>
            File.ReadAllText(Path.Combine(Constants.LOG_DIR, "log" + DateTime.Now.ToString("yyyyMMdd") + ".txt"));
    }
}
