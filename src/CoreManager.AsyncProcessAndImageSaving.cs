/*
 * Queues front-camera images and feeds them one at a time to FrontProcess on a background thread,
 * then files inspected images into folders by result. SnapFrontImageAsync grabs an image and adds
 * a clone to imaDic, under a key that packs a timestamp and the part's tracking fields. The worker
 * started by ProcessAsync takes the smallest key, rebuilds a Cell from it, processes the image,
 * then disposes and removes the entry. _asyncSnapLock guards imaDic between the two sides, and
 * _isOnProcess starts and stops the worker. The two save methods check free disk space, pick a
 * folder from Cell.Quality and its first set NG flag, and write according to the Config save
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FennoTor.Halcon.Framework;
using HalconDotNet;

namespace FennoTor.Halcon {
    public partial class CoreManager {

        /// <summary>
        /// Sets _isOnProcess before ProcessAsync starts the thread, because the worker's outer loop
        /// ends as soon as it reads the flag as false. Each call creates and starts another worker
        /// thread.
        /// </summary>
        public void InitAsyncProcess() {

            _isOnProcess = true;
            ProcessAsync();
        }

        /// <summary>
        /// Stops the worker by clearing _isOnProcess, which both of its loops test. It then drops
        /// any images still queued, and those entries are never passed to FrontProcess.
        /// </summary>
        public void DisposeAsyncProcess() {
            _isOnProcess = false;

            // Gives the worker a second to see the cleared flag and leave its loops before the
            // queue is emptied under the lock.
            Thread.Sleep(1000);
            if (imaDic.Count > 0) {
                lock (_asyncSnapLock) {
                    imaDic.Clear();
                }
            }
        }

        /// <summary>
        /// Grabs one front image for part id and queues it for the worker. When CameraManager has
        /// no front camera, it only logs.
        /// </summary>
        public void SnapFrontImageAsync(int id) {
            if (CameraManager.Instance.FrontCamera != null) {

                System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
                stopwatch.Restart();
                HObject ho_ImageFront = CameraManager.Instance.FrontCamera.GrabImage();
                // Grab duration in milliseconds, measured from Restart to just after GrabImage
                // returns.
                FrontGrabTime = stopwatch.Elapsed.TotalMilliseconds;
                SorterStatus = SorterStatusType.FrontEvaluation;

                Utility.Logging.Log.Debug("SnapFrontImageAsync ID = " + id.ToString());

                DateTime now = DateTime.Now;
                // Key layout when split on '|': field 0 is a 17-digit local timestamp (year,
                // month, day, hour, minute, second, millisecond, zero-padded, so 9:05:07.042 ends
                // in 090507042), field 1 is the part id, and fields 2 to 7 hold boat, tube, craft,
                // number of use, warm area and the color sensor flag. ProcessAsync reads fields by
                // these positions, so no value may contain '|'.
                string imaID = string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}{6:D3}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond)+"|"+id.ToString()+"|" + _BoatID + "|" + _TubeID + "|" + _CraftID + "|" + _NumberOfUse+"|"+_WarmArea+"|"+ _ColorSensorNG;

                lock (_asyncSnapLock) {
                    // Dictionary.Add throws when an identical key already exists, so two snaps
                    // must differ in time or in one of the fields. The queue keeps the clone,
                    // which the worker disposes later, and the grabbed object is disposed at once.
                    imaDic.Add(imaID, ho_ImageFront.Clone());
                    ho_ImageFront.Dispose();
                    Utility.Logging.Log.Debug("Snap _asyncSnapLock Add Id  = " + imaID);

                }
            } else {

                Utility.Logging.Log.Info("Front Camera Is Null!");
            }
        }

        /// <summary>
        /// Starts the background worker. The outer loop repeats while _isOnProcess is true, and the
        /// inner loop drains imaDic one entry per pass, so a snap added during processing is picked
        /// up on a later pass.
        /// </summary>
        public void ProcessAsync() {
            string imaID = "";
            _thread = new Thread(() => {
                while (_isOnProcess) {
                    while (imaDic.Count > 0 && _isOnProcess) {

                        Utility.Logging.Log.Debug(" imaDic.Count =" + imaDic.Count);

                        HObject image;
                        lock (_asyncSnapLock) {
                            // Keys.Min picks the earliest snap, because every key starts with the
                            // same fixed-width timestamp. Only the key and image reference are
                            // read under the lock, and the entry stays in the dictionary while it
                            // is processed.
                            imaID = imaDic.Keys.Min();
                            image = imaDic[imaID];
                        }

                        Cell cell = new Cell();
                        try {
                            // Rebuilds the part's tracking data from key fields 1 to 7. A failed
                            // conversion leaves the block early, so the fields after the failing
                            // one keep their Cell defaults. ColorSensorNG is set only when field 7
                            // is exactly the lowercase string "true".
                            cell.CellId = Convert.ToInt32(imaID.Split('|')[1]);
                            cell.BoatId = imaID.Split('|')[2];
                            cell.TubeID = imaID.Split('|')[3];
                            cell.CraftID = imaID.Split('|')[4];
                            cell.NumberOfUse = imaID.Split('|')[5];
                            cell.WarmArea = imaID.Split('|')[6];
                            if (imaID.Split('|')[7] == "true") {
                                cell.ColorSensorNG = true;
                            }
                        } catch (Exception) {

                           
                        }

                        Utility.Logging.Log.Debug("FrontProcess ID = " + Convert.ToInt32(imaID.Split('|')[1]));
                        // FrontProcess receives the queued image, the part id taken from key field
                        // 1, and the rebuilt cell.
                        FrontProcess(image, Convert.ToInt32(imaID.Split('|')[1]), cell);


                        lock (_asyncSnapLock) {
                            // Removal happens only after FrontProcess returns. The ContainsKey
                            // check covers an entry that DisposeAsyncProcess already cleared in
                            // the meantime. Otherwise the stored image is disposed and the key
                            // removed, so the next pass takes the next-earliest key.
                            if (imaDic.ContainsKey(imaID)) {
                                imaDic[imaID]?.Dispose();
                                imaDic.Remove(imaID);
                                Utility.Logging.Log.Debug("Process _asyncSnapLock Remove Id  = " + imaID);
                                imaID = "";
                            }
                        }
                    }
                }
            });
            _thread.Start();
        }

        /// <summary>
        /// Returns null when no front camera is set, since ?. then skips GrabImage.
        /// </summary>
        private HObject SnapFrontImage() {
            return CameraManager.Instance.FrontCamera?.GrabImage();
        }

        /// <summary>
        /// Returns null when no back camera is set, since ?. then skips GrabImage.
        /// </summary>
        private HObject SnapBackImage() {
            return CameraManager.Instance.BackCamera?.GrabImage();
        }



        /// <summary>
        /// Returns TotalSize of the drive whose root name, such as "D:\", occurs in the given path.
        /// If several drives match, the last one in GetDrives order wins, and if none match the
        /// result is 0. Example: "D:\Images\Front" contains "D:\", so the size of D is returned.
        /// </summary>
        public long GetHardDiskSpace(string str_HardDiskName) {
            long totalSize = 0;
            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (System.IO.DriveInfo drive in drives) {
                if (str_HardDiskName.Contains(drive.Name)) {
                    totalSize = drive.TotalSize;
                }
            }
            return totalSize;
        }

        /// <summary>
        /// Matches drives the same way as GetHardDiskSpace but returns TotalFreeSpace, which counts
        /// all free bytes on the volume, not only those available to the current user. Returns 0
        /// when no drive matches.
        /// </summary>
        public long GetHardDiskFreeSpace(string str_HardDiskName) {
            long freeSpace = 0;
            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (System.IO.DriveInfo drive in drives) {
                if (str_HardDiskName.Contains(drive.Name)) {
                    freeSpace = drive.TotalFreeSpace;
                }
            }
            return freeSpace;
        }

        

        /// <summary>
        /// Saves an inspected front image under SaveImageFrontPath, in a subfolder chosen from the
        /// result, named by the current local time to the millisecond. Nothing is written when free
        /// space is below 20% of the drive.
        /// </summary>
        private void SaveFrontImage(HObject obj, Cell cell) {
            DateTime now = DateTime.Now;
            if (!System.IO.Directory.Exists(Config.Instance.SaveImageFrontPath))
                System.IO.Directory.CreateDirectory(Config.Instance.SaveImageFrontPath);

            // Default path, used when Quality is neither 1 nor 2: the root folder plus a name
            // shaped like yyyyMMdd-HHmmssfff with no extension, so a save at 9:05:07.042 ends in
            // -090507042.
            string filePath = Config.Instance.SaveImageFrontPath + "\\" + string.Format("{0:D4}{1:D2}{2:D2}-{3:D2}{4:D2}{5:D2}{6:D3}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond);

            //硬盘的容量
            long hardDiskSize = GetHardDiskSpace(System.IO.Path.GetFullPath(Config.Instance.SaveImageFrontPath));
            //硬盘的剩余容量
            long hardDiskFreeSize = GetHardDiskFreeSpace(System.IO.Path.GetFullPath(Config.Instance.SaveImageFrontPath));
            // Free space below a fifth of the drive skips the save entirely. Example: 150 GB free
            // of 1000 GB gives 0.15 and returns, while 300 of 1000 gives 0.3 and continues. If no
            // drive matched, both sizes are 0, 0.0/0 is NaN, the comparison is false and saving
            // continues.
            if (1.0 * hardDiskFreeSize / hardDiskSize < 0.2)
                return;

            string folder = null;

            // Quality 1 goes to subfolder A, named by the same timestamp.
            if (cell.Quality == 1) {

                folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "A";
                if (!System.IO.Directory.Exists(folder)) {
                    System.IO.Directory.CreateDirectory(folder);
                }
                filePath = folder + "\\" + string.Format("{0:D4}{1:D2}{2:D2}-{3:D2}{4:D2}{5:D2}{6:D3}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond);
            } else if (cell.Quality == 2) {
                // Only the first set NG flag, in this order, chooses the folder, so a part that
                // fails both Roi and Color is filed under Roi. With no flag set, the image goes to
                // the root folder.
                if (cell.RoiNg) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "Roi";
                } else if (cell.ColorNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "Color";
                } else if (cell.CANG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "CA";
                } else if (cell.BackgroundNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "BackGround";
                } else if (cell.ChamferNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "Chamfer";
                } else if (cell.ChippingNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "Chipping";
                } else if (cell.DarkStainNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "DarkStain";
                } else if (cell.FingerWidthNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "FingerWidth";
                } else if (cell.PrintNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "Print";
                } else if (cell.Print2NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "Print2";
                } else if (cell.SlurryNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "Slurry";
                } else if (cell.StainNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "Stain";
                } else if (cell.SurfaceNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "Surface";
                } else if (cell.TemplateNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "Template";
                } else if (cell.WhitePointNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "WhitePoint";
                } else if (cell.SurfaceDetection1NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "SurfaceDetection1";
                } else if (cell.SurfaceDetection2NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "SurfaceDetection2";
                } else if (cell.SurfaceDetection3NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "SurfaceDetection3";
                } else if (cell.SurfaceDetection4NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "SurfaceDetection4";
                } else if (cell.SurfaceDetection5NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "SurfaceDetection5";
                } else if (cell.SurfaceDetection6NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "SurfaceDetection6";
                } else if (cell.SurfaceDetection7NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "SurfaceDetection7";
                } else if (cell.SurfaceDetection8NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "SurfaceDetection8";
                } else if (cell.SurfaceDetection9NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "SurfaceDetection9";
                } else if (cell.SurfaceDetection10NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + "SurfaceDetection10";
                } else {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar;
                }
                // The folder is created on demand, because the first image of each defect class
                // may arrive before its folder exists.
                if (!System.IO.Directory.Exists(folder)) {
                    System.IO.Directory.CreateDirectory(folder);
                }
                filePath = folder + "\\" + string.Format("{0:D4}{1:D2}{2:D2}-{3:D2}{4:D2}{5:D2}{6:D3}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond);

            }

            // The save flags are checked in order and only the first one set applies:
            // SaveImageFrontAll saves every result, SaveImageFrontA only Quality 1,
            // SaveImageFrontOnlyNg only Quality 2. With none set nothing is written, although the
            // folders above may already have been created.
            if (Config.Instance.SaveImageFrontAll) {
                SaveImage(obj, filePath);
            } else if (Config.Instance.SaveImageFrontA) {
                if (cell.Quality == 1) {
                    SaveImage(obj, filePath);
                }
            } else if (Config.Instance.SaveImageFrontOnlyNg) {
                if (cell.Quality == 2) {
                    SaveImage(obj, filePath);
                }
            }
            Utility.Logging.Log.Debug("save images is finished");
        }

        /// <summary>
        /// Variant of SaveFrontImage. It also sets IsHarddiskFull, groups images by production
        /// date, shift and boat, names NG folders through _opSaveName, and stores the image path
        /// for parts that have a database id.
        /// </summary>
        private void SaveFrontImageSkinkTW(HObject obj, Cell cell) {
            DateTime now = DateTime.Now;
            if (!System.IO.Directory.Exists(Config.Instance.SaveImageFrontPath))
                System.IO.Directory.CreateDirectory(Config.Instance.SaveImageFrontPath);

            string filePath = null;


            //硬盘的容量
            long hardDiskSize = GetHardDiskSpace(System.IO.Path.GetFullPath(Config.Instance.SaveImageFrontPath));
            //硬盘的剩余容量
            long hardDiskFreeSize = GetHardDiskFreeSpace(System.IO.Path.GetFullPath(Config.Instance.SaveImageFrontPath));
            // Uses the same 20% free-space rule as SaveFrontImage. IsHarddiskFull records the
            // result of every call, so it clears again once space is freed.
            if (1.0 * hardDiskFreeSize / hardDiskSize < 0.2) {
                IsHarddiskFull = true;
                return;
            } else {
                IsHarddiskFull = false;
            }

            string folder = null;

            // Times before the time of day in Constants.DayTime count toward the previous date.
            // Example: with DayTime at 08:00, an image taken at 02:30 goes into the previous day's
            // date folder. Only the date is shifted here.
            if (now.TimeOfDay < Constant.Constants.DayTime.TimeOfDay) {
                now = now.AddDays(-1);
            }

            // Builds the relative path: a yyyyMMdd date folder, then one of two fixed shift folder
            // names picked by InTimeSpan(), then the boat ID, or a fixed fallback name when BoatId
            // is null or empty. It ends in a separator so the class folder can be appended
            // directly.
            string savePath = now.Year.ToString().PadLeft(4, '0') + now.Month.ToString().PadLeft(2, '0') + now.Day.ToString().PadLeft(2, '0') + System.IO.Path.DirectorySeparatorChar + (InTimeSpan() ? "白班" : "夜班") + System.IO.Path.DirectorySeparatorChar + ((cell.BoatId != null && cell.BoatId != "") ? cell.BoatId : "无舟号") + System.IO.Path.DirectorySeparatorChar;

            if (cell.Quality == 1) {

                folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + "A";
                if (!System.IO.Directory.Exists(folder)) {
                    System.IO.Directory.CreateDirectory(folder);
                }
                // Quality 1 files are named by a running number, the folder's current file count
                // plus one, with no padding and no cell id. With 41 files present, the next file
                // is "42". The count includes every file in the folder.
                filePath = folder + System.IO.Path.DirectorySeparatorChar + (System.IO.Directory.GetFiles(folder).Length + 1);

            } else if (cell.Quality == 2) {
                // The recipe the part was inspected with, as FrontProcess picks it.
                Recipe recipe = Config.Instance.IsMultiRecipe && Config.Instance.FormNum > 1 && cell.recipeIndex >= 0 && cell.recipeIndex < Config.Instance.FormNum ? Instance.RecipesForMultiCamera[cell.recipeIndex] : Instance.Recipe;
                // Each NG class looks up _opSaveName with the class prefix plus the display name
                // of the recipe's main function for that class, such as "Roi." plus that name. It
                // falls back to the class name when there is no entry. When the function is null,
                // the key is just the prefix, such as "Roi.".
                if (cell.RoiNg) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("Roi." + recipe.MainRoiFunction?.DisplayName) ? _opSaveName["Roi." + recipe.MainRoiFunction?.DisplayName] : "Roi");
                } else if (cell.ColorNG) {
                    // Color failures with Remark "0" or "2" go to two fixed folder names,
                    // bypassing _opSaveName. Any other Remark uses the lookup.
                    if (cell.Remark == "0") {
                        folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + "红片";
                    } else if (cell.Remark == "2") {
                        folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + "发白";
                    } else {
                        folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("Color." + recipe.MainColorFunction?.DisplayName) ? _opSaveName["Color." + recipe.MainColorFunction?.DisplayName] : "Color");
                    }

                } else if (cell.CANG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("CA." + recipe.MainCAFunction?.DisplayName) ? _opSaveName["CA." + recipe.MainCAFunction?.DisplayName] : "CA");
                } else if (cell.BackgroundNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("BackGround." + recipe.MainBackgroundFunction?.DisplayName) ? _opSaveName["BackGround." + recipe.MainBackgroundFunction?.DisplayName] : "BackGround");
                } else if (cell.ChamferNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("Chamfer." + recipe.MainChamferFunction?.DisplayName) ? _opSaveName["Chamfer." + recipe.MainChamferFunction?.DisplayName] : "Chamfer");
                } else if (cell.ChippingNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("Chipping." + recipe.MainChippingFunction?.DisplayName) ? _opSaveName["Chipping." + recipe.MainChippingFunction?.DisplayName] : "Chipping");
                } else if (cell.DarkStainNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("DarkStain." + recipe.MainDarkStainFunction?.DisplayName) ? _opSaveName["DarkStain." + recipe.MainDarkStainFunction?.DisplayName] : "DarkStain");
                } else if (cell.FingerWidthNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("FingerWidth." + recipe.MainFingerWidthFunction?.DisplayName) ? _opSaveName["FingerWidth." + recipe.MainFingerWidthFunction?.DisplayName] : "FingerWidth");
                } else if (cell.PrintNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("Print." + recipe.MainPrintFunction?.DisplayName) ? _opSaveName["Print." + recipe.MainPrintFunction?.DisplayName] : "Print");
                } else if (cell.Print2NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("Print2." + recipe.MainPrint2Function?.DisplayName) ? _opSaveName["Print2." + recipe.MainPrint2Function?.DisplayName] : "Print2");
                } else if (cell.StainNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("Stain." + recipe.MainDarkStainFunction?.DisplayName) ? _opSaveName["Stain." + recipe.MainDarkStainFunction?.DisplayName] : "Stain");
                } else if (cell.SurfaceNG) {
                    // SurfaceNG is filed under the LightStain key and the LightStain fallback
                    // name.
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("LightStain." + recipe.MainLightStainFunction?.DisplayName) ? _opSaveName["LightStain." + recipe.MainLightStainFunction?.DisplayName] : "LightStain");
                } else if (cell.TemplateNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("Template." + recipe.MainTemplateFunction?.DisplayName) ? _opSaveName["Template." + recipe.MainTemplateFunction?.DisplayName] : "Template");
                } else if (cell.WhitePointNG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("WhitePoint." + recipe.MainWhitePointFunction?.DisplayName) ? _opSaveName["WhitePoint." + recipe.MainWhitePointFunction?.DisplayName] : "WhitePoint");
                } else if (cell.SurfaceDetection1NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("SurfaceDetection1." + recipe.MainSurfaceDetection1Function?.DisplayName) ? _opSaveName["SurfaceDetection1." + recipe.MainSurfaceDetection1Function?.DisplayName] : "SurfaceDetection1");
                } else if (cell.SurfaceDetection2NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("SurfaceDetection2." + recipe.MainSurfaceDetection2Function?.DisplayName) ? _opSaveName["SurfaceDetection2." + recipe.MainSurfaceDetection2Function?.DisplayName] : "SurfaceDetection2");
                } else if (cell.SurfaceDetection3NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("SurfaceDetection3." + recipe.MainSurfaceDetection3Function?.DisplayName) ? _opSaveName["SurfaceDetection3." + recipe.MainSurfaceDetection3Function?.DisplayName] : "SurfaceDetection3");
                } else if (cell.SurfaceDetection4NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("SurfaceDetection4." + recipe.MainSurfaceDetection4Function?.DisplayName) ? _opSaveName["SurfaceDetection4." + recipe.MainSurfaceDetection4Function?.DisplayName] : "SurfaceDetection4");
                } else if (cell.SurfaceDetection5NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("SurfaceDetection5." + recipe.MainSurfaceDetection5Function?.DisplayName) ? _opSaveName["SurfaceDetection5." + recipe.MainSurfaceDetection5Function?.DisplayName] : "SurfaceDetection5");
                } else if (cell.SurfaceDetection6NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("SurfaceDetection6." + recipe.MainSurfaceDetection6Function?.DisplayName) ? _opSaveName["SurfaceDetection6." + recipe.MainSurfaceDetection6Function?.DisplayName] : "SurfaceDetection6");
                } else if (cell.SurfaceDetection7NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("SurfaceDetection7." + recipe.MainSurfaceDetection7Function?.DisplayName) ? _opSaveName["SurfaceDetection7." + recipe.MainSurfaceDetection7Function?.DisplayName] : "SurfaceDetection7");
                } else if (cell.SurfaceDetection8NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("SurfaceDetection8." + recipe.MainSurfaceDetection8Function?.DisplayName) ? _opSaveName["SurfaceDetection8." + recipe.MainSurfaceDetection8Function?.DisplayName] : "SurfaceDetection8");
                } else if (cell.SurfaceDetection9NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("SurfaceDetection9." + recipe.MainSurfaceDetection9Function?.DisplayName) ? _opSaveName["SurfaceDetection9." + recipe.MainSurfaceDetection9Function?.DisplayName] : "SurfaceDetection9");
                } else if (cell.SurfaceDetection10NG) {
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath + (_opSaveName.ContainsKey("SurfaceDetection10." + recipe.MainSurfaceDetection10Function?.DisplayName) ? _opSaveName["SurfaceDetection10." + recipe.MainSurfaceDetection10Function?.DisplayName] : "SurfaceDetection10");
                } else {
                    // With no NG flag set, the image goes straight into the boat folder.
                    folder = Config.Instance.SaveImageFrontPath + System.IO.Path.DirectorySeparatorChar + savePath;
                }
                if (!System.IO.Directory.Exists(folder)) {
                    System.IO.Directory.CreateDirectory(folder);
                }
                // NG file names are the folder's file count plus one, padded to six digits, then
                // '_' and the cell id. With 41 existing files and CellId 17, the name is
                // "000042_17".
                filePath = folder + System.IO.Path.DirectorySeparatorChar + (System.IO.Directory.GetFiles(folder).Length + 1).ToString().PadLeft(6, '0') + "_" + cell.CellId.ToString();

            }

            // Same save-flag order and rules as in SaveFrontImage.
            if (Config.Instance.SaveImageFrontAll) {
                SaveImage(obj, filePath);
            } else if (Config.Instance.SaveImageFrontA) {
                if (cell.Quality == 1) {
                    SaveImage(obj, filePath);
                }
            } else if (Config.Instance.SaveImageFrontOnlyNg) {
                if (cell.Quality == 2) {
                    SaveImage(obj, filePath);
                }
            }

            // Only cells with a positive Id have their path written to the database. The stored
            // path adds .jpeg when SaveImageFormat is 2 and .bmp otherwise, while the path passed
            // to SaveImage has no extension.
            if (cell.Id > 0) {
                if (Config.Instance.SaveImageFormat == 2) {
                    filePath += ".jpeg";
                } else {
                    filePath += ".bmp";
                }
                Ado.Net.SqlAoi.UpdateImagePath(cell, filePath);
            }

        }
    }
}
