/*
 * Holds the application's settings as one shared object. Its public fields and properties are
 * written to and read back from Config.xml in the user's roaming application-data folder.
 * Initialize loads that file through SerializerTool and replaces the shared object. If loading
 * throws, the current or default values are written to the file instead, so a later start finds
 * one. Other code reads and changes the values through Instance and stores them with SaveConfig,
 * which uses the same path. Each field initializer below is therefore also the value in force
 * whenever loading fails.
 */
using System;
using System.IO;
using FennoTor.Halcon.Utility.Serializer;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace FennoTor.Halcon
{
    /// <summary>
    /// Under XmlSerializer the root element name comes from this attribute rather than from the
    /// class name, so renaming the class leaves the file's root element unchanged.
    /// </summary>
    [XmlRoot("Config")]
    public class Config
    {
        /// <summary>
        /// Backing store for Instance. The getter creates it lazily, or Initialize replaces it
        /// wholesale, so a reference taken from Instance before Initialize keeps pointing at the
        /// old default object.
        /// </summary>
        private static Config _instance;

        //公共设定
        public String ConnectionString = "Data Source = localhost; Initial Catalog = GardatraCellsDB; Integrated Security = True";//电脑资料库连线字符串
        public string FrontBackSystem = "Front";//前后级判断字段
        public int Loglevel = 1;                //日志等级



        //检查正面参数结构
        public string DefaultRecipePath = "";
        public string DefaultRecipeBackPath = "";
        public string DefaultCommName = "";
        public string DefaultFrontCameraName = "";
        public string DefaultBackCameraName = "";
        public int DefaultCommIndex = 0;
        public int DefaultFrontCameraIndex = 0;
        public int DefaultFrontCameraDelay = 0;
        public bool DefaultAutoExposure = false;
        public int DefaultBackCameraIndex = -1;
        public int DefaultFrontQuailtyIndex = 1;
        public int DefaultFrontNGIndex = 2;
        public int DefaultFrontInvalidIndex = 0;
        public int DefaultColorClassIndex = 0;
        public Boolean UseNewComm = false;

        //光源
        public String LightSourceName = "RessDemo";//正面光源名称
        public string LightSourceComName = "COM3"; //正面光源COM名字
        public int LightSourceBaudrate = 19200;    //正面光源波特率
        public int LightSourceSleepTime = -1;      //正面光源延时
        public double[] ChValues = new double[] { 125, 125, 125, 125 };//正面光源4个通道亮度
        public bool IsLightSourceEnable = false;   //正面光源生效
        public String BackLightSourceName = "RessDemo";//背面光源名称
        public string BackLightSourceComName = "COM4"; //背面光源COM名字
        public int BackLightSourceBaudrate = 19200;    //背面光源波特率
        public int BackLightSourceSleepTime = -1;      //背面光源延时
        public double[] BackChValues = new double[] { 125, 125, 125, 125 };//背面光源4个通道亮度
        public bool IsBackLightSourceEnable = false;    //背面光源生效
        public String CompanyName = "Sample Company";   //公司名
        public String Password = "YOUR_PASSWORD";       //光源密码
        public String Operator = "operator01";          //操作员
        public int DefaultBackQuailtyIndex = 1;         //反面默认良品Index
        public int DefaultBackNGIndex = 2;              //反面默认NG Index
        public int DefaultBackInvalidIndex = 3;         //反面默认异常Index
        public Boolean EnableBackCamera = false;        //启动反面
        public double MmPerPixel = 0.03909;             //每个pixel对应的毫米

        //上下位机接口代码
        public string FrontRemoteIpAddr = "172.19.2.120";//默认正面IP地址
        public string FrontLocalIpAddr = "172.19.2.121";
        public string FrontLocalIpResultAddr = "172.19.2.122";
        public string FrontRemoteIpResultAddr = "172.19.2.123";
        public int FrontRemotePort = 7000;          //像位机端口 
        public int FrontLocalPort = 7001;
        public int FrontLocalResultPort = 7002;
        public int FrontRemoteResultPort = 7003;
        public string BackRemoteIpAddr = "172.19.2.120";//默认反面IP地址
        public string BackLocalIpAddr = "172.19.2.121";
        public string BackLocalIpResultAddr = "172.19.2.123";
        public string BackRemoteIpResultAddr = "172.19.2.123";
        public int BackRemotePort = 7000;  //像位机端口 
        public int BackLocalPort = 7001;
        public int BackLocalResultPort = 7002;
        public int BackRemoteResultPort = 7003;
        public bool bShowFuncException = false;//是否显示上下位机接口代码中出现问题的错误代码
        public bool isPriority = false;//发送到下位机是否为实时
        public int SendDelay = 0;//发送延时，机台在高速状态时增加

        //统计报表良品参数
        public string[] StatDatabaseQualityValueList = new string[] { "Quality - A", "Quality - B", "Quality - C", "Quality - D", "Quality - X" };
        public int[] StatDatabaseQualityKeyList = new int[] { 1, 2, 3, 4, 5 };
        //统计报表颜色参数
        public string[] StatDatabaseColorClassValueList = new string[] { "Color - C1", "Color - C2", "Color - C3", "Color - C4", "Color - C5", "Color - C6", "Color - C7", "Color - C8" };
        public int[] StatDatabaseColorClassKeyList = new int[] { 1, 2, 3, 4, 5, 6, 7, 8 };

        //相机
        public double PixelToMM { get; set; } = 0.0347;     //正面相机pixel对应到毫米
        public double ExposureTime { get; set; } = 8000;    //纯量程式的曝光时间
        public int LineRate { get; set; } = 800;            //正面相机的Line Rate
        public double Gain { get; set; } = -1;              //正面相机的Gain
        public string FrontCameraDeviceId = "";             //正面相机设备ID
        public string BackCameraDeviceId = "";             //背面相机设备ID
        public int[] ExposureTimes = new int[] { 5000, 5000, 5000, 5000, 5000 };//5个量程程式的曝光时间
        public int[] CameraDelays = new int[] { 0, 0, 0, 0, 0 };//5个量程程式的延时时间
        /// <summary>
        /// Starts as an empty array rather than null, so code that enumerates it before any serial
        /// numbers are set sees zero entries.
        /// </summary>
        public string[] CameraSNs { get; set; } = new string[] { };//用纯量相机时的相机Index

        //图片显示区
        public string SaveImageFrontPath = ".\\Front";              //正面保存图片路径（保存选中的良品）
        public string SaveImageBackPath = ".\\Back";                //反面保存图片路径（保存选中的良品）
        public Boolean SaveImageFrontEnable = false;                //正面保存图片路径（保存选中的良品）生效
        public Boolean SaveImageFrontAll = false;                   //正画正面保存图片路径（保存程式中的所有图片）
        public Boolean SaveImageFrontOnlyNg = false;                //正画正面保存图片路径（保存程式中NG的图片）
        public Boolean SaveImageBackEnable = false;                 //反面保存图片路径（保存选中的良品）生效
        public Boolean SaveImageBackAll = false;                    //反面保存图片路径（保存程式中的所有图片 ）
        public Boolean SaveImageBackOnlyNg = false;                 //反面保存图片路径（保存程式中NG的图片）
        public Boolean SaveImageFrontA = false;                     //保存图片为A代表
        public Boolean SaveImageBackA = false;                      //反面保存为a代表
        public Boolean SaveZoomImage = false;                       //是否保存小图

        public String BatchNum = "";                                //批次号

        //其他变量
        public Boolean KopadChippingNG = false;                     //Kopad叠片Flag
        public int FormNum = 2;                                     //需要显示的程式栏数
        public int FormType = -1;                                   //程式种类：-1：普通程式，1：无极程式
        public int FormShowMode = 1;                                //窗体显示方式：0：简化窗体，1：完整版窗体
        public Boolean isWait = false;                              //程式是否为带通讯程式
        public Boolean IsMultiRecipe = false;                       //是否多程式
        /// <summary>
        /// Empty rather than null for the same reason as CameraSNs: an unset list enumerates as
        /// zero recipe names.
        /// </summary>
        public string[] DefaultRecipePathForMuti = new String[] { };//多程式的程式名称
        public Boolean withPl = false;                              //是否需要计算PL , 因为大Cell项目都是隔行扫描所以与普通程式不一样
        public Boolean bOnlyOneNg = false;                          //正反面是否只出一个Ng 
        public bool IsHardMode = false;                             //是否启动单机模式，用于隔离实验版本

        public string CommForICCard = "COM3";//IC卡串口号
        public bool UesICCard = false;//是否使用IC卡功能

        public bool UseFY5400L = false;//是否使用格布拉学IC卡协议
        public bool UseFY4405L = false;//是否为DEMO版本

        public bool CleanImageInTime = false;
        public int SaveImageFormat = 1;
        public bool UseEarlyWarning = false;
        public int EarlyWarningMode;                              //预警模式 0：单片模式，1：RunPlan模式
        public Boolean EarlyWarningSingleNg = true;               //RunPlan模式是否实现单NG预警
        public int EarlyWarningN = 2;                             //N为间隔N片出现一片NG时预警 
        public int EarlyWarningM = 10;                            //M片无NG时预警解除

        public Boolean UseOriginalImageAlgorithm = false;         //使用成像直出算法
        public String OriginalImageAlgorithmName = "Fragment";    //成像直出算法名称

        public String LineNumber = "0";
        public Boolean AutoSaveExcel = false;                     //RunPlan模式保存 
        public Boolean AutoRestartAfterFlashback = true;

        public int IntLineNumber = 0;
        public bool UseContorlCenter = false;
        /// <summary>
        /// The {0} slot is a composite-format placeholder for the data source, so this string has
        /// to pass through string.Format or similar before it can serve as a connection string.
        /// </summary>
        public String CcsDbString = "Data Source = {0}; Initial Catalog = CCS; User ID = sa; Password = YOUR_PASSWORD";
        public string ContorlCenterIp = "192.168.0.1";
        public int ContorlCenterPort = 9000;
        public int SaveImgType = 0;//保存图片格式 0：bmp，1：jpg

        /// <summary>
        /// Private, so code outside the class reaches the settings through Instance rather than
        /// creating its own copy with new.
        /// </summary>
        private Config()
        {
        }

        public static Config Instance
        {
            // The null-coalescing assignment builds a default-valued object on first access. It
            // stays in place until Initialize swaps in a loaded one.
            get { return _instance ?? (_instance = new Config()); }
        }

        /// <summary>
        /// Loads the settings file under AppDataPath into the shared object. Internal, so only code
        /// in this assembly can trigger a reload. Values read before the call come from the field
        /// defaults.
        /// </summary>
        internal static void Initialize()
        {
            string file = Path.Combine(AppDataPath, "Config.xml");

            try
            {
                // On success the result replaces the shared object outright, including any default
                // object that Instance had already created.
                _instance = SerializerTool.Get<Config>(file);
            }
            catch (Exception)
            {
                // Any exception from the read ends up here, whether the file is missing or
                // unreadable. Because _instance was left unchanged, Instance yields the existing
                // object or a fresh default one, and that object is written to the path. If this
                // write throws as well, the exception leaves Initialize.
                SerializerTool.Set<Config>(Instance, file);
            }
        }

        /// <summary>
        /// Stores the current settings in the same Config.xml file that Initialize reads.
        /// </summary>
        public void SaveConfig()
        {
            string file = Path.Combine(AppDataPath, "Config.xml");
            // Writes _instance rather than this, so calling the method on any Config object stores
            // the shared one.
            SerializerTool.Set<Config>(_instance, file);
        }

        /// <summary>
        /// Built from the roaming application-data folder plus a fixed subfolder joined with a
        /// literal backslash, which gives a Windows-style path. As a static field initializer it is
        /// set before Initialize or SaveConfig can run.
        /// </summary>
        public static String AppDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Gardatra Cell Sorter";
    }
}
