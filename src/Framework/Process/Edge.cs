/*
 * Wraps Process in a stopwatch: CalcProcess passes the image and Cell straight through and saves
 * the elapsed time in ProcessTime. DisplayName and Version stay null unless a subclass overrides
 * them.
 */
using System;
using System.Diagnostics;
using HalconDotNet;
using System.ComponentModel.Composition;

namespace FennoTor.Halcon.Framework.Process
{
    [Serializable]
    public partial class Edge : IProcessModule,IElement
    {
        public double ProcessTime
        {
            get;
            private set;
        }

        public virtual string DisplayName { get; }

        public virtual string Version { get; }

        public void CalcProcess(HalconDotNet.HObject inputImage, out HalconDotNet.HObject outputImage, Cell cell)
        {
            Stopwatch sw = new Stopwatch();
            sw.Restart();
            this.Process(inputImage, out outputImage,cell);
            // Only whole milliseconds are kept, so a 0.6 ms run records 0.
            ProcessTime = sw.ElapsedMilliseconds;
        }

        public virtual void Init()
        {

        }
    }
}
