/*
 * These tests check that selecting a camera or a link with an index past the end of the list keeps
 * the earlier choice. Both managers are singletons, so their lists are swapped for test lists and
 * the composed lists are restored in finally.
 */
using System.Collections.Generic;
using FennoTor.Halcon.Framework;
using FennoTor.Halcon.Framework.Comm;
using Xunit;

namespace FennoTor.Halcon.Tests
{
    /// <summary>
    /// Choosing a camera or a link by index.
    /// </summary>
    public class SelectionTests
    {
        /// <summary>
        /// This minimal IComm always opens and closes successfully and never raises OnTrigger.
        /// </summary>
        class Link : IComm
        {
            public string DisplayName => "test link";
            public bool IsCommOn { get; set; }
            public event GetTriggerEventHandler OnTrigger;
            public bool OpenComm() => true;
            public bool CloseComm() => true;
            public void Init() { }
            public void SendPhotoCompletionSignal() { }
        }

        [Fact]
        public void AnIndexPastTheEndLeavesTheChoiceUnchanged()
        {
            CameraManager cameras = CameraManager.Instance;
            CommManager links = CommManager.Instance;
            List<IFrameGrabber> composedCameras = cameras.Cameras;
            List<IComm> composedLinks = links.Comms;
            try
            {
                var front = new Grabber();
                var back = new Grabber();
                cameras.Cameras = new List<IFrameGrabber> { front, back };
                cameras.SelectFrontCamera(0);
                cameras.SelectBackCamera(1);
                // Index 2 is past the end of the two-camera list, so both selections must keep the
                // earlier choices.
                cameras.SelectFrontCamera(2);
                cameras.SelectBackCamera(2);
                Assert.Same(front, cameras.FrontCamera);
                Assert.Same(back, cameras.BackCamera);

                var link = new Link();
                links.Comms = new List<IComm> { link };
                links.SelectComm(0);
                // Index 1 is past the end of the one-link list.
                links.SelectComm(1);
                Assert.Same(link, links.AvlComms);
            }
            finally
            {
                cameras.Cameras = composedCameras;
                links.Comms = composedLinks;
            }
        }
    }
}
