// Stand-in for MVTec HALCON's .NET library (HalconDotNet), which no registry serves.
// HObject holds real pixels (8 bits a channel, one or three channels); HOperatorSet has only
// the operators that the project and the other stand-ins call.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace HalconDotNet
{
    /// <summary>
    /// An iconic object: here always an image of Width x Height pixels, Channels bytes a pixel,
    /// rows top to bottom, channels interleaved (red, green, blue).
    /// </summary>
    [Serializable]
    public class HObject : IDisposable
    {
        public int Width;
        public int Height;
        public int Channels;
        public byte[] Data;

        public HObject()
        {
        }

        public HObject(int width, int height, int channels, byte[] data)
        {
            Width = width;
            Height = height;
            Channels = channels;
            Data = data;
        }

        /// <summary>
        /// Gray value of a pixel (the mean of its channels).
        /// </summary>
        public int Gray(int x, int y)
        {
            int i = (y * Width + x) * Channels;
            if (Channels == 1) return Data[i];
            return (Data[i] + Data[i + 1] + Data[i + 2]) / 3;
        }

        public bool IsInitialized()
        {
            return Data != null;
        }

        public HObject Clone()
        {
            return new HObject(Width, Height, Channels, Data == null ? null : (byte[])Data.Clone());
        }

        public void Dispose()
        {
            Data = null;
        }
    }

    /// <summary>
    /// The operators called by the project and the stand-ins.
    /// </summary>
    public static class HOperatorSet
    {
        /// <summary>
        /// Reads an image file (bmp, png, jpeg) into an HObject, grey images as one channel.
        /// </summary>
        public static void ReadImage(out HObject image, string fileName)
        {
            using (Bitmap bmp = new Bitmap(fileName))
            {
                bool gray = true;
                byte[] rgb = new byte[bmp.Width * bmp.Height * 3];
                for (int y = 0; y < bmp.Height; y++)
                {
                    for (int x = 0; x < bmp.Width; x++)
                    {
                        System.Drawing.Color c = bmp.GetPixel(x, y);
                        int i = (y * bmp.Width + x) * 3;
                        rgb[i] = c.R;
                        rgb[i + 1] = c.G;
                        rgb[i + 2] = c.B;
                        gray &= c.R == c.G && c.G == c.B;
                    }
                }
                if (!gray)
                {
                    image = new HObject(bmp.Width, bmp.Height, 3, rgb);
                    return;
                }
                byte[] data = new byte[bmp.Width * bmp.Height];
                for (int i = 0; i < data.Length; i++) data[i] = rgb[i * 3];
                image = new HObject(bmp.Width, bmp.Height, 1, data);
            }
        }

        /// <summary>
        /// Writes an image as "bmp", "jpeg" or "png"; as HALCON does, the format's extension is
        /// added to a file name that has none.
        /// </summary>
        public static void WriteImage(HObject image, string format, int fillColor, string fileName)
        {
            string ext = format == "jpeg" || format == "jpg" ? ".jpeg" : "." + format;
            if (Path.GetExtension(fileName) == "") fileName += ext;
            ImageFormat imageFormat = format == "bmp" ? ImageFormat.Bmp : format == "png" ? ImageFormat.Png : ImageFormat.Jpeg;
            using (Bitmap bmp = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < image.Height; y++)
                {
                    for (int x = 0; x < image.Width; x++)
                    {
                        int i = (y * image.Width + x) * image.Channels;
                        bmp.SetPixel(x, y, image.Channels == 1
                            ? System.Drawing.Color.FromArgb(image.Data[i], image.Data[i], image.Data[i])
                            : System.Drawing.Color.FromArgb(image.Data[i], image.Data[i + 1], image.Data[i + 2]));
                    }
                }
                bmp.Save(fileName, imageFormat);
            }
        }

        /// <summary>
        /// Scales an image to width x height; only "nearest_neighbor" interpolation is done.
        /// </summary>
        public static void ZoomImageSize(HObject image, out HObject imageZoom, int width, int height, string interpolation)
        {
            byte[] data = new byte[width * height * image.Channels];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int src = ((y * image.Height / height) * image.Width + x * image.Width / width) * image.Channels;
                    Array.Copy(image.Data, src, data, (y * width + x) * image.Channels, image.Channels);
                }
            }
            imageZoom = new HObject(width, height, image.Channels, data);
        }

        /// <summary>
        /// Cuts the rectangle from (row1, column1) to (row2, column2), both inclusive.
        /// </summary>
        public static void CropRectangle1(HObject image, out HObject imagePart, int row1, int column1, int row2, int column2)
        {
            int width = column2 - column1 + 1, height = row2 - row1 + 1;
            byte[] data = new byte[width * height * image.Channels];
            for (int y = 0; y < height; y++)
            {
                Array.Copy(image.Data, ((row1 + y) * image.Width + column1) * image.Channels, data, y * width * image.Channels, width * image.Channels);
            }
            imagePart = new HObject(width, height, image.Channels, data);
        }
    }
}
