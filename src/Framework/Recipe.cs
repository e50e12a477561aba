/*
 * Defines two serializable recipe shapes that bundle configured inspection step objects with
 * on/off switches. Recipe has one property per front-side step and RecipeBack a smaller set; every
 * step property is tagged with OperatorParam. InitDefault walks the step properties in a fixed
 * order and calls Init on each one that is set. The null-conditional operator skips nulls, so a
 * partly filled recipe initializes without error. The Enable fields are plain booleans that start
 * true; nothing in these classes reads them.
 */
using System;

namespace FennoTor.Halcon.Framework
{
    /// <summary>
    /// Recipe是配方列表中的一个元素，每个元素保存一套完整的算法流程
    /// </summary>
    [Serializable]
    public class Recipe
    {
        /// <summary>
        /// 算法配置编号
        /// </summary>
        public string RecipeName { get; set; }

        /// <summary>
        /// OperatorParam carries no data; it only tags these properties.
        /// </summary>
        [OperatorParam]
        public Process.Roi MainRoiFunction { get; set; }
        [OperatorParam]
        public Process.Color MainColorFunction { get; set; }
        [OperatorParam]
        public Process.CA MainCAFunction { get; set; }
        [OperatorParam]
        public Process.Inpainting MainInpaintingFunction { get; set; }
        [OperatorParam]
        public Process.LightStain MainLightStainFunction { get; set; }
        [OperatorParam]
        public Process.DarkStain MainDarkStainFunction { get; set; }
        [OperatorParam]
        public Process.Chamfer MainChamferFunction { get; set; }
        [OperatorParam]
        public Process.IBackground MainBackgroundFunction { get; set; }
        [OperatorParam]
        public Process.Chipping MainChippingFunction { get; set; }
        [OperatorParam]
        public Process.Print MainPrintFunction { get; set; }
        [OperatorParam]
        public Process.Print2 MainPrint2Function { get; set; }
        [OperatorParam]
        public Process.Template MainTemplateFunction { get; set; }
        [OperatorParam]
        public Process.WhitePoint MainWhitePointFunction { get; set; }
        [OperatorParam]
        public Process.FingerWidth MainFingerWidthFunction { get; set; }
        [OperatorParam]
        public Process.Edge MainEdgeFunction { get; set; }

        [OperatorParam]
        public Process.SurfaceDetection1 MainSurfaceDetection1Function { get; set; }
        [OperatorParam]
        public Process.SurfaceDetection2 MainSurfaceDetection2Function { get; set; }
        [OperatorParam]
        public Process.SurfaceDetection3 MainSurfaceDetection3Function { get; set; }
        [OperatorParam]
        public Process.SurfaceDetection4 MainSurfaceDetection4Function { get; set; }
        [OperatorParam]
        public Process.SurfaceDetection5 MainSurfaceDetection5Function { get; set; }
        [OperatorParam]
        public Process.SurfaceDetection6 MainSurfaceDetection6Function { get; set; }
        [OperatorParam]
        public Process.SurfaceDetection7 MainSurfaceDetection7Function { get; set; }
        [OperatorParam]
        public Process.SurfaceDetection8 MainSurfaceDetection8Function { get; set; }
        [OperatorParam]
        public Process.SurfaceDetection9 MainSurfaceDetection9Function { get; set; }
        [OperatorParam]
        public Process.SurfaceDetection10 MainSurfaceDetection10Function { get; set; }

