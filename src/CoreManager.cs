using System;
using Gardatra.Manager2018.Model;
using Dapper;
using FennoTor.Halcon.Framework;
using FennoTor.Halcon.Model;
using FennoTor.Halcon.Utility;
using FennoTor.Halcon.Utility.Extensions;
using FennoTor.Halcon.Utility.Logging;
using HalconDotNet;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace FennoTor.Halcon
{
    public partial class CoreManager
    {
        /// <summary>
        /// Created lazily by Instance with no lock. Two threads reaching Instance first at the same
        /// moment could each construct a CoreManager.
        /// </summary>
        static CoreManager _instance;

        private CoreManager()
        {
            // Runs MEF composition on this instance so that [Import] members such as Plugins are
            // filled during construction.
            this.ComposePartsSelf();
        }

        /// <summary>
        /// Get instance of CoreManager
        /// </summary>
        public static CoreManager Instance => _instance ?? (_instance = new CoreManager());

        /// <summary>
        /// Used together with _panCakeNg.
        /// </summary>
        public DateTime _panCakeNgDate;

        /// <summary>
        /// Import assembles of method
        /// </summary>
        [Import]
        public Assemble Plugins { get; set; }

        /// <summary>
        /// fall name, search for the corresponding id in the table if not there initialization to 0
        /// </summary>
        public Dictionary<string, string> opDic = new();

        /// <summary>
        /// fall name, search for the corresponding name in the table if not there initialization to ""
        /// </summary>
        private Dictionary<string, string> _opSaveName = new();

        /// <summary>
        /// method calls correspond to priority in the table if not there initialized to 0
        /// </summary>
        public Dictionary<string, PlPriority> opPriority = new();

        /// <summary>
        /// photographs
        /// </summary>
        public HObject FrontSourceImage;

        /// <summary>
        /// Back image
        /// </summary>
        public HObject BackSourceImage;

        /// <summary>
        /// Whether to use thread running time limits
        /// </summary>
        private bool _useAlgorithmThreadTimeLimit;

        /// <summary>
        /// time limit
        /// </summary>
        private int _algorithmThreadTimeLimit = 2000;

        /// <summary>
        ///  pancake ng
        /// </summary>
        public bool _panCakeNg;

        /// <summary>
        /// Hard disk full flag.
        /// </summary>
        public bool IsHarddiskFull;

        /// <summary>
        /// Update dataset timer
        /// </summary>
        public static System.Threading.Timer UpdateDatasetTimer;

        /// <summary>
        /// Current Recipe
        /// </summary>
        public Recipe Recipe;

        /// <summary>
        /// Current Recipe For MultiCamera
        /// </summary>
        public List<Recipe> RecipesForMultiCamera;

        /// <summary>
        /// Keyed per name, each queue holds integer history values.
        /// </summary>
        private readonly Dictionary<string, Queue<int>> _dicEarlyWarning = new();
        #region back

        /// <summary>
        /// back inpainting image
        /// </summary>
        public HObject BackInpaintingImg = null;

        /// <summary>
        /// back silver image
        /// </summary>
        public HObject BackSilverImg = null;

        /// <summary>
        /// back template image
        /// </summary>
        public HObject BackTemplateImg = null;

        /// <summary>
        /// back stain dark image
        /// </summary>
        public HObject BackStainDarkImg = null;

        /// <summary>
        /// back stain light image
        /// </summary>
        public HObject BackStainLightImg = null;

        /// <summary>
        /// back other image
        /// </summary>
        public HObject BackOtherImg = null;

        #endregion back

        #region Cycle struct

        /// <summary>
        /// Front grab image time
        /// </summary>
        public double FrontGrabTime = 0;

        /// <summary>
        /// Sorter status
        /// </summary>
        private static SorterStatusType _sorterStatus;

        /// <summary>
        /// The backing field is static, so every CoreManager shares this status. The event,
        /// however, is per instance.
        /// </summary>
        public SorterStatusType SorterStatus
        {
            get => _sorterStatus;
            set
            {
                // Setting the same value again raises no event and writes no log, so handlers run
                // only on real transitions.
                if (_sorterStatus == value) return;
                _sorterStatus = value;
                // Handlers run synchronously on the thread that sets the status, before the log
                // line is written.
                OnSorterStateChanged?.Invoke(value);
                Log.Debug($"SorterStatus = {_sorterStatus.ToString()}");
            }
        }

        /// <summary>
        /// One entry per grab, marking whether that grab has ended.
        /// </summary>
        public List<bool> _isGrabImageEnd;

        /// <summary>
        /// Processing results, one entry per grab.
        /// </summary>
        public List<int> _processResult;

        public event SorterStateChangedEventHandler OnSorterStateChanged;

        #region Back cycle strunct

        /// <summary>
        /// Sorter Back status
        /// </summary>
        private static SorterStatusType _sorterStatusBack;

        /// <summary>
        /// Eight slots, all starting at zero.
        /// </summary>
        private List<int> ngCounts = new() { 0, 0, 0, 0, 0, 0, 0, 0 };

        /// <summary>
        /// Like SorterStatus, the backing field is static while the event belongs to the instance.
        /// </summary>
        public SorterStatusType SorterStatusBack
        {
            get => _sorterStatusBack;
            set
            {
                // Same rule as SorterStatus: no event on an unchanged value. Handlers run on the
                // setter's thread.
                if (_sorterStatusBack == value) return;
                _sorterStatusBack = value;
                OnSorterStateBackChanged?.Invoke(value);
                Log.Debug($"SorterStatusBack = {_sorterStatusBack.ToString()}");
            }
        }

        public event SorterStateChangedEventHandler OnSorterStateBackChanged;

        #endregion Back cycle strunct

        #endregion

        /// <summary>
        /// Current Grab Index 
        /// </summary>
        public int _intShowingCameraIndex = -1;

        #region Cycle

        /// <summary>
        /// Id of the most recent hardware trigger.
        /// </summary>
        public int HardTriggerID = 0;
        /// <summary>
        /// Starts true so that the first trigger is accepted.
        /// </summary>
        public bool _bReadyForNextTrigger = true;
        /// <summary>
        /// Processing time
        /// </summary>
        public double CycleTime
        {
            get;
            set;
        }

        public double ProcessTime
        {
            get;
            set;
        }

        public double BackProcessTime
        {
            get; set;
        }
        #endregion

        /// <summary>
        /// Process loop
        /// </summary>
        public bool IsRunning
        {
            get;
            set;
        }

        /// <summary>
        /// Task handle local variables
        /// </summary>
        #region Local variables

        /// <summary>
        /// Acquisition processing process lock
        /// </summary>
        public object _asyncSnapLock = new();

        /// <summary>
        /// Whether in the ready state
        /// </summary>
        public bool _isOnProcess = false;

        /// <summary>
        /// Processed images
        /// </summary>
        public Dictionary<string, HObject> imaDic = new();

        #region Image Note

        /// <summary>
        /// Image Note
        /// </summary>
        public string _ID = "0";

        /// <summary>
        /// Image note fields hold their values as strings, with "0" as the initial value.
        /// </summary>
        public string _BoatID = "0";

        public string _CraftID = "0";

        public string _TubeID = "0";

        public string _NumberOfUse = "0";

        public string _WarmArea = "0";
        /// <summary>
        /// Stored as text, "false" or "true".
        /// </summary>
        public string _ColorSensorNG = "false";
        /// <summary>
        /// Image time
        /// </summary>
        public DateTime _IdDateTime = new DateTime();

        /// <summary>
        /// Sync lock
        /// </summary>
        public object _lockId = new();

        /// <summary>
        /// Control records
        /// </summary>
        public bool _bUsed = true;

        /// <summary>
        /// Second record control flag, starting as true like _bUsed.
        /// </summary>
        public bool _bUsed1 = true;

        #endregion Image Note

        #region Image Note Back

        /// <summary>
        /// Image Note
        /// </summary>
        public string _ID1 = "0";

        /// <summary>
        /// Back-side counterpart of _BoatID.
        /// </summary>
        public string _BoatID1 = "0";

        public string _CraftID1 = "0";

        public string _TubeID1 = "0";

        public string _NumberOfUse1 = "0";

        public string _WarmArea1 = "0";
        /// <summary>
        /// Image time
        /// </summary>
        public DateTime _IdDateTime1 = new DateTime();
        #endregion Image Note Back

        #endregion Task handle local variables

        public event ProcessFinishedEventHandler OnFrontProcessFinished;
        public event ProcessFinishedShowImageEventHandler ShowOnFrontProcessFinished;

        #region ImageForReveiw

        #endregion ImageForReveiw

        #region aync process function

        #region front

        /// <summary>
        /// Worker thread, null until it is started.
        /// </summary>
        private Thread _thread = null;

        private List<HObject> SnapImageList = new List<HObject>();

        private List<int> ImageIDList = new List<int>();

        /// <summary>
        /// Count of entries in SnapImageList.
        /// </summary>
        private int ListNum = 0;

        /// <summary>
        /// Ten queues for asynchronous image processing, each null until assigned.
        /// </summary>
        public ConcurrentQueue<AsyncProcessImage> _listAsyncProcessImage1 = null;

        public ConcurrentQueue<AsyncProcessImage> _listAsyncProcessImage2 = null;

        public ConcurrentQueue<AsyncProcessImage> _listAsyncProcessImage3 = null;

        public ConcurrentQueue<AsyncProcessImage> _listAsyncProcessImage4 = null;

        public ConcurrentQueue<AsyncProcessImage> _listAsyncProcessImage5 = null;

        public ConcurrentQueue<AsyncProcessImage> _listAsyncProcessImage6 = null;

        public ConcurrentQueue<AsyncProcessImage> _listAsyncProcessImage7 = null;

        public ConcurrentQueue<AsyncProcessImage> _listAsyncProcessImage8 = null;

        public ConcurrentQueue<AsyncProcessImage> _listAsyncProcessImage9 = null;

        public ConcurrentQueue<AsyncProcessImage> _listAsyncProcessImage10 = null;

        #endregion front

        #region Back

        /// <summary>
        /// Separate locks for the back acquisition paths, kept apart from _asyncSnapLock.
        /// </summary>
        private object _asyncSnapLock1 = new object();
        private object _asyncSnapLock2 = new object();
        private object _asyncSnapLock3 = new object();
        private object _asyncSnapLock4 = new object();

        #endregion back

        #endregion aync process function

        public bool test = false;

        /// <summary>
        /// Obtain configured function
        /// </summary>
        private void GetFuncNameId()
        {
            #region Read table FuncNameId

            ///id of test class and method
            try
            {
                using IDbConnection sqlCon =
                    new SqlConnection(Config.Instance.ConnectionString);

                // Keys are "Classification.FuncName" and values pack the id and priority as
                // "Id|Priority". ToDictionary throws on a duplicate key, and the catch then logs
                // and leaves opDic as it was, so a duplicate row or a failed connection keeps the
                // previous table.
                opDic = sqlCon.Query<FuncNameId>("SELECT * from FuncNameId ", null, null, true, null, null)
                    .ToDictionary(p => $"{p.Classification}.{p.FuncName}",
                        p => $"{p.Id.ToString()}|{p.Priority.ToString()}");
            }
            catch (Exception)
            {
                Log.Error("Failed to read table FuncNameId");
            }

            #endregion

            #region Read table RcpShowName

            ///id of test class and method
            try
            {
                using IDbConnection sqlCon =
                    new SqlConnection(Config.Instance.ConnectionString);

                // Only rows with Type = 0 are loaded. A duplicate "Classification.FuncName" or a
                // database error is logged, and _opSaveName keeps its previous contents.
                _opSaveName = sqlCon.Query<RcpShowName>("SELECT * from RcpShowName where Type = 0", null, null, true, null, null)
                    .ToDictionary(p => $"{p.Classification}.{p.FuncName}",
                        p => p.ShowName);
            }
            catch (Exception)
            {
                Log.Error("Failed to read table RcpShowName");
            }

            #endregion

        }

        /// <summary>
        ///obtain priority table
        /// </summary>
        public void GetPlPriority()
        {
            #region Read table PlPriority

            // As in GetFuncNameId, a failure here is logged.
            try
            {
                using IDbConnection sqlCon =
                    new SqlConnection(Config.Instance.ConnectionString);

                // Keyed by Classification alone, so two rows sharing a Classification make
                // ToDictionary throw. The catch only logs, and opPriority keeps its previous
                // contents.
                opPriority = sqlCon.Query<PlPriority>("SELECT * FROM PlPriority ", null, null, true, null, null)
                    .ToDictionary(p => $"{p.Classification}", p => p);
            }
            catch
            {
                Log.Error("Failed to read table PlPriority");
            }

            #endregion
        }

        /// <summary>
        /// front Sorter main process funcion, top and bottom are in the same thread
        /// parameters: sender-trigger sender id-trigger id
        /// </summary>
        public void Process(SorterSender sender, int id)
        {
            // Restart on a new Stopwatch resets it to zero and starts it, so timing begins here.
            var sw = new Stopwatch();
            sw.Restart();
            if (sender == SorterSender.Front)
            {
                // The previous front image is released before the new grab replaces it. Without
                // this, each trigger would leave a HALCON image allocated.
                FrontSourceImage?.Dispose();
                FrontSourceImage = SnapFrontImage();
                // Grab time is measured from the start of Process up to the end of the snap, in
                // milliseconds, and excludes FrontProcess.
                FrontGrabTime = sw.Elapsed.TotalMilliseconds;
                // FrontSourceImage is passed in while still being held here, so it stays alive
                // until the next Front trigger disposes it.
                FrontProcess(FrontSourceImage, id, null);
            }

            // The Back sender does nothing in this method.
            if (sender == SorterSender.Back)
            {
            }
        }
    }
}
