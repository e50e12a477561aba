// Stand-in for the vendor's inspection algorithms (plug-ins of the Framework/Process categories):
// one ROI that finds the part as the bright region of the image, and one Print detector that
// counts dark pixels on the part.
using System;
using System.ComponentModel.Composition;
using FennoTor.Halcon;
using FennoTor.Halcon.Framework;
using FennoTor.Halcon.Framework.Process;
using HalconDotNet;

namespace StandInPlugins
{
    /// <summary>
    /// The part is every pixel brighter than Threshold; the image is cropped to their bounding
    /// box. An image with no such pixel is an empty slot.
    /// </summary>
    [Serializable]
    [Export(typeof(Roi))]
    public class BrightPartRoi : Roi
    {
        [IntParam]
        public int Threshold = 100;

        public override string DisplayName => "BrightPart";

        public override void Process(HObject inputImage, out HObject outputImage, Cell cell)
        {
            int left = inputImage.Width, top = inputImage.Height, right = -1, bottom = -1;
            for (int y = 0; y < inputImage.Height; y++)
            {
                for (int x = 0; x < inputImage.Width; x++)
                {
                    if (inputImage.Gray(x, y) > Threshold)
                    {
                        left = Math.Min(left, x);
                        right = Math.Max(right, x);
                        top = Math.Min(top, y);
                        bottom = Math.Max(bottom, y);
                    }
                }
            }
            if (right < 0) throw new RoiFuncException("no part in the image", 1, null);
            HOperatorSet.CropRectangle1(inputImage, out outputImage, top, left, bottom, right);
        }
    }

    /// <summary>
    /// Counts the pixels darker than DarkThreshold; more than MaxDarkPercent of the image makes
    /// the print NG.
    /// </summary>
    [Serializable]
    [Export(typeof(Print))]
    public class DarkSpotPrint : Print
    {
        [IntParam]
        public int DarkThreshold = 60;

        [DoubleParam]
        public double MaxDarkPercent = 1.0;

        public override string DisplayName => "DarkSpots";

        public override void Process(HObject inputImage, out HObject outputImage, Cell cell)
        {
            int dark = 0;
            for (int y = 0; y < inputImage.Height; y++)
            {
                for (int x = 0; x < inputImage.Width; x++)
                {
                    if (inputImage.Gray(x, y) < DarkThreshold) dark++;
                }
            }
            cell.PrintNG = 100.0 * dark / (inputImage.Width * inputImage.Height) > MaxDarkPercent;
            outputImage = inputImage;
        }
    }
}