        /// <summary>
        /// 初始化默认值
        /// </summary>
        public void InitDefault()
        {
            // The catch rethrows with a bare throw, which keeps the original stack trace. The
            // first Init that throws stops the sequence, so modules after it in the list stay
            // uninitialized.
            try
            {
                //模块化初始化，每个模块有init方法
                MainRoiFunction?.Init();
                MainColorFunction?.Init();
                MainCAFunction?.Init();
                MainInpaintingFunction?.Init();
                // The call order differs from declaration order: Print and Print2 are initialized
                // before LightStain and DarkStain.
                MainPrintFunction?.Init();
                MainPrint2Function?.Init();
                MainLightStainFunction?.Init();
                MainDarkStainFunction?.Init();
                MainChamferFunction?.Init();
                MainBackgroundFunction?.Init();
                MainChippingFunction?.Init();
                MainTemplateFunction?.Init();
                MainWhitePointFunction?.Init();
                MainFingerWidthFunction?.Init();
                MainEdgeFunction?.Init();

                MainSurfaceDetection1Function?.Init();
                MainSurfaceDetection2Function?.Init();
                MainSurfaceDetection3Function?.Init();
                MainSurfaceDetection4Function?.Init();
                MainSurfaceDetection5Function?.Init();
                MainSurfaceDetection6Function?.Init();
                MainSurfaceDetection7Function?.Init();
                MainSurfaceDetection8Function?.Init();
                MainSurfaceDetection9Function?.Init();
                MainSurfaceDetection10Function?.Init();

            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 算法流程启用列表，True 启用，False 不启用
        /// </summary>
        public bool EnableInpainting = true;
        /// <summary>
        /// Every switch starts true, so a new recipe has every step enabled until a switch is
        /// cleared.
        /// </summary>
        public bool EnableRoi = true;   
        public bool EnableColor = true;
        public bool EnableCA = true;
        public bool EnableLightStain = true;
        public bool EnableDarkStain = true;
        public bool EnableWhite = true;
        public bool EnablePrint = true;
        public bool EnablePrint2 = true;
        public bool EnableChipping = true;
        public bool EnableChamfer = true;
        public bool EnableBackground = true;        
        public bool EnableTemplate = true;
        public bool EnableWhitePoint = true;
        public bool EnableFingerWidth = true;
        public bool EnableEdge = true;

        /// <summary>
        /// EnableSurfaceDetection1 to 10 pair with MainSurfaceDetection1Function to 10 by name
        /// only; no code here links a switch to its module.
        /// </summary>
        public bool EnableSurfaceDetection1 = true;
        public bool EnableSurfaceDetection2 = true;
        public bool EnableSurfaceDetection3 = true;
        public bool EnableSurfaceDetection4 = true;
        public bool EnableSurfaceDetection5 = true;
        public bool EnableSurfaceDetection6 = true;
        public bool EnableSurfaceDetection7 = true;
        public bool EnableSurfaceDetection8 = true;
        public bool EnableSurfaceDetection9 = true;
        public bool EnableSurfaceDetection10 = true;

    }
    /// <summary>
    /// Recipe是配方列表中的一个元素，每个元素保存一套完整的算法流程
    /// </summary>
    [Serializable]
    public class RecipeBack
    {
        /// <summary>
        /// 算法配置编号
        /// </summary>
        public string RecipeName { get; set; }
        /// <summary>
        /// 初始化默认值
        /// </summary>
        public void InitDefault()
        {
            // Same pattern as Recipe.InitDefault over the back-side modules; MainOtherFunction is
            // not part of this sequence.
            try
            {
                //模块化初始化，每个模块有init方法
                MainRoiFunction?.Init();
                // MainCoatFunction is typed as Process.Inpainting, so the coat step here is an
                // Inpainting instance.
                MainCoatFunction?.Init();
                MainLightStainFunction?.Init();
                MainDarkStainFunction?.Init();
                MainSilverFunction?.Init();
                MainTemplateFunction?.Init();
            }
            catch (Exception)
            {
                throw;
            }
        }
        [OperatorParam]
        public Process.Roi MainRoiFunction { get; set;}
        [OperatorParam]
        public Process.Inpainting MainCoatFunction { get; set; }
        [OperatorParam]
        public Process.LightStain MainLightStainFunction { get; set; }
        [OperatorParam]
        public Process.DarkStain MainDarkStainFunction { get; set; }
        [OperatorParam]
        public Process.Silver MainSilverFunction { get; set; }
        [OperatorParam]
        public Process.Template MainTemplateFunction { get; set; }
        /// <summary>
        /// Typed by the IProcessModule interface, so any step class implementing it can be assigned
        /// here.
        /// </summary>
        [OperatorParam]
        public IProcessModule MainOtherFunction { get; set; }

        /// <summary>
        /// 算法流程启用列表，True 启用，False 不启用
        /// </summary>
        public bool EnableCoat = true;
        /// <summary>
        /// EnableOther pairs by name with MainOtherFunction; like the other switches it starts
        /// true.
        /// </summary>
        public bool EnableDarkStain = true;
        public bool EnableLightStain = true;
        public bool EnableSilver = true;
        public bool EnableTemplate = true;
        public bool EnableOther = true;
    }
}
