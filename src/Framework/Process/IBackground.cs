/*
 * Gives several inspection step classes the same timing and metadata members. CalcProcess is the
 * entry point: it starts a Stopwatch, runs Process on the input image and the Cell, and stores the
 * elapsed whole milliseconds in ProcessTime. DisplayName and Version are virtual get-only
 * properties that stay null unless an override supplies them, and Init is a virtual no-op that
 * Recipe.InitDefault calls. DarkStain instead derives from Surface and adds nothing of its own.
 */
using FennoTor.Halcon.Framework;
using HalconDotNet;
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace FennoTor.Halcon.Framework.Process
{
    /// <summary>
    /// 背面不良
    /// </summary>
    [Serializable]
    public partial class IBackground : IProcessModule, IElement
    {

        /// <summary>
        /// Only CalcProcess sets this. It holds whole milliseconds from ElapsedMilliseconds stored
        /// as a double and stays 0 until the first call.
        /// </summary>
        public double ProcessTime { get; private set; }

        /// <summary>
        /// Get-only auto-property with no initializer, so it reads null unless a derived class
        /// overrides it.
        /// </summary>
        public virtual string DisplayName
        {
            get;
        }

        public virtual string Version
        {
            get;
        }

        /// <summary>
        /// If Process throws, the exception propagates before the assignment, so ProcessTime keeps
        /// the value from the previous call. outputImage must be assigned by Process, since an out
        /// argument has to be definitely assigned before return.
        /// </summary>
        public void CalcProcess(HObject inputImage, out HObject outputImage, Cell cell)
        {
            Stopwatch watch = new Stopwatch();
            // On a new Stopwatch, Restart zeroes and starts it, the same as Start would here.
            watch.Restart();
            Process(inputImage, out outputImage, cell);
            this.ProcessTime = watch.ElapsedMilliseconds;
        }
        public virtual void Init()
        {

        }

    }
    /// <summary>
    /// 死CA
    /// </summary>
    [Serializable]
    public partial class CA : IProcessModule, IElement
    {

        public double ProcessTime { get; private set; }

        public virtual string DisplayName
        {
            get;
        }

        public virtual string Version
        {
            get;
        }

        /// <summary>
        /// Same timing wrapper as in IBackground: Process runs between Restart and the read of
        /// ElapsedMilliseconds.
        /// </summary>
        public void CalcProcess(HObject inputImage, out HObject outputImage, Cell cell)
        {
            Stopwatch watch = new Stopwatch();
            watch.Restart();
            Process(inputImage, out outputImage, cell);
            this.ProcessTime = watch.ElapsedMilliseconds;
        }
        public virtual void Init()
        {

        }

    }
    /// <summary>
    /// 异物暗污渍
    /// </summary>
    [Serializable]
    public class DarkStain : Surface
    {

    }
    /// <summary>
    /// 缺口
    /// </summary>
    [Serializable]
    public partial class Chipping : IProcessModule, IElement
    {

        public double ProcessTime { get; private set; }

        public virtual string DisplayName
        {
            get;
        }

        public virtual string Version
        {
            get;
        }

        public void CalcProcess(HObject inputImage, out HObject outputImage, Cell cell)
        {
            Stopwatch watch = new Stopwatch();
            watch.Restart();
            Process(inputImage, out outputImage, cell);
            this.ProcessTime = watch.ElapsedMilliseconds;
        }
        public virtual void Init()
        {

        }

    }
    /// <summary>
    /// 点胶区域
    /// </summary>
    [Serializable]
    public partial class Color : IProcessModule, IElement
    {

        public double ProcessTime { get; private set; }

        public virtual string DisplayName
        {
            get;
        }

        public virtual string Version
        {
            get;
        }

        public void CalcProcess(HObject inputImage, out HObject outputImage, Cell cell)
        {
            Stopwatch watch = new Stopwatch();
            watch.Restart();
            Process(inputImage, out outputImage, cell);
            this.ProcessTime = watch.ElapsedMilliseconds;
        }
        public virtual void Init()
        {

        }

    }
    /// <summary>
    /// 崩边,应该主要是靠近内侧
    /// </summary>
    [Serializable]
    public partial class Chamfer : IProcessModule, IElement
    {

        public double ProcessTime { get; private set; }

        public virtual string DisplayName
        {
            get;
        }

        public virtual string Version
        {
            get;
        }

        public void CalcProcess(HObject inputImage, out HObject outputImage, Cell cell)
        {
            Stopwatch watch = new Stopwatch();
            watch.Restart();
            Process(inputImage, out outputImage, cell);
            this.ProcessTime = watch.ElapsedMilliseconds;
        }
        public virtual void Init()
        {

        }

    }
    /// <summary>
    /// 崩边脏污,所有都生效
    /// </summary>
    [Serializable]
    public partial class SurfaceDetection10 : IProcessModule, IElement
    {

        public double ProcessTime { get; private set; }

        public virtual string DisplayName
        {
            get;
        }

        public virtual string Version
        {
            get;
        }

        public void CalcProcess(HObject inputImage, out HObject outputImage, Cell cell)
        {
            Stopwatch watch = new Stopwatch();
            watch.Restart();
            Process(inputImage, out outputImage, cell);
            this.ProcessTime = watch.ElapsedMilliseconds;
        }
        public virtual void Init()
        {

        }

    }
    /// <summary>
    /// 背面大面积不良
    /// </summary>
    [Serializable]
    public partial class SurfaceDetection9 : IProcessModule, IElement
    {

        public double ProcessTime { get; private set; }

        public virtual string DisplayName
        {
            get;
        }

        public virtual string Version
        {
            get;
        }

        public void CalcProcess(HObject inputImage, out HObject outputImage, Cell cell)
        {
            Stopwatch watch = new Stopwatch();
            watch.Restart();
            Process(inputImage, out outputImage, cell);
            this.ProcessTime = watch.ElapsedMilliseconds;
        }
        public virtual void Init()
        {

        }

    }
}
