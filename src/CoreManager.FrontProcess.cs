/*
 * Grades one front-side part image, writing every result into a shared Cell. Coating, ROI, an
 * optional full-image step and color run in order on the calling thread. Then each enabled
 * detector that has a function set runs on its own thread against a clone of the ROI image,
 * setting its NG flag, result image and opDic code on the cell. After the threads are joined,
 * optional only-one-NG trimming keeps the top-priority defect, the part is graded OK (Quality 1)
 * or NG (Quality 2) and the shared early-warning history is updated. Finish and show listeners are
 * then called and waited on, and images are saved.
 */
using FennoTor.Halcon.Framework;
using FennoTor.Halcon.Utility;
using FennoTor.Halcon.Utility.Logging;
using HalconDotNet;
using HFrfid;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace FennoTor.Halcon
{
    public partial class CoreManager
    {
        /// <summary>
        /// Takes the raw front image, a part id that is used only when no cell is passed, and an
        /// optional cell that may already carry recipeIndex and earlier results. All findings go
        /// into that cell, since the method returns nothing. originImage is never disposed here.
        /// FrontRoiImage may end up as that same object when there is no ROI step, or as a clone of
        /// it on the generic failure path.
        /// </summary>
        public void FrontProcess(HObject originImage, int id, Cell cell = null)
        {
            // A missing cell is created with the given id and the default front quality, back
            // quality and color class from Config, so every later step has somewhere to write. No
            // other field is set, so recipeIndex keeps whatever default Cell gives it, and that
            // default decides the recipe choice below.
            if (cell == null)
            {
                cell = new Cell()
                {
                    CellId = id,
                    Quality = Config.Instance.DefaultFrontQuailtyIndex,
                    BackQuality = Config.Instance.DefaultBackQuailtyIndex,
                    ColorClass = Config.Instance.DefaultColorClassIndex
                };
            }
            // Single-recipe runs use the main Recipe. So do multi-recipe runs whose recipeIndex
            // falls outside 0..FormNum-1. Example with FormNum 3: recipeIndex 2 takes
            // RecipesForMultiCamera[2], while recipeIndex -1 or 3 stays on Recipe without any
            // error.
            Recipe recipeForDetect = Recipe;
            if (Config.Instance.IsMultiRecipe && Config.Instance.FormNum > 1)
            {
                if (cell.recipeIndex >= 0 && cell.recipeIndex < Config.Instance.FormNum)
                {
                    // The per-camera list must hold exactly FormNum recipes. A null list, or one
                    // of another length, stops the part here, before any grading, listener call,
                    // status change or image save, so the cell keeps whatever Quality it already
                    // had.
                    if (RecipesForMultiCamera == null || RecipesForMultiCamera.Count != Config.Instance.FormNum)
                    {
                        if (RecipesForMultiCamera == null)
                        {
                            // A null list gets its own extra error entry, followed by the general
                            // mismatch message, so two lines are logged for that case.
                            Log.Error("RecipesForMultiCamera参数为null");
                        }

                        Log.Error("Error to match camera and recipe(multi recipe mode)");
                        return;
                    }
                    else
                    {
                        if (cell.recipeIndex < RecipesForMultiCamera.Count)
                        {
                            // From here on, every step, including the detector threads and the
                            // priority pass, reads the chosen recipeForDetect and never the main
                            // Recipe field.
                            recipeForDetect = RecipesForMultiCamera[cell.recipeIndex];
                        }
                        else
                        {
                            Log.Error("Error to get recipe");
                            return;
                        }
                    }
                }
            }
            // This check comes after recipe selection, so a recipe mismatch is reported even when
            // the image is also missing. A null or uninitialized image ends the call with only a
            // debug log: SorterStatus is not changed, no listener is told and nothing is saved.
            if (originImage == null || !originImage.IsInitialized())
            {
                Log.Debug($"originImage is null !");
                return;
            }
            // One stopwatch times the whole call. Every stage time below reads Elapsed from the
            // start, not the length of that stage. Example: coating done at 40 ms and ROI at 65 ms
            // give CoatProcessTime 40 and RoiProcessTime 65.
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Restart();
            string prestr = "";
            // The camera prefix is one-based: recipeIndex 0 logs "Camera:1;", recipeIndex 2 logs
            // "Camera:3;", and an index of -1 or below gives no prefix at all.
            if (cell.recipeIndex > -1)
            {
                prestr = "Camera:" + (cell.recipeIndex + 1) + ";";
            }
            Log.Debug(prestr + $"Front Process Begin Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
            // SorterStatus stays FrontEvaluation through analysis and the listener calls. It
            // becomes FrontReady only after the listeners have been invoked and, unless isWait is
            // set, waited on, and that change happens before image saving starts.
            SorterStatus = SorterStatusType.FrontEvaluation;
            try
            {
                // Coating has its own try block. A failure there is logged and recorded on the
                // cell, and processing goes on to the ROI step, which picks its input from
                // whatever InpaintingImg holds.
                try
                {
                    if (recipeForDetect.EnableInpainting)
                    {
                        if (recipeForDetect.MainInpaintingFunction != null)
                        {
                            // The coated result goes straight into cell.InpaintingImg through the
                            // out argument. The ROI step below uses it as input whenever it is
                            // non-null, even if it was set on a passed-in cell before this call.
                            recipeForDetect.MainInpaintingFunction?.Process(originImage, out cell.InpaintingImg, cell);
                            // The coat time is only recorded when the coating function exists and
                            // is enabled, so CoatProcessTime keeps its earlier value on a run
                            // without coating.
                            cell.CoatProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                            Log.Debug($"Coat Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"Coat: {e.Message}");
                    if (recipeForDetect.MainInpaintingFunction != null)
                    {
                        // Failures are recorded under the function's base-type name and
                        // DisplayName with code 0. When BaseType is null no record is made and
                        // only the log entry remains. Every later stage follows this same pattern
                        // in its catch block.
                        if (recipeForDetect.MainInpaintingFunction.GetType().BaseType != null)
                            SetCellException(cell, 0, recipeForDetect.MainInpaintingFunction.GetType().BaseType.Name, recipeForDetect.MainInpaintingFunction.DisplayName, e.Message);
                    }
                }
                try
                {
                    // The ROI input is the coated image when coating produced one, and the
                    // original image otherwise.
                    if (cell.InpaintingImg == null)
                    {
                        if (recipeForDetect.EnableRoi && recipeForDetect.MainRoiFunction != null)
                        {
                            recipeForDetect.MainRoiFunction?.Process(originImage, out cell.FrontRoiImage, cell);
                        }
                        else
                        {
                            // Without an ROI step, FrontRoiImage is the caller's originImage
                            // itself, not a copy. The detector threads clone it before use, so
                            // they never hand this object to a detector directly.
                            cell.FrontRoiImage = originImage;
                        }
                    }
                    else
                    {
                        // On this branch EnableRoi is not checked: the ROI function runs on the
                        // coated image whenever it is set. If the function is null, FrontRoiImage
                        // is left as the cell already had it.
                        recipeForDetect.MainRoiFunction?.Process(cell.InpaintingImg, out cell.FrontRoiImage, cell);
                    }
                    // An ROI that judges the part NG without throwing sets cell.RoiNg. Its code,
                    // looked up under "Roi." plus the DisplayName, is assigned outright as the
                    // first NgType entry rather than appended.
                    if (cell.RoiNg)
                    {
                        if (opDic.ContainsKey("Roi." + recipeForDetect.MainRoiFunction.DisplayName))
                        {
                            // opDic values hold two numbers separated by '|', and each is
                            // left-padded with zeros to three characters. Example: "5|12" becomes
                            // "005|012". The second part is what the isPriority rule near the end
                            // compares to choose SignId.
                            cell.NgType = opDic["Roi." + recipeForDetect.MainRoiFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["Roi." + recipeForDetect.MainRoiFunction.DisplayName].Split('|')[1].PadLeft(3, '0');
                        }

                    }
                    // RoiProcessTime is the elapsed time since the call began, so it includes the
                    // coating time as well as the ROI step.
                    cell.RoiProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                    Log.Debug($"Roi Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                }
                catch (RoiFuncException e)
                {
                    // A RoiFuncException from the ROI function passes through unchanged so the
                    // outer handler can read its typeid and grade the part NG.
                    throw e;
                }
                catch (Exception e)
                {
                    // Any other ROI failure records a fixed ROI parameter message on the cell,
                    // falls back to the original image as the ROI image, and is converted into a
                    // RoiFuncException. That skips the rest of the analysis and sends the part to
                    // the NG handler at the end of the outer try.
                    Log.Error($"Roi: {e.Message}");
                    if (recipeForDetect.MainRoiFunction != null)
                    {
                        if (recipeForDetect.MainRoiFunction.GetType().BaseType != null)
                            SetCellException(cell, 0, recipeForDetect.MainRoiFunction.GetType().BaseType.Name, recipeForDetect.MainRoiFunction.DisplayName, "Roi参数异常！");
                    }
                    cell.FrontRoiImage = originImage;
                    throw new RoiFuncException(e.Message);
                }
                try
                {
                    //全图算法
                    if (Config.Instance.UseOriginalImageAlgorithm)
                    {
                        // With UseOriginalImageAlgorithm set, SurfaceDetection10 runs here on the
                        // unprocessed original, synchronously and without checking
                        // EnableSurfaceDetection10. The threaded SurfaceDetection10 below is then
                        // skipped. Its NG flag still counts in the priority pass and the final
                        // grade, but no opDic code is added here, so it never appears in NgType.
                        recipeForDetect.MainSurfaceDetection10Function?.Process(originImage, out cell.SurfaceDetection10Img, cell);
                        Log.Debug($"OriginalImageAlgorithm Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                    }
                }
                catch (RoiFuncException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    // Any failure of the full-image step is turned into a RoiFuncException. It
                    // therefore aborts the part in the same way as an ROI failure, and the cell is
                    // graded NG with the original as its ROI image.
                    Log.Error($"OriginalImageAlgorithm: {e.Message}");
                    cell.FrontRoiImage = originImage;
                    throw new RoiFuncException(e.Message);
                }
                try
                {
                    // Color runs on the calling thread before any detector thread starts, so its
                    // NgType write needs no lock, and its code always comes before the codes
                    // appended by the threads.
                    if (recipeForDetect.EnableColor && recipeForDetect.MainColorFunction != null)
                    {
                        recipeForDetect.MainColorFunction?.Process(cell.FrontRoiImage, out cell.ColorImg, cell);
                        if (cell.ColorNG)
                        {
                            if (opDic.ContainsKey("Color." + recipeForDetect.MainColorFunction.DisplayName))
                            {
                                // The first code found sets NgType, and later ones are appended
                                // after a comma, for example "005|012,007|003". The test compares
                                // with the empty string, so NgType is expected to start empty
                                // rather than null.
                                if (cell.NgType == "")
                                {
                                    cell.NgType = opDic["Color." + recipeForDetect.MainColorFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["Color." + recipeForDetect.MainColorFunction.DisplayName].Split('|')[1].PadLeft(3, '0');
                                }
                                else
                                {
                                    cell.NgType += ("," + opDic["Color." + recipeForDetect.MainColorFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["Color." + recipeForDetect.MainColorFunction.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                }
                            }

                        }
                        // ColorProcessTime is recorded only when color ran without throwing. A
                        // failed color step leaves the value it had before.
                        cell.ColorProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                        Log.Debug($"color Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                    }
                }
                catch (Exception e)
                {
                    // A color failure is recorded on the cell but does not stop the part:
                    // FrontRoiImage is unchanged and the detector threads still run.
                    Log.Error($"Color: {e.Message}");
                    if (recipeForDetect.MainColorFunction != null)
                    {
                        if (recipeForDetect.MainColorFunction.GetType().BaseType != null)
                            SetCellException(cell, 0, recipeForDetect.MainColorFunction.GetType().BaseType.Name, recipeForDetect.MainColorFunction.DisplayName, e.Message);
                    }
                }
                // Detector threads are all created first and started together once the list is
                // complete. The detectors then run in parallel on the same ROI image and write
                // into the same cell, each to its own image field and flag.
                List<Thread> threadList = new List<Thread>();
                if (recipeForDetect.EnablePrint)
                {
                    if (recipeForDetect.MainPrintFunction != null)
                    {
                        // Print detector thread. Its result goes to cell.PrintImg and its flag to
                        // cell.PrintNG. The lambda captures cell, recipeForDetect and stopWatch,
                        // so it works with the recipe chosen for this part, not with whatever
                        // Recipe holds later.
                        Thread thread_print = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                // Each thread passes its detector its own clone of FrontRoiImage
                                // and disposes that clone after a successful run. FrontRoiImage
                                // itself is never disposed by the threads.
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainPrintFunction?.Process(hObject, out cell.PrintImg, cell);
                                // The NG flag is read only after Process has set it on the shared
                                // cell. The code is appended only if opDic has an entry for
                                // "Category.DisplayName"; a detector that flags NG without an
                                // entry adds no code. Each detector thread appends under a lock
                                // on the cell, so codes of detectors finishing at once are all kept.
                                if (cell.PrintNG)
                                {
                                    if (opDic.ContainsKey("Print." + recipeForDetect.MainPrintFunction.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["Print." + recipeForDetect.MainPrintFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["Print." + recipeForDetect.MainPrintFunction.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["Print." + recipeForDetect.MainPrintFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["Print." + recipeForDetect.MainPrintFunction.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                // Thread times are the elapsed time since the call began at the
                                // moment that thread finished, so a slow detector shows a larger
                                // value even if it started at the same time as the others.
                                cell.PrintProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                                Log.Debug($"Print Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                // A detector exception stays inside its thread. It is logged and
                                // recorded with SetCellException, and the thread still ends, so
                                // the Join below returns. The part is then graded only on the NG
                                // flags that have been set.
                                Log.Error($"Print: {e.Message}");
                                if (recipeForDetect.MainPrintFunction != null)
                                {
                                    if (recipeForDetect.MainPrintFunction.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainPrintFunction.GetType().BaseType.Name, recipeForDetect.MainPrintFunction.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_print);
                    }
                }
                // Print2 thread: result in cell.PrintImg2, flag cell.Print2NG, opDic key prefix
                // "Print2.". This block logs its time but stores none on the cell.
                if (recipeForDetect.EnablePrint2)
                {
                    if (recipeForDetect.MainPrint2Function != null)
                    {
                        Thread thread_print2 = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainPrint2Function?.Process(hObject, out cell.PrintImg2, cell);
                                if (cell.Print2NG)
                                {
                                    if (opDic.ContainsKey("Print2." + recipeForDetect.MainPrint2Function.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["Print2." + recipeForDetect.MainPrint2Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["Print2." + recipeForDetect.MainPrint2Function.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["Print2." + recipeForDetect.MainPrint2Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["Print2." + recipeForDetect.MainPrint2Function.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                Log.Debug($"Print2 Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"Print2: {e.Message}");
                                if (recipeForDetect.MainPrint2Function != null)
                                {
                                    if (recipeForDetect.MainPrint2Function.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainPrint2Function.GetType().BaseType.Name, recipeForDetect.MainPrint2Function.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_print2);
                    }
                }
                // CA thread: result in cell.CAImg, flag cell.CANG, time in cell.CAProcessTime. On
                // failure it records the exception before logging it, and the effect is the same
                // as in the other blocks.
                if (recipeForDetect.EnableCA)
                {
                    if (recipeForDetect.MainCAFunction != null)
                    {
                        Thread thread_CA = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainCAFunction?.Process(hObject, out cell.CAImg, cell);
                                if (cell.CANG)
                                {
                                    if (opDic.ContainsKey("CA." + recipeForDetect.MainCAFunction.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["CA." + recipeForDetect.MainCAFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["CA." + recipeForDetect.MainCAFunction.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["CA." + recipeForDetect.MainCAFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["CA." + recipeForDetect.MainCAFunction.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                cell.CAProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                                Log.Debug($"CA Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                if (recipeForDetect.MainCAFunction != null)
                                {
                                    if (recipeForDetect.MainCAFunction.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainCAFunction.GetType().BaseType.Name, recipeForDetect.MainCAFunction.DisplayName, e.Message);
                                }
                                Log.Error($"CA: {e.Message}");
                            }
                        }));
                        threadList.Add(thread_CA);
                    }
                }
                // Chipping thread: result in cell.ChippingImg, flag cell.ChippingNG, time in
                // cell.ChippingProcessTime, and opDic key prefix "Chipping.".
                if (recipeForDetect.EnableChipping)
                {
                    if (recipeForDetect.MainChippingFunction != null)
                    {
                        Thread thread_chipping = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainChippingFunction?.Process(hObject, out cell.ChippingImg, cell);
                                if (cell.ChippingNG)
                                {
                                    if (opDic.ContainsKey("Chipping." + recipeForDetect.MainChippingFunction.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["Chipping." + recipeForDetect.MainChippingFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["Chipping." + recipeForDetect.MainChippingFunction.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["Chipping." + recipeForDetect.MainChippingFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["Chipping." + recipeForDetect.MainChippingFunction.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                cell.ChippingProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                                Log.Debug($"Chipping Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"Chipping: {e.Message}");
                                if (recipeForDetect.MainChippingFunction != null)
                                {
                                    if (recipeForDetect.MainChippingFunction.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainChippingFunction.GetType().BaseType.Name, recipeForDetect.MainChippingFunction.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_chipping);
                    }
                }
                // Background thread: result in cell.BackgroundImg, flag cell.BackgroundNG, key
                // prefix "Background.". It logs its time without storing it. The only-one-NG
                // trimming below compares the chosen name with "IBackground" for this detector.
                if (recipeForDetect.EnableBackground)
                {
                    if (recipeForDetect.MainBackgroundFunction != null)
                    {
                        Thread thread_background = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainBackgroundFunction?.Process(hObject, out cell.BackgroundImg, cell);
                                if (cell.BackgroundNG)
                                {
                                    if (opDic.ContainsKey("Background." + recipeForDetect.MainBackgroundFunction.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["Background." + recipeForDetect.MainBackgroundFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["Background." + recipeForDetect.MainBackgroundFunction.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["Background." + recipeForDetect.MainBackgroundFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["Background." + recipeForDetect.MainBackgroundFunction.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                Log.Debug($"Background Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"Background: {e.Message}");
                                if (recipeForDetect.MainBackgroundFunction != null)
                                {
                                    if (recipeForDetect.MainBackgroundFunction.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainBackgroundFunction.GetType().BaseType.Name, recipeForDetect.MainBackgroundFunction.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_background);
                    }
                }
                // Chamfer thread: result in cell.ChamferImg, flag cell.ChamferNG, key prefix
                // "Chamfer.". It logs its time without storing it on the cell.
                if (recipeForDetect.EnableChamfer)
                {
                    if (recipeForDetect.MainChamferFunction != null)
                    {
                        Thread thread_Chamfer = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainChamferFunction?.Process(hObject, out cell.ChamferImg, cell);
                                if (cell.ChamferNG)
                                {
                                    if (opDic.ContainsKey("Chamfer." + recipeForDetect.MainChamferFunction.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["Chamfer." + recipeForDetect.MainChamferFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["Chamfer." + recipeForDetect.MainChamferFunction.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["Chamfer." + recipeForDetect.MainChamferFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["Chamfer." + recipeForDetect.MainChamferFunction.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                Log.Debug($"Chamfer Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"Chamfer: {e.Message}");
                                if (recipeForDetect.MainChamferFunction != null)
                                {
                                    if (recipeForDetect.MainChamferFunction.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainChamferFunction.GetType().BaseType.Name, recipeForDetect.MainChamferFunction.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_Chamfer);
                    }
                }
                // LightStain thread. It reports through cell.SurfaceNG and cell.StainImg, stores
                // its time in SurfaceProcessTime, and logs failures under "Surface". The priority
                // pass and the grade also read SurfaceNG for this detector.
                if (recipeForDetect.EnableLightStain)
                {
                    if (recipeForDetect.MainLightStainFunction != null)
                    {
                        Thread thread_Surface = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                // Process is called without ?. here because the function was
                                // null-checked just above. The behaviour matches the other blocks.
                                recipeForDetect.MainLightStainFunction.Process(hObject, out cell.StainImg, cell);
                                if (cell.SurfaceNG)
                                {
                                    if (opDic.ContainsKey("LightStain." + recipeForDetect.MainLightStainFunction.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["LightStain." + recipeForDetect.MainLightStainFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["LightStain." + recipeForDetect.MainLightStainFunction.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["LightStain." + recipeForDetect.MainLightStainFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["LightStain." + recipeForDetect.MainLightStainFunction.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                cell.SurfaceProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                                Log.Debug($"LightStain Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"Surface: {e.Message}");
                                if (recipeForDetect.MainLightStainFunction != null)
                                {
                                    if (recipeForDetect.MainLightStainFunction.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainLightStainFunction.GetType().BaseType.Name, recipeForDetect.MainLightStainFunction.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_Surface);
                    }
                }
                // DarkStain thread: result in cell.StainImg2, flag cell.DarkStainNG, failures
                // logged as "Surface2". It logs its time but stores none on the cell.
                if (recipeForDetect.EnableDarkStain)
                {
                    if (recipeForDetect.MainDarkStainFunction != null)
                    {
                        Thread thread_dark_Surface = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainDarkStainFunction?.Process(hObject, out cell.StainImg2, cell);
                                if (cell.DarkStainNG)
                                {
                                    if (opDic.ContainsKey("DarkStain." + recipeForDetect.MainDarkStainFunction.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["DarkStain." + recipeForDetect.MainDarkStainFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["DarkStain." + recipeForDetect.MainDarkStainFunction.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["DarkStain." + recipeForDetect.MainDarkStainFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["DarkStain." + recipeForDetect.MainDarkStainFunction.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                Log.Debug($"DarkStain Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"Surface2: {e.Message}");
                                if (recipeForDetect.MainDarkStainFunction != null)
                                {
                                    if (recipeForDetect.MainDarkStainFunction.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainDarkStainFunction.GetType().BaseType.Name, recipeForDetect.MainDarkStainFunction.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_dark_Surface);
                    }
                }
                // Template thread: result in cell.TemplateImg, flag cell.TemplateNG, time in
                // cell.TemplateProcessTime, and key prefix "Template.".
                if (recipeForDetect.EnableTemplate)
                {
                    if (recipeForDetect.MainTemplateFunction != null)
                    {
                        Thread thread_template = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainTemplateFunction?.Process(hObject, out cell.TemplateImg, cell);
                                if (cell.TemplateNG)
                                {
                                    if (opDic.ContainsKey("Template." + recipeForDetect.MainTemplateFunction.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["Template." + recipeForDetect.MainTemplateFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["Template." + recipeForDetect.MainTemplateFunction.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["Template." + recipeForDetect.MainTemplateFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["Template." + recipeForDetect.MainTemplateFunction.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                cell.TemplateProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                                Log.Debug($"Template Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"Template: {e.Message}");
                                if (recipeForDetect.MainTemplateFunction != null)
                                {
                                    if (recipeForDetect.MainTemplateFunction.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainTemplateFunction.GetType().BaseType.Name, recipeForDetect.MainTemplateFunction.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_template);
                    }
                }
                // WhitePoint thread: result in cell.WhitePointImg, flag cell.WhitePointNG, time in
                // cell.WhitePointProcessTime, and key prefix "WhitePoint.".
                if (recipeForDetect.EnableWhitePoint)
                {
                    if (recipeForDetect.MainWhitePointFunction != null)
                    {
                        Thread thread_WhitePoint = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainWhitePointFunction?.Process(hObject, out cell.WhitePointImg, cell);
                                if (cell.WhitePointNG)
                                {
                                    if (opDic.ContainsKey("WhitePoint." + recipeForDetect.MainWhitePointFunction.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["WhitePoint." + recipeForDetect.MainWhitePointFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["WhitePoint." + recipeForDetect.MainWhitePointFunction.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["WhitePoint." + recipeForDetect.MainWhitePointFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["WhitePoint." + recipeForDetect.MainWhitePointFunction.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                cell.WhitePointProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                                Log.Debug($"WhitePoint Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"WhitePoint: {e.Message}");
                                if (recipeForDetect.MainWhitePointFunction != null)
                                {
                                    if (recipeForDetect.MainWhitePointFunction.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainWhitePointFunction.GetType().BaseType.Name, recipeForDetect.MainWhitePointFunction.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_WhitePoint);
                    }
                }
                // FingerWidth thread: result in cell.FingerWidthImg, flag cell.FingerWidthNG, time
                // in cell.FingerWidthProcessTime, and key prefix "FingerWidth.".
                if (recipeForDetect.EnableFingerWidth)
                {
                    if (recipeForDetect.MainFingerWidthFunction != null)
                    {
                        Thread thread_FingerWidth = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainFingerWidthFunction?.Process(hObject, out cell.FingerWidthImg, cell);
                                if (cell.FingerWidthNG)
                                {

                                    if (opDic.ContainsKey("FingerWidth." + recipeForDetect.MainFingerWidthFunction.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["FingerWidth." + recipeForDetect.MainFingerWidthFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["FingerWidth." + recipeForDetect.MainFingerWidthFunction.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["FingerWidth." + recipeForDetect.MainFingerWidthFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["FingerWidth." + recipeForDetect.MainFingerWidthFunction.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                cell.FingerWidthProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                                Log.Debug($"FingerWidth Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"FingerWidth: {e.Message}");
                                if (recipeForDetect.MainFingerWidthFunction != null)
                                {
                                    if (recipeForDetect.MainFingerWidthFunction.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainFingerWidthFunction.GetType().BaseType.Name, recipeForDetect.MainFingerWidthFunction.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_FingerWidth);
                    }
                }
                // Edge thread: result in cell.EdgeImg, flag cell.EdgeNG, time in
                // cell.EdgeProcessTime, and key prefix "Edge.".
                if (recipeForDetect.EnableEdge)
                {
                    if (recipeForDetect.MainEdgeFunction != null)
                    {
                        Thread thread_Edge = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainEdgeFunction?.Process(hObject, out cell.EdgeImg, cell);
                                if (cell.EdgeNG)
                                {
                                    if (opDic.ContainsKey("Edge." + recipeForDetect.MainEdgeFunction.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["Edge." + recipeForDetect.MainEdgeFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["Edge." + recipeForDetect.MainEdgeFunction.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["Edge." + recipeForDetect.MainEdgeFunction.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["Edge." + recipeForDetect.MainEdgeFunction.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                cell.EdgeProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                                Log.Debug($"Edge Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"Edge: {e.Message}");
                                if (recipeForDetect.MainEdgeFunction != null)
                                {
                                    if (recipeForDetect.MainEdgeFunction.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainEdgeFunction.GetType().BaseType.Name, recipeForDetect.MainEdgeFunction.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_Edge);
                    }
                }
                // SurfaceDetection1 to SurfaceDetection9 follow one pattern. Each uses the
                // numbered image field, NG flag and process time, and looks up its code under the
                // numbered "SurfaceDetectionN." prefix plus the DisplayName.
                if (recipeForDetect.EnableSurfaceDetection1)
                {
                    if (recipeForDetect.MainSurfaceDetection1Function != null)
                    {
                        Thread thread_SurfaceDetection1 = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainSurfaceDetection1Function?.Process(hObject, out cell.SurfaceDetection1Img, cell);
                                if (cell.SurfaceDetection1NG)
                                {
                                    if (opDic.ContainsKey("SurfaceDetection1." + recipeForDetect.MainSurfaceDetection1Function.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["SurfaceDetection1." + recipeForDetect.MainSurfaceDetection1Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection1." + recipeForDetect.MainSurfaceDetection1Function.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["SurfaceDetection1." + recipeForDetect.MainSurfaceDetection1Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection1." + recipeForDetect.MainSurfaceDetection1Function.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                cell.SurfaceDetection1ProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                                Log.Debug($"SurfaceDetection1 Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"SurfaceDetection1: {e.Message}");
                                if (recipeForDetect.MainSurfaceDetection1Function != null)
                                {
                                    if (recipeForDetect.MainSurfaceDetection1Function.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainSurfaceDetection1Function.GetType().BaseType.Name, recipeForDetect.MainSurfaceDetection1Function.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_SurfaceDetection1);
                    }
                }
                // SurfaceDetection2 thread, writing SurfaceDetection2Img, SurfaceDetection2NG and
                // SurfaceDetection2ProcessTime.
                if (recipeForDetect.EnableSurfaceDetection2)
                {
                    if (recipeForDetect.MainSurfaceDetection2Function != null)
                    {
                        Thread thread_SurfaceDetection2 = new Thread(new ThreadStart(() =>
                           {
                               try
                               {
                                   HObject hObject = cell.FrontRoiImage.Clone();
                                   recipeForDetect.MainSurfaceDetection2Function?.Process(hObject, out cell.SurfaceDetection2Img, cell);
                                   if (cell.SurfaceDetection2NG)
                                   {
                                       if (opDic.ContainsKey("SurfaceDetection2." + recipeForDetect.MainSurfaceDetection2Function.DisplayName))
                                       {
                                           lock (cell)
                                           if (cell.NgType == "")
                                           {
                                               cell.NgType = opDic["SurfaceDetection2." + recipeForDetect.MainSurfaceDetection2Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection2." + recipeForDetect.MainSurfaceDetection2Function.DisplayName].Split('|')[1].PadLeft(3, '0');
                                           }
                                           else
                                           {
                                               cell.NgType += ("," + opDic["SurfaceDetection2." + recipeForDetect.MainSurfaceDetection2Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection2." + recipeForDetect.MainSurfaceDetection2Function.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                           }
                                       }

                                   }
                                   cell.SurfaceDetection2ProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                                   Log.Debug($"SurfaceDetection2 Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                   hObject.Dispose();
                               }
                               catch (Exception e)
                               {
                                   Log.Error($"SurfaceDetection2: {e.Message}");
                                   if (recipeForDetect.MainSurfaceDetection2Function != null)
                                   {
                                       if (recipeForDetect.MainSurfaceDetection2Function.GetType().BaseType != null)
                                           SetCellException(cell, 0, recipeForDetect.MainSurfaceDetection2Function.GetType().BaseType.Name, recipeForDetect.MainSurfaceDetection2Function.DisplayName, e.Message);
                                   }
                               }
                           }));
                        threadList.Add(thread_SurfaceDetection2);
                    }
                }
                // SurfaceDetection3 thread, writing SurfaceDetection3Img, SurfaceDetection3NG and
                // SurfaceDetection3ProcessTime.
                if (recipeForDetect.EnableSurfaceDetection3)
                {
                    if (recipeForDetect.MainSurfaceDetection3Function != null)
                    {
                        Thread thread_SurfaceDetection3 = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainSurfaceDetection3Function?.Process(hObject, out cell.SurfaceDetection3Img, cell);
                                if (cell.SurfaceDetection3NG)
                                {
                                    if (opDic.ContainsKey("SurfaceDetection3." + recipeForDetect.MainSurfaceDetection3Function.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["SurfaceDetection3." + recipeForDetect.MainSurfaceDetection3Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection3." + recipeForDetect.MainSurfaceDetection3Function.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["SurfaceDetection3." + recipeForDetect.MainSurfaceDetection3Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection3." + recipeForDetect.MainSurfaceDetection3Function.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                cell.SurfaceDetection3ProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                                Log.Debug($"SurfaceDetection3 Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"SurfaceDetection3: {e.Message}");
                                if (recipeForDetect.MainSurfaceDetection3Function != null)
                                {
                                    if (recipeForDetect.MainSurfaceDetection3Function.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainSurfaceDetection3Function.GetType().BaseType.Name, recipeForDetect.MainSurfaceDetection3Function.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_SurfaceDetection3);
                    }
                }
                // SurfaceDetection4 thread, writing SurfaceDetection4Img, SurfaceDetection4NG and
                // SurfaceDetection4ProcessTime.
                if (recipeForDetect.EnableSurfaceDetection4)
                {
                    if (recipeForDetect.MainSurfaceDetection4Function != null)
                    {
                        Thread thread_SurfaceDetection4 = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainSurfaceDetection4Function?.Process(hObject, out cell.SurfaceDetection4Img, cell);
                                if (cell.SurfaceDetection4NG)
                                {
                                    if (opDic.ContainsKey("SurfaceDetection4." + recipeForDetect.MainSurfaceDetection4Function.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["SurfaceDetection4." + recipeForDetect.MainSurfaceDetection4Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection4." + recipeForDetect.MainSurfaceDetection4Function.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["SurfaceDetection4." + recipeForDetect.MainSurfaceDetection4Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection4." + recipeForDetect.MainSurfaceDetection4Function.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                cell.SurfaceDetection4ProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                                Log.Debug($"SurfaceDetection4 Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"SurfaceDetection4: {e.Message}");
                                if (recipeForDetect.MainSurfaceDetection4Function != null)
                                {
                                    if (recipeForDetect.MainSurfaceDetection4Function.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainSurfaceDetection4Function.GetType().BaseType.Name, recipeForDetect.MainSurfaceDetection4Function.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_SurfaceDetection4);
                    }
                }
                // SurfaceDetection5 thread, writing SurfaceDetection5Img, SurfaceDetection5NG and
                // SurfaceDetection5ProcessTime.
                if (recipeForDetect.EnableSurfaceDetection5)
                {
                    if (recipeForDetect.MainSurfaceDetection5Function != null)
                    {
                        Thread thread_SurfaceDetection5 = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainSurfaceDetection5Function?.Process(hObject, out cell.SurfaceDetection5Img, cell);
                                if (cell.SurfaceDetection5NG)
                                {
                                    if (opDic.ContainsKey("SurfaceDetection5." + recipeForDetect.MainSurfaceDetection5Function.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["SurfaceDetection5." + recipeForDetect.MainSurfaceDetection5Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection5." + recipeForDetect.MainSurfaceDetection5Function.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["SurfaceDetection5." + recipeForDetect.MainSurfaceDetection5Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection5." + recipeForDetect.MainSurfaceDetection5Function.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                cell.SurfaceDetection5ProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                                Log.Debug($"SurfaceDetection5 Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"SurfaceDetection5: {e.Message}");
                                if (recipeForDetect.MainSurfaceDetection5Function != null)
                                {
                                    if (recipeForDetect.MainSurfaceDetection5Function.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainSurfaceDetection5Function.GetType().BaseType.Name, recipeForDetect.MainSurfaceDetection5Function.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_SurfaceDetection5);
                    }
                }
                if (recipeForDetect.EnableSurfaceDetection6)
                {
                    if (recipeForDetect.MainSurfaceDetection6Function != null)
                    {
                        Thread thread_SurfaceDetection6 = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainSurfaceDetection6Function?.Process(hObject, out cell.SurfaceDetection6Img, cell);
                                // SurfaceDetection6 tests the opDic key before the NG flag, the
                                // reverse of the other blocks. The result is the same: a code is
                                // added only when both hold.
                                if (opDic.ContainsKey("SurfaceDetection6." + recipeForDetect.MainSurfaceDetection6Function.DisplayName))
                                {
                                    if (cell.SurfaceDetection6NG)
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["SurfaceDetection6." + recipeForDetect.MainSurfaceDetection6Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection6." + recipeForDetect.MainSurfaceDetection6Function.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["SurfaceDetection6." + recipeForDetect.MainSurfaceDetection6Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection6." + recipeForDetect.MainSurfaceDetection6Function.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                cell.SurfaceDetection6ProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                                Log.Debug($"SurfaceDetection6 Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"SurfaceDetection6: {e.Message}");
                                if (recipeForDetect.MainSurfaceDetection6Function != null)
                                {
                                    if (recipeForDetect.MainSurfaceDetection6Function.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainSurfaceDetection6Function.GetType().BaseType.Name, recipeForDetect.MainSurfaceDetection6Function.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_SurfaceDetection6);
                    }
                }
                // SurfaceDetection7 thread, writing SurfaceDetection7Img, SurfaceDetection7NG and
                // SurfaceDetection7ProcessTime.
                if (recipeForDetect.EnableSurfaceDetection7)
                {
                    if (recipeForDetect.MainSurfaceDetection7Function != null)
                    {
                        Thread thread_SurfaceDetection7 = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainSurfaceDetection7Function?.Process(hObject, out cell.SurfaceDetection7Img, cell);
                                if (cell.SurfaceDetection7NG)
                                {
                                    if (opDic.ContainsKey("SurfaceDetection7." + recipeForDetect.MainSurfaceDetection7Function.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["SurfaceDetection7." + recipeForDetect.MainSurfaceDetection7Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection7." + recipeForDetect.MainSurfaceDetection7Function.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["SurfaceDetection7." + recipeForDetect.MainSurfaceDetection7Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection7." + recipeForDetect.MainSurfaceDetection7Function.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                cell.SurfaceDetection7ProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                                Log.Debug($"SurfaceDetection7 Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"SurfaceDetection7: {e.Message}");
                                if (recipeForDetect.MainSurfaceDetection7Function != null)
                                {
                                    if (recipeForDetect.MainSurfaceDetection7Function.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainSurfaceDetection7Function.GetType().BaseType.Name, recipeForDetect.MainSurfaceDetection7Function.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_SurfaceDetection7);
                    }
                }
                // SurfaceDetection8 thread, writing SurfaceDetection8Img, SurfaceDetection8NG and
                // SurfaceDetection8ProcessTime.
                if (recipeForDetect.EnableSurfaceDetection8)
                {
                    if (recipeForDetect.MainSurfaceDetection8Function != null)
                    {
                        Thread thread_SurfaceDetection8 = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainSurfaceDetection8Function?.Process(hObject, out cell.SurfaceDetection8Img, cell);
                                if (cell.SurfaceDetection8NG)
                                {
                                    if (opDic.ContainsKey("SurfaceDetection8." + recipeForDetect.MainSurfaceDetection8Function.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["SurfaceDetection8." + recipeForDetect.MainSurfaceDetection8Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection8." + recipeForDetect.MainSurfaceDetection8Function.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["SurfaceDetection8." + recipeForDetect.MainSurfaceDetection8Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection8." + recipeForDetect.MainSurfaceDetection8Function.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                cell.SurfaceDetection8ProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                                Log.Debug($"SurfaceDetection8 Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"SurfaceDetection8: {e.Message}");
                                if (recipeForDetect.MainSurfaceDetection8Function != null)
                                {
                                    if (recipeForDetect.MainSurfaceDetection8Function.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainSurfaceDetection8Function.GetType().BaseType.Name, recipeForDetect.MainSurfaceDetection8Function.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_SurfaceDetection8);
                    }
                }
                // SurfaceDetection9 thread, writing SurfaceDetection9Img, SurfaceDetection9NG and
                // SurfaceDetection9ProcessTime.
                if (recipeForDetect.EnableSurfaceDetection9)
                {
                    if (recipeForDetect.MainSurfaceDetection9Function != null)
                    {
                        Thread thread_SurfaceDetection9 = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainSurfaceDetection9Function?.Process(hObject, out cell.SurfaceDetection9Img, cell);
                                if (cell.SurfaceDetection9NG)
                                {
                                    if (opDic.ContainsKey("SurfaceDetection9." + recipeForDetect.MainSurfaceDetection9Function.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["SurfaceDetection9." + recipeForDetect.MainSurfaceDetection9Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection9." + recipeForDetect.MainSurfaceDetection9Function.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["SurfaceDetection9." + recipeForDetect.MainSurfaceDetection9Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection9." + recipeForDetect.MainSurfaceDetection9Function.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                cell.SurfaceDetection9ProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                                Log.Debug($"SurfaceDetection9 Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"SurfaceDetection9: {e.Message}");
                                if (recipeForDetect.MainSurfaceDetection9Function != null)
                                {
                                    if (recipeForDetect.MainSurfaceDetection9Function.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainSurfaceDetection9Function.GetType().BaseType.Name, recipeForDetect.MainSurfaceDetection9Function.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_SurfaceDetection9);
                    }
                }
                // The threaded SurfaceDetection10 runs on the ROI image only when
                // UseOriginalImageAlgorithm is off. Otherwise it has already run on the original
                // image above and is not run a second time.
                if (recipeForDetect.EnableSurfaceDetection10)
                {
                    //原图未处理Roi算法
                    if (recipeForDetect.MainSurfaceDetection10Function != null && !Config.Instance.UseOriginalImageAlgorithm)
                    {
                        Thread thread_SurfaceDetection10 = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                HObject hObject = cell.FrontRoiImage.Clone();
                                recipeForDetect.MainSurfaceDetection10Function?.Process(hObject, out cell.SurfaceDetection10Img, cell);
                                if (cell.SurfaceDetection10NG)
                                {
                                    if (opDic.ContainsKey("SurfaceDetection10." + recipeForDetect.MainSurfaceDetection10Function.DisplayName))
                                    {
                                        lock (cell)
                                        if (cell.NgType == "")
                                        {
                                            cell.NgType = opDic["SurfaceDetection10." + recipeForDetect.MainSurfaceDetection10Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection10." + recipeForDetect.MainSurfaceDetection10Function.DisplayName].Split('|')[1].PadLeft(3, '0');
                                        }
                                        else
                                        {
                                            cell.NgType += ("," + opDic["SurfaceDetection10." + recipeForDetect.MainSurfaceDetection10Function.DisplayName].Split('|')[0].PadLeft(3, '0') + "|" + opDic["SurfaceDetection10." + recipeForDetect.MainSurfaceDetection10Function.DisplayName].Split('|')[1].PadLeft(3, '0'));
                                        }
                                    }

                                }
                                cell.SurfaceDetection10ProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                                Log.Debug($"SurfaceDetection10 Process Time = {stopWatch.Elapsed.TotalMilliseconds.ToString()}");
                                hObject.Dispose();
                            }
                            catch (Exception e)
                            {
                                Log.Error($"SurfaceDetection10: {e.Message}");
                                if (recipeForDetect.MainSurfaceDetection10Function != null)
                                {
                                    if (recipeForDetect.MainSurfaceDetection10Function.GetType().BaseType != null)
                                        SetCellException(cell, 0, recipeForDetect.MainSurfaceDetection10Function.GetType().BaseType.Name, recipeForDetect.MainSurfaceDetection10Function.DisplayName, e.Message);
                                }
                            }
                        }));
                        threadList.Add(thread_SurfaceDetection10);
                    }
                }
                //开启算法线程
                for (int i = 0; i < threadList.Count; i++)
                {
                    // Threads are started only after every one is built. When no detector is
                    // enabled the list is empty, and the method goes straight to grading with the
                    // ROI and color results alone.
                    threadList[i].Start();
                }
                //是否设置超时时间
                if (_useAlgorithmThreadTimeLimit)
                {
                    for (int i = 0; i < threadList.Count; i++)
                    {
                        // Each Join waits up to _algorithmThreadTimeLimit in turn, so the total
                        // wait can reach the limit times the thread count. Example: three threads
                        // and a 500 ms limit can wait up to 1500 ms. Join's result is ignored, so
                        // grading follows whether or not each thread finished.
                        threadList[i].Join(_algorithmThreadTimeLimit);
                    }
                }
                else
                {
                    for (int i = 0; i < threadList.Count; i++)
                    {
                        // Without a limit, the method waits for every detector thread to end
                        // before grading.
                        threadList[i].Join();
                    }
                }
                //FY5400L算法结束后，对饼NG判定进行赋值
                if (Config.Instance.UseFY5400L || Config.Instance.UseFY4405L)
                {
                    // A pancake NG raised elsewhere on the shared Instance counts for this part
                    // only if it was raised less than one second ago. It is then consumed so the
                    // next part does not pick it up. Example: raised 0.4 s ago counts and is
                    // reset; raised 1.2 s ago is ignored and stays set.
                    if (Instance._panCakeNg && (DateTime.Now - Instance._panCakeNgDate).TotalSeconds < 1)
                    {
                        Instance._panCakeNg = false;
                        cell.PanCakeNG = true;
                    }
                }

                // Both the cell's ProcessTime and the manager's ProcessTime hold the elapsed time
                // at the end of analysis, before trimming, listeners and saving.
                cell.ProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                ProcessTime = stopWatch.Elapsed.TotalMilliseconds;
                Log.Debug(prestr + $"Algorithm Process Time = {cell.ProcessTime.ToString()}");

                // Only-one-NG mode keeps just the defect whose base-type name has the lowest
                // Priority in opPriority. Priorities of 999 or more are never chosen. On a tie,
                // the first in this checking order wins. These checks use the part's recipe,
                // recipeForDetect.
                if (Config.Instance.bOnlyOneNg == true)
                {
                    // Quality is set to NG here in advance. The grading step below always
                    // overwrites it with 1 or 2 from the flags that survive trimming.
                    cell.Quality = 2;
                    // Only entries with Priority below this cap can be chosen, and lower numbers
                    // win.
                    int maxPriority = 999;//优先级最大
                    // level stays -1 when no raised flag has an opPriority entry under the cap. In
                    // that case, and when the chosen entry has ProLevel 0 or less, no trimming
                    // happens and all NG flags are kept.
                    int level = -1;
                    string strNameEn = "";
                    string algorithmNameEn = "";
                    if (recipeForDetect.MainRoiFunction != null && cell.RoiNg)
                    {
                        // The lookup key is the name of the function's base type, so every
                        // implementation within one detector category shares a single priority
                        // entry.
                        string categoryName = recipeForDetect.MainRoiFunction.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                // algorithmNameEn records the concrete type name of the chosen
                                // function, while strNameEn comes from the opPriority entry of its
                                // category.
                                algorithmNameEn = recipeForDetect.MainRoiFunction.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainColorFunction != null && cell.ColorNG)
                    {
                        string categoryName = recipeForDetect.MainColorFunction.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainColorFunction.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainCAFunction != null && cell.CANG)
                    {
                        string categoryName = recipeForDetect.MainCAFunction.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainCAFunction.GetType().Name;
                            }
                        }
                    }
                    // Light stain is tested through cell.SurfaceNG, the flag its thread sets.
                    if (recipeForDetect.MainLightStainFunction != null && cell.SurfaceNG)
                    {
                        string categoryName = recipeForDetect.MainLightStainFunction.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainLightStainFunction.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainDarkStainFunction != null && cell.DarkStainNG)
                    {
                        string categoryName = recipeForDetect.MainDarkStainFunction.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainDarkStainFunction.GetType().Name;
                            }
                        }
                    }
                    // Print is checked after the stain detectors, so in a priority tie a stain
                    // defect wins over print. The order of checks here decides ties, not the order
                    // of the threads.
                    if (recipeForDetect.MainPrintFunction != null && cell.PrintNG)
                    {
                        string categoryName = recipeForDetect.MainPrintFunction.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainPrintFunction.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainPrint2Function != null && cell.Print2NG)
                    {
                        string categoryName = recipeForDetect.MainPrint2Function.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainPrint2Function.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainChippingFunction != null && cell.ChippingNG)
                    {
                        string categoryName = recipeForDetect.MainChippingFunction.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainChippingFunction.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainChamferFunction != null && cell.ChamferNG)
                    {
                        string categoryName = recipeForDetect.MainChamferFunction.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainChamferFunction.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainBackgroundFunction != null && cell.BackgroundNG)
                    {
                        string categoryName = recipeForDetect.MainBackgroundFunction.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainBackgroundFunction.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainTemplateFunction != null && cell.TemplateNG)
                    {
                        string categoryName = recipeForDetect.MainTemplateFunction.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainTemplateFunction.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainWhitePointFunction != null && cell.WhitePointNG)
                    {
                        string categoryName = recipeForDetect.MainWhitePointFunction.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainWhitePointFunction.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainFingerWidthFunction != null && cell.FingerWidthNG)
                    {
                        string categoryName = recipeForDetect.MainFingerWidthFunction.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainFingerWidthFunction.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainEdgeFunction != null && cell.EdgeNG)
                    {
                        string categoryName = recipeForDetect.MainEdgeFunction.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainEdgeFunction.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainSurfaceDetection1Function != null && cell.SurfaceDetection1NG)
                    {
                        string categoryName = recipeForDetect.MainSurfaceDetection1Function.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainSurfaceDetection1Function.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainSurfaceDetection2Function != null && cell.SurfaceDetection2NG)
                    {
                        string categoryName = recipeForDetect.MainSurfaceDetection2Function.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainSurfaceDetection2Function.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainSurfaceDetection3Function != null && cell.SurfaceDetection3NG)
                    {
                        string categoryName = recipeForDetect.MainSurfaceDetection3Function.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainSurfaceDetection3Function.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainSurfaceDetection4Function != null && cell.SurfaceDetection4NG)
                    {
                        string categoryName = recipeForDetect.MainSurfaceDetection4Function.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainSurfaceDetection4Function.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainSurfaceDetection5Function != null && cell.SurfaceDetection5NG)
                    {
                        string categoryName = recipeForDetect.MainSurfaceDetection5Function.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainSurfaceDetection5Function.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainSurfaceDetection6Function != null && cell.SurfaceDetection6NG)
                    {
                        string categoryName = recipeForDetect.MainSurfaceDetection6Function.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainSurfaceDetection6Function.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainSurfaceDetection7Function != null && cell.SurfaceDetection7NG)
                    {
                        string categoryName = recipeForDetect.MainSurfaceDetection7Function.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainSurfaceDetection7Function.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainSurfaceDetection8Function != null && cell.SurfaceDetection8NG)
                    {
                        string categoryName = recipeForDetect.MainSurfaceDetection8Function.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainSurfaceDetection8Function.GetType().Name;
                            }
                        }
                    }
                    if (recipeForDetect.MainSurfaceDetection9Function != null && cell.SurfaceDetection9NG)
                    {
                        string categoryName = recipeForDetect.MainSurfaceDetection9Function.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainSurfaceDetection9Function.GetType().Name;
                            }
                        }
                    }
                    // SurfaceDetection10 takes part whether it ran in the full-image step or on
                    // its own thread.
                    if (recipeForDetect.MainSurfaceDetection10Function != null && cell.SurfaceDetection10NG)
                    {
                        string categoryName = recipeForDetect.MainSurfaceDetection10Function.GetType().BaseType.Name;
                        if (opPriority.ContainsKey(categoryName))
                        {
                            if (opPriority[categoryName].Priority < maxPriority)
                            {
                                maxPriority = opPriority[categoryName].Priority;
                                level = opPriority[categoryName].ProLevel;
                                strNameEn = opPriority[categoryName].NameEn;
                                algorithmNameEn = recipeForDetect.MainSurfaceDetection10Function.GetType().Name;
                            }
                        }
                    }

                    // These logs show the chosen entry. maxPriority 999 with level -1 means
                    // nothing was chosen.
                    Log.Debug("maxPriority :" + maxPriority.ToString());
                    Log.Debug("level :" + level.ToString());
                    Log.Debug("strNameEn :" + strNameEn);
                    Log.Debug("algorithmNameEn :" + algorithmNameEn);
                    //FY5400L相关 大饼处理
                    if (Config.Instance.UseFY5400L || Config.Instance.UseFY4405L)
                    {
                        // With UseFY5400L or UseFY4405L on, a chosen defect with level above 0
                        // clears the pancake NG, so the part is graded by that defect alone.
                        if (level > 0)
                        {
                            if (cell.PanCakeNG)
                            {
                                cell.PanCakeNG = false;
                            }
                        }
                    }
                    //规格形成Id绑定
                    if (level > 0)
                    {
                        // The chosen level and names are stored on the cell only when level is
                        // above 0. A level of 0 or less leaves all flags as they are.
                        cell.qualityBLevel = level;
                        cell.qualityBNameEn = strNameEn;
                        cell.AlgorithmNameEn = algorithmNameEn;
                        {
                            // Each raised flag whose category name differs from strNameEn is
                            // cleared, and except for ROI its result image reference is dropped.
                            // This relies on opPriority NameEn values matching these literal
                            // names. A chosen NameEn that matches none of them clears every flag
                            // here.
                            if (recipeForDetect.MainRoiFunction != null && cell.RoiNg)
                            {
                                if (strNameEn != "Roi")
                                {
                                    cell.RoiNg = false;
                                }
                            }
                            if (recipeForDetect.MainColorFunction != null && cell.ColorNG)
                            {
                                if (strNameEn != "Color")
                                {
                                    cell.ColorNG = false;
                                    // Setting an image field to null only drops the reference. The
                                    // image object is not disposed here and is left to the garbage
                                    // collection forced at the end of the method.
                                    cell.ColorImg = null;
                                }
                            }
                            if (recipeForDetect.MainCAFunction != null && cell.CANG)
                            {
                                if (strNameEn != "CA")
                                {
                                    cell.CANG = false;
                                    cell.CAImg = null;
                                }
                            }
                            if (recipeForDetect.MainLightStainFunction != null && cell.SurfaceNG)
                            {
                                if (strNameEn != "LightStain")
                                {
                                    cell.SurfaceNG = false;
                                    cell.StainImg = null;
                                }
                            }
                            if (recipeForDetect.MainDarkStainFunction != null && cell.DarkStainNG)
                            {
                                if (strNameEn != "DarkStain")
                                {
                                    cell.DarkStainNG = false;
                                    cell.StainImg2 = null;
                                }
                            }
                            if (recipeForDetect.MainPrintFunction != null && cell.PrintNG)
                            {
                                if (strNameEn != "Print")
                                {
                                    cell.PrintNG = false;
                                    cell.PrintImg = null;
                                }
                            }
                            if (recipeForDetect.MainPrint2Function != null && cell.Print2NG)
                            {
                                if (strNameEn != "Print2")
                                {
                                    cell.Print2NG = false;
                                    cell.PrintImg2 = null;
                                }
                            }
                            if (recipeForDetect.MainChippingFunction != null && cell.ChippingNG)
                            {
                                if (strNameEn != "Chipping")
                                {
                                    cell.ChippingNG = false;
                                    cell.ChippingImg = null;
                                }
                            }
                            if (recipeForDetect.MainChamferFunction != null && cell.ChamferNG)
                            {
                                if (strNameEn != "Chamfer")
                                {
                                    cell.ChamferNG = false;
                                    cell.ChamferImg = null;
                                }
                            }
                            if (recipeForDetect.MainBackgroundFunction != null && cell.BackgroundNG)
                            {
                                // For the background detector, the name kept is "IBackground", not
                                // "Background".
                                if (strNameEn != "IBackground")
                                {
                                    cell.BackgroundNG = false;
                                    cell.BackgroundImg = null;
                                }
                            }
                            if (recipeForDetect.MainTemplateFunction != null && cell.TemplateNG)
                            {
                                if (strNameEn != "Template")
                                {
                                    cell.TemplateNG = false;
                                    cell.TemplateImg = null;
                                }
                            }
                            if (recipeForDetect.MainWhitePointFunction != null && cell.WhitePointNG)
                            {
                                if (strNameEn != "WhitePoint")
                                {
                                    cell.WhitePointNG = false;
                                    cell.WhitePointImg = null;
                                }
                            }
                            if (recipeForDetect.MainFingerWidthFunction != null && cell.FingerWidthNG)
                            {
                                if (strNameEn != "FingerWidth")
                                {
                                    cell.FingerWidthNG = false;
                                    cell.FingerWidthImg = null;
                                }
                            }
                            if (recipeForDetect.MainEdgeFunction != null && cell.EdgeNG)
                            {
                                if (strNameEn != "Edge")
                                {
                                    cell.EdgeNG = false;
                                    cell.EdgeImg = null;
                                }
                            }
                            if (recipeForDetect.MainSurfaceDetection1Function != null && cell.SurfaceDetection1NG)
                            {
                                if (strNameEn != "SurfaceDetection1")
                                {
                                    cell.SurfaceDetection1NG = false;
                                    cell.SurfaceDetection1Img = null;
                                }
                            }
                            if (recipeForDetect.MainSurfaceDetection2Function != null && cell.SurfaceDetection2NG)
                            {
                                if (strNameEn != "SurfaceDetection2")
                                {
                                    cell.SurfaceDetection2NG = false;
                                    cell.SurfaceDetection2Img = null;
                                }
                            }
                            if (recipeForDetect.MainSurfaceDetection3Function != null && cell.SurfaceDetection3NG)
                            {
                                if (strNameEn != "SurfaceDetection3")
                                {
                                    cell.SurfaceDetection3NG = false;
                                    cell.SurfaceDetection3Img = null;
                                }
                            }
                            if (recipeForDetect.MainSurfaceDetection4Function != null && cell.SurfaceDetection4NG)
                            {
                                if (strNameEn != "SurfaceDetection4")
                                {
                                    cell.SurfaceDetection4NG = false;
                                    cell.SurfaceDetection4Img = null;
                                }
                            }
                            if (recipeForDetect.MainSurfaceDetection5Function != null && cell.SurfaceDetection5NG)
                            {
                                if (strNameEn != "SurfaceDetection5")
                                {
                                    cell.SurfaceDetection5NG = false;
                                    cell.SurfaceDetection5Img = null;
                                }
                            }
                            if (recipeForDetect.MainSurfaceDetection6Function != null && cell.SurfaceDetection6NG)
                            {
                                if (strNameEn != "SurfaceDetection6")
                                {
                                    cell.SurfaceDetection6NG = false;
                                    cell.SurfaceDetection6Img = null;
                                }
                            }
                            if (recipeForDetect.MainSurfaceDetection7Function != null && cell.SurfaceDetection7NG)
                            {
                                if (strNameEn != "SurfaceDetection7")
                                {
                                    cell.SurfaceDetection7NG = false;
                                    cell.SurfaceDetection7Img = null;
                                }
                            }
                            if (recipeForDetect.MainSurfaceDetection8Function != null && cell.SurfaceDetection8NG)
                            {
                                if (strNameEn != "SurfaceDetection8")
                                {
                                    cell.SurfaceDetection8NG = false;
                                    cell.SurfaceDetection8Img = null;
                                }
                            }
                            if (recipeForDetect.MainSurfaceDetection9Function != null && cell.SurfaceDetection9NG)
                            {
                                if (strNameEn != "SurfaceDetection9")
                                {
                                    cell.SurfaceDetection9NG = false;
                                    cell.SurfaceDetection9Img = null;
                                }
                            }
                            if (recipeForDetect.MainSurfaceDetection10Function != null && cell.SurfaceDetection10NG)
                            {
                                if (strNameEn != "SurfaceDetection10")
                                {
                                    cell.SurfaceDetection10NG = false;
                                    cell.SurfaceDetection10Img = null;
                                }
                            }
                        }
                    }
                }
                //厂家样式显示算法
                if (Config.Instance.FormShowMode < 1)
                {
                    // Per-part counters for the vendor display, in a fixed order: color, CA,
                    // print, light stain, chamfer, chipping, background and finger width. They are
                    // rebuilt only when FormShowMode is below 1. Otherwise ngCounts keeps its last
                    // value when it is passed to the show handler.
                    ngCounts = new List<int>() { 0, 0, 0, 0, 0, 0, 0, 0 };
                    // Each counter is 0 or 1 for a single part. When trimming has applied, at most
                    // the one chosen category can be counted.
                    if (cell?.ColorNG == true)
                    {
                        ngCounts[0]++;
                    }
                    if (cell?.CANG == true)
                    {
                        ngCounts[1]++;
                    }
                    if (cell?.PrintNG == true)
                    {
                        ngCounts[2]++;
                    }
                    if (cell?.SurfaceNG == true)
                    {
                        ngCounts[3]++;
                    }
                    if (cell?.ChamferNG == true)
                    {
                        ngCounts[4]++;
                    }
                    if (cell?.ChippingNG == true)
                    {
                        ngCounts[5]++;
                    }
                    if (cell?.BackgroundNG == true)
                    {
                        ngCounts[6]++;
                    }
                    if (cell?.FingerWidthNG == true)
                    {
                        ngCounts[7]++;
                    }
                }
                // The part is NG if any detector flag is still raised after trimming, or if a
                // pancake NG applies. cell.StainNG is also tested, though no step in this method
                // sets it. Otherwise the part is OK.
                if (!(!cell.RoiNg && !cell.StainNG && !cell.DarkStainNG && !cell.SurfaceNG && !cell.ColorNG && !cell.CANG && !cell.ChippingNG && !cell.ChamferNG && !cell.BackgroundNG
                    && !cell.Print2NG && !cell.PrintNG && !cell.TemplateNG && !cell.WhitePointNG && !cell.FingerWidthNG && !cell.EdgeNG && !cell.SurfaceDetection1NG
                    && !cell.SurfaceDetection2NG && !cell.SurfaceDetection3NG && !cell.SurfaceDetection4NG && !cell.SurfaceDetection5NG && !cell.SurfaceDetection6NG
                    && !cell.SurfaceDetection7NG && !cell.SurfaceDetection8NG && !cell.SurfaceDetection9NG && !cell.SurfaceDetection10NG) || cell.PanCakeNG) // NG cell
                {
                    // With isPriority on and at least one code in NgType, SignId becomes the
                    // smallest second part of all codes. Trimming does not touch NgType, so codes
                    // of flags cleared by only-one-NG mode still take part here.
                    if (Config.Instance.isPriority)
                    {
                        if (cell.NgType.Length > 0)
                        {
                            //多个NG取最小 
                            string[] strArr = cell.NgType.Split(',');

                            List<string> PriorityStr = new List<string>();
                            foreach (string str in strArr)
                            {
                                // Split('|')[1] needs every entry to have the "a|b" form that the
                                // detector blocks write.
                                PriorityStr.Add(str.Split('|')[1]);
                            }
                            // Min compares strings, which matches numeric order because every part
                            // was padded to three digits. Example: NgType "005|012,007|003" gives
                            // "012" and "003", Min "003", SignId 3.
                            cell.SignId = Convert.ToInt32(PriorityStr.Min());
                            Log.Debug($"SignId = {cell.SignId}");
                        }
                        cell.Quality = 2;
                    }
                    else
                    {
                        cell.Quality = 2;// NG
                    }
                    //厂家样式显示算法
                    if (Config.Instance.FormShowMode < 3)
                    {
                        // Each value from 1 to 9 in cell.Positions raises the matching PositionNG
                        // flag, and other values are ignored. These flags are set only for NG
                        // parts and only when FormShowMode is below 3.
                        for (int index = 0; index < cell.Positions.Count; index++)
                        {
                            switch (cell.Positions[index])
                            {
                                case 1: cell.Position1NG = true; break;
                                case 2: cell.Position2NG = true; break;
                                case 3: cell.Position3NG = true; break;
                                case 4: cell.Position4NG = true; break;
                                case 5: cell.Position5NG = true; break;
                                case 6: cell.Position6NG = true; break;
                                case 7: cell.Position7NG = true; break;
                                case 8: cell.Position8NG = true; break;
                                case 9: cell.Position9NG = true; break;
                            }
                        }
                    }
                }
                else
                {
                    // An OK grade leaves NgType, SignId and the position flags untouched.
                    cell.Quality = 1; //OK
                }
                // Camera queues run FrontProcess on their own workers at once (MakeNewAsyncProcess),
                // and they share the one early-warning history, so one part at a time updates it.
                lock (_dicEarlyWarning)
                if (Config.Instance.UseEarlyWarning)
                {
                    // earlyWarning becomes true only through the rules below, and the cell is
                    // changed only then. An EarlyWarning flag already set on a passed-in cell is
                    // never cleared here.
                    bool earlyWarning = false;
                    string earlyWarningName = "";
                    // Mode 0 warns after N NG parts in a row. Mode 1 warns when at least N of the
                    // last M parts were NG. Any other mode value updates nothing.
                    if (Config.Instance.EarlyWarningMode == 0)
                    {
                        if (Config.Instance.EarlyWarningSingleNg)
                        {
                            // With EarlyWarningSingleNg set, both modes hand the cell to
                            // MakeNgSingleModeDic, which fills in earlyWarning and its name.
                            MakeNgSingleModeDic(cell, out earlyWarning, out earlyWarningName);
                        }
                        else
                        {
                            // The history is stored under the single key "NG" as a queue of 1 for
                            // an NG part and 0 for an OK part, oldest first. The first part
                            // creates it.
                            if (_dicEarlyWarning.Count == 0)
                            {
                                if (cell.Quality == 1)
                                {
                                    _dicEarlyWarning.Add("NG", new Queue<int>(new[] { 0 }));
                                }
                                else
                                {
                                    _dicEarlyWarning.Add("NG", new Queue<int>(new[] { 1 }));
                                }
                            }
                            else
                            {
                                if (cell.Quality == 1)
                                {
                                    _dicEarlyWarning["NG"].Enqueue(0);
                                }
                                else
                                {
                                    _dicEarlyWarning["NG"].Enqueue(1);
                                }
                                // The queue is trimmed to the last N results, with one removal per
                                // part.
                                if (_dicEarlyWarning["NG"].Count > Config.Instance.EarlyWarningN)
                                {
                                    _dicEarlyWarning["NG"].Dequeue();
                                }
                            }
                            // A warning needs a full window with no OK in it. Example N = 3:
                            // history 1,1,1 warns; 1,0,1, or only two entries so far, does not.
                            // The history is not cleared on a warning, so each further NG part in
                            // a row warns again.
                            if (!_dicEarlyWarning["NG"].Contains(0) && _dicEarlyWarning["NG"].Count == Config.Instance.EarlyWarningN)
                            {
                                earlyWarning = true;
                                earlyWarningName = "NG";
                            }
                        }
                    }
                    else if (Config.Instance.EarlyWarningMode == 1)
                    {
                        if (Config.Instance.EarlyWarningSingleNg)
                        {
                            MakeNgSingleModeDic(cell, out earlyWarning, out earlyWarningName);
                        }
                        else
                        {
                            // Mode 1 creates the history in the same way, under the same "NG" key.
                            if (_dicEarlyWarning.Count == 0)
                            {
                                if (cell.Quality == 1)
                                {
                                    _dicEarlyWarning.Add("NG", new Queue<int>(new[] { 0 }));
                                }
                                else
                                {
                                    _dicEarlyWarning.Add("NG", new Queue<int>(new[] { 1 }));
                                }
                            }
                            else
                            {
                                if (cell.Quality == 1)
                                {
                                    _dicEarlyWarning["NG"].Enqueue(0);
                                }
                                else
                                {
                                    _dicEarlyWarning["NG"].Enqueue(1);
                                }
                                // In mode 1 the window length is M, not N.
                                if (_dicEarlyWarning["NG"].Count > Config.Instance.EarlyWarningM)
                                {
                                    _dicEarlyWarning["NG"].Dequeue();
                                }
                            }
                            // Counts the NG parts in the window. Example M = 5, N = 3: history
                            // 1,0,1,1,0 sums to 3 and warns; 1,0,0,1,0 sums to 2 and does not. If
                            // N exceeds M the sum can never reach it.
                            int sum = 0;
                            foreach (int x in _dicEarlyWarning["NG"])
                            {
                                sum += x;
                            }
                            if (sum >= Config.Instance.EarlyWarningN)
                            {
                                earlyWarning = true;
                                earlyWarningName = "NG";
                            }
                        }
                    }
                    if (earlyWarning)
                    {
                        cell.EarlyWarning = true;
                        cell.EarlyWarningName = earlyWarningName;
                    }
                }
            }
            catch (RoiFuncException e)
            {
                // Reached from the ROI and full-image steps. The detector threads, trimming, NG/OK
                // grading and early-warning update are all skipped. The part is graded NG with
                // color class 0 and the original image as its ROI image, and listeners and saving
                // still follow.
                Log.Error("Front Roi Error:" + e.Message);
                cell.FrontRoiImage = originImage;
                cell.Quality = 2;
                cell.ColorClass = 0;
                // typeid is kept on the cell as RoiErrorType. The branches below add a log line
                // for values 1 and 2, and for 3 they also record an ROI exception on the cell.
                cell.RoiErrorType = e.typeid;
                if (e.typeid == 1)
                {
                    Log.Debug("空片！");
                }
                if (e.typeid == 2)
                {
                    Log.Debug("碎片！");
                    cell.FrontRoiImage = originImage;
                }
                if (e.typeid == 3)
                {
                    Log.Debug("Roi参数错误！");   
                    if (recipeForDetect.MainRoiFunction != null)
                    {
                        if (recipeForDetect.MainRoiFunction.GetType().BaseType != null)
                            SetCellException(cell, 0, recipeForDetect.MainRoiFunction.GetType().BaseType.Name, recipeForDetect.MainRoiFunction.DisplayName, "Roi参数异常！");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Front Process Error:" + e.Message);
                // For any other failure, the ROI image is disposed and replaced with a clone of
                // the original. Listeners and saving therefore always get an image the cell owns.
                // The part is graded NG. When the ROI image is the original itself (no ROI step),
                // it belongs to the caller and is not disposed.
                if (cell.FrontRoiImage != originImage) cell.FrontRoiImage?.Dispose();
                cell.FrontRoiImage = originImage.Clone();
                cell.Quality = 2;
            }
            try
            {
                // Each OnFrontProcessFinished handler is called in turn on this thread, with the
                // cell, the full event array and its own index, and signals completion by setting
                // its slot. When handler i is called, the slots after i are still null.
                Delegate[] delegateEvent = OnFrontProcessFinished.GetInvocationList();
                AutoResetEvent[] AutoResetEvent_List = new AutoResetEvent[delegateEvent.Length];
                // The loop runs one step past the handler count, and the index test below makes
                // that extra step do nothing.
                for (int index = 0; index < delegateEvent.Length + 1; index++)
                {

                    if (index < delegateEvent.Length)
                    {
                        AutoResetEvent_List[index] = new AutoResetEvent(false);
                        ((ProcessFinishedEventHandler)delegateEvent[index]).Invoke(cell, AutoResetEvent_List, index);
                    }
                }

                // Only the first ShowOnFrontProcessFinished handler is invoked. It gets the ROI
                // image, the ngCounts list, the cell and a one-slot event array, and any further
                // subscribers are not called.
                Delegate[] delegateEvent_show = ShowOnFrontProcessFinished.GetInvocationList();
                AutoResetEvent[] AutoResetEvent_List_show = new AutoResetEvent[1];
                for (int index = 0; index < delegateEvent_show.Length; index++)
                {

                    if (index == 0)
                    {
                        AutoResetEvent_List_show[0] = new AutoResetEvent(false);
                        if (delegateEvent_show != null)
                            ((ProcessFinishedShowImageEventHandler)delegateEvent_show[index]).Invoke(cell.FrontRoiImage, ngCounts, cell, AutoResetEvent_List_show, index);
                        else
                            AutoResetEvent_List_show[0].Set();
                    }
                }
                // Unless isWait is set, the method blocks until every finish handler and the show
                // handler have set their events. WaitAll has no timeout here, so a handler that
                // never sets its event keeps this call waiting.
                if (!Config.Instance.isWait)
                {
                    WaitHandle.WaitAll(AutoResetEvent_List);
                    WaitHandle.WaitAll(AutoResetEvent_List_show);
                }


            }
            catch (Exception e)
            {
                // Any failure in calling or waiting on the listeners, including an exception from
                // a handler, is logged by stack trace only. The grade is unchanged and saving
                // still runs.
                Log.Error(e.StackTrace);
            }
            SorterStatus = SorterStatusType.FrontReady;
            // FormType 2 never saves front images here. Other types save only when
            // SaveImageFrontEnable is set, and only after the listeners have finished.
            if (Config.Instance.FormType != 2)
            {
                if (Config.Instance.SaveImageFrontEnable)
                {
                    // FormType 7 and 8 use the TW saver. Other types choose by SaveImgType: 0 uses
                    // SaveFrontImage, 1 uses the LH saver, and any other value saves nothing.
                    if (Config.Instance.FormType == 7 || Config.Instance.FormType == 8)
                    {
                        try
                        {
                            SaveFrontImageSkinkTW(originImage, cell);
                        }
                        catch (Exception e)
                        {
                            // Save failures are logged at debug level and do not change the grade.
                            Log.Debug("Save Images Error :" + e.ToString());
                        }
                    }
                    else
                    {
                        try
                        {
                            if (Config.Instance.SaveImgType == 0)
                            {
                                SaveFrontImage(originImage, cell);
                            }
                            else if (Config.Instance.SaveImgType == 1)
                            {
                                SaveFrontImageSkinkLH(originImage, cell);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Debug("Save Images Error :" + e.ToString());
                        }
                    }
                }
            }
            // The zoomed image is saved from the original regardless of FormType and of
            // SaveImageFrontEnable.
            if (Config.Instance.SaveZoomImage)
            {
                try
                {
                    SaveZoomImage(originImage);
                }
                catch (Exception e)
                {
                    Log.Debug("Save Images Error :" + e.ToString());
                }
            }
            Log.Info($"Front Quality = {cell.Quality}");
            Log.Info($"Front Color = {cell.ColorClass}");
            // A full collection, plus waiting for pending finalizers, lets image objects dropped
            // without Dispose in this call be finalized before it returns. These include result
            // images cleared by trimming.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Log.Debug($"Total Process Time = {stopWatch.Elapsed.TotalMilliseconds}");
            // TotalTime is read after saving and collection, so it covers the whole call, while
            // cell.ProcessTime covers analysis only.
            cell.TotalTime = stopWatch.Elapsed.TotalMilliseconds;
        }
    }
}
