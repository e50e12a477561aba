/*
 * Keeps a rolling record, per defect category, of whether recent cells failed that check, and
 * raises an early warning when a category's failures reach a configured level. Every call appends
 * one 0 or 1 to each of 24 queues in the shared _dicEarlyWarning dictionary, so history carries
 * over from call to call and each window covers the most recent calls in the order they were made.
 * Config.Instance.EarlyWarningMode picks the rule. Mode 0 keeps the last EarlyWarningN results and
 * fires on an unbroken run of failures. Mode 1 keeps the last EarlyWarningM results and fires when
 * at least EarlyWarningN of them failed and the newest one did. The verdict and the name of the
 * category that fired come back through out parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FennoTor.Halcon.Framework;

namespace FennoTor.Halcon
{
    public partial class CoreManager
    {
        /// <summary>
        /// Records one cell's results and reports whether a category has crossed the warning rule.
        /// A cell whose Quality is 1 only pushes a 0 into every queue and returns the defaults. Any
        /// other cell pushes its per-category flags and then runs the evaluation for the current
        /// mode. Within this method every queue is grown and trimmed by the same tests against the
        /// same limit, so queues created together keep equal lengths.
        /// </summary>
        private void MakeNgSingleModeDic(Cell cell, out bool bResult, out string ngName)
        {
            // Out parameters must be assigned on every path. These defaults are what the caller
            // gets when no category fires, and also on every call where Quality is 1 or the mode
            // is neither 0 nor 1, because no evaluation runs on those paths.
            bResult = false;
            ngName = "";

            // A cell with Quality 1 ignores all of its per-category flags and gives every queue a
            // 0. That 0 breaks any run of 1s a mode 0 check is building and lowers the count a
            // mode 1 check sums. No evaluation follows in this branch, so such a call never sets
            // bResult, even if a window met the rule on the previous call.
            if (cell.Quality == 1)
            {
                // An empty dictionary means this is the first recorded cell. All 24 keys are
                // created together here and in the matching block further down, because the else
                // branches index every key directly and would throw KeyNotFoundException if one
                // were missing. The first entry is not trimmed, so each queue starts at length 1
                // whatever EarlyWarningN or EarlyWarningM is set to.
                if (_dicEarlyWarning.Count == 0)
                {
                    // Queue<int>(IEnumerable<int>) builds the queue from the one-element array.
                    // The first sample sits at the front and later samples are enqueued behind it,
                    // so every queue is ordered oldest first.
                    _dicEarlyWarning.Add("ROI", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("Color", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("CA", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("LightStain", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("DarkStain", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("Print", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("Print2", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("Chipping", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("Chamfer", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("Background", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("Template", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("WhitePoint", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("FingerWidth", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("Edge", new Queue<int>(new int[] { 0 }));
                    // The ten numbered surface queues follow the same pattern. Lookups are by
                    // string, so each key must be spelled exactly as in the enqueue, trim and
                    // evaluation blocks; a mismatch would either throw on lookup or leave a queue
                    // that is never read.
                    _dicEarlyWarning.Add("SurfaceDetection1", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("SurfaceDetection2", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("SurfaceDetection3", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("SurfaceDetection4", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("SurfaceDetection5", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("SurfaceDetection6", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("SurfaceDetection7", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("SurfaceDetection8", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("SurfaceDetection9", new Queue<int>(new int[] { 0 }));
                    _dicEarlyWarning.Add("SurfaceDetection10", new Queue<int>(new int[] { 0 }));
                }
                else
                {
                    // With history already present, a 0 goes onto the back of each queue.
                    // Enqueuing comes before trimming, so the newest result is always kept and the
                    // oldest is the one that gets removed.
                    _dicEarlyWarning["ROI"].Enqueue(0);
                    _dicEarlyWarning["Color"].Enqueue(0);
                    _dicEarlyWarning["CA"].Enqueue(0);
                    _dicEarlyWarning["LightStain"].Enqueue(0);
                    _dicEarlyWarning["DarkStain"].Enqueue(0);
                    _dicEarlyWarning["Print"].Enqueue(0);
                    _dicEarlyWarning["Print2"].Enqueue(0);
                    _dicEarlyWarning["Chipping"].Enqueue(0);
                    _dicEarlyWarning["Chamfer"].Enqueue(0);
                    _dicEarlyWarning["Background"].Enqueue(0);
                    _dicEarlyWarning["Template"].Enqueue(0);
                    _dicEarlyWarning["WhitePoint"].Enqueue(0);
                    _dicEarlyWarning["FingerWidth"].Enqueue(0);
                    _dicEarlyWarning["Edge"].Enqueue(0);
                    // The surface queues also take a 0 here, so a Quality 1 cell counts as a pass
                    // in all 24 categories alike, not just in the named ones above.
                    _dicEarlyWarning["SurfaceDetection1"].Enqueue(0);
                    _dicEarlyWarning["SurfaceDetection2"].Enqueue(0);
                    _dicEarlyWarning["SurfaceDetection3"].Enqueue(0);
                    _dicEarlyWarning["SurfaceDetection4"].Enqueue(0);
                    _dicEarlyWarning["SurfaceDetection5"].Enqueue(0);
                    _dicEarlyWarning["SurfaceDetection6"].Enqueue(0);
                    _dicEarlyWarning["SurfaceDetection7"].Enqueue(0);
                    _dicEarlyWarning["SurfaceDetection8"].Enqueue(0);
                    _dicEarlyWarning["SurfaceDetection9"].Enqueue(0);
                    _dicEarlyWarning["SurfaceDetection10"].Enqueue(0);

                    // Mode 0 caps each queue at EarlyWarningN entries. Exactly one entry was just
                    // added, so a single Dequeue brings a queue that was at the cap back to it.
                    // With N = 3, the queue [1,1,0] becomes [1,1,0,0] after the enqueue and
                    // [1,0,0] after the dequeue.
                    if (Config.Instance.EarlyWarningMode == 0)
                    {
                        // The test is strictly greater than, so a queue holding exactly
                        // EarlyWarningN entries is left alone; only the extra entry from this call
                        // triggers a removal. While a queue is still shorter than N, nothing is
                        // removed and it grows by one per call.
                        if (_dicEarlyWarning["ROI"].Count > Config.Instance.EarlyWarningN)
                        {
                            // Dequeue removes the front, which is the oldest sample. The window
                            // therefore slides forward by one result per call.
                            _dicEarlyWarning["ROI"].Dequeue();
                        }
                        if (_dicEarlyWarning["Color"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["Color"].Dequeue();
                        }
                        if (_dicEarlyWarning["CA"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["CA"].Dequeue();
                        }
                        if (_dicEarlyWarning["LightStain"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["LightStain"].Dequeue();
                        }
                        if (_dicEarlyWarning["DarkStain"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["DarkStain"].Dequeue();
                        }
                        if (_dicEarlyWarning["Print"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["Print"].Dequeue();
                        }
                        if (_dicEarlyWarning["Print2"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["Print2"].Dequeue();
                        }
                        if (_dicEarlyWarning["Chipping"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["Chipping"].Dequeue();
                        }
                        if (_dicEarlyWarning["Chamfer"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["Chamfer"].Dequeue();
                        }
                        if (_dicEarlyWarning["Background"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["Background"].Dequeue();
                        }
                        if (_dicEarlyWarning["Template"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["Template"].Dequeue();
                        }
                        if (_dicEarlyWarning["WhitePoint"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["WhitePoint"].Dequeue();
                        }
                        if (_dicEarlyWarning["FingerWidth"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["FingerWidth"].Dequeue();
                        }
                        if (_dicEarlyWarning["Edge"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["Edge"].Dequeue();
                        }
                        // The numbered surface queues repeat the same test against the same limit.
                        // When every queue had the same length before this call, either all 24
                        // lose their oldest entry here or none does.
                        if (_dicEarlyWarning["SurfaceDetection1"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection1"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection2"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection2"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection3"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection3"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection4"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection4"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection5"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection5"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection6"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection6"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection7"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection7"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection8"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection8"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection9"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection9"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection10"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection10"].Dequeue();
                        }
                    }
                    else if (Config.Instance.EarlyWarningMode == 1)
                    {
                        // Mode 1 caps the window at EarlyWarningM, while the later check compares
                        // the number of failures in it with EarlyWarningN. Entries are 0 or 1, so
                        // a window of at most M entries holds at most M failures, and mode 1 can
                        // only fire when N is no greater than M.
                        if (_dicEarlyWarning["ROI"].Count > Config.Instance.EarlyWarningM)
                        {
                            // As in mode 0, only the oldest sample leaves. The window keeps the
                            // latest M results, including the 0 just pushed for this cell.
                            _dicEarlyWarning["ROI"].Dequeue();
                        }
                        if (_dicEarlyWarning["Color"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["Color"].Dequeue();
                        }
                        if (_dicEarlyWarning["CA"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["CA"].Dequeue();
                        }
                        if (_dicEarlyWarning["LightStain"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["LightStain"].Dequeue();
                        }
                        if (_dicEarlyWarning["DarkStain"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["DarkStain"].Dequeue();
                        }
                        if (_dicEarlyWarning["Print"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["Print"].Dequeue();
                        }
                        if (_dicEarlyWarning["Print2"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["Print2"].Dequeue();
                        }
                        if (_dicEarlyWarning["Chipping"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["Chipping"].Dequeue();
                        }
                        if (_dicEarlyWarning["Chamfer"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["Chamfer"].Dequeue();
                        }
                        if (_dicEarlyWarning["Background"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["Background"].Dequeue();
                        }
                        if (_dicEarlyWarning["Template"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["Template"].Dequeue();
                        }
                        if (_dicEarlyWarning["WhitePoint"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["WhitePoint"].Dequeue();
                        }
                        if (_dicEarlyWarning["FingerWidth"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["FingerWidth"].Dequeue();
                        }
                        if (_dicEarlyWarning["Edge"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["Edge"].Dequeue();
                        }
                        // The surface queues are trimmed against EarlyWarningM like the named
                        // ones. This keeps every category's window the same size, so failure
                        // counts from different categories are taken over the same span of cells.
                        if (_dicEarlyWarning["SurfaceDetection1"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection1"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection2"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection2"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection3"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection3"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection4"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection4"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection5"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection5"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection6"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection6"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection7"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection7"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection8"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection8"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection9"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection9"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection10"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection10"].Dequeue();
                        }
                    }
                }
            }
            else
            {
                // This is the first recorded cell and its Quality is not 1. Each queue starts with
                // 1 if the matching flag on the cell is set and 0 otherwise. The evaluation
                // further down still runs on this first call, so with EarlyWarningN = 1 a single
                // failing cell fires in either mode: mode 0 sees [1] with Count 1, and mode 1 sees
                // cnt 1 with a last value of 1.
                if (_dicEarlyWarning.Count == 0)
                {
                    // ROI is fed by cell.RoiNg. Each category reads its own boolean on the cell,
                    // and the key string is what the caller receives in ngName when that category
                    // fires.
                    if (cell.RoiNg)
                        _dicEarlyWarning.Add("ROI", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("ROI", new Queue<int>(new int[] { 0 }));
                    // Color takes cell.ColorNG and CA takes cell.CANG. Each of these becomes 1
                    // when set and 0 otherwise, the only two values any queue ever holds.
                    if (cell.ColorNG)
                        _dicEarlyWarning.Add("Color", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("Color", new Queue<int>(new int[] { 0 }));
                    if (cell.CANG)
                        _dicEarlyWarning.Add("CA", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("CA", new Queue<int>(new int[] { 0 }));
                    // The LightStain queue takes its value from cell.SurfaceNG. The DarkStain
                    // queue below takes cell.DarkStainNG.
                    if (cell.SurfaceNG)
                        _dicEarlyWarning.Add("LightStain", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("LightStain", new Queue<int>(new int[] { 0 }));
                    if (cell.DarkStainNG)
                        _dicEarlyWarning.Add("DarkStain", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("DarkStain", new Queue<int>(new int[] { 0 }));
                    // Print and Print2 are tracked separately, from PrintNG and Print2NG. A
                    // failure in one does not count toward the other's window.
                    if (cell.PrintNG)
                        _dicEarlyWarning.Add("Print", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("Print", new Queue<int>(new int[] { 0 }));
                    if (cell.Print2NG)
                        _dicEarlyWarning.Add("Print2", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("Print2", new Queue<int>(new int[] { 0 }));
                    // Chipping, Chamfer, Background, Template, WhitePoint, FingerWidth and Edge
                    // each follow the same one-flag-per-key rule, reading the cell property whose
                    // name ends in NG.
                    if (cell.ChippingNG)
                        _dicEarlyWarning.Add("Chipping", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("Chipping", new Queue<int>(new int[] { 0 }));
                    if (cell.ChamferNG)
                        _dicEarlyWarning.Add("Chamfer", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("Chamfer", new Queue<int>(new int[] { 0 }));
                    if (cell.BackgroundNG)
                        _dicEarlyWarning.Add("Background", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("Background", new Queue<int>(new int[] { 0 }));
                    if (cell.TemplateNG)
                        _dicEarlyWarning.Add("Template", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("Template", new Queue<int>(new int[] { 0 }));
                    if (cell.WhitePointNG)
                        _dicEarlyWarning.Add("WhitePoint", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("WhitePoint", new Queue<int>(new int[] { 0 }));
                    if (cell.FingerWidthNG)
                        _dicEarlyWarning.Add("FingerWidth", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("FingerWidth", new Queue<int>(new int[] { 0 }));
                    if (cell.EdgeNG)
                        _dicEarlyWarning.Add("Edge", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("Edge", new Queue<int>(new int[] { 0 }));
                    // SurfaceDetection1 to SurfaceDetection10 each read their own numbered flag,
                    // SurfaceDetection1NG to SurfaceDetection10NG. The number in the key and the
                    // number in the flag line up one to one.
                    if (cell.SurfaceDetection1NG)
                        _dicEarlyWarning.Add("SurfaceDetection1", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("SurfaceDetection1", new Queue<int>(new int[] { 0 }));
                    if (cell.SurfaceDetection2NG)
                        _dicEarlyWarning.Add("SurfaceDetection2", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("SurfaceDetection2", new Queue<int>(new int[] { 0 }));
                    if (cell.SurfaceDetection3NG)
                        _dicEarlyWarning.Add("SurfaceDetection3", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("SurfaceDetection3", new Queue<int>(new int[] { 0 }));
                    if (cell.SurfaceDetection4NG)
                        _dicEarlyWarning.Add("SurfaceDetection4", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("SurfaceDetection4", new Queue<int>(new int[] { 0 }));
                    if (cell.SurfaceDetection5NG)
                        _dicEarlyWarning.Add("SurfaceDetection5", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("SurfaceDetection5", new Queue<int>(new int[] { 0 }));
                    if (cell.SurfaceDetection6NG)
                        _dicEarlyWarning.Add("SurfaceDetection6", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("SurfaceDetection6", new Queue<int>(new int[] { 0 }));
                    if (cell.SurfaceDetection7NG)
                        _dicEarlyWarning.Add("SurfaceDetection7", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("SurfaceDetection7", new Queue<int>(new int[] { 0 }));
                    if (cell.SurfaceDetection8NG)
                        _dicEarlyWarning.Add("SurfaceDetection8", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("SurfaceDetection8", new Queue<int>(new int[] { 0 }));
                    if (cell.SurfaceDetection9NG)
                        _dicEarlyWarning.Add("SurfaceDetection9", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("SurfaceDetection9", new Queue<int>(new int[] { 0 }));
                    if (cell.SurfaceDetection10NG)
                        _dicEarlyWarning.Add("SurfaceDetection10", new Queue<int>(new int[] { 1 }));
                    else
                        _dicEarlyWarning.Add("SurfaceDetection10", new Queue<int>(new int[] { 0 }));
                }
                else
                {
                    // With history already present, each flag is turned into 1 or 0 and appended
                    // at the back of its queue before any trimming, so the current cell's result
                    // always survives into the evaluation.
                    if (cell.RoiNg)
                        _dicEarlyWarning["ROI"].Enqueue(1);
                    else
                        _dicEarlyWarning["ROI"].Enqueue(0);
                    if (cell.ColorNG)
                        _dicEarlyWarning["Color"].Enqueue(1);
                    else
                        _dicEarlyWarning["Color"].Enqueue(0);
                    if (cell.CANG)
                        _dicEarlyWarning["CA"].Enqueue(1);
                    else
                        _dicEarlyWarning["CA"].Enqueue(0);
                    // As in the creation block, LightStain takes cell.SurfaceNG here. The two
                    // blocks must read the same flag for each key, or the first sample of a queue
                    // and every later sample would come from different checks.
                    if (cell.SurfaceNG)
                        _dicEarlyWarning["LightStain"].Enqueue(1);
                    else
                        _dicEarlyWarning["LightStain"].Enqueue(0);
                    if (cell.DarkStainNG)
                        _dicEarlyWarning["DarkStain"].Enqueue(1);
                    else
                        _dicEarlyWarning["DarkStain"].Enqueue(0);
                    if (cell.PrintNG)
                        _dicEarlyWarning["Print"].Enqueue(1);
                    else
                        _dicEarlyWarning["Print"].Enqueue(0);
                    if (cell.Print2NG)
                        _dicEarlyWarning["Print2"].Enqueue(1);
                    else
                        _dicEarlyWarning["Print2"].Enqueue(0);
                    if (cell.ChippingNG)
                        _dicEarlyWarning["Chipping"].Enqueue(1);
                    else
                        _dicEarlyWarning["Chipping"].Enqueue(0);
                    if (cell.ChamferNG)
                        _dicEarlyWarning["Chamfer"].Enqueue(1);
                    else
                        _dicEarlyWarning["Chamfer"].Enqueue(0);
                    if (cell.BackgroundNG)
                        _dicEarlyWarning["Background"].Enqueue(1);
                    else
                        _dicEarlyWarning["Background"].Enqueue(0);
                    if (cell.TemplateNG)
                        _dicEarlyWarning["Template"].Enqueue(1);
                    else
                        _dicEarlyWarning["Template"].Enqueue(0);
                    if (cell.WhitePointNG)
                        _dicEarlyWarning["WhitePoint"].Enqueue(1);
                    else
                        _dicEarlyWarning["WhitePoint"].Enqueue(0);
                    if (cell.FingerWidthNG)
                        _dicEarlyWarning["FingerWidth"].Enqueue(1);
                    else
                        _dicEarlyWarning["FingerWidth"].Enqueue(0);
                    if (cell.EdgeNG)
                        _dicEarlyWarning["Edge"].Enqueue(1);
                    else
                        _dicEarlyWarning["Edge"].Enqueue(0);
                    // The surface flags are appended in the same key order as the creation block.
                    // The order here does not affect the result, since each queue is independent,
                    // but the flag-to-key pairing does.
                    if (cell.SurfaceDetection1NG)
                        _dicEarlyWarning["SurfaceDetection1"].Enqueue(1);
                    else
                        _dicEarlyWarning["SurfaceDetection1"].Enqueue(0);
                    if (cell.SurfaceDetection2NG)
                        _dicEarlyWarning["SurfaceDetection2"].Enqueue(1);
                    else
                        _dicEarlyWarning["SurfaceDetection2"].Enqueue(0);
                    if (cell.SurfaceDetection3NG)
                        _dicEarlyWarning["SurfaceDetection3"].Enqueue(1);
                    else
                        _dicEarlyWarning["SurfaceDetection3"].Enqueue(0);
                    if (cell.SurfaceDetection4NG)
                        _dicEarlyWarning["SurfaceDetection4"].Enqueue(1);
                    else
                        _dicEarlyWarning["SurfaceDetection4"].Enqueue(0);
                    if (cell.SurfaceDetection5NG)
                        _dicEarlyWarning["SurfaceDetection5"].Enqueue(1);
                    else
                        _dicEarlyWarning["SurfaceDetection5"].Enqueue(0);
                    if (cell.SurfaceDetection6NG)
                        _dicEarlyWarning["SurfaceDetection6"].Enqueue(1);
                    else
                        _dicEarlyWarning["SurfaceDetection6"].Enqueue(0);
                    if (cell.SurfaceDetection7NG)
                        _dicEarlyWarning["SurfaceDetection7"].Enqueue(1);
                    else
                        _dicEarlyWarning["SurfaceDetection7"].Enqueue(0);
                    if (cell.SurfaceDetection8NG)
                        _dicEarlyWarning["SurfaceDetection8"].Enqueue(1);
                    else
                        _dicEarlyWarning["SurfaceDetection8"].Enqueue(0);
                    if (cell.SurfaceDetection9NG)
                        _dicEarlyWarning["SurfaceDetection9"].Enqueue(1);
                    else
                        _dicEarlyWarning["SurfaceDetection9"].Enqueue(0);
                    if (cell.SurfaceDetection10NG)
                        _dicEarlyWarning["SurfaceDetection10"].Enqueue(1);
                    else
                        _dicEarlyWarning["SurfaceDetection10"].Enqueue(0);

                    // Trimming here works like the Quality 1 branch. Mode 0 holds EarlyWarningN
                    // entries, so once N cells have been recorded, the run check below sees
                    // exactly the last N results.
                    if (Config.Instance.EarlyWarningMode == 0)
                    {
                        // The first trim uses the same strictly-greater test. On the second call
                        // with N = 1, the queue [1] becomes [1,0] after a passing cell and drops
                        // back to [0].
                        if (_dicEarlyWarning["ROI"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["ROI"].Dequeue();
                        }
                        if (_dicEarlyWarning["Color"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["Color"].Dequeue();
                        }
                        if (_dicEarlyWarning["CA"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["CA"].Dequeue();
                        }
                        if (_dicEarlyWarning["LightStain"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["LightStain"].Dequeue();
                        }
                        if (_dicEarlyWarning["DarkStain"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["DarkStain"].Dequeue();
                        }
                        if (_dicEarlyWarning["Print"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["Print"].Dequeue();
                        }
                        if (_dicEarlyWarning["Print2"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["Print2"].Dequeue();
                        }
                        if (_dicEarlyWarning["Chipping"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["Chipping"].Dequeue();
                        }
                        if (_dicEarlyWarning["Chamfer"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["Chamfer"].Dequeue();
                        }
                        if (_dicEarlyWarning["Background"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["Background"].Dequeue();
                        }
                        if (_dicEarlyWarning["Template"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["Template"].Dequeue();
                        }
                        if (_dicEarlyWarning["WhitePoint"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["WhitePoint"].Dequeue();
                        }
                        if (_dicEarlyWarning["FingerWidth"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["FingerWidth"].Dequeue();
                        }
                        if (_dicEarlyWarning["Edge"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["Edge"].Dequeue();
                        }
                        // The numbered surface queues are capped at the same EarlyWarningN. The
                        // mode 0 check below compares each of them against that same N, which it
                        // can only match once a queue has been trimmed to it.
                        if (_dicEarlyWarning["SurfaceDetection1"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection1"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection2"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection2"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection3"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection3"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection4"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection4"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection5"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection5"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection6"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection6"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection7"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection7"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection8"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection8"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection9"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection9"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection10"].Count > Config.Instance.EarlyWarningN)
                        {
                            _dicEarlyWarning["SurfaceDetection10"].Dequeue();
                        }
                    }
                    else if (Config.Instance.EarlyWarningMode == 1)
                    {
                        // Mode 1 trims to EarlyWarningM. For any mode other than 0 or 1, neither
                        // trim block runs, so every queue keeps all its samples, and the
                        // evaluation at the end of the method is skipped too.
                        if (_dicEarlyWarning["ROI"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["ROI"].Dequeue();
                        }
                        if (_dicEarlyWarning["Color"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["Color"].Dequeue();
                        }
                        if (_dicEarlyWarning["CA"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["CA"].Dequeue();
                        }
                        if (_dicEarlyWarning["LightStain"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["LightStain"].Dequeue();
                        }
                        if (_dicEarlyWarning["DarkStain"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["DarkStain"].Dequeue();
                        }
                        if (_dicEarlyWarning["Print"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["Print"].Dequeue();
                        }
                        if (_dicEarlyWarning["Print2"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["Print2"].Dequeue();
                        }
                        if (_dicEarlyWarning["Chipping"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["Chipping"].Dequeue();
                        }
                        if (_dicEarlyWarning["Chamfer"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["Chamfer"].Dequeue();
                        }
                        if (_dicEarlyWarning["Background"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["Background"].Dequeue();
                        }
                        if (_dicEarlyWarning["Template"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["Template"].Dequeue();
                        }
                        if (_dicEarlyWarning["WhitePoint"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["WhitePoint"].Dequeue();
                        }
                        if (_dicEarlyWarning["FingerWidth"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["FingerWidth"].Dequeue();
                        }
                        if (_dicEarlyWarning["Edge"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["Edge"].Dequeue();
                        }
                        // The surface queues are trimmed to EarlyWarningM like the rest. Their
                        // failure counts below are therefore taken over the same latest M cells as
                        // the named categories.
                        if (_dicEarlyWarning["SurfaceDetection1"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection1"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection2"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection2"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection3"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection3"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection4"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection4"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection5"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection5"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection6"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection6"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection7"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection7"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection8"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection8"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection9"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection9"].Dequeue();
                        }
                        if (_dicEarlyWarning["SurfaceDetection10"].Count > Config.Instance.EarlyWarningM)
                        {
                            _dicEarlyWarning["SurfaceDetection10"].Dequeue();
                        }
                    }
                }

                // Evaluation runs only for a cell whose Quality is not 1, and only after its
                // results are in the queues, so the check always includes the current cell. Mode 0
                // fires for a category whose window is full (Count equals EarlyWarningN) and holds
                // no 0, meaning the last N recorded results all failed that category.
                if (Config.Instance.EarlyWarningMode == 0)
                {
                    // Take EarlyWarningN = 3. The queue [1,1,1] fires. [0,1,1] does not, because
                    // of the 0. [1,1], after only two cells, does not either, because its Count is
                    // 2. A queue always holds at least the current entry, so a Count of 0 can
                    // never match, and N must be at least 1 for this mode to fire.
                    if (!_dicEarlyWarning["ROI"].Contains(0) && _dicEarlyWarning["ROI"].Count == Config.Instance.EarlyWarningN)
                    {
                        // This is an else-if chain, so once a category matches, the rest are not
                        // examined. ngName names the first match in the fixed order ROI, Color, CA
                        // and so on up to SurfaceDetection10, even when several categories meet
                        // the rule on the same call.
                        bResult = true;
                        ngName = "ROI";
                    }
                    else if (!_dicEarlyWarning["Color"].Contains(0) && _dicEarlyWarning["Color"].Count == Config.Instance.EarlyWarningN)
                    {
                        // Color is reached only when ROI did not fire. Its run comes from
                        // cell.ColorNG.
                        bResult = true;
                        ngName = "Color";
                    }
                    else if (!_dicEarlyWarning["CA"].Contains(0) && _dicEarlyWarning["CA"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        // CA is tested third, after ROI and Color, using the run built from
                        // cell.CANG.
                        ngName = "CA";
                    }
                    else if (!_dicEarlyWarning["LightStain"].Contains(0) && _dicEarlyWarning["LightStain"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        // LightStain, whose run comes from cell.SurfaceNG, takes precedence over
                        // DarkStain and every later key when both have a full run of failures.
                        ngName = "LightStain";
                    }
                    else if (!_dicEarlyWarning["DarkStain"].Contains(0) && _dicEarlyWarning["DarkStain"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        // DarkStain is reported only when none of the first four categories has N
                        // failures in a row.
                        ngName = "DarkStain";
                    }
                    else if (!_dicEarlyWarning["Print"].Contains(0) && _dicEarlyWarning["Print"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        // Print comes before Print2 in the chain, so when both have full runs,
                        // only Print is reported.
                        ngName = "Print";
                    }
                    else if (!_dicEarlyWarning["Print2"].Contains(0) && _dicEarlyWarning["Print2"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        // Print2 is reported only when its own run is full and Print's is not.
                        ngName = "Print2";
                    }
                    else if (!_dicEarlyWarning["Chipping"].Contains(0) && _dicEarlyWarning["Chipping"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        // Chipping is eighth in the chain. A full Chipping run is hidden whenever
                        // any of the seven keys before it also has one.
                        ngName = "Chipping";
                    }
                    else if (!_dicEarlyWarning["Chamfer"].Contains(0) && _dicEarlyWarning["Chamfer"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        // Chamfer follows Chipping. A matching Chamfer run is reported only when
                        // both print keys and Chipping have no full run.
                        ngName = "Chamfer";
                    }
                    else if (!_dicEarlyWarning["Background"].Contains(0) && _dicEarlyWarning["Background"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        // Background is tenth. From here on, a category is reported only when none
                        // of the ten before it has a full run.
                        ngName = "Background";
                    }
                    else if (!_dicEarlyWarning["Template"].Contains(0) && _dicEarlyWarning["Template"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        // Template uses the run built from cell.TemplateNG.
                        ngName = "Template";
                    }
                    else if (!_dicEarlyWarning["WhitePoint"].Contains(0) && _dicEarlyWarning["WhitePoint"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        // WhitePoint uses the run built from cell.WhitePointNG.
                        ngName = "WhitePoint";
                    }
                    else if (!_dicEarlyWarning["FingerWidth"].Contains(0) && _dicEarlyWarning["FingerWidth"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        // FingerWidth uses the run built from cell.FingerWidthNG.
                        ngName = "FingerWidth";
                    }
                    else if (!_dicEarlyWarning["Edge"].Contains(0) && _dicEarlyWarning["Edge"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        // Edge is the last named category before the numbered surface checks.
                        ngName = "Edge";
                    }
                    else if (!_dicEarlyWarning["SurfaceDetection1"].Contains(0) && _dicEarlyWarning["SurfaceDetection1"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        // The numbered surface detections are tested in ascending order, so a
                        // lower number takes precedence when more than one has a full run.
                        ngName = "SurfaceDetection1";
                    }
                    else if (!_dicEarlyWarning["SurfaceDetection2"].Contains(0) && _dicEarlyWarning["SurfaceDetection2"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        // SurfaceDetection2 is considered only when SurfaceDetection1 and every
                        // named category above it failed to match.
                        ngName = "SurfaceDetection2";
                    }
                    else if (!_dicEarlyWarning["SurfaceDetection3"].Contains(0) && _dicEarlyWarning["SurfaceDetection3"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        ngName = "SurfaceDetection3";
                    }
                    else if (!_dicEarlyWarning["SurfaceDetection4"].Contains(0) && _dicEarlyWarning["SurfaceDetection4"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        ngName = "SurfaceDetection4";
                    }
                    else if (!_dicEarlyWarning["SurfaceDetection5"].Contains(0) && _dicEarlyWarning["SurfaceDetection5"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        ngName = "SurfaceDetection5";
                    }
                    else if (!_dicEarlyWarning["SurfaceDetection6"].Contains(0) && _dicEarlyWarning["SurfaceDetection6"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        // The middle surface checks keep the same form; each needs its own queue
                        // to hold exactly N entries, all equal to 1.
                        ngName = "SurfaceDetection6";
                    }
                    else if (!_dicEarlyWarning["SurfaceDetection7"].Contains(0) && _dicEarlyWarning["SurfaceDetection7"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        ngName = "SurfaceDetection7";
                    }
                    else if (!_dicEarlyWarning["SurfaceDetection8"].Contains(0) && _dicEarlyWarning["SurfaceDetection8"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        ngName = "SurfaceDetection8";
                    }
                    else if (!_dicEarlyWarning["SurfaceDetection9"].Contains(0) && _dicEarlyWarning["SurfaceDetection9"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        ngName = "SurfaceDetection9";
                    }
                    else if (!_dicEarlyWarning["SurfaceDetection10"].Contains(0) && _dicEarlyWarning["SurfaceDetection10"].Count == Config.Instance.EarlyWarningN)
                    {
                        bResult = true;
                        // SurfaceDetection10 is reported only when no other category has a full
                        // run. If it does not match either, bResult stays false and ngName stays
                        // empty for this call.
                        ngName = "SurfaceDetection10";
                    }
                }
                else if (Config.Instance.EarlyWarningMode == 1)
                {
                    // Mode 1 counts failures in the window. Each entry is 0 or 1, so cnt is the
                    // number of failing results among the last EarlyWarningM, or among fewer
                    // before the window fills. Unlike mode 0, the window need not be full: with M
                    // = 5 and N = 3, three failing cells in a row fire on the third call.
                    int cnt = 0;
                    foreach (var p in _dicEarlyWarning["ROI"])
                    {
                        // Summing works as a failure count only because every enqueued value is 0
                        // or 1.
                        cnt += p;
                    }
                    // Both parts are needed: cnt has to reach EarlyWarningN, and the newest
                    // result, at the back of the queue, has to be a failure too. With M = 5 and N
                    // = 3, [0,1,1,0,1] has cnt 3 and ends in 1, so it fires. [1,1,1,0,0] also has
                    // cnt 3 but ends in 0, so it does not. Last is LINQ's Enumerable.Last, and the
                    // queue is never empty here because an entry was just enqueued.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["ROI"].Last<int>().Equals(1))
                    {
                        // These checks are separate if statements, not an else-if chain. Every
                        // category is tested, and bResult becomes true if any one fires. Each
                        // match overwrites ngName, so the reported name is the last matching key
                        // in the order ROI through SurfaceDetection10, the reverse of mode 0's
                        // precedence.
                        bResult = true;
                        ngName = "ROI";
                    }
                    // cnt is reset before each category so that counts do not build up across
                    // queues. Without the reset, later categories would be judged on earlier
                    // categories' failures added to their own.
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["Color"])
                    {
                        cnt += p;
                    }
                    // Color is judged on its own window only. If ROI also fired on this call,
                    // ngName changes from ROI to Color while bResult stays true.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["Color"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "Color";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["CA"])
                    {
                        cnt += p;
                    }
                    // CA uses the queue built from cell.CANG. A CA match replaces any ROI or Color
                    // name set above.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["CA"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "CA";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["LightStain"])
                    {
                        cnt += p;
                    }
                    // LightStain's count comes from cell.SurfaceNG results. Its threshold is the
                    // same EarlyWarningN as every other category.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["LightStain"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "LightStain";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["DarkStain"])
                    {
                        cnt += p;
                    }
                    // DarkStain is counted the same way. A match here hides the names of the four
                    // categories checked before it.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["DarkStain"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "DarkStain";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["Print"])
                    {
                        cnt += p;
                    }
                    // Print and Print2 below are counted from separate queues, so three Print
                    // failures and two Print2 failures within the window do not add up to a match
                    // for either one with N = 5.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["Print"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "Print";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["Print2"])
                    {
                        cnt += p;
                    }
                    // When both Print and Print2 fire on the same call, Print2 is the name that
                    // survives, unless a later category also fires.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["Print2"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "Print2";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["Chipping"])
                    {
                        cnt += p;
                    }
                    // Chipping's failure count is taken over the same window length as every other
                    // category, as long as all queues share the one trim limit.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["Chipping"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "Chipping";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["Chamfer"])
                    {
                        cnt += p;
                    }
                    // Chamfer can only fire if its newest entry is 1, so a cell that passed
                    // Chamfer never raises a Chamfer warning on its own call, however many earlier
                    // Chamfer failures are in the window.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["Chamfer"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "Chamfer";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["Background"])
                    {
                        cnt += p;
                    }
                    // Background is counted from cell.BackgroundNG results over the latest window.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["Background"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "Background";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["Template"])
                    {
                        cnt += p;
                    }
                    // Template is counted from cell.TemplateNG results. A match replaces any
                    // earlier name in ngName.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["Template"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "Template";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["WhitePoint"])
                    {
                        cnt += p;
                    }
                    // WhitePoint uses the same two-part test: enough failures in the window, and a
                    // failure on the current cell.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["WhitePoint"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "WhitePoint";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["FingerWidth"])
                    {
                        cnt += p;
                    }
                    // FingerWidth is counted from cell.FingerWidthNG results over the latest
                    // window.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["FingerWidth"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "FingerWidth";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["Edge"])
                    {
                        cnt += p;
                    }
                    // Edge is the last named category. Any matching surface check below will still
                    // replace its name in ngName.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["Edge"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "Edge";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["SurfaceDetection1"])
                    {
                        cnt += p;
                    }
                    // The numbered surface checks run in ascending order. Because each match
                    // overwrites ngName, a higher-numbered match takes precedence over a lower
                    // one.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["SurfaceDetection1"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "SurfaceDetection1";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["SurfaceDetection2"])
                    {
                        cnt += p;
                    }
                    // SurfaceDetection2 is judged only on its own queue, built from
                    // SurfaceDetection2NG.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["SurfaceDetection2"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "SurfaceDetection2";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["SurfaceDetection3"])
                    {
                        cnt += p;
                    }
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["SurfaceDetection3"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "SurfaceDetection3";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["SurfaceDetection4"])
                    {
                        cnt += p;
                    }
                    // The middle surface checks keep the same form. Each resets cnt, sums its own
                    // queue and requires its own newest entry to be 1.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["SurfaceDetection4"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "SurfaceDetection4";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["SurfaceDetection5"])
                    {
                        cnt += p;
                    }
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["SurfaceDetection5"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "SurfaceDetection5";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["SurfaceDetection6"])
                    {
                        cnt += p;
                    }
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["SurfaceDetection6"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "SurfaceDetection6";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["SurfaceDetection7"])
                    {
                        cnt += p;
                    }
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["SurfaceDetection7"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "SurfaceDetection7";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["SurfaceDetection8"])
                    {
                        cnt += p;
                    }
                    // SurfaceDetection8 is judged on its own window, built from
                    // SurfaceDetection8NG.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["SurfaceDetection8"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "SurfaceDetection8";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["SurfaceDetection9"])
                    {
                        cnt += p;
                    }
                    // A SurfaceDetection9 match can only be displaced by a SurfaceDetection10
                    // match on the same call.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["SurfaceDetection9"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "SurfaceDetection9";
                    }
                    cnt = 0;
                    foreach (var p in _dicEarlyWarning["SurfaceDetection10"])
                    {
                        cnt += p;
                    }
                    // SurfaceDetection10 is the final check in mode 1. When it fires, its name is
                    // always the one returned, since no later check can overwrite ngName.
                    if (cnt >= Config.Instance.EarlyWarningN && _dicEarlyWarning["SurfaceDetection10"].Last<int>().Equals(1))
                    {
                        bResult = true;
                        ngName = "SurfaceDetection10";
                    }
                }
            }
        }
    }
}
