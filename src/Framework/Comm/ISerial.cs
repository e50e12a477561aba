/*
 * Serial-port link contract; DataReceived has the SerialPort.DataReceived handler signature for
 * incoming data.
 */
using System.IO.Ports;

namespace FennoTor.Halcon.Framework.Comm
{
    public interface ISerial
    {
        bool IsCommOpened { get; }
        bool EnableCommOpen { get; set; }
        bool OpenSerial();
        void DataReceived(object sender, SerialDataReceivedEventArgs e);
        bool CloseSerial();
    }
}
