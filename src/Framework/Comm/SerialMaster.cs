/*
 * Abstract polling contract: subclasses implement Poll and StopPoll and set IsOnPolling
 * themselves.
 */
using System.IO.Ports;

namespace FennoTor.Halcon.Framework.Comm
{
    public abstract class SerialMaster
    {
        public bool IsOnPolling { get; protected set; }

        public abstract void Poll();

        public abstract void StopPoll();
    }
}
