/*
 * Drives the core's asynchronous inspection with a camera that always grabs, saved test recipes
 * and queued images. Each finished cell is collected through the front-process-finished event into
 * a blocking collection, which the tests read with a timeout. Handlers are attached only around a
 * test's run and detached in finally blocks, since the core is shared between tests. The
 * multi-camera tests first save a recipe whose print check passes and one whose check fails, and
 * point the configuration at them before Init, so a part's quality shows which recipe graded it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FennoTor.Halcon.Framework;
using HalconDotNet;
using Xunit;

namespace FennoTor.Halcon.Tests
{
    /// <summary>
    /// A camera that is always on and returns a new image from Parts.Image on every grab, so snaps
    /// never fail.
    /// </summary>
    class Grabber : IFrameGrabber
    {
        public string DisplayName => "Grabber";
        public bool IsCameraOn => true;
        public bool EnableGrab { get; set; }
        public bool Grabing { get; set; }
        public bool OpenCamera() => true;
        public bool CloseCamera() => true;
        public HObject GrabImage() => Parts.Image();
    }

    public class AsyncProcessTests
    {
        /// <summary>
        /// Filled from the core's finished event; the blocking collection lets Next wait for a cell
        /// that arrives from another thread.
        /// </summary>
        readonly BlockingCollection<Cell> _cells = new BlockingCollection<Cell>();

        void Collect(CoreManager core, bool on)
        {
            if (on) core.OnFrontProcessFinished += Finished;
            else core.OnFrontProcessFinished -= Finished;
        }

        /// <summary>
        /// Queues the cell for Next, then sets the event passed in at index.
        /// </summary>
        void Finished(Cell cell, AutoResetEvent[] events, int index)
        {
            _cells.Add(cell);
            events[index].Set();
        }

        /// <summary>
        /// Waits up to five seconds for the next finished cell and fails the test if none comes, so
        /// a stalled pipeline fails instead of hanging.
        /// </summary>
        Cell Next()
        {
            Assert.True(_cells.TryTake(out Cell cell, 5000), "no part finished");
            return cell;
        }

        [Fact]
        public void SnapsAreInspectedOldestFirstWithTheirCarrierDataUntilDisposed()
        {
            CoreManager core = Parts.Fresh(new Recipe { MainPrintFunction = new DarkMarks() });
            CameraManager.Instance.FrontCamera = new Grabber();
            core.imaDic.Clear();
            // Ids are snapped in descending order, so the expected 30, 20, 10 shows snapping
            // order, not id order; the carrier fields set before each snap must travel with that
            // snap, and only id 20 gets a colour-sensor NG.
            foreach (int id in new[] { 30, 20, 10 })
            {
                core._BoatID = "B" + id;
                core._TubeID = "T" + id;
                core._CraftID = "C" + id;
                core._NumberOfUse = "N" + id;
                core._WarmArea = "W" + id;
                core._ColorSensorNG = id == 20 ? "true" : "false";
                core.SnapFrontImageAsync(id);
                Thread.Sleep(2);
            }
            // The handler is attached only after all three snaps are stored, and processing starts
            // with InitAsyncProcess.
            Collect(core, true);
            try
            {
                core.InitAsyncProcess();
                Cell[] cells = { Next(), Next(), Next() };

                Assert.Equal(new[] { 30, 20, 10 }, cells.Select(c => c.CellId));
                Cell second = cells[1];
                Assert.Equal(new[] { "B20", "T20", "C20", "N20", "W20" },
                    new[] { second.BoatId, second.TubeID, second.CraftID, second.NumberOfUse, second.WarmArea });
                Assert.Equal(new[] { false, true, false }, cells.Select(c => c.ColorSensorNG));
                // The recipe's DarkMarks keeps its defaults, with which the test expects every
                // part to fail on print with quality 2.
                Assert.All(cells, c => Assert.True(c.PrintNG && c.Quality == 2));

                // After DisposeAsyncProcess a new snap is still stored in imaDic, but no cell
                // finishes within 300 ms.
                core.DisposeAsyncProcess();
                core.SnapFrontImageAsync(40);
                Assert.False(_cells.TryTake(out _, 300));
                Assert.Single(core.imaDic);
            }
            finally
            {
                // Reset so that the flag, the handler and imaDic carry nothing into the next test.
                core._isOnProcess = false;
                Collect(core, false);
                core.imaDic.Clear();
            }
        }

        /// <summary>
        /// Saves one.rcp with a passing DarkMarks and two.rcp with a failing one, then turns on
        /// multi-recipe mode for two windows, using the first file and the named second file,
        /// before Init; a name with no saved file leaves the second camera without a recipe.
        /// </summary>
        static CoreManager InitMultiCamera(string second)
        {
            CoreManager core = Parts.Fresh();
            string first = Path.Combine(Config.AppDataPath, "one.rcp");
            core.Recipe = new Recipe { MainPrintFunction = new DarkMarks { Ng = false } };
            core.SaveRecipe(first);
            core.Recipe = new Recipe { MainPrintFunction = new DarkMarks() };
            core.SaveRecipe(Path.Combine(Config.AppDataPath, "two.rcp"));
            Config.Instance.IsMultiRecipe = true;
            Config.Instance.FormNum = 2;
            Config.Instance.DefaultRecipePathForMuti = new[] { first, Path.Combine(Config.AppDataPath, second) };
            Config.Instance.SaveConfig();
            core.Init();
            return core;
        }

        [Fact]
        public void EachCameraQueueIsInspectedWithItsOwnRecipe()
        {
            CoreManager core = InitMultiCamera("two.rcp");
            Assert.Equal(2, core.RecipesForMultiCamera.Count);
            Collect(core, true);
            try
            {
                core.InitAsyncProcessForMultiCameras();
                // Each image is queued only after the previous cell has come back, so the first
                // cell out belongs to queue 2 and the next to queue 1.
                core._listAsyncProcessImage2.Enqueue(new AsyncProcessImage(5, Parts.Image()));
                Cell second = Next();
                core._listAsyncProcessImage1.Enqueue(new AsyncProcessImage(6, Parts.Image()));
                Cell first = Next();

                // Queue 2 maps to recipe and window index 1 and fails (quality 2); queue 1 maps to
                // index 0 and passes (quality 1).
                Assert.Equal(new[] { 5, 1, 1, 2 }, new[] { second.CellId, second.recipeIndex, second.windowIndex, second.Quality });
                Assert.Equal(new[] { 6, 0, 0, 1 }, new[] { first.CellId, first.recipeIndex, first.windowIndex, first.Quality });
            }
            finally
            {
                core.DisposeAsyncProcess();
                Collect(core, false);
            }
        }

        [Fact]
        public void BothCameraQueuesAtOnceWithEarlyWarningGradeEachPartByItsRecipe()
        {
            CoreManager core = InitMultiCamera("two.rcp");
            Config.Instance.UseEarlyWarning = true;
            // Mode 1 on a line that has run a while: each part counts a shared history of 200000 OK results.
            Config.Instance.EarlyWarningMode = 1;
            Config.Instance.EarlyWarningSingleNg = false;
            Config.Instance.EarlyWarningN = 1000000;
            Config.Instance.EarlyWarningM = 1000000;
            ((Dictionary<string, Queue<int>>)Parts.Private("_dicEarlyWarning")).Add("NG", new Queue<int>(new int[200000]));
            Collect(core, true);
            try
            {
                core.InitAsyncProcessForMultiCameras();
                // Even ids go to camera 1 and odd ids to camera 2, 100 each; the two queues finish
                // in any order, so the cells are sorted by CellId before checking.
                for (int id = 0; id < 200; id += 2)
                {
                    core._listAsyncProcessImage1.Enqueue(new AsyncProcessImage(id, Parts.Image()));
                    core._listAsyncProcessImage2.Enqueue(new AsyncProcessImage(id + 1, Parts.Image()));
                }
                Cell[] cells = Enumerable.Range(0, 200).Select(_ => Next()).OrderBy(c => c.CellId).ToArray();

                // The first camera's recipe passes every part, the second's fails every part.
                Assert.Equal(Enumerable.Range(0, 200).Select(id => id % 2 == 0 ? 1 : 2), cells.Select(c => c.Quality));
            }
            finally
            {
                core.DisposeAsyncProcess();
                Collect(core, false);
            }
        }

        [Fact]
        public void AMissingCameraRecipeDropsThePart()
        {
            CoreManager core = InitMultiCamera("gone.rcp");

            Assert.Null(core.RecipesForMultiCamera);
            // Without a recipe list, inspecting a part meant for recipe 1 gives null and leaves
            // the sorter in FrontWaiting.
            Assert.Null(Parts.Inspect(5, new Cell { recipeIndex = 1 }));
            Assert.Equal(SorterStatusType.FrontWaiting, core.SorterStatus);
        }

        [Fact]
        public void TestModeHandsEachQueuedSnapToTheFinishedHandlersAsAnOkCell()
        {
            CoreManager core = Parts.Fresh();
            core.imaDic.Clear();
            core.imaDic.Add("snap", Parts.Image());
            Collect(core, true);
            // In test mode ProcessAsyncTest takes the snap stored in imaDic, empties it and
            // reports a cell of quality 1 and colour class 1.
            core.test = true;
            try
            {
                core.ProcessAsyncTest();
                Cell cell = Next();

                Assert.Equal(new[] { 1, 1 }, new[] { cell.Quality, cell.ColorClass });
                Assert.Empty(core.imaDic);
            }
            finally
            {
                core.test = false;
                Collect(core, false);
            }
        }
    }
}
