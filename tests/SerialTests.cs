using System.IO.Ports;
using FennoTor.Halcon.Framework.Comm;
using Xunit;

namespace FennoTor.Halcon.Tests
{
    /// <summary>
    /// The serial base as a link plug-in uses it. No serial device exists here, and Mono's
    /// SerialPort.Open refuses a pseudo-terminal (it sets DTR/RTS with an ioctl a pty rejects), so
    /// only the paths where no port opens are run.
    /// </summary>
    public class SerialTests
    {
        class Slave : SerialSlave
        {
            public SerialPort Serial { get => Port; set => Port = value; }
            public string Hex(byte[] bytes) => ToHexString(bytes);
            public byte Sum(params byte[] bytes) => CheckSum8Bit(bytes);
            public override void DataReceived(object sender, SerialDataReceivedEventArgs e) { }
        }

        [Fact]
        public void OpenAndCloseWithoutAPortOrWithAPortThatCannotOpen()
        {
            var slave = new Slave();
            Assert.False(slave.OpenSerial());
            Assert.False(slave.CloseSerial());
            Assert.False(slave.IsCommOpened);

            slave.Serial = new SerialPort("/dev/no-such-serial-port");
            Assert.False(slave.OpenSerial());
            Assert.False(slave.IsCommOpened);
            // Closing a port that is not open succeeds.
            Assert.True(slave.CloseSerial());
            Assert.False(slave.IsCommOpened);
        }

        [Fact]
        public void HexStringAndChecksum()
        {
            var slave = new Slave();
            Assert.Equal("ae 00 cf ", slave.Hex(new byte[] { 0xae, 0x00, 0xcf }));
            Assert.Equal("", slave.Hex(null));

            Assert.Equal(0x03, slave.Sum(0x01, 0x02));
            Assert.Equal(0x10, slave.Sum(0x80, 0x90));
            Assert.Equal(0x00, slave.Sum());
        }

        [Fact]
        public void ListenAndStopListenSetTheFlag()
        {
            var slave = new Slave();
            slave.Listen();
            Assert.True(slave.IsOnListening);
            slave.StopListen();
            Assert.False(slave.IsOnListening);
        }
    }
}
