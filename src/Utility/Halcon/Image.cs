using HalconDotNet;
using FennoTor.Halcon.Utility.Serializer;

namespace FennoTor.Halcon.Utility.Halcon
{
    /// <summary>
    /// Image helpers over HALCON.
    /// </summary>
    public static class Image
    {
        public static HObject CopyImage(HObject image)
        {
            return image.Clone();
        }

        /// <summary>
        /// Writes image in format ("bmp", "jpeg"); the format's extension is added to the name.
        /// </summary>
        public static void SaveImage(HObject image, string format, string fileName)
        {
            HOperatorSet.WriteImage(image, format, 0, SerializerTool.LocalPath(fileName));
        }
    }

    /// <summary>
    /// HALCON set-up.
    /// </summary>
    public static class HalconManager
    {
        /// <summary>
        /// Largest image size the inspection handles.
        /// </summary>
        public static int MaxWidth, MaxHeight;

        public static void Initialize(int width, int height)
        {
            MaxWidth = width;
            MaxHeight = height;
        }
    }
}
