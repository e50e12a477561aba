/*
 * Gathers processing parts through composition, using one ImportMany list per contract type. The
 * constructor composes the new instance so that each list can hold whatever parts are exported
 * under its contract. The class is itself exported under its own type, so a container can supply
 * it as a part. Callers read a list to reach the implementations found for that contract. A list
 * reflects only the exports that are present when the constructor runs.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using FennoTor.Halcon.Framework;
using FennoTor.Halcon.Framework.Process;
using FennoTor.Halcon.Utility.Extensions;

namespace FennoTor.Halcon
{
    [Export(typeof(Assemble))]
    public class Assemble
    {
        /// <summary>
        /// ImportMany matches by contract, so this list receives only parts exported under
        /// typeof(Roi); a part exported under a different contract does not appear here even if it
        /// derives from Roi.
        /// </summary>
        [ImportMany(typeof(Roi))] 
        public List<Roi> RoiFunctions { get; set; }

        [ImportMany(typeof(Color))]
        public List<Color> ColorFunctions { get; set; }

        [ImportMany(typeof(CA))]
        public List<CA> CAFunctions { get; set; }

        [ImportMany(typeof(Inpainting))]
        public List<Inpainting> InpaintingFunctions { get; set; }

        [ImportMany(typeof(Chamfer))]
        public List<Chamfer> ChamferFunctions { get; set; }

        [ImportMany(typeof(LightStain))]
        public List<LightStain> LightStainFunctions { get; set; }

        [ImportMany(typeof(DarkStain))]
        public List<DarkStain> DarkStainFunctions { get; set; }

        /// <summary>
        /// This contract is the interface IBackground, so implementers must export under that
        /// interface type to be collected here.
        /// </summary>
        [ImportMany(typeof(IBackground))]
        public List<IBackground> BackgroundFunctions { get; set; }

        [ImportMany(typeof(Chipping))]
        public List<Chipping> ChippingFunctions { get; set; }

        [ImportMany(typeof(Print))]
        public List<Print> PrintFunctions { get; set; }

        [ImportMany(typeof(Print2))]
        public List<Print2>Print2Functions { get; set; }

        [ImportMany(typeof(Template))]
        public List<Template> TemplateFunctions { get; set; }

        [ImportMany(typeof(WhitePoint))]
        public List<WhitePoint> WhitePointFunctions { get; set; }

        [ImportMany(typeof(FingerWidth))]
        public List<FingerWidth> FingerWidthFunctions { get; set; }

        [ImportMany(typeof(Edge))]
        public List<Edge> EdgeFunctions { get; set; }

        [ImportMany(typeof(SurfaceDetection1))] public List<SurfaceDetection1> SurfaceDetection1Functions { get; set; }

        [ImportMany(typeof(SurfaceDetection2))]
        public List<SurfaceDetection2> SurfaceDetection2Functions { get; set; }

        [ImportMany(typeof(SurfaceDetection3))]
        public List<SurfaceDetection3> SurfaceDetection3Functions { get; set; }

        [ImportMany(typeof(SurfaceDetection4))]
        public List<SurfaceDetection4> SurfaceDetection4Functions { get; set; }

        [ImportMany(typeof(SurfaceDetection5))]
        public List<SurfaceDetection5> SurfaceDetection5Functions { get; set; }

        [ImportMany(typeof(SurfaceDetection6))]
        public List<SurfaceDetection6> SurfaceDetection6Functions { get; set; }

        [ImportMany(typeof(SurfaceDetection7))]
        public List<SurfaceDetection7> SurfaceDetection7Functions { get; set; }

        [ImportMany(typeof(SurfaceDetection8))]
        public List<SurfaceDetection8> SurfaceDetection8Functions { get; set; }

        [ImportMany(typeof(SurfaceDetection9))]
        public List<SurfaceDetection9> SurfaceDetection9Functions { get; set; }

        [ImportMany(typeof(SurfaceDetection10))]
        public List<SurfaceDetection10> SurfaceDetection10Functions { get; set; }

        /// <summary>
        /// Collects parts exported under the IProcessModule contract itself; parts exported only
        /// under one of the more specific contracts above are not repeated in this list.
        /// </summary>
        [ImportMany(typeof(IProcessModule))] 
        public List<IProcessModule> OtherFunctions { get; set; }

        [ImportMany(typeof(Silver))]
        public List<Silver> SilverFunctions { get; set; }

        public Assemble()
        {
            // Composition is triggered from the constructor, so each new Assemble instance runs
            // its own composition pass before it is returned to the caller.
            this.ComposePartsSelf();
        }
    }
}
