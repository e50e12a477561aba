// Stand-in for the line cameras (IFrameGrabber plug-ins and the camera devices behind them): a
// camera that grabs the image files of the folder named by Config.FrontCameraDeviceId.
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using FennoTor.Halcon;
using FennoTor.Halcon.Framework;
using FennoTor.Halcon.Utility.Serializer;
using HalconDotNet;

namespace StandInPlugins
{
    /// <summary>
    /// Each grab reads the next bmp, png or jpg file of the folder, in name order, and starts over
    /// after the last one.
    /// </summary>
    [Export(typeof(IFrameGrabber))]
    public class FolderCamera : IFrameGrabber
    {
        /// <summary>
        /// How many images have been grabbed since the camera was opened.
        /// </summary>
        private int _grabbed;

        private static readonly string[] ImageExtensions = { ".bmp", ".png", ".jpg", ".jpeg" };

        public string DisplayName => "FolderCamera";

        public bool IsCameraOn { get; private set; }

        public bool EnableGrab { get; set; }

        public bool Grabing { get; set; }

        /// <summary>
        /// The folder named by the front camera's device id, in this system's separators.
        /// </summary>
        private static string Folder => SerializerTool.LocalPath(Config.Instance.FrontCameraDeviceId);

        /// <summary>
        /// Opens the camera when its folder exists; grabbing starts enabled.
        /// </summary>
        public bool OpenCamera()
        {
            IsCameraOn = Directory.Exists(Folder);
            EnableGrab = IsCameraOn;
            _grabbed = 0;
            return IsCameraOn;
        }

        public bool CloseCamera()
        {
            IsCameraOn = false;
            EnableGrab = false;
            return true;
        }

        /// <summary>
        /// Null when the camera is closed, grabbing is disabled, or the folder is missing or holds
        /// no image.
        /// </summary>
        public HObject GrabImage()
        {
            if (!IsCameraOn || !EnableGrab || !Directory.Exists(Folder)) return null;
            string[] files = Directory.GetFiles(Folder)
                .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal).ToArray();
            if (files.Length == 0) return null;
            Grabing = true;
            HOperatorSet.ReadImage(out HObject image, files[_grabbed++ % files.Length]);
            Grabing = false;
            return image;
        }
    }
}
