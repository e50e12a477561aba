/*
 * Picks a front and a back frame grabber from the composed camera list and opens or closes them on
 * request. It matches by configured display name first, and for the front camera only it falls
 * back to a configured index. One lazily created instance holds the selection. Initialize or a
 * Select call must come before the open and close calls, or those calls have no camera to act on.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using FennoTor.Halcon.Framework;
using FennoTor.Halcon.Utility.Extensions;

namespace FennoTor.Halcon
{
    public class CameraManager
    {
        private static CameraManager _instance;

        [ImportMany(typeof(IFrameGrabber))] public List<IFrameGrabber> Cameras { get; set; }

        public IFrameGrabber FrontCamera { get; set; }

        public IFrameGrabber BackCamera { get; set; }

        private CameraManager()
        {
            this.ComposePartsSelf();
        }

        public static CameraManager Instance => _instance ?? (_instance = new CameraManager());

        public void Initialize()
        {
            // If several cameras share the configured name, the last one in list order wins,
            // because later matches overwrite earlier ones.
            foreach (var camera in Cameras)
            {
                if (camera.DisplayName == Config.Instance.DefaultFrontCameraName)
                    FrontCamera = camera;
                if (camera.DisplayName == Config.Instance.DefaultBackCameraName)
                    BackCamera = camera;
            }

            // Example: with three cameras and DefaultFrontCameraIndex 5, the index check fails and
            // camera 0 is chosen. BackCamera has no such fallback and stays null when no name
            // matches.
            if (FrontCamera == null)
            {
                if (Cameras.Count > Config.Instance.DefaultFrontCameraIndex)
                    SelectFrontCamera(Config.Instance.DefaultFrontCameraIndex);
                else if (Cameras.Count > 0)
                    SelectFrontCamera(0);
            }
        }

        public void SelectFrontCamera(int index)
        {
            // Negative or out-of-range indexes are ignored and keep the current selection rather
            // than clearing it.
            if (index < 0) return;
            if (index < Cameras.Count)
            {
                FrontCamera = Cameras[index];
            }
        }

        public void SelectBackCamera(int index)
        {
            if (index < 0) return;
            if (index < Cameras.Count)
            {
                BackCamera = Cameras[index];
            }
        }

        public bool OpenFrontCamera()
        {
            // Returns false without calling OpenCamera when no camera is selected, because &&
            // stops at the null check.
            return FrontCamera != null && FrontCamera.OpenCamera();
        }

        public bool CloseFrontCamera()
        {
            return FrontCamera != null && FrontCamera.CloseCamera();
        }

        public bool OpenBackCamera()
        {
            return BackCamera != null && BackCamera.OpenCamera();
        }

        public bool CloseBackCamera()
        {
            return BackCamera != null && BackCamera.CloseCamera();
        }
    }
}
