using System;
using System.Windows.Forms;

namespace FennoTor.Halcon
{
    public static class Program
    {
        /// <summary>
        /// Starts the inspection core, opens the front camera and the link, then runs until the
        /// application is told to exit.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            AoiStartup.Init();
            CameraManager.Instance.OpenFrontCamera();
            CommManager.Instance.OpenComm();
            Application.Run();
        }
    }
}
