/*
 * Gives each algorithm category a virtual Process that plug-in subclasses override to inspect an
 * image for one cell. Because the method is virtual, a caller holding the category type runs
 * whichever override the loaded plug-in supplies. Without an override, the base body assigns the
 * input reference to the out parameter. The category then does no image work, and the output is
 * the very same object as the input, not a copy.
 */
using HalconDotNet;

namespace FennoTor.Halcon.Framework.Process
{
    // The Process part of each algorithm category. Plug-ins override it; the category itself
    // inspects nothing and hands the input on as its output.

    public partial class IBackground
    {
        /// <summary>
        /// An override must assign outputImage on every path that returns, as C# requires for out
        /// parameters. Throwing instead leaves the caller's variable unassigned. The base body does
        /// not read the cell argument, so nothing is recorded on it.
        /// </summary>
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class CA
    {
        /// <summary>
        /// Both names refer to one object after this base call, so disposing outputImage also
        /// disposes inputImage. A caller that frees input and output separately has to check
        /// whether they are the same reference.
        /// </summary>
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class Chipping
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class Color
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class Chamfer
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class SurfaceDetection10
    {
        /// <summary>
        /// Every category has this same signature, so the image one Process produces can be handed
        /// straight into another's.
        /// </summary>
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class SurfaceDetection9
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class SurfaceDetection1
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class SurfaceDetection2
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class SurfaceDetection3
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class SurfaceDetection4
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class SurfaceDetection5
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class SurfaceDetection6
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class SurfaceDetection7
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class SurfaceDetection8
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class Print
    {
        /// <summary>
        /// Without an override nothing is written to the cell, so any result fields on it keep the
        /// values they already held.
        /// </summary>
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class Print2
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class Inpainting
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class Silver
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class Template
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class Roi
    {
        /// <summary>
        /// Without an override the region passed on is the whole input image, uncropped.
        /// </summary>
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class FingerWidth
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class Surface
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class Edge
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }

    public partial class WhitePoint
    {
        public virtual void Process(HObject inputImage, out HObject outputImage, Cell cell) { outputImage = inputImage; }
    }
}
