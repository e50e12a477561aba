/*
 * Holds everything one inspected piece collects as it passes through the detection steps: identity
 * and batch data, measured values, per-step timings, per-step NG flags, exception details and
 * HALCON image objects for display. Most members are plain public properties or fields with no
 * logic. Their defaults are zero, false, null or an empty string, except that windowIndex and
 * recipeIndex start at -1. The only behavior is copying: Clone hands its argument to Mapper, which
 * builds a new instance through reflection and assigns each public property whose name exists on
 * the target. Public fields are not properties, so Mapper skips them and a copy keeps their
 * initial values.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace FennoTor.Halcon.Framework
{
    public class Cell
    {
        /// <summary>
        /// Backing field for RoiErrorType; it starts at 0 and is carried over by Mapper because
        /// RoiErrorType is a property.
        /// </summary>
        private int roiErrorType = 0;
        public int RoiErrorType
        {
            get { return roiErrorType; }
            set { roiErrorType = value; }
        }
        public int Id { get; set; }
        public int CellId { get; set; }
        public int Quality { get; set; }
        public int BackQuality { get; set; }
        public int DesignWidth_Position { get; set; }
        public int DesignHeight_Position { get; set; }
        public string AlgorithmNameEn { get; set; }
        public string DefectNameEn { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public string WarmArea { get; set; }
        /// <summary>
        /// The constructor sets Time to the moment of creation; a Mapper copy then overwrites it
        /// with the source's value.
        /// </summary>
        public DateTime Time { get; set; }
        public double Phi { get; set; }
        public string NumberOfUse { get; set; }
        public double Warpage { get; set; }
        public double ThickValue { get; set; }
        public double HGraymean { get; set; }
        public double ThickO { get; set; }
        public double ThickLU { get; set; }
        public double ThickRU { get; set; }
        public double ThickLD { get; set; }
        public double ThickRD { get; set; }
        public double HGraymeanO { get; set; }
        public double HGraymeanLU { get; set; }
        public double HGraymeanRU { get; set; }
        public double HGraymeanLD { get; set; }
        public double HGraymeanRD { get; set; }
        public double ColorValue1 { get; set; }
        public double ColorValue2 { get; set; }
        public double ColorValue3 { get; set; }
        public double FingerInterruptionMaxLength { get; set; }
        public int FingerInterruptionNum { get; set; }
        public double FingerFatWidth { get; set; }
        public double FingerOffset { get; set; }
        public double StainArea { get; set; }
        public double WhiteArea { get; set; }
        public int BrokenChamfer { get; set; }
        public double ChippingArea { get; set; }
        public double ColorBlockArea { get; set; }
        public double LatticeArea { get; set; }
        public double BackgroundWhiteMaxArea { get; set; }
        public double BackgroundWhiteTotalArea { get; set; }
        public double FrameWhiteMaxHeight { get; set; }
        public double FrameWhiteTotalHeight { get; set; }
        public double FingerWidthMaxLength { get; set; }
        public double SurfacesArea { get; set; }
        public int Surfacesnum { get; set; }
        public double Surfaces1Area { get; set; }
        public int Surfaces1num { get; set; }
        public double Surfaces2Area { get; set; }
        public int Surfaces2num { get; set; }
        public double Surfaces3Area { get; set; }
        public int Surfaces3num { get; set; }
        public double Surfaces4Area { get; set; }
        public int Surfaces4num { get; set; }
        public double Surfaces5Area { get; set; }
        public int Surfaces5num { get; set; }
        public double Surfaces6Area { get; set; }
        public int Surfaces6num { get; set; }
        public double Surfaces7Area { get; set; }
        public int Surfaces7num { get; set; }
        public double Surfaces8Area { get; set; }
        public int Surfaces8num { get; set; }
        public double Surfaces9Area { get; set; }
        public int Surfaces9num { get; set; }
        public double Surfaces10Area { get; set; }
        public int Surfaces10num { get; set; }
        public int XiancuNum { get; set; }
        public double XiancuHeight { get; set; }
        public double Rang { get; set; }
        public double MeanH { get; set; }
        public double MeanL { get; set; }
        public double Deviation { get; set; }
        public double Distance1 { get; set; }
        public double Distance2 { get; set; }
        public double Distance3 { get; set; }
        public double Distance4 { get; set; }
        public int ChippingNum { get; set; }
        /// <summary>
        /// scratchSelected11 through scratchValue2 are public fields, not properties, so Mapper
        /// does not copy them and a Clone result holds 0 for each.
        /// </summary>
        public double scratchSelected11;
        public double scratchSelected12;
        public double scratchSelected21;
        public double scratchSelected22;
        public double scratchSum;
        public double scratchSum1;
        public double scratchSum2;
        public double scratchValue2;
        public double Smean { get; set; }
        public double Vmean { get; set; }
        public double Srang { get; set; }
        public double Vrang { get; set; }
        public double S_V { get; set; }
        /// <summary>
        /// Ng信息集合，批号 + NG type + 自定义信息=Remark
        /// </summary>
        private string remark = "";
        /// <summary>
        /// Remark, BatchNum and NgType wrap fields initialized to empty strings, so they read as ""
        /// rather than null until assigned; assigning null is still accepted.
        /// </summary>
        public string Remark
        {
            get { return remark; }
            set { remark = value; }
        }
        private string batchnum = "";
        public string BatchNum
        {
            get { return batchnum; }
            set { batchnum = value; }
        }
        private string ngType = "";
        public string NgType
        {
            get { return ngType; }
            set { ngType = value; }
        }
        public double TotalTime { get; set; }
        public double ProcessTime { get; set; }
        public double RoiProcessTime { get; set; }
        public double ColorProcessTime { get; set; }
        public double CoatProcessTime { get; set; }
        public double SurfaceProcessTime { get; set; }
        public double PrintProcessTime { get; set; }
        public double FingerWidthProcessTime { get; set; }
        public double WhitePointProcessTime { get; set; }
        public double ChippingProcessTime { get; set; }
        public double CAProcessTime { get; set; }
        public double TemplateProcessTime { get; set; }
        public double EdgeProcessTime { get; set; }
        public double SurfaceDetection1ProcessTime { get; set; }
        public double SurfaceDetection2ProcessTime { get; set; }
        public double SurfaceDetection3ProcessTime { get; set; }
        public double SurfaceDetection4ProcessTime { get; set; }
        public double SurfaceDetection5ProcessTime { get; set; }
        public double SurfaceDetection6ProcessTime { get; set; }
        public double SurfaceDetection7ProcessTime { get; set; }
        public double SurfaceDetection8ProcessTime { get; set; }
        public double SurfaceDetection9ProcessTime { get; set; }
        public double SurfaceDetection10ProcessTime { get; set; }
        public int qualityBLevel { get; set; }
        public string qualityBNameEn { get; set; }
        /// <summary>
        /// ByteData1 holds an array reference, so a Mapper copy shares the same array with its
        /// source rather than duplicating its bytes.
        /// </summary>
        public byte[] ByteData1 { get; set; }
        public bool EarlyWarning { get; set; }
        public string EarlyWarningName { get; set; }
        public string ImagePath { get; set; }
        private int signId = 0;
        public int SignId
        {
            get { return signId; }
            set { signId = value; }
        }

        #region 硅片追溯功能
        /// <summary>
        /// 船止
        /// </summary>
        public string BoatId { get; set; }

        /// <summary>
        /// 工艺卡号
        /// </summary>
        public string CraftID { get; set; }

        /// <summary>
        /// 晶舟槽位
        /// </summary>
        public string TubeID { get; set; }
        #endregion

        #region 绒面
        /// <summary>
        /// 点胶颜色中值
        /// </summary>
        public int ColorClass { get; set; }
        #endregion
        #region 信捷通讯相关
        /// <summary>
        /// Each instance creates its own list, so Positions is non-null by default. Mapper assigns
        /// the source's list reference, so a clone and its source add to and read from one shared
        /// list.
        /// </summary>
        private List<int> positions = new List<int>();
        public List<int> Positions
        {
            get { return positions; }
            set { positions = value; }
        }

        /// <summary>
        /// 点位
        /// </summary>
        public string SqlPositions { get; set; }
        /// <summary>
        /// 最后更新时间
        /// </summary>
        public DateTime DateTime { get; set; }
        /// <summary>
        /// 每一面的NG状态设置
        /// </summary>
        public bool RoiNg { get; set; } = false;
        /// <summary>
        /// Each NG flag defaults to false and, being an auto-property, is copied by Mapper.
        /// </summary>
        public bool ColorNG { get; set; } = false;
        public bool CANG { get; set; } = false;
        public bool StainNG { get; set; } = false;
        public bool PrintNG { get; set; } = false;
        public bool Print2NG { get; set; } = false;
        public bool SlurryNG { get; set; } = false;
        public bool ChippingNG { get; set; } = false;
        public bool ChamferNG { get; set; } = false;
        public bool SurfaceNG { get; set; } = false;
        public bool DarkStainNG { get; set; } = false;
        public bool BackgroundNG { get; set; } = false;
        public bool TemplateNG { get; set; } = false;
        public bool WhitePointNG { get; set; } = false;
        public bool FingerWidthNG { get; set; } = false;
        public bool EdgeNG { get; set; } = false;
        public bool SurfaceDetection1NG { get; set; } = false;
        public bool SurfaceDetection2NG { get; set; } = false;
        public bool SurfaceDetection3NG { get; set; } = false;
        public bool SurfaceDetection4NG { get; set; } = false;
        public bool SurfaceDetection5NG { get; set; } = false;
        public bool SurfaceDetection6NG { get; set; } = false;
        public bool SurfaceDetection7NG { get; set; } = false;
        public bool SurfaceDetection8NG { get; set; } = false;
        public bool SurfaceDetection9NG { get; set; } = false;
        public bool SurfaceDetection10NG { get; set; } = false;
        public bool ColorSensorNG { get; set; } = false;

        public bool Position1NG { get; set; } = false;
        public bool Position2NG { get; set; } = false;
        public bool Position3NG { get; set; } = false;
        public bool Position4NG { get; set; } = false;
        public bool Position5NG { get; set; } = false;
        public bool Position6NG { get; set; } = false;
        public bool Position7NG { get; set; } = false;
        public bool Position8NG { get; set; } = false;
        public bool Position9NG { get; set; } = false;
        public bool PanCakeNG { get; set; } = false;
        #endregion

        #region 异常信息
        /// <summary>
        /// hasException defaults to false; exceptionType is 0 and the three exception strings are
        /// null until assigned.
        /// </summary>
        public bool hasException { get; set; } = false;
        public int exceptionType { get; set; }
        public string exceptionFuncType { get; set; }
        public string exceptionName { get; set; }
        public string exceptionMessage { get; set; }

        #endregion

        #region 图像字段，新RenderToWindow需要用            
        /// <summary>
        /// Image objects are public fields, so Mapper leaves them null on a copy; FrontRoiImage has
        /// no initializer but, as a reference-type field, is also null until assigned. Nothing in
        /// this class disposes them.
        /// </summary>
        public HObject FrontRoiImage;
        public HObject InpaintingImg = null;
        public HObject CAImg = null;
        public HObject PrintImg = null;
        public HObject PrintImg2 = null;
        public HObject ColorImg = null;
        public HObject StainImg = null;
        public HObject StainImg2 = null;
        public HObject ChippingImg = null;
        public HObject BackgroundImg = null;
        public HObject ChamferImg = null;
        public HObject TemplateImg = null;
        public HObject WhitePointImg = null;
        public HObject FingerWidthImg = null;
        public HObject EdgeImg = null;
        public HObject SurfaceDetection1Img = null;
        public HObject SurfaceDetection2Img = null;
        public HObject SurfaceDetection3Img = null;
        public HObject SurfaceDetection4Img = null;
        public HObject SurfaceDetection5Img = null;
        public HObject SurfaceDetection6Img = null;
        public HObject SurfaceDetection7Img = null;
        public HObject SurfaceDetection8Img = null;
        public HObject SurfaceDetection9Img = null;
        public HObject SurfaceDetection10Img = null;

        /// <summary>
        /// windowIndex and recipeIndex are fields starting at -1. Because Mapper copies properties
        /// only, a Clone result always has -1 here, whatever the source held.
        /// </summary>
        public int windowIndex = -1;
        /// <summary>
        /// 配方编号
        /// </summary>
        public int recipeIndex = -1;
        #endregion

        /// <summary>
        /// ColorMinValue, ColorMaxValue and the DetectBackSurface, DetectSealRing, NodeWidthMaxUser
        /// and ChippingIBC values below are fields, so Mapper does not carry them over. The hv_
        /// strings and hv_Mark_Number are properties and are copied.
        /// </summary>
        public double ColorMinValue;
        public double ColorMaxValue;
        public string hv_Area_Value { get; set; }
        public string hv_Radius_Value { get; set; }
        public string hv_Circularity_Value { get; set; }
        public string hv_Ratio_Value { get; set; }
        public string hv_C3_Distance { get; set; }
        public string hv_SingleCrackedMax { get; set; }
        public string hv_CrackedTotalHeight { get; set; }
        public int hv_Mark_Number { get; set; }
        public string DetectBackSurfaceValue;
        public double DetectBackSurfaceum;
        public double DetectBackSurfaceSum1;
        public double DetectSealRingSum;
        public double DetectSealRingSum1;
        public double DetectSealRingSum2;
        public double NodeWidthMaxUser;
        public double ChippingIBCAreaSum;
        public double ChippingIBCAreaMax;

        /// <summary>
        /// Stamps Time with the local current time; every other member keeps its declared default.
        /// </summary>
        public Cell()
        {
            this.Time = DateTime.Now;
        }
        /// <summary>
        /// 浅拷贝,效率高，没有递归
        /// </summary>
        /// <returns></returns>
        public Cell Clone(Cell cell)
        {
            // Copies the argument, not the instance the method is called on; the result is a new
            // Cell built by Mapper and unrelated to this.
            return Mapper<Cell, Cell>(cell);
        }
        /// <summary>
        /// 浅拷贝,效率高，没有递归
        /// </summary>
        /// <returns></returns>
        public static D Mapper<D, S>(S s)
        {
            // D must have a public parameterless constructor. For Cell this runs the constructor,
            // so Time is first set to now and later replaced by the source's Time.
            D d = Activator.CreateInstance<D>();
            try
            {
                // Uses the runtime type of s rather than S, so a derived source offers all of its
                // properties for matching; a null s throws NullReferenceException here.
                Type Ts = s.GetType();
                Type Td = typeof(D);
                // GetProperties with no arguments returns public instance and static properties
                // but no fields, which is why public fields are never copied.
                PropertyInfo[] sArr = Ts.GetProperties();

                foreach (PropertyInfo p in sArr)
                {
                    PropertyInfo[] dArr = Td.GetProperties();

                    foreach (PropertyInfo d_p in dArr)
                    {
                        // Matching is by exact, case-sensitive name only and types are not
                        // compared, so a same-named property of an incompatible type makes
                        // SetValue throw ArgumentException.
                        if (d_p.Name == p.Name)
                        {
                            // Reference values are assigned, not duplicated. For example, copying
                            // a Cell whose Positions holds {3, 7} gives a new Cell whose Positions
                            // is that same list, so adding 9 through either one shows up in both.
                            d_p.SetValue(d, p.GetValue(s, null), null);
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                throw ee;
            }
            // Destination properties with no same-named source property keep whatever the
            // constructor gave them.
            return d;
        }
    }
}
