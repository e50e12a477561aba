/*
 * Inspection images are saved into folders by date, shift and defect category, but only while the
 * disk has at least 20% free space. Recipes are loaded and saved with BinaryFormatter, and Init
 * brings up the Halcon, logging, configuration and database subsystems before creating one image
 * queue per camera. InitAsyncProcessForMultiCameras then starts one background loop per camera.
 * Each loop dequeues images, builds a default Cell and hands both to FrontProcess. The shared
 * state is the Recipe field, the RecipesForMultiCamera list, the per-camera queues and the
 * _isOnProcess flag that keeps the loops alive, so Init must run before the loops start.
 */
using Dapper;
using FennoTor.Halcon.Ado.Net;
using FennoTor.Halcon.Framework;
using FennoTor.Halcon.Utility.Halcon;
using FennoTor.Halcon.Utility.Logging;
using HalconDotNet;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;


namespace FennoTor.Halcon
{
    public partial class CoreManager
    {

        #region 工作线程 成员变量
        public static readonly object m_lock = new object();//生成锁对象
        public static bool IsOnAsyncSnapImage = false;//异步也不要循环过快

        #endregion

        #region 普通函数
        #region "保存图片"
        /// <summary>
        /// Sorts a front image into a folder and names it, then saves it according to the front
        /// save policy. The result depends on cell.Quality: 1 goes to folder "A", 2 goes to a
        /// defect folder chosen by the first NG flag that is set, and any other value leaves
        /// fileName null. IsHarddiskFull is refreshed on every call, and when the disk is nearly
        /// full nothing is created or saved.
        /// </summary>
        private void SaveFrontImageSkinkLH(HObject obj, Cell cell)
        {
            DateTime now = DateTime.Now;
            if (!Directory.Exists(Config.Instance.SaveImageFrontPath)) Directory.CreateDirectory(Config.Instance.SaveImageFrontPath);
            string fileName = null;
            // The 1.0 factor forces floating-point division. With whole numbers the ratio would
            // round down to 0 and always count as full. Example: a 100 GB total with 15 GB free
            // gives 0.15, which is below 0.2, so the image is skipped.
            long totalspace = GetHardDiskSpace(Path.GetFullPath(Config.Instance.SaveImageFrontPath));//计算磁盘总大小
            long freespace = GetHardDiskFreeSpace(Path.GetFullPath(Config.Instance.SaveImageFrontPath));//计算磁盘剩余大小
            if (1.0 * freespace / totalspace < 0.2)
            {
                IsHarddiskFull = true;
            }
            else
            {
                IsHarddiskFull = false;
                string filePath = null;

                // Before the configured day-start time, an image is filed under the previous day's
                // date. If that time were 08:30, an image taken at 02:00 on day N would land in
                // day N-1's folder, together with the rest of that night's run.
                if (now.TimeOfDay < Constant.Constants.DayTime.TimeOfDay)
                {
                    now = now.AddDays(-1.0);//减一天
                }
                // Builds "yyyyMMdd\shift\". The padding turns month 3 into "03". The shift comes
                // from InTimeSpan, which reads the real clock and not the adjusted date, so an
                // early-morning image gets the previous date with the night-shift folder.
                string timePath = $"{now.Year.ToString().PadLeft(4, '0')}{now.Month.ToString().PadLeft(2, '0')}{now.Day.ToString().PadLeft(2, '0')}{Path.DirectorySeparatorChar}{(InTimeSpan() ? "白班" : "夜班")}{Path.DirectorySeparatorChar}";
                if (cell.Quality == 1)
                {
                    filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}A";
                    if (!Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                    }
                    // The file name has no extension and is one more than the number of files
                    // already in the folder. A folder holding 7 files therefore yields the name
                    // "8".
                    fileName = $"{filePath}{Path.DirectorySeparatorChar}{(Directory.GetFiles(filePath).Length + 1)}";
                }
                else if (cell.Quality == 2)
                {
                    // The recipe the part was inspected with, as FrontProcess picks it.
                    Recipe recipe = Config.Instance.IsMultiRecipe && Config.Instance.FormNum > 1 && cell.recipeIndex >= 0 && cell.recipeIndex < Config.Instance.FormNum ? Instance.RecipesForMultiCamera[cell.recipeIndex] : Instance.Recipe;
                    // The else-if order sets the priority: a cell flagged both RoiNg and ColorNG
                    // is filed only under the Roi folder. Each folder name is looked up in
                    // _opSaveName with the key "<category>.<function display name>". If the recipe
                    // function is null the key becomes, for example, "Roi.", and when no mapping
                    // exists the bare category name is used.
                    if (cell.RoiNg)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("Roi." + recipe.MainRoiFunction?.DisplayName) ? _opSaveName["Roi." + recipe.MainRoiFunction?.DisplayName] : "Roi")}";
                    }
                    else if (cell.ColorNG)
                    {
                        // Remark is compared as a string. "0" and "2" get fixed folders; any other
                        // value, null included, falls through to the mapped Color folder.
                        if (cell.Remark == "0")
                        {
                            filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}红片";
                        }
                        else if (cell.Remark == "2")
                        {
                            filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}发白";
                        }
                        else
                        {
                            filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("Color." + recipe.MainColorFunction?.DisplayName) ? _opSaveName["Color." + recipe.MainColorFunction?.DisplayName] : "Color")}";
                        }
                    }
                    else if (cell.CANG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("CA." + recipe.MainCAFunction?.DisplayName) ? _opSaveName["CA." + recipe.MainCAFunction?.DisplayName] : "CA")}";
                    }
                    else if (cell.BackgroundNG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("BackGround." + recipe.MainBackgroundFunction?.DisplayName) ? _opSaveName["BackGround." + recipe.MainBackgroundFunction?.DisplayName] : "BackGround")}";
                    }
                    else if (cell.ChamferNG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("Chamfer." + recipe.MainChamferFunction?.DisplayName) ? _opSaveName["Chamfer." + recipe.MainChamferFunction?.DisplayName] : "Chamfer")}";
                    }
                    else if (cell.ChippingNG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("Chipping." + recipe.MainChippingFunction?.DisplayName) ? _opSaveName["Chipping." + recipe.MainChippingFunction?.DisplayName] : "Chipping")}";
                    }
                    else if (cell.DarkStainNG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("DarkStain." + recipe.MainDarkStainFunction?.DisplayName) ? _opSaveName["DarkStain." + recipe.MainDarkStainFunction?.DisplayName] : "DarkStain")}";
                    }
                    else if (cell.FingerWidthNG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("FingerWidth." + recipe.MainFingerWidthFunction?.DisplayName) ? _opSaveName["FingerWidth." + recipe.MainFingerWidthFunction?.DisplayName] : "FingerWidth")}";
                    }
                    else if (cell.PrintNG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("Print." + recipe.MainPrintFunction?.DisplayName) ? _opSaveName["Print." + recipe.MainPrintFunction?.DisplayName] : "Print")}";
                    }
                    else if (cell.Print2NG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("Print2." + recipe.MainPrint2Function?.DisplayName) ? _opSaveName["Print2." + recipe.MainPrint2Function?.DisplayName] : "Print2")}";
                    }
                    else if (cell.StainNG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("Stain." + recipe.MainDarkStainFunction?.DisplayName) ? _opSaveName["Stain." + recipe.MainDarkStainFunction?.DisplayName] : "Stain")}";
                    }
                    else if (cell.SurfaceNG)
                    {
                        // A cell with SurfaceNG set is filed under the LightStain category, using
                        // the key prefix "LightStain." with MainLightStainFunction.
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("LightStain." + recipe.MainLightStainFunction?.DisplayName) ? _opSaveName["LightStain." + recipe.MainLightStainFunction?.DisplayName] : "LightStain")}";
                    }
                    else if (cell.TemplateNG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("Template." + recipe.MainTemplateFunction?.DisplayName) ? _opSaveName["Template." + recipe.MainTemplateFunction?.DisplayName] : "Template")}";
                    }
                    else if (cell.WhitePointNG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("WhitePoint." + recipe.MainWhitePointFunction?.DisplayName) ? _opSaveName["WhitePoint." + recipe.MainWhitePointFunction?.DisplayName] : "WhitePoint")}";
                    }
                    else if (cell.SurfaceDetection1NG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("SurfaceDetection1." + recipe.MainSurfaceDetection1Function?.DisplayName) ? _opSaveName["SurfaceDetection1." + recipe.MainSurfaceDetection1Function?.DisplayName] : "SurfaceDetection1")}";
                    }
                    else if (cell.SurfaceDetection2NG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("SurfaceDetection2." + recipe.MainSurfaceDetection2Function?.DisplayName) ? _opSaveName["SurfaceDetection2." + recipe.MainSurfaceDetection2Function?.DisplayName] : "SurfaceDetection2")}";
                    }
                    else if (cell.SurfaceDetection3NG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("SurfaceDetection3." + recipe.MainSurfaceDetection3Function?.DisplayName) ? _opSaveName["SurfaceDetection3." + recipe.MainSurfaceDetection3Function?.DisplayName] : "SurfaceDetection3")}";
                    }
                    else if (cell.SurfaceDetection4NG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("SurfaceDetection4." + recipe.MainSurfaceDetection4Function?.DisplayName) ? _opSaveName["SurfaceDetection4." + recipe.MainSurfaceDetection4Function?.DisplayName] : "SurfaceDetection4")}";
                    }
                    else if (cell.SurfaceDetection5NG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("SurfaceDetection5." + recipe.MainSurfaceDetection5Function?.DisplayName) ? _opSaveName["SurfaceDetection5." + recipe.MainSurfaceDetection5Function?.DisplayName] : "SurfaceDetection5")}";
                    }
                    else if (cell.SurfaceDetection6NG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("SurfaceDetection6." + recipe.MainSurfaceDetection6Function?.DisplayName) ? _opSaveName["SurfaceDetection6." + recipe.MainSurfaceDetection6Function?.DisplayName] : "SurfaceDetection6")}";
                    }
                    else if (cell.SurfaceDetection7NG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("SurfaceDetection7." + recipe.MainSurfaceDetection7Function?.DisplayName) ? _opSaveName["SurfaceDetection7." + recipe.MainSurfaceDetection7Function?.DisplayName] : "SurfaceDetection7")}";
                    }
                    else if (cell.SurfaceDetection8NG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("SurfaceDetection8." + recipe.MainSurfaceDetection8Function?.DisplayName) ? _opSaveName["SurfaceDetection8." + recipe.MainSurfaceDetection8Function?.DisplayName] : "SurfaceDetection8")}";
                    }
                    else if (cell.SurfaceDetection9NG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("SurfaceDetection9." + recipe.MainSurfaceDetection9Function?.DisplayName) ? _opSaveName["SurfaceDetection9." + recipe.MainSurfaceDetection9Function?.DisplayName] : "SurfaceDetection9")}";
                    }
                    else if (cell.SurfaceDetection10NG)
                    {
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}{(_opSaveName.ContainsKey("SurfaceDetection10." + recipe.MainSurfaceDetection10Function?.DisplayName) ? _opSaveName["SurfaceDetection10." + recipe.MainSurfaceDetection10Function?.DisplayName] : "SurfaceDetection10")}";
                    }
                    else
                    {
                        // When no NG flag is set, the image goes straight into the shift folder
                        // itself.
                        filePath = $"{Config.Instance.SaveImageFrontPath}{Path.DirectorySeparatorChar}{timePath}";
                    }
                    if (!Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                    }
                    fileName = $"{filePath}{Path.DirectorySeparatorChar}{(Directory.GetFiles(filePath).Length + 1)}";
                }

                // Only the first enabled policy applies, in this order: save all, save only
                // Quality 1, save only Quality 2. If none is enabled, nothing is written, but the
                // target folder was still created above.
                if (Config.Instance.SaveImageFrontAll)
                {
                    SaveImage(obj, fileName);
                }
                else if (Config.Instance.SaveImageFrontA)
                {
                    if (cell.Quality == 1)
                    {
                        SaveImage(obj, fileName);
                    }
                }
                else if (Config.Instance.SaveImageFrontOnlyNg)
                {
                    if (cell.Quality == 2)
                    {
                        SaveImage(obj, fileName);
                    }
                }
            }
        }
        /// <summary>
        /// Saves a back image into one flat folder, named by its timestamp down to the millisecond,
        /// with no date or shift subfolders. Example: a time of 14:05:09.042 gives the time part
        /// "140509042" after the dash. The same A / NG / all policy order is used as for front
        /// images.
        /// </summary>
        private void SaveBackImage(HObject obj, int Quality)
        {
            DateTime now = DateTime.Now;
            if (!Directory.Exists(Config.Instance.SaveImageBackPath)) Directory.CreateDirectory(Config.Instance.SaveImageBackPath);
            string fileName = Config.Instance.SaveImageBackPath + "\\" + string.Format("{0:D4}{1:D2}{2:D2}-{3:D2}{4:D2}{5:D2}{6:D3}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond);
            long totalspace = GetHardDiskSpace(Path.GetFullPath(Config.Instance.SaveImageBackPath));//计算磁盘总大小
            long freespace = GetHardDiskFreeSpace(Path.GetFullPath(Config.Instance.SaveImageBackPath));//计算磁盘剩余大小
            // Returns silently below 20% free space. Unlike the front path, this does not update
            // IsHarddiskFull.
            if (1.0 * freespace / totalspace < 0.2) return;

            if (Config.Instance.SaveImageBackAll)
            {
                SaveImage(obj, fileName);
            }
            else if (Config.Instance.SaveImageBackA)
            {
                if (Quality == 1)
                {
                    SaveImage(obj, fileName);
                }
            }
            else if (Config.Instance.SaveImageBackOnlyNg)
            {
                if (Quality == 2)
                {
                    SaveImage(obj, fileName);

                }
            }
        }
        /// <summary>
        /// Skips a null image. Otherwise it saves a copy made with Image.CopyImage; the using block
        /// disposes only that copy, so the caller's object is left to the caller.
        /// </summary>
        private void SaveImage(HObject obj, string fileName)
        {
            if (obj == null)
                return;

            using (HObject newobj = Image.CopyImage(obj))
            {
                // SaveImageFormat 1 selects bmp and 2 selects jpeg; any other value, 0 included,
                // falls back to bmp.
                if (Config.Instance.SaveImageFormat == 1)
                {
                    Image.SaveImage(newobj, "bmp", fileName);
                }
                else if (Config.Instance.SaveImageFormat == 2)
                {
                    Image.SaveImage(newobj, "jpeg", fileName);
                }
                else
                {
                    Image.SaveImage(newobj, "bmp", fileName);
                }
            }
        }
        /// <summary>
        /// 是否在白白天
        /// </summary>
        /// <returns></returns>
        private bool InTimeSpan()
        {
            // The day shift runs from 08:30 to 20:29 with both ends included, and everything else
            // counts as night.
            string startTime = "08:30"; //开始时间
            string endTime = "20:29";   //结束时间
            // DateTime.Parse on a bare time string yields today's date at that time, and TimeOfDay
            // keeps only the clock part. The end bound is 20:29:00, so a check at 20:29:30 already
            // returns false.
            TimeSpan startSpan = DateTime.Parse(startTime).TimeOfDay;
            TimeSpan endSpan = DateTime.Parse(endTime).TimeOfDay;
            DateTime now = DateTime.Now;
            var nowspan = now.TimeOfDay;
            if (nowspan >= startSpan && nowspan <= endSpan)
            {
                return true;
            }
            else return false;
        }
        #endregion
        /// <summary>
        /// 存缩放图
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        private bool SaveZoomImage(HObject image)
        {
            // Writes a 512x512 JPEG thumbnail into a "ZoomImage" folder under the process's
            // current working directory. The file is named by the current time to the millisecond.
            // The return value is always true, and any Halcon error propagates to the caller as an
            // exception.
            HObject zoomImage;
            string path = Path.Combine(Directory.GetCurrentDirectory(), "ZoomImage");
            string name = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path); //如果不存在就创建路径
            }
            path = Path.Combine(path, name);//创建路径
            // ZoomImageSize scales to exactly 512 by 512 whatever the source proportions, using
            // nearest-neighbour sampling so no pixel values are interpolated.
            HOperatorSet.ZoomImageSize(image, out zoomImage, 512, 512, "nearest_neighbor");


            HOperatorSet.WriteImage(zoomImage, "jpeg", 0, path);
            zoomImage.Dispose();

            return true;
        }
        #region "配方管理"
        /// <summary>
        /// Deserializes a recipe from a binary file, stamps it with the file path as its name and
        /// runs InitDefault on it. Any failure closes the stream and rethrows. If the file holds
        /// something other than a Recipe, the "as" cast gives null, and the RecipeName assignment
        /// then throws and is rethrown the same way.
        /// </summary>
        public void LoadRecipe(string path, out Recipe recipe)
        {
            FileStream fs = null;

            try
            {
                fs = new FileStream(path, FileMode.Open);

                BinaryFormatter bf = new BinaryFormatter();

                fs.Seek(0, SeekOrigin.Begin);
                // When the caller passes a field as the out argument, as Init does with Recipe,
                // this writes straight to that field. A failed load therefore leaves the field
                // null until the caller replaces it.
                recipe = null;
                recipe = bf.Deserialize(fs) as Recipe;
                recipe.RecipeName = path;
                fs.Close();
                recipe.InitDefault();
            }
            catch (Exception)
            {
                if (fs != null)
                    fs.Close();
                throw;
            }

        }
        public void LoadRecipeBack(string path)
        {

        }

        /// <summary>
        /// Serializes the current Recipe field, not a recipe passed in. FileMode.Create overwrites
        /// any existing file at the path.
        /// </summary>
        public void SaveRecipe(string path)
        {
            FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);

            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(fs, Recipe);
            fs.Close();
        }
        public void SaveRecipeBack(string path)
        {

        }
        /// <summary>
        /// Replaces the active recipe with a freshly constructed one. Init uses this as the
        /// fallback whenever a recipe file cannot be loaded.
        /// </summary>
        public void DefaultRecipe()
        {
            Recipe = new Recipe();
        }


        /// <summary>
        /// Despite the name, this reads the same BinaryFormatter format as LoadRecipe. It assigns
        /// the Recipe field directly and, unlike LoadRecipe, does not call InitDefault.
        /// </summary>
        public void LoadRecipeXml(string path)
        {
            using FileStream fs = new FileStream(path, FileMode.Open);

            BinaryFormatter bf = new BinaryFormatter();

            fs.Seek(0, SeekOrigin.Begin);
            // Recipe is cleared before deserializing, so a failed read leaves it null rather than
            // keeping the previous recipe. The using declaration disposes the stream when the
            // method exits, even after the explicit Close.
            Recipe = null;
            Recipe = bf.Deserialize(fs) as Recipe;
            Recipe.RecipeName = path;
            fs.Close();
        }


        /// <summary>
        /// Writes the same binary format as SaveRecipe, overwriting the target file.
        /// </summary>
        public void SaveRecipeXml(string path)
        {
            FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);

            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(fs, Recipe);
            fs.Close();
        }
        public void DefaultRecipeXml()
        {
            Recipe = new Recipe();
        }

        #endregion
        #region "初始化方法"
        /// <summary>
        /// The start-up order matters. Config.Initialize must come before anything that reads
        /// Config.Instance, and SqlAoi and the database-backed settings come after it. The single
        /// recipe is loaded after the multi-camera recipes, so it always overrides any reset they
        /// triggered.
        /// </summary>
        public void Init()
        {
            HalconManager.Initialize(5056, 5056);
            Log.Initialize();
            Config.Initialize();

            #region 加载数据库数据"
            SqlAoi.Initialize();
            #endregion

            Recipe = new Recipe();

            #region 多相机配方
            // Loads one recipe per camera from DefaultRecipePathForMuti. A single failure discards
            // the whole list by setting it to null, so the cameras never run with a partial set.
            if (Config.Instance.IsMultiRecipe && Config.Instance.FormNum > 1)
            {
                RecipesForMultiCamera = new List<Recipe>();
                for (int i = 0; i < Config.Instance.FormNum; i++)
                {
                    try
                    {
                        // This fresh instance is immediately replaced through the out parameter.
                        Recipe recipe = new Recipe();
                        LoadRecipe(Config.Instance.DefaultRecipePathForMuti[i], out recipe);
                        RecipesForMultiCamera.Add(recipe);
                    }
                    catch (Exception)
                    {
                        // This resets only the single Recipe field. The main recipe is loaded
                        // again further down, so the reset matters only if that later load also
                        // fails.
                        DefaultRecipe();
                        RecipesForMultiCamera = null;
                        break;
                    }
                }
            }
            #endregion

            GetFuncNameId();
            GetPlPriority();
            try
            {
                // Reads two settings from the database Config table. A missing row makes
                // GetConfigByName return null, which throws here, and bad text makes the parse
                // throw. Both are swallowed, and if only the second line fails, the first value
                // has already been updated.
                _useAlgorithmThreadTimeLimit = bool.Parse(GetConfigByName("UseAlgorithmThreadTimeLimit").Value);
                _algorithmThreadTimeLimit = int.Parse(GetConfigByName("AlgorithmThreadTimeLimit").Value);
            }
            catch (Exception)
            {
            }

            try
            {
                // Recipe is passed by reference, and LoadRecipe nulls it before deserializing.
                // DefaultRecipe in the catch is therefore what keeps Recipe non-null after a
                // failed load.
                LoadRecipe(Config.Instance.DefaultRecipePath, out Recipe);
            }
            catch (Exception)
            {
                DefaultRecipe();
            }

            SorterStatus = SorterStatusType.FrontWaiting; //设置机台状态开始等待拍照
            // Queues are created only for multi-camera setups. The switch covers indices 0 to 9,
            // so any camera beyond the tenth gets no queue.
            if (Config.Instance.FormNum > 1)
            {
                for (int i = 0; i < Config.Instance.FormNum; i++)
                {
                    switch (i)
                    {
                        case 0:
                            _listAsyncProcessImage1 = new ConcurrentQueue<AsyncProcessImage>();
                            break;
                        case 1:
                            _listAsyncProcessImage2 = new ConcurrentQueue<AsyncProcessImage>();
                            break;
                        case 2:
                            _listAsyncProcessImage3 = new ConcurrentQueue<AsyncProcessImage>();
                            break;
                        case 3:
                            _listAsyncProcessImage4 = new ConcurrentQueue<AsyncProcessImage>();
                            break;
                        case 4:
                            _listAsyncProcessImage5 = new ConcurrentQueue<AsyncProcessImage>();
                            break;
                        case 5:
                            _listAsyncProcessImage6 = new ConcurrentQueue<AsyncProcessImage>();
                            break;
                        case 6:
                            _listAsyncProcessImage7 = new ConcurrentQueue<AsyncProcessImage>();
                            break;
                        case 7:
                            _listAsyncProcessImage8 = new ConcurrentQueue<AsyncProcessImage>();
                            break;
                        case 8:
                            _listAsyncProcessImage9 = new ConcurrentQueue<AsyncProcessImage>();
                            break;
                        case 9:
                            _listAsyncProcessImage10 = new ConcurrentQueue<AsyncProcessImage>();
                            break;
                    }
                }
            }

        }
        #endregion

        /// <summary>
        /// Always marks the cell as having an exception. The type, function type, name and message
        /// are copied only for type 0 (algorithm); for type 1 (process) those fields keep whatever
        /// they held before.
        /// </summary>
        private void SetCellException(Cell cell, int exceptionType, string exceptionFuncType, string exceptionName, string exceptionMessage)
        {
            cell.hasException = true;//设置存在异常
            if (exceptionType == 0)//0：算法异常；1：流程异常
            {
                cell.exceptionType = exceptionType;//异常类型
                cell.exceptionFuncType = exceptionFuncType;//算法类型
                cell.exceptionName = exceptionName;//写入异常的算法名称
                cell.exceptionMessage = exceptionMessage;//写入异常算法的异常
            }
        }

        #region 异步处理方法
        /// <summary>
        /// 开启异步处理
        /// </summary>
        public void InitAsyncProcessForMultiCameras()
        {
            // The flag must be set before the loops start, because each loop checks it on entry
            // and would otherwise exit at once.
            _isOnProcess = true;
            ProcessAsyncForMultiCameras();
        }


        /// <summary>
        /// Starts one consumer task per camera index, matching the queue creation in Init. Calling
        /// this a second time starts a second consumer on the same queues.
        /// </summary>
        public void ProcessAsyncForMultiCameras()
        {
            for (int i = 0; i < Config.Instance.FormNum; i++)
            {
                switch (i)
                {
                    case 0:
                        MakeNewAsyncProcess(_listAsyncProcessImage1, 0);
                        break;
                    case 1:
                        MakeNewAsyncProcess(_listAsyncProcessImage2, 1);
                        break;
                    case 2:
                        MakeNewAsyncProcess(_listAsyncProcessImage3, 2);
                        break;
                    case 3:
                        MakeNewAsyncProcess(_listAsyncProcessImage4, 3);
                        break;
                    case 4:
                        MakeNewAsyncProcess(_listAsyncProcessImage5, 4);
                        break;
                    case 5:
                        MakeNewAsyncProcess(_listAsyncProcessImage6, 5);
                        break;
                    case 6:
                        MakeNewAsyncProcess(_listAsyncProcessImage7, 6);
                        break;
                    case 7:
                        MakeNewAsyncProcess(_listAsyncProcessImage8, 7);
                        break;
                    case 8:
                        MakeNewAsyncProcess(_listAsyncProcessImage9, 8);
                        break;
                    case 9:
                        MakeNewAsyncProcess(_listAsyncProcessImage10, 9);
                        break;
                }
            }
        }


        /// <summary>
        /// Runs a polling consumer on a thread-pool task. FrontProcess is called synchronously, so
        /// each camera's images are processed one at a time, in queue order. The inner loop does
        /// not check _isOnProcess, so clearing the flag stops the task only after its queue has
        /// drained.
        /// </summary>
        private void MakeNewAsyncProcess(ConcurrentQueue<AsyncProcessImage> queue, int recipeIndex)
        {
            Task.Factory.StartNew(() =>
            {
                while (_isOnProcess)
                {
                    while (queue.Count > 0)
                    {
                        AsyncProcessImage useImage = null;
                        if (queue.TryDequeue(out useImage))
                        {
                            Log.Debug("FrontProcess ID = " + useImage.imageId, "MakeNewAsyncProcess");
                            // Each image starts as a new Cell whose CellId is the queued image id
                            // and whose qualities and colour class come from the configured
                            // defaults. FrontProcess fills in the real results.
                            var tempCell = new Cell()
                            {
                                CellId = useImage.imageId,
                                Quality = Config.Instance.DefaultFrontQuailtyIndex,
                                BackQuality = Config.Instance.DefaultBackQuailtyIndex,
                                ColorClass = Config.Instance.DefaultColorClassIndex,
                            };
                            // windowIndex is set only for multiple cameras and recipeIndex only in
                            // multi-recipe mode. Otherwise both keep their Cell defaults, and
                            // SaveFrontImageSkinkLH then picks the single Recipe for saving.
                            if (Config.Instance.FormNum > 1)
                            {
                                tempCell.windowIndex = recipeIndex;
                            }
                            if (Config.Instance.IsMultiRecipe)
                            {
                                tempCell.recipeIndex = recipeIndex;
                            }
                            FrontProcess(useImage.imageObject, useImage.imageId, tempCell);
                        }
                        // The 1 ms sleep between images and between empty polls keeps the loop
                        // from spinning a core at full load.
                        Thread.Sleep(1);
                    }
                    Thread.Sleep(1);
                }

            });

        }

        /// <summary>
        /// Looks up one row of the database Config table by key, using a parameterised Dapper query
        /// on a new connection each call. First throws when no row matches. That error, and any
        /// connection error, is swallowed, so the caller receives null.
        /// </summary>
        private Model.Config GetConfigByName(string key)
        {
            Model.Config model = null;
            try
            {
                using (IDbConnection con = new SqlConnection(Config.Instance.ConnectionString))
                {
                    model = con.Query<Model.Config>("SELECT * FROM Config WHERE [Key] = @Key", new { Key = key }).First();
                }
            }
            catch (Exception)
            {
            }
            return model;
        }



        #endregion
        #endregion

        #region Test 
        /// <summary>
        /// A test loop that fakes processing. It empties imaDic, waits 200 ms and then calls every
        /// OnFrontProcessFinished handler with a fixed Quality 1, ColorClass 1 cell. It keeps
        /// running while test is true.
        /// </summary>
        public void ProcessAsyncTest()
        {
            _thread = new Thread(() =>
            {
                while (test)
                {
                    while (imaDic.Count > 0 && test)
                    {
                        imaDic.Clear();
                        Thread.Sleep(200); //模拟处理花费的时间
                        // Each handler receives the whole signals array plus its own index. The
                        // AutoResetEvent for a given index is created just before that handler is
                        // called, so slots for later handlers are still null when earlier handlers
                        // run.
                        Delegate[] delegates = OnFrontProcessFinished.GetInvocationList();

                        AutoResetEvent[] signals = new AutoResetEvent[delegates.Length];
                        for (int i = 0; i < delegates.Length + 1; i++)
                        {
                            if (i < delegates.Length)
                            {
                                signals[i] = new AutoResetEvent(false);
                                ((ProcessFinishedEventHandler)delegates[i]).Invoke(new Cell() { Quality = 1, ColorClass = 1 }, signals, i);
                            }
                        }
                    }

                }

            });
            _thread.Start();
        }

        #endregion
    }

    /// <summary>
    /// An exception type that carries an extra typeid. Only the four-argument constructor sets it;
    /// the other constructors leave it at 0.
    /// </summary>
    public class RoiFuncException : ApplicationException
    {
        public int typeid { get; set; }
        public RoiFuncException() : base()
        {
        }

        public RoiFuncException(string message)
            : base(message)
        {
        }

        public RoiFuncException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public RoiFuncException(string message, int typeId, Exception inner)
            : base(message, inner)
        {
            this.typeid = typeId;
        }
    }

    /// <summary>
    /// Pairs a queued image with its id. The consumer loop uses the id as the Cell's CellId and
    /// passes both the image and the id to FrontProcess.
    /// </summary>
    public class AsyncProcessImage
    {
        public int imageId { get; set; }
        public HObject imageObject { get; set; }

        public AsyncProcessImage(int imageId, HObject imageObject)
        {
            this.imageId = imageId;
            this.imageObject = imageObject;
        }
    }

}
