/*
 * Runs the front-side path end to end: images in a folder act as the camera, a TcpClient plays the
 * peer on the link, and BrightPartRoi and DarkSpotPrint from the loaded plug-ins are the recipe
 * parts. Each test starts with a fresh settings folder and new managers, then sets Config and
 * CommConfig and saves them before AoiStartup.Init, or the same steps one by one, reads them. A
 * trigger line holding a cell id comes back as the id, the quality (1 OK, 2 NG), a zero and the
 * NgType. The helpers draw the images, send one line and read one answer, count saved files and
 * pick a free port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FennoTor.Halcon.Framework;
using HalconDotNet;
using StandInPlugins;
using Xunit;

namespace FennoTor.Halcon.Tests
{
    /// <summary>
    /// A trigger line on the link -> grab from the camera folder -> FrontProcess with the recipe's
    /// ROI and Print parts -> the graded cell back on the link.
    /// </summary>
    public class TriggerTests
    {
        [Fact]
        public void TriggerLinesComeBackGradedByTheImagesOfTheCameraFolder()
        {
            string dir = TestEnv.WithDatabase();
            TestEnv.NewManagers();
            string camera = Directory.CreateDirectory(Path.Combine(dir, "camera")).FullName;
            // The answers below show that each trigger grabs one image in name order: a marked
            // part, then a clean part, then an empty slot.
            WriteImage(camera, "1.bmp", part: true, mark: true);
            WriteImage(camera, "2.png", part: true, mark: false);
            WriteImage(camera, "3.bmp", part: false, mark: false);
            CoreManager core = CoreManager.Instance;
            core.Recipe = new Recipe
            {
                MainRoiFunction = core.Plugins.RoiFunctions.OfType<BrightPartRoi>().Single(),
                MainPrintFunction = core.Plugins.PrintFunctions.OfType<DarkSpotPrint>().Single()
            };
            string recipe = Path.Combine(dir, "standin.rcp");
            // Saved and made the default recipe, so Init has it to load.
            core.SaveRecipe(recipe);
            Config.Instance.DefaultRecipePath = recipe;
            Config.Instance.FrontCameraDeviceId = camera;
            Config.Instance.DefaultFrontCameraName = "FolderCamera";
            Config.Instance.DefaultCommName = "CommonCommunicationDll";
            Config.Instance.SaveImageFrontEnable = true;
            Config.Instance.SaveImageFrontAll = true;
            Config.Instance.SaveImageFrontPath = Path.Combine(dir, "Front");
            Config.Instance.SaveConfig();
            CommConfig.LocIP = "127.0.0.1";
            CommConfig.LocPort = FreePort().ToString();

            TestEnv.Sql("DELETE FROM FuncNameId; DELETE FROM Cells");
            // The identity of the new FuncNameId row is the code. The NgType expected below is
            // that identity and the priority 3, each padded to three digits, so identity 1 gives
            // 001|003.
            int code = TestEnv.Sql<int>("INSERT INTO FuncNameId (Classification, FuncName, Priority) VALUES ('Print', 'DarkSpots', 3) SELECT CAST(SCOPE_IDENTITY() as int)")[0];

            AoiStartup.Init();
            var states = new List<SorterStatusType>();
            // Subscribed after Init, so only the changes the three triggers cause are recorded.
            core.OnSorterStateChanged += s => { lock (states) states.Add(s); };
            Assert.True(CameraManager.Instance.OpenFrontCamera());
            Assert.True(CommManager.Instance.OpenComm());
            try
            {
                // The timeout makes a missing answer fail the read after 20 s instead of hanging
                // the test.
                using var client = new TcpClient(CommConfig.LocIP, int.Parse(CommConfig.LocPort)) { ReceiveTimeout = 20000 };
                var reader = new StreamReader(client.GetStream());
                var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };

                // The marked part is NG with the DarkSpots code, the clean part is OK, and the
                // empty slot is NG with no NgType.
                Assert.Equal($"7,2,0,{code:D3}|003", Send(writer, reader, "7"));
                Assert.Equal("8,1,0,", Send(writer, reader, "8"));
                Assert.Equal("9,2,0,", Send(writer, reader, "9"));
                // Each part moves the sorter to FrontEvaluation, then to FrontReady, for six
                // changes in all; they may arrive after the answer, so the test waits for them.
                Assert.True(SpinWait.SpinUntil(() => { lock (states) return states.Count == 6; }, 10000));
                Assert.Equal(Enumerable.Repeat(new[] { SorterStatusType.FrontEvaluation, SorterStatusType.FrontReady }, 3).SelectMany(s => s), states);
                // With SaveImageFrontAll on, the three parts leave one file each in Front/A,
                // Front/Print and Front itself; Files counts only the top level of each folder.
                Assert.True(SpinWait.SpinUntil(() => Files(dir, "Front", "A") == 1 && Files(dir, "Front", "Print") == 1 && Files(dir, "Front") == 1, 10000));

                // Each finished part is a row in Cells.
                Assert.Equal(new[] { $"7 2 {code:D3}|003", "8 1 ", "9 2 " }, TestEnv.Sql<(int, int, string)>("SELECT CellId, Quality, NgType FROM Cells ORDER BY Id").Select(r => $"{r.Item1} {r.Item2} {r.Item3}"));

                // The completion signal goes out on the same link as a plain PhotoFinished line.
                CommManager.Instance.SendPhotoCompletionSignal();
                Assert.Equal("PhotoFinished", reader.ReadLine());
            }
            finally
            {
                // Closed in finally so that a failed assert does not leave the listener and camera
                // held for the next test.
                CommManager.Instance.CloseComm();
                CameraManager.Instance.CloseFrontCamera();
            }
            Assert.False(CommManager.Instance.AvlComms.IsCommOn);
            // After CloseComm nothing listens on the port, so connecting is refused.
            Assert.Throws<SocketException>(() => new TcpClient(CommConfig.LocIP, int.Parse(CommConfig.LocPort)));
        }

        [Fact]
        public void UseNewCommLinkAndCameraByIndexAnswerATrigger()
        {
            string dir = TestEnv.WithDatabase();
            TestEnv.NewManagers();
            string camera = Directory.CreateDirectory(Path.Combine(dir, "camera")).FullName;
            WriteImage(camera, "only.png", part: true, mark: true);
            Config.Instance.UseNewComm = true;
            Config.Instance.FrontCameraDeviceId = camera;
            Config.Instance.DefaultFrontCameraIndex = 0;
            Config.Instance.SaveConfig();
            // The port comes from the config file beside the program when nothing filled it.
            int port = FreePort();
            string configPath = CommConfig.ConfigPath;
            // ConfigPath is static, so it is pointed at a file in the test folder and put back in
            // finally.
            CommConfig.ConfigPath = Path.Combine(dir, "config");
            File.WriteAllText(CommConfig.ConfigPath, $"LocIP||127.0.0.1\nLocPort||{port}\n");
            // Left blank, so OpenComm has to take the port from that file.
            CommConfig.LocPort = "";

            // AoiStartup.Init, step by step: in UseNewComm mode CommManager reads the link
            // settings from the database, which may not be running.
            CoreManager.Instance.Init();
            try
            {
                // In UseNewComm mode this reads the link settings from the database and may throw;
                // the test goes on without them.
                CommManager.Instance.Initialize();
            }
            catch (Exception)
            {
            }
            CameraManager.Instance.Initialize();
            CameraManager.Instance.OpenFrontCamera();
            try
            {
                Assert.True(CommManager.Instance.OpenComm());
                using var client = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 20000 };
                var reader = new StreamReader(client.GetStream());
                var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };

                // No recipe: no algorithm runs and the grabbed part is OK.
                Assert.Equal("5,1,0,", Send(writer, reader, "5"));
            }
            finally
            {
                CommManager.Instance.CloseComm();
                CameraManager.Instance.CloseFrontCamera();
                CommConfig.ConfigPath = configPath;
            }
        }

        [Fact]
        public void ATriggeredPartLeavesOneZoomImageOnlyWithSaveZoomImageOn()
        {
            string cwd = Directory.GetCurrentDirectory();
            // The same trigger runs once with SaveZoomImage on and once with it off, each time in
            // a new folder with new managers.
            foreach (bool on in new[] { true, false })
            {
                string dir = TestEnv.Fresh();
                TestEnv.NewManagers();
                string camera = Directory.CreateDirectory(Path.Combine(dir, "camera")).FullName;
                WriteImage(camera, "1.bmp", part: true, mark: false);
                Config.Instance.ConnectionString = Parts.NoDatabase;
                Config.Instance.SaveZoomImage = on;
                Config.Instance.FrontCameraDeviceId = camera;
                Config.Instance.DefaultFrontCameraName = "FolderCamera";
                Config.Instance.DefaultCommName = "CommonCommunicationDll";
                Config.Instance.SaveConfig();
                CommConfig.LocIP = "127.0.0.1";
                CommConfig.LocPort = FreePort().ToString();
                AoiStartup.Init();
                Cell done = null;
                // The handler receives the cell, an event array and its own index, and sets its
                // own event.
                CoreManager.Instance.OnFrontProcessFinished += (c, events, index) => { done = c; events[index].Set(); };
                CameraManager.Instance.OpenFrontCamera();
                // The zoom image is saved under ZoomImage in the current folder.
                Directory.SetCurrentDirectory(dir);
                try
                {
                    Assert.True(CommManager.Instance.OpenComm());
                    using var client = new TcpClient(CommConfig.LocIP, int.Parse(CommConfig.LocPort)) { ReceiveTimeout = 20000 };
                    Assert.Equal("4,1,0,", Send(new StreamWriter(client.GetStream()) { AutoFlush = true }, new StreamReader(client.GetStream()), "4"));
                    // TotalTime is set last, after the savers.
                    Assert.True(SpinWait.SpinUntil(() => done?.TotalTime > 0, 10000));

                    string[] zoom = Directory.Exists("ZoomImage") ? Directory.GetFiles("ZoomImage") : new string[0];
                    Assert.Equal(on ? 1 : 0, zoom.Length);
                    if (on)
                    {
                        Assert.Equal(".jpeg", Path.GetExtension(zoom[0]));
                        HOperatorSet.ReadImage(out HObject image, zoom[0]);
                        // The 40x30 grab is written as a 512x512 JPEG.
                        Assert.Equal(new[] { 512, 512 }, new[] { image.Width, image.Height });
                    }
                }
                finally
                {
                    Directory.SetCurrentDirectory(cwd);
                    CommManager.Instance.CloseComm();
                    CameraManager.Instance.CloseFrontCamera();
                }
            }
        }

        [Fact]
        public void AnEmptySlotIsNgWithRoiErrorOneAndNoDetectorRuns()
        {
            TestEnv.Fresh();
            TestEnv.NewManagers();
            CoreManager core = CoreManager.Instance;
            core.Recipe = new Recipe
            {
                MainRoiFunction = core.Plugins.RoiFunctions.OfType<BrightPartRoi>().Single(),
                MainPrintFunction = core.Plugins.PrintFunctions.OfType<DarkSpotPrint>().Single()
            };
            // An entry for Print.DarkSpots, so a Print NG would carry an NgType if the detector
            // ran.
            core.opDic["Print.DarkSpots"] = "12|3";
            HObject empty = Image(part: false, mark: false);
            // ColorClass is 4, so the reset to 0 checked below can be seen.
            var cell = new Cell { CellId = 9, ColorClass = 4 };

            // The image has no bright part, so the ROI step fails. The cell becomes NG with
            // RoiErrorType 1 and the whole image as its ROI image, and the print step is skipped.
            core.FrontProcess(empty, 9, cell);

            Assert.Equal(2, cell.Quality);
            Assert.Equal(1, cell.RoiErrorType);
            Assert.Equal(0, cell.ColorClass);
            Assert.Same(empty, cell.FrontRoiImage);
            // The all-dark image would be a Print NG had the detector run.
            Assert.False(cell.PrintNG);
            Assert.Equal("", cell.NgType);
        }

        [Fact]
        public void ARecipeWithPlugInPartsComesBackWithItsParameters()
        {
            string dir = TestEnv.Fresh();
            TestEnv.NewManagers();
            CoreManager core = CoreManager.Instance;
            BrightPartRoi roi = core.Plugins.RoiFunctions.OfType<BrightPartRoi>().Single();
            DarkSpotPrint print = core.Plugins.PrintFunctions.OfType<DarkSpotPrint>().Single();
            // Non-default values, so the loaded parts show that their parameters were saved rather
            // than rebuilt from defaults.
            roi.Threshold = 150;
            print.MaxDarkPercent = 2.5;
            core.Recipe = new Recipe { MainRoiFunction = roi, MainPrintFunction = print, EnablePrint = false };
            string file = Path.Combine(dir, "a.rcp");

            core.SaveRecipe(file);
            core.LoadRecipe(file, out Recipe loaded);

            // Loading sets RecipeName to the path that was read.
            Assert.Equal(file, loaded.RecipeName);
            Assert.Equal(150, Assert.IsType<BrightPartRoi>(loaded.MainRoiFunction).Threshold);
            Assert.Equal(2.5, Assert.IsType<DarkSpotPrint>(loaded.MainPrintFunction).MaxDarkPercent);
            Assert.False(loaded.EnablePrint);
        }

        /// <summary>
        /// A 40x30 grey image: dark background, a bright 30x20 part when part is set, and a dark
        /// 4x4 mark on the part when mark is set.
        /// </summary>
        private static HObject Image(bool part, bool mark)
        {
            // The pixel at (x, y) is Data[y * 40 + x], stored row by row. The background is 20,
            // the part is 200 over x 5 to 34 and y 5 to 24, and the mark is 30 over x 15 to 18 and
            // y 12 to 15. The mark is tested first, so it wins over the part.
            var image = new HObject(40, 30, 1, new byte[40 * 30]);
            for (int y = 0; y < 30; y++)
            {
                for (int x = 0; x < 40; x++)
                {
                    bool onPart = part && x >= 5 && x < 35 && y >= 5 && y < 25;
                    bool onMark = mark && x >= 15 && x < 19 && y >= 12 && y < 16;
                    image.Data[y * 40 + x] = (byte)(onMark ? 30 : onPart ? 200 : 20);
                }
            }
            return image;
        }

        private static void WriteImage(string folder, string name, bool part, bool mark)
        {
            // The file format is the extension without its dot, so "1.bmp" writes bmp and "2.png"
            // writes png.
            HOperatorSet.WriteImage(Image(part, mark), Path.GetExtension(name).Substring(1), 0, Path.Combine(folder, name));
        }

        private static string Send(StreamWriter writer, StreamReader reader, string line)
        {
            // One line goes out and one line comes back; the read blocks until the client's
            // ReceiveTimeout.
            writer.WriteLine(line);
            return reader.ReadLine();
        }

        private static int Files(params string[] folder)
        {
            string path = Path.Combine(folder);
            // A folder not yet made counts as zero, so the wait loops can poll before the savers
            // create it.
            return Directory.Exists(path) ? Directory.GetFiles(path).Length : 0;
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick a free loopback port; the listener is stopped at once so the
            // link can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
