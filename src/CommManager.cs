/*
 * Chooses one communication module from the composed IComm list and lets callers open, close and
 * signal through it. With UseNewComm set, it requires the module named CommonCommunicationDll and
 * initializes it. Otherwise it picks the configured module by name or index and subscribes
 * CoreManager.Instance.Process to its OnTrigger event.
 */
using System.ComponentModel.Composition;
using FennoTor.Halcon.Framework;
using FennoTor.Halcon.Framework.Comm;
using FennoTor.Halcon.Utility.Extensions;
using FennoTor.Halcon.Utility.Logging;

namespace FennoTor.Halcon
{
    public class CommManager
    {
        private static CommManager _instance;

        [ImportMany(typeof(IComm))] public System.Collections.Generic.List<IComm> Comms { get; set; }

        public IComm AvlComms { get; set; }

        private CommManager()
        {
            this.ComposePartsSelf();
        }

        public static CommManager Instance => _instance ?? (_instance = new CommManager());

        public void Initialize()
        {
            if (Config.Instance.UseNewComm)
            {
                foreach (var comm in Comms)
                {
                    if (comm.DisplayName == "CommonCommunicationDll")
                    {
                        AvlComms = comm;
                    }
                }
                // Application.Exit asks the message loops to close and then returns, so execution
                // continues; the null check below keeps Init from running when no module was
                // found.
                if (AvlComms == null)
                {
                    Log.Error("CommonCommunicationDll is not exsits");
                    System.Windows.Forms.Application.Exit();
                }

                if (AvlComms != null)
                {
                    // In this branch no OnTrigger handler is attached to the module.
                    AvlComms.Init();
                    CommDataTool.SQLToConfig(Config.Instance.DefaultCommName);
                }
            }
            else
            {

                foreach (var comm in Comms)
                {
                    // Every module with the configured name gets the handler, but only the last
                    // such module stays in AvlComms.
                    if (comm.DisplayName == Config.Instance.DefaultCommName)
                    {
                        AvlComms = comm;
                        comm.OnTrigger += CoreManager.Instance.Process;
                    }
                }

                if (AvlComms == null)
                {
                    if (Comms.Count > Config.Instance.DefaultCommIndex)
                        SelectComm(Config.Instance.DefaultCommIndex);
                    else if (Comms.Count > 0)
                        SelectComm(0);
                }
            }
        }

        public void SelectComm(int index)
        {
            if (index < 0) return;
            if (index < Comms.Count)
            {
                var comm = Comms[index];
                // Each call adds another handler, so selecting the same module twice makes Process
                // run twice per trigger, and a previously selected module keeps its subscription.
                comm.OnTrigger += CoreManager.Instance.Process;
                AvlComms = comm;
            }
        }

        public bool OpenComm()
        {
            return AvlComms != null && AvlComms.OpenComm();
        }

        public bool CloseComm()
        {
            return AvlComms != null && AvlComms.CloseComm();
        }

        public void SendPhotoCompletionSignal()
        {
            // Does nothing when no module is selected.
            AvlComms?.SendPhotoCompletionSignal();
        }
    }
}
