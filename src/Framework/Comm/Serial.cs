/*
 * Abstract base for serial-port endpoints: a subclass assigns Port and implements DataReceived.
 * OpenSerial and CloseSerial report success as a bool instead of throwing, and they keep
 * IsCommOpened in step. Two helpers format bytes as hex and compute an 8-bit additive checksum.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace FennoTor.Halcon.Framework.Comm
{
    public abstract class Serial: ISerial
    {
        public bool IsCommOpened { get; private set; }=false;

        public bool EnableCommOpen { get; set; } = true;

        protected SerialPort Port { get; set; }

        /// <summary>
        /// Any exception from Open, such as a port already in use, is swallowed and reported as
        /// false.
        /// </summary>
        public bool OpenSerial()
        {
            if (Port == null)
            {
                return false;
            }

            try
            {
                Port.Open();
                IsCommOpened = true;
                return true;
            }
            catch
            {
                IsCommOpened = false;
                return false;
            }
        }

        public bool CloseSerial()
        {
            if (Port == null)
            {
                return false;
            }

            try
            {
                Port.Close();
                IsCommOpened = false;
                return true;
            }
            catch
            {
                // A failed close leaves IsCommOpened unchanged.
                return false;
            }
        }

        protected string ToHexString(byte[] bytes) // 0xae00cf => "ae 00 cf "
        {
            string hexString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();

                foreach (byte b in bytes)
                {
                    strB.Append(b.ToString("x2") + " ");
                }
                hexString = strB.ToString();
            }
            return hexString;
        }

        /// <summary>
        /// Sums in 32 bits and keeps the low byte: 0xFF + 0x02 = 0x101 gives 0x01. An empty
        /// sequence gives 0.
        /// </summary>
        protected byte CheckSum8Bit(IEnumerable<byte> bytes)
        {
            byte cs = 0;
            var cs32=bytes.Aggregate<byte, UInt32>(0, (current,b ) => current + b);
            if(cs32>0xFF)
            {
                cs = (byte)(cs32 & 0x00FF);
            }
            else
            {
                cs = (byte)cs32;
            }

            return cs;
        }

       /// <summary>
       /// Its signature matches SerialPort.DataReceived, but nothing here subscribes it.
       /// </summary>
       public abstract void DataReceived(object sender, SerialDataReceivedEventArgs e);

    }
}
