/*
 * Adds a listening flag to Serial. Listen and StopListen only set that flag, so an override that
 * skips the base call leaves it stale.
 */
using System.IO.Ports;

namespace FennoTor.Halcon.Framework.Comm
{
    public abstract class SerialSlave:Serial, ISlave
    {
        public bool IsOnListening { get; set; }=false;

        public virtual void Listen()
        {
            IsOnListening = true;
        }

        public virtual  void StopListen()
        {
            IsOnListening = false;
        }
    }
}
