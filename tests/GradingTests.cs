/*
 * These tests run parts through CoreManager.FrontProcess using small Roi, Color, Print, Chipping
 * and SurfaceDetection10 subclasses that set fixed NG flags. Each test then checks the cell handed
 * to the front-finished event: quality, NG codes, sign id, priority choice, pancake flag,
 * original-image routing and the thread time limit. Config and CoreManager are shared singletons,
 * so every test calls Parts.Fresh first. It then changes settings, tables or recipe functions, and
 * only after that calls Parts.Inspect. Inspect subscribes a handler, runs one part and
 * unsubscribes it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using FennoTor.Halcon.Framework;
using FennoTor.Halcon.Framework.Process;
using FennoTor.Halcon.Model;
using HalconDotNet;
using Xunit;

namespace FennoTor.Halcon.Tests
{
    /// <summary>
    /// Puts parts through CoreManager.FrontProcess and hands back the cell that its finished
    /// handlers were given.
    /// </summary>
    internal static class Parts
    {
        /// <summary>
        /// Connect Timeout=1 keeps each failed connection attempt to about a second, so database
        /// calls made while grading don't hold a test up.
        /// </summary>
        public const string NoDatabase = "Data Source=127.0.0.1,1;Initial Catalog=x;User ID=sa;Password=x;Connect Timeout=1";

        /// <summary>
        /// Fresh settings (database calls fail at once), the given recipe, and the singleton's
        /// tables, pancake flag, thread time limit and early-warning history as after a start.
        /// </summary>
        public static CoreManager Fresh(Recipe recipe = null)
        {
            TestEnv.Fresh();
            Config.Instance.ConnectionString = NoDatabase;
            CoreManager core = CoreManager.Instance;
            core.Recipe = recipe ?? new Recipe();
            // opDic maps "Category.DisplayName" to a "first|second" code pair, as the tests' rows
            // show; emptying it means no NG gets a code unless a test adds a row.
            core.opDic = new Dictionary<string, string>();
            core.opPriority = new Dictionary<string, PlPriority>();
            // Cleared so a pancake flag left by an earlier test can't grade the next part NG; see
            // the pancake theory for how the flag is used.
            core._panCakeNg = false;
            // Passing false works because a boxed false is not null; Private only writes when
            // value is non-null.
            Private("_useAlgorithmThreadTimeLimit", false);
            ((Dictionary<string, Queue<int>>)Private("_dicEarlyWarning")).Clear();
            return core;
        }

        /// <summary>
        /// Reads, or with a value sets, a private field of CoreManager.Instance (fields filled
        /// from the database's Config table, and the early-warning history).
        /// </summary>
        public static object Private(string name, object value = null)
        {
            // name must exactly match a private instance field of CoreManager; otherwise GetField
            // gives null and the next line throws.
            FieldInfo field = typeof(CoreManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
            // A null value means read only, so this helper cannot set a field to null.
            if (value != null) field.SetValue(CoreManager.Instance, value);
            return field.GetValue(CoreManager.Instance);
        }

        /// <summary>
        /// First argument is the width, as the width asserts in the original-image test confirm;
        /// the buffer is width*8 zero bytes, so Image() is 8 wide and Image(12) is 12 wide.
        /// </summary>
        public static HObject Image(int width = 8) => new HObject(width, 8, 1, new byte[width * 8]);

        /// <summary>
        /// One part through FrontProcess; null when no finished handler was called.
        /// </summary>
        public static Cell Inspect(int id = 1, Cell cell = null, HObject image = null)
        {
            Cell got = null;
            // Besides recording the cell, the handler sets events[index], the signal FrontProcess
            // passes along with the cell.
            ProcessFinishedEventHandler handler = (c, events, index) => { got = c; events[index].Set(); };
            CoreManager.Instance.OnFrontProcessFinished += handler;
            try
            {
                // got is read right after this returns, so a cell is only seen if FrontProcess
                // calls its finished handlers before returning; otherwise Inspect gives null.
                CoreManager.Instance.FrontProcess(image ?? Image(), id, cell);
            }
            finally
            {
                // Removed in finally so a FrontProcess that throws doesn't leave this handler on
                // the singleton for later tests.
                CoreManager.Instance.OnFrontProcessFinished -= handler;
            }
            return got;
        }
    }

    /// <summary>
    /// Its output is a new 4x4 image, so anything run after it on the ROI image sees width 4
    /// instead of the grabbed width.
    /// </summary>
    class Edges : Roi
    {
        public bool Ng;
        public override string DisplayName => "Edges";
        public override void Process(HObject i, out HObject o, Cell c) { c.RoiNg = Ng; o = new HObject(4, 4, 1, new byte[16]); }
    }

    class Tint : Color
    {
        public override string DisplayName => "Tint";
        public override void Process(HObject i, out HObject o, Cell c) { c.ColorNG = true; o = i; }
    }

    /// <summary>
    /// Gate is NonSerialized because a Barrier is not kept when a recipe holding this function is
    /// serialized. Delay sleeps before the flag is set, which lets the time-limit test finish
    /// waiting first.
    /// </summary>
    [Serializable]
    class DarkMarks : Print
    {
        public bool Ng = true;
        public int Delay;
        [NonSerialized] public Barrier Gate;
        public override string DisplayName => "DarkMarks";
        /// <summary>
        /// With a Gate, Process blocks until the other party reaches the barrier, so PrintNG is set
        /// at the same moment Chips sets ChippingNG.
        /// </summary>
        public override void Process(HObject i, out HObject o, Cell c) { Thread.Sleep(Delay); Gate?.SignalAndWait(); c.PrintNG = Ng; o = i; }
    }

    class Chips : Chipping
    {
        public bool Ng = true;
        public Barrier Gate;
        public override string DisplayName => "Chips";
        public override void Process(HObject i, out HObject o, Cell c) { Gate?.SignalAndWait(); c.ChippingNG = Ng; o = i; }
    }

    /// <summary>
    /// Seen records which image the algorithm was given; Fail throws before anything is recorded.
    /// </summary>
    class Fragment : SurfaceDetection10
    {
        public HObject Seen;
        public bool Fail;
        public override string DisplayName => "Fragment";
        public override void Process(HObject i, out HObject o, Cell c)
        {
            if (Fail) throw new InvalidOperationException("no part");
            Seen = i;
            o = i;
        }
    }

    public class GradingTests
    {
        [Fact]
        public void CleanPartIsOkAndEveryNgIsCodedFromFuncNameIdInRunOrder()
        {
            // Roi is not NG and DarkMarks has Ng false, so nothing is flagged and Quality is 1,
            // the OK grade used throughout.
            var recipe = new Recipe { MainRoiFunction = new Edges(), MainPrintFunction = new DarkMarks { Ng = false } };
            Parts.Fresh(recipe);
            Assert.Equal(1, Parts.Inspect(3).Quality);

            ((Edges)recipe.MainRoiFunction).Ng = true;
            recipe.MainColorFunction = new Tint();
            recipe.MainPrintFunction = new DarkMarks();
            recipe.MainChippingFunction = new Chips(); // NG, but no row in FuncNameId: no code
            CoreManager.Instance.opDic = new Dictionary<string, string>
            {
                ["Roi.Edges"] = "1|40", ["Color.Tint"] = "5|12", ["Print.DarkMarks"] = "17|3",
            };

            // Codes pad each part to three digits: "1|40" becomes "001|040". They are joined by
            // commas in Roi, Color, Print order. Chips is NG but has no row, so the flag stays
            // without a code, and SignId stays 0 because isPriority is off.
            Cell cell = Parts.Inspect(4);

            Assert.Equal(4, cell.CellId);
            Assert.Equal(2, cell.Quality);
            Assert.Equal("001|040,005|012,017|003", cell.NgType);
            Assert.True(cell.ChippingNG);
            Assert.Equal(0, cell.SignId);
        }

        [Fact]
        public void DetectorsFlaggingNgAtTheSameMomentBothKeepTheirCode()
        {
            // Both detectors must reach SignalAndWait before either goes on. A single-threaded run
            // would block forever, so this test needs FrontProcess to run Print and Chipping
            // concurrently.
            var gate = new Barrier(2);
            Parts.Fresh(new Recipe { MainPrintFunction = new DarkMarks { Gate = gate }, MainChippingFunction = new Chips { Gate = gate } });
            CoreManager.Instance.opDic = new Dictionary<string, string> { ["Print.DarkMarks"] = "17|3", ["Chipping.Chips"] = "9|4" };

            // 300 parts give concurrent code appends many chances to lose one. The codes are
            // sorted because the two threads may finish in either order.
            for (int id = 0; id < 300; id++)
            {
                Assert.Equal(new[] { "009|004", "017|003" }, Parts.Inspect(id).NgType.Split(',').OrderBy(code => code));
            }
        }

        [Fact]
        public void AFailureAfterTheDetectorsGradesNgAndLeavesTheGrabbedImageWhole()
        {
            Parts.Fresh();
            Config.Instance.UseEarlyWarning = true;
            Config.Instance.EarlyWarningSingleNg = true;
            // Part 1 runs with EarlyWarningSingleNg on; switching the mode off afterwards makes
            // part 2 hit a failure once its detectors have run.
            Parts.Inspect(1);
            Config.Instance.EarlyWarningSingleNg = false; // the per-category history has no "NG" queue
            HObject grabbed = Parts.Image();

            Cell cell = Parts.Inspect(2, image: grabbed);

            Assert.Equal(2, cell.Quality);
            // The failure path must leave the caller's grabbed image initialized and give the cell
            // its own FrontRoiImage object.
            Assert.True(grabbed.IsInitialized());
            Assert.True(cell.FrontRoiImage.IsInitialized());
            Assert.NotSame(grabbed, cell.FrontRoiImage);
        }

        [Fact]
        public void IsPrioritySignsTheNgWithTheSmallestSecondCode()
        {
            Parts.Fresh(new Recipe { MainColorFunction = new Tint(), MainPrintFunction = new DarkMarks() });
            Config.Instance.isPriority = true;
            CoreManager.Instance.opDic = new Dictionary<string, string> { ["Color.Tint"] = "5|100", ["Print.DarkMarks"] = "17|12" };

            // Color's second code is 100 and Print's is 12; the smaller one, 12, becomes SignId.
            Assert.Equal(12, Parts.Inspect().SignId);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OnlyOneNgKeepsTheNgOfLowestPriorityAndItOutranksThePancake(bool cameraRecipe)
        {
            var recipe = new Recipe { MainPrintFunction = new DarkMarks(), MainChippingFunction = new Chips() };
            // When cameraRecipe is true, the singleton's Recipe is empty, so NG can only come from
            // RecipesForMultiCamera[recipeIndex]. When it is false, the same detectors sit in
            // Recipe itself; both cases must agree.
            Parts.Fresh(cameraRecipe ? new Recipe() : recipe);
            CoreManager.Instance.RecipesForMultiCamera = new List<Recipe> { new Recipe(), recipe };
            Config.Instance.IsMultiRecipe = cameraRecipe;
            Config.Instance.FormNum = 2;
            Config.Instance.bOnlyOneNg = true;
            Config.Instance.UseFY5400L = true;
            // Chipping's Priority 2 is lower than Print's 5, so Chipping is kept and PrintNG is
            // cleared. qualityBLevel takes Chipping's ProLevel 4, and AlgorithmNameEn takes the
            // kept detector's DisplayName.
            CoreManager.Instance.opPriority = new Dictionary<string, PlPriority>
            {
                ["Chipping"] = new PlPriority { Classification = "Chipping", NameEn = "Chipping", Priority = 2, ProLevel = 4 },
                ["Print"] = new PlPriority { Classification = "Print", NameEn = "Print", Priority = 5, ProLevel = 3 },
            };
            // A pancake flag less than a second old with UseFY5400L on would grade the part NG by
            // itself. The assert that PanCakeNG is false shows the kept detector NG outranks it.
            CoreManager.Instance._panCakeNg = true;
            CoreManager.Instance._panCakeNgDate = DateTime.Now;

            Cell cell = Parts.Inspect(cell: new Cell { recipeIndex = 1 });

            Assert.Equal(2, cell.Quality);
            Assert.True(cell.ChippingNG);
            Assert.False(cell.PrintNG);
            Assert.False(cell.PanCakeNG);
            Assert.Equal(4, cell.qualityBLevel);
            Assert.Equal("Chipping", cell.qualityBNameEn);
            Assert.Equal("Chips", cell.AlgorithmNameEn);
        }

        [Fact]
        public void OnlyOneNgWithoutRankedNgKeepsEveryNg()
        {
            // Chipping has no row, and Print's row has no Classification. With this table neither
            // NG is chosen, so both flags stay and qualityBLevel stays 0.
            Parts.Fresh(new Recipe { MainPrintFunction = new DarkMarks(), MainChippingFunction = new Chips() });
            Config.Instance.bOnlyOneNg = true;
            CoreManager.Instance.opPriority = new Dictionary<string, PlPriority>
            {
                ["Print"] = new PlPriority { NameEn = "Print", Priority = 999, ProLevel = 3 },
            };

            Cell cell = Parts.Inspect();

            Assert.True(cell.PrintNG && cell.ChippingNG);
            Assert.Equal(0, cell.qualityBLevel);
        }

        [Theory]
        [InlineData(true, 0.0, true)]
        [InlineData(true, 1.5, false)]
        [InlineData(false, 0.0, false)]
        public void PancakeFlagGradesOnePartNgWithinOneSecondWithTheIoCard(bool useFY5400L, double ageSeconds, bool ng)
        {
            CoreManager core = Parts.Fresh();
            Config.Instance.UseFY5400L = useFY5400L;
            core._panCakeNg = true;
            // Cases: with the IO card and an age of 0 s, the first part is pancake NG and the flag
            // is cleared. At 1.5 s it is past the one-second window, and without UseFY5400L the
            // flag is not used; in both of those the part is OK and the flag stays set.
            core._panCakeNgDate = DateTime.Now.AddSeconds(-ageSeconds);

            Cell first = Parts.Inspect(1);

            Assert.Equal(ng, first.PanCakeNG);
            Assert.Equal(ng ? 2 : 1, first.Quality);
            Assert.Equal(!ng, core._panCakeNg);
            // The second part is OK in every case: the flag was either cleared by the first part
            // or isn't used.
            Assert.Equal(1, Parts.Inspect(2).Quality);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OriginalImageAlgorithmRunsOnTheGrabbedImageElseOnTheRoiImage(bool original)
        {
            var fragment = new Fragment();
            Parts.Fresh(new Recipe { MainRoiFunction = new Edges(), MainSurfaceDetection10Function = fragment });
            Config.Instance.UseOriginalImageAlgorithm = original;
            HObject grabbed = Parts.Image(12);

            Parts.Inspect(image: grabbed);

            // With the original-image option, Fragment gets the grabbed 12-wide object itself.
            // Without it, Fragment gets Edges' 4-wide output.
            Assert.Equal(original ? 12 : 4, fragment.Seen.Width);
            Assert.Equal(original, ReferenceEquals(grabbed, fragment.Seen));
        }

        [Fact]
        public void FailingOriginalImageAlgorithmGradesThePartNgAndRunsNoDetector()
        {
            Parts.Fresh(new Recipe { MainSurfaceDetection10Function = new Fragment { Fail = true }, MainPrintFunction = new MarkRecorder() });
            Config.Instance.UseOriginalImageAlgorithm = true;

            // The original-image algorithm throws before the detectors. The part is graded NG (2),
            // ColorClass stays 0, and the Print detector never runs.
            Cell cell = Parts.Inspect();

            Assert.Equal(2, cell.Quality);
            Assert.Equal(0, cell.ColorClass);
            Assert.False(MarkRecorder.Ran);
        }

        class MarkRecorder : Print
        {
            public static bool Ran;
            /// <summary>
            /// Ran is static so the test can read it after FrontProcess; the constructor resets it
            /// so only this recipe's run counts.
            /// </summary>
            public MarkRecorder() { Ran = false; }
            public override void Process(HObject i, out HObject o, Cell c) { Ran = true; o = i; }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ThreadTimeLimitStopsWaitingForASlowDetector(bool limited)
        {
            // Delay 400 ms against a 50 ms limit: with the limit on, FrontProcess stops waiting
            // before PrintNG is set and the part grades 1; without it, the flag lands and the part
            // grades 2.
            Parts.Fresh(new Recipe { MainPrintFunction = new DarkMarks { Delay = 400 } });
            Parts.Private("_useAlgorithmThreadTimeLimit", limited);
            // The boxed int must match the field's type for SetValue to accept it.
            Parts.Private("_algorithmThreadTimeLimit", 50);

            Assert.Equal(limited ? 1 : 2, Parts.Inspect().Quality);
        }
    }
}
