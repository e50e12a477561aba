/*
 * These tests run FrontProcess on a fixed 2x2 image and check which files land under the front
 * save folder and where. They cover folders by SaveImgType and FormType, timestamp and counter
 * names, the All, A and OnlyNg switches, the disk-full check, disk size lookups and the zoom
 * image. Prepare resets the environment and points saving at a new Front folder under it, so each
 * case starts with no files. Saved lists files relative to that folder in ordinal order, so
 * expected arrays compare directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FennoTor.Halcon.Ado.Net;
using FennoTor.Halcon.Constant;
using FennoTor.Halcon.Framework;
using HalconDotNet;
using Xunit;

namespace FennoTor.Halcon.Tests
{
    /// <summary>
    /// Front images saved by FrontProcess: an empty recipe runs no detector, so the NG flags a
    /// test sets on the cell decide the grade and the folder.
    /// </summary>
    public class ImageSavingTests
    {
        /// <summary>
        /// Set by each Prepare; Saved reads it, so Prepare must run before any Run in a case.
        /// </summary>
        static string Root;

        static void Prepare(int formType, int saveImgType)
        {
            string dir = TestEnv.Fresh();
            Root = Path.Combine(dir, "Front");
            Config c = Config.Instance;
            c.ConnectionString = Parts.NoDatabase;
            c.SaveImageFrontPath = Root;
            c.SaveImageFrontEnable = true;
            c.SaveImageFrontAll = true;
            c.FormType = formType;
            c.SaveImgType = saveImgType;
            CoreManager.Instance.Recipe = new Recipe();
            // SqlAoi's handler is taken off so finished parts go only through saving; removing a
            // handler that isn't subscribed does nothing.
            CoreManager.Instance.OnFrontProcessFinished -= SqlAoi.OnProcessFinishedAddCell;
        }

        /// <summary>
        /// Gray values 10, 20, 30, 40; the last one, 40, is what the read-back at (1,1) expects.
        /// </summary>
        static HObject Image() => new HObject(2, 2, 1, new byte[] { 10, 20, 30, 40 });

        static void Run(Cell cell) => CoreManager.Instance.FrontProcess(Image(), cell.CellId, cell);

        /// <summary>
        /// Substring skips Root and its separator, giving paths such as "A/name.bmp"; a folder that
        /// was never created gives an empty list.
        /// </summary>
        static string[] Saved() => Directory.Exists(Root)
            ? Directory.GetFiles(Root, "*", SearchOption.AllDirectories).Select(f => f.Substring(Root.Length + 1)).OrderBy(f => f, StringComparer.Ordinal).ToArray()
            : new string[0];

        static string P(params string[] parts) => Path.Combine(parts);

        static string[] Sorted(params string[] files) => files.OrderBy(f => f, StringComparer.Ordinal).ToArray();

        /// <summary>The folders SaveImgType 1 and FormType 7/8 put before the category.</summary>
        static string ShiftFolder()
        {
            DateTime now = DateTime.Now;
            // Day runs from 08:30 to 20:29:00 inclusive; 20:29:30 already counts as night.
            bool day = now.TimeOfDay >= new TimeSpan(8, 30, 0) && now.TimeOfDay <= new TimeSpan(20, 29, 0);
            // Before 08:30 the night belongs to the previous date: at 02:00 on the 5th the folder
            // is the 4th's night folder, while 21:00 on the 5th stays on the 5th.
            if (now.TimeOfDay < new TimeSpan(8, 30, 0)) now = now.AddDays(-1);
            return P(now.ToString("yyyyMMdd"), day ? "白班" : "夜班");
        }

        [Fact]
        public void SaveImgType0FilesByQualityAndCategoryUnderTimestampNames()
        {
            Prepare(-1, 0);
            Run(new Cell { CellId = 1 });
            Run(new Cell { CellId = 2, PrintNG = true });
            // An NG cell with no category flag goes straight into the save folder.
            Run(new Cell { CellId = 3, PanCakeNG = true });

            // In ordinal order the root-level file sorts first, because digits come before
            // letters, then "A" and then "Print". So files[0] is the pancake part, files[1] the OK
            // part and files[2] the Print NG part.
            string[] files = Saved();
            Assert.Equal(3, files.Length);
            Assert.Matches(@"^\d{8}-\d{9}\.bmp$", files[0]);
            Assert.Matches(@"^A[/\\]\d{8}-\d{9}\.bmp$", files[1]);
            Assert.Matches(@"^Print[/\\]\d{8}-\d{9}\.bmp$", files[2]);
            // Reading the OK file back checks that the pixel data was written, not just the name.
            HOperatorSet.ReadImage(out HObject back, Path.Combine(Root, files[1]));
            Assert.Equal(40, back.Gray(1, 1));
        }

        [Fact]
        public void SaveImgType1FilesByShiftWithCountedNames()
        {
            Prepare(-1, 1);
            Run(new Cell { CellId = 1 });
            Run(new Cell { CellId = 2 });
            Run(new Cell { CellId = 3, ColorNG = true, Remark = "0" });
            Run(new Cell { CellId = 4, ColorNG = true, Remark = "2" });
            Run(new Cell { CellId = 5, ColorNG = true });

            string shift = ShiftFolder();
            // Counters restart at 1 in each folder. The two OK parts become 1.bmp and 2.bmp in
            // "A". The Color NGs are split by Remark: "0" and "2" each get their own folder, and
            // no Remark gives "Color".
            Assert.Equal(Sorted(P(shift, "A", "1.bmp"), P(shift, "A", "2.bmp"), P(shift, "Color", "1.bmp"), P(shift, "发白", "1.bmp"), P(shift, "红片", "1.bmp")), Saved());
        }

        [Theory]
        [InlineData(-1, 1)]
        [InlineData(7, 0)]
        public void ASecondCameraPartIsFiledUnderTheSaveNameOfItsOwnRecipe(int formType, int saveImgType)
        {
            Prepare(formType, saveImgType);
            Config.Instance.IsMultiRecipe = true;
            Config.Instance.FormNum = 2;
            CoreManager.Instance.RecipesForMultiCamera = new List<Recipe> { new Recipe(), new Recipe { MainPrintFunction = new DarkMarks() } };
            // The save name for "Print.DarkMarks" becomes the folder for the second recipe's Print
            // NG.
            Parts.Private("_opSaveName", new Dictionary<string, string> { ["Print.DarkMarks"] = "印字" });

            Run(new Cell { CellId = 6, recipeIndex = 1 });

            // Reset before the assert so a failing assert doesn't leave the save name set for
            // later tests.
            Parts.Private("_opSaveName", new Dictionary<string, string>());
            Assert.Equal("印字", Path.GetFileName(Path.GetDirectoryName(Saved().Single())));
        }

        [Fact]
        public void FormType7And8FileByBoatWithCellIdAndRecordThePath()
        {
            Prepare(7, 0);
            Run(new Cell { CellId = 16, BoatId = "B12" });
            Run(new Cell { CellId = 17, BoatId = "B12", ChippingNG = true });
            Run(new Cell { CellId = 18, BoatId = "B12", ChippingNG = true });
            Run(new Cell { CellId = 19, PanCakeNG = true });
            string shift = ShiftFolder();
            // The layout is shift, boat, category. OK files are numbered by count, and NG files
            // are a six-digit count plus "_" and the CellId. A cell with no BoatId gets a fixed
            // folder, and the pancake part, which has no category, lands directly in it.
            Assert.Equal(Sorted(P(shift, "B12", "A", "1.bmp"), P(shift, "B12", "Chipping", "000001_17.bmp"), P(shift, "B12", "Chipping", "000002_18.bmp"), P(shift, "无舟号", "000001_19.bmp")), Saved());
            // No cell had a database Id, so no path update was tried.
            Assert.False(LogHas("Update ImagePath is error"));

            // A cell with a database id has its path written back; SaveImageFormat 2 saves jpeg.
            Prepare(8, 0);
            Config.Instance.SaveImageFormat = 2;
            // Id 5 makes FrontProcess write the path back. That write fails against NoDatabase,
            // which is why the error line appears below; the counter is back at 1 in the new
            // folder.
            Run(new Cell { CellId = 20, Id = 5, BoatId = "B13" });
            Assert.Equal(new[] { P(shift, "B13", "A", "1.jpeg") }, Saved());
            Assert.True(LogHas("Update ImagePath is error"));
        }

        static bool LogHas(string text)
        {
            string file = Path.Combine(Constants.LOG_DIR, "log" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            return File.Exists(file) && File.ReadAllText(file).Contains(text);
        }

        [Fact]
        public void AllOrAOrOnlyNgChooseWhatEachSaverWrites()
        {
            foreach (var (formType, saveImgType) in new[] { (-1, 0), (-1, 1), (7, 0) })
            {
                string Case(bool all, bool a, bool onlyNg)
                {
                    Prepare(formType, saveImgType);
                    Config.Instance.SaveImageFrontAll = all;
                    Config.Instance.SaveImageFrontA = a;
                    Config.Instance.SaveImageFrontOnlyNg = onlyNg;
                    Run(new Cell { CellId = 1 });
                    Run(new Cell { CellId = 2, PrintNG = true });
                    // A file counts as NG when its path holds "Print", the only NG category here;
                    // the ordinal sort puts the OK file first.
                    return string.Join(",", Saved().Select(f => f.Contains("Print") ? "NG" : "OK"));
                }
                string saver = $"FormType {formType}, SaveImgType {saveImgType}";
                // All saves both parts. Without All, A saves only the OK part, OnlyNg saves only
                // the NG part, and with every switch off nothing is saved.
                Assert.True("OK,NG" == Case(true, true, true), saver);
                Assert.True("OK" == Case(false, true, true), saver);
                Assert.True("NG" == Case(false, false, true), saver);
                Assert.True("" == Case(false, false, false), saver);
            }
        }

        [Fact]
        public void NothingIsSavedForFormType2OrWhenDisabledOrForAnotherSaveImgType()
        {
            Prepare(2, 0);
            Run(new Cell { CellId = 1 });
            Assert.Empty(Saved());

            Prepare(-1, 0);
            Config.Instance.SaveImageFrontEnable = false;
            Run(new Cell { CellId = 1 });
            Assert.Empty(Saved());

            Prepare(-1, 2);
            Run(new Cell { CellId = 1 });
            Assert.Empty(Saved());
        }

        [Fact]
        public void DiskSizesComeFromTheDriveNamedInThePath()
        {
            string path = Path.GetFullPath(Path.GetTempPath());
            // Of the drives whose names prefix the path, the longest name is the most specific
            // mount, for example a data mount rather than "/".
            DriveInfo drive = DriveInfo.GetDrives().Where(d => path.StartsWith(d.Name)).OrderBy(d => d.Name.Length).Last();
            long total = CoreManager.Instance.GetHardDiskSpace(path);
            long free = CoreManager.Instance.GetHardDiskFreeSpace(path);
            Assert.Equal(drive.TotalSize, total);
            Assert.InRange(free, 1, total);

            // A name that holds no drive name gives 0 for both.
            Assert.Equal(0, CoreManager.Instance.GetHardDiskSpace("Images"));
            Assert.Equal(0, CoreManager.Instance.GetHardDiskFreeSpace("Images"));
        }

        [Fact]
        public void IsHarddiskFullFollowsTheTwentyPercentRule()
        {
            foreach (var (formType, saveImgType) in new[] { (-1, 1), (7, 0) })
            {
                Prepare(formType, saveImgType);
                Directory.CreateDirectory(Root);
                string full = Path.GetFullPath(Root);
                // 1.0 makes this a floating division; long division would give 0 and always read
                // as full. Example: 15 GB free of 100 GB is 0.15, which is below 0.2, so the disk
                // counts as full.
                bool expectFull = 1.0 * CoreManager.Instance.GetHardDiskFreeSpace(full) / CoreManager.Instance.GetHardDiskSpace(full) < 0.2;
                // Preset to the opposite value so the assert can only pass if FrontProcess
                // recomputed the flag.
                CoreManager.Instance.IsHarddiskFull = !expectFull;

                Run(new Cell { CellId = 1 });

                Assert.Equal(expectFull, CoreManager.Instance.IsHarddiskFull);
                Assert.Equal(expectFull ? 0 : 1, Saved().Length);
            }
        }

        [Fact]
        public void SaveZoomImageWritesA512SquareJpegUnderZoomImage()
        {
            // No caller in the program: reached by reflection.
            string dir = TestEnv.Fresh();
            string cwd = Environment.CurrentDirectory;
            // The ZoomImage folder is resolved against the current directory, so it is moved into
            // the fresh test folder and restored in finally.
            Environment.CurrentDirectory = dir;
            try
            {
                MethodInfo save = typeof(CoreManager).GetMethod("SaveZoomImage", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.True((bool)save.Invoke(CoreManager.Instance, new object[] { Image() }));

                string file = Assert.Single(Directory.GetFiles(Path.Combine(dir, "ZoomImage")));
                Assert.Matches(@"[/\\]\d{17}\.jpeg$", file);
                HOperatorSet.ReadImage(out HObject zoom, file);
                // The 2x2 input comes out as 512x512.
                Assert.Equal(512, zoom.Width);
                Assert.Equal(512, zoom.Height);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }
    }
}
