/*
 * Checks that two settings stores survive a save and a reload: Config, an XML file in the folder
 * TestEnv.Fresh sets as Config.AppDataPath, and CommConfig, whose static string fields, two
 * message settings and action list are kept in a line-based file. Fresh also drops
 * Config.Instance, so each Config test starts from defaults. CommConfig is static and keeps its
 * values between tests, so its tests first set every field, found by reflection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace FennoTor.Halcon.Tests
{
    /// <summary>
    /// Config.xml (Config) and the link settings file (CommConfig).
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void InitializeWritesAMissingConfigAndReadsAnEditedOneBack()
        {
            // With no Config.xml in the new folder, Initialize writes one holding the defaults,
            // such as SaveImageFormat 1.
            string dir = TestEnv.Fresh();
            string file = Path.Combine(dir, "Config.xml");
            Config.Initialize();
            string xml = File.ReadAllText(file);
            Assert.Contains("<SaveImageFormat>1</SaveImageFormat>", xml);

            // Each Replace matches only the exact default text; if the written format changes, the
            // file is saved unchanged and the asserts below fail rather than this line.
            File.WriteAllText(file, xml
                .Replace("<SaveImageFormat>1</SaveImageFormat>", "<SaveImageFormat>2</SaveImageFormat>")
                .Replace("<PixelToMM>0.0347</PixelToMM>", "<PixelToMM>0.05</PixelToMM>")
                .Replace("<BatchNum />", "<BatchNum>B-7</BatchNum>"));
            Config.Initialize();

            Assert.Equal(2, Config.Instance.SaveImageFormat);
            Assert.Equal(0.05, Config.Instance.PixelToMM);
            Assert.Equal("B-7", Config.Instance.BatchNum);
            Assert.Equal(new double[] { 125, 125, 125, 125 }, Config.Instance.ChValues);
        }

        [Fact]
        public void SaveConfigWritesWhatTheNextInitializeReads()
        {
            TestEnv.Fresh();
            Config.Instance.SaveImageFrontPath = "/data/Front";
            Config.Instance.ExposureTimes = new[] { 1, 2, 3 };
            Config.Instance.CameraSNs = new[] { "S1", "S2" };
            Config.Instance.SaveConfig();
            // Changed after saving, so the assert below shows that Initialize rereads the file
            // instead of keeping the values in memory.
            Config.Instance.SaveImageFrontPath = "changed after saving";

            Config.Initialize();

            Assert.Equal("/data/Front", Config.Instance.SaveImageFrontPath);
            Assert.Equal(new[] { 1, 2, 3 }, Config.Instance.ExposureTimes);
            Assert.Equal(new[] { "S1", "S2" }, Config.Instance.CameraSNs);
        }

        [Fact]
        public void InitializeReplacesAnUnreadableConfigWithDefaults()
        {
            string dir = TestEnv.Fresh();
            string file = Path.Combine(dir, "Config.xml");
            File.WriteAllText(file, "<Config><SaveImageFormat>two</SaveImageFormat>");

            Config.Initialize();

            Assert.Equal(1, Config.Instance.SaveImageFormat);
            // The unreadable file is replaced by the defaults, and the file on disk is rewritten
            // with them.
            Assert.Contains("<SaveImageFormat>1</SaveImageFormat>", File.ReadAllText(file));
        }

        /// <summary>
        /// ConfigPath is left out because it names the settings file itself, so setting it to a
        /// test value would move where CommConfig reads and writes.
        /// </summary>
        static IEnumerable<PropertyInfo> TextProperties() =>
            typeof(CommConfig).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string) && p.Name != "ConfigPath");

        static IEnumerable<PropertyInfo> MsgProperties() => typeof(MsgSetting).GetProperties();

        [Fact]
        public void CommConfigSaveThenLoadRestoresEveryFieldAndTheActionList()
        {
            string file = Path.Combine(TestEnv.Fresh(), "config");
            // Each field gets its own name plus "-v", so two fields saved under swapped keys would
            // fail the compare.
            foreach (PropertyInfo p in TextProperties()) p.SetValue(null, p.Name + "-v");
            foreach (PropertyInfo p in MsgProperties())
            {
                p.SetValue(CommConfig.ReceiveMsgSetting, "r" + p.Name);
                p.SetValue(CommConfig.SendMsgSetting, "s" + p.Name);
            }
            // Indexes 3 then 1, out of order, so the compare below proves that loading keeps file
            // order instead of sorting.
            CommConfig.ActionSettings = new List<ActionSetting> { new ActionSetting { Index = 3, ActionIndex = 7 }, new ActionSetting { Index = 1, ActionIndex = 2 } };
            Assert.True(CommConfig.SaveConfig(file));

            foreach (PropertyInfo p in TextProperties()) p.SetValue(null, "other");
            // This extra action must be gone after loading, which shows LoadConfig replaces the
            // list rather than adding to it.
            CommConfig.ActionSettings.Add(new ActionSetting { Index = 9, ActionIndex = 9 });
            Assert.True(CommConfig.LoadConfig(file));

            foreach (PropertyInfo p in TextProperties()) Assert.Equal(p.Name + "-v", p.GetValue(null));
            foreach (PropertyInfo p in MsgProperties())
            {
                Assert.Equal("r" + p.Name, p.GetValue(CommConfig.ReceiveMsgSetting));
                Assert.Equal("s" + p.Name, p.GetValue(CommConfig.SendMsgSetting));
            }
            Assert.Equal(new[] { "3>7", "1>2" }, CommConfig.ActionSettings.Select(a => a.Index + ">" + a.ActionIndex));
        }

        [Fact]
        public void CommConfigLoadOfAMissingFileGivesBlankDefaults()
        {
            // Stale values are set first, so the asserts show that a missing file resets every
            // field instead of leaving them.
            foreach (PropertyInfo p in TextProperties()) p.SetValue(null, "old");
            CommConfig.ReceiveMsgSetting.IDLength = "8";
            CommConfig.ActionSettings.Add(new ActionSetting { Index = 1, ActionIndex = 1 });

            // A missing file still returns true, and CommType comes back as "0" while every other
            // field is empty.
            Assert.True(CommConfig.LoadConfig(Path.Combine(TestEnv.Fresh(), "no such file")));

            foreach (PropertyInfo p in TextProperties()) Assert.Equal(p.Name == "CommType" ? "0" : "", p.GetValue(null));
            Assert.Equal("", CommConfig.ReceiveMsgSetting.IDLength);
            Assert.Empty(CommConfig.ActionSettings);
        }

        [Fact]
        public void CommConfigLoadStopsAtABlankLineAndFailsOnABadLine()
        {
            string file = Path.Combine(TestEnv.Fresh(), "config");
            // Lines are key||value, and "Index||1||2" adds an action. The blank line ends reading,
            // so the LocIP after it is never applied.
            File.WriteAllLines(file, new[] { "CommName||Tcp", "RemPort||", "Index||1||2", "", "LocIP||10.0.0.1" });
            CommConfig.LocIP = "kept";
            Assert.True(CommConfig.LoadConfig(file));
            Assert.Equal("Tcp", CommConfig.CommName);
            Assert.Equal("", CommConfig.RemPort);
            Assert.Equal("kept", CommConfig.LocIP);
            Assert.Single(CommConfig.ActionSettings);

            // "x" is not a number, so the load fails, yet CommName from the line before it stays
            // applied and the LocIP after it does not.
            File.WriteAllLines(file, new[] { "CommName||Udp", "Index||x||2", "LocIP||10.0.0.1" });
            Assert.False(CommConfig.LoadConfig(file));
            Assert.Equal("Udp", CommConfig.CommName);
            Assert.Equal("kept", CommConfig.LocIP);
        }
    }
}
