/*
 * Checks the port kinds against real endpoints. A TCP port talks to a loopback listener acting as
 * the device, and an assembly port runs its harness in another AppDomain. A serial port is built
 * from a comm URI, and a translator is set on the dummy port. The TCP tests listen on port 0 so
 * the system picks a free port, then put that number and a timeout in the port's URI. EchoHarness
 * is loaded by class name from this assembly and answers through the handler it gets at Start.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Zentevik.FlexUnit.Ports;

namespace Zentevik.FlexUnit.Tests
{
    /// <summary>
    /// A harness for assembly ports: answers each frame with its command plus the name of the
    /// AppDomain it runs in, and sends "harness,stopped" when stopped.
    /// </summary>
    public class EchoHarness : MarshalByRefObject, IAssemblyConnection
    {
        /// <summary>
        /// Set by Start; Stop and Send call it, so Start must come first.
        /// </summary>
        private StringReceived handler;

        public void Start(StringReceived handler)
        {
            this.handler = handler;
        }

        public void Stop()
        {
            // The harness reports this as a received command; the assembly test finds it in the
            // log after teardown.
            handler(SerialPacket.Compose(new Command("harness", "stopped"), true));
        }

        public bool Send(string s)
        {
            Command command = SerialPacket.Parse(s);
            // The added argument shows the test which AppDomain ran the harness.
            command.Arguments.Add(AppDomain.CurrentDomain.FriendlyName);
            handler(SerialPacket.Compose(command, true));
            return true;
        }
    }

    public class PortTests
    {
        private static void Write(NetworkStream stream, string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        private static string ReadFrame(NetworkStream stream)
        {
            StringBuilder frame = new StringBuilder();
            // Reads one byte at a time, up to and including a carriage return, or to the end of
            // the stream; the frames are ASCII, so each byte is one char.
            for (int c = stream.ReadByte(); c != -1; c = stream.ReadByte())
            {
                frame.Append((char) c);
                if (c == '\r') break;
            }
            return frame.ToString();
        }

        [Fact]
        public void TcpPortSendsFramesAndReceivesRepliesFromADevice()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // Port 0 let the system pick a port, and the real number goes into the URI.
                int port = ((IPEndPoint) listener.LocalEndpoint).Port;
                using (new FlexSession("Dev", "Dev=tcp://127.0.0.1:" + port + "?timeout=1000"))
                using (TcpClient device = listener.AcceptTcpClient())
                {
                    NetworkStream stream = device.GetStream();
                    // Keeps ReadFrame from hanging if no frame comes.
                    device.ReceiveTimeout = 2000;

                    Flex.Send(new Command("dev", "status"));
                    // The bytes on the wire are what SerialPacket.Compose gives for this command.
                    Assert.Equal("[dev,status|040F]\r", ReadFrame(stream));

                    // Bytes before the opening bracket are dropped, and a frame split over two
                    // writes is joined, so exactly one command comes out.
                    Write(stream, "noise[dev,re");
                    Thread.Sleep(100);
                    Write(stream, "ady|0380]\r");
                    Assert.True(Flex.Receive(2000) == new Command("dev", "ready"));

                    // The first frame has the body received above with a different checksum, so it
                    // is dropped and dev,ok is received.
                    Write(stream, "[dev,ready|0381]\r[dev,ok|0245]\r");
                    Assert.True(Flex.Receive(2000) == new Command("dev", "ok"));
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void TcpPortReceivesAgainAfterEitherSideClosedTheConnection()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint) listener.LocalEndpoint).Port;
                using (new FlexSession("Dev", "Dev=tcp://127.0.0.1:" + port + "?timeout=1000"))
                {
                    Port dev = Flex.Port("Dev");
                    // The device side closes at once, and the port must report itself closed
                    // within 100 polls of 20 ms.
                    listener.AcceptTcpClient().Close();
                    for (int i = 0; i < 100 && dev.IsOpen(); ++i) Thread.Sleep(20);
                    Assert.False(dev.IsOpen());

                    // Closed while its read is pending and reopened at once: the old read must
                    // leave the new connection alone. The race needs many rounds to show.
                    Flex.Send(new Command("dev", "status"));
                    // The send before the loop reopened the port, so every round has a connection
                    // to accept; each round closes the port and sends again.
                    for (int round = 0; round < 2000; ++round)
                    {
                        using (listener.AcceptTcpClient())
                        {
                            dev.Close();
                            // Send opens a closed port again, so IsOpen is true right after it.
                            Flex.Send(new Command("dev", "status"));
                            Assert.True(dev.IsOpen());
                        }
                    }
                    // The last send in the loop opened one more connection; receiving on it shows
                    // the earlier reads did not disturb it.
                    using (TcpClient device = listener.AcceptTcpClient())
                    {
                        Write(device.GetStream(), "[dev,ready|0380]\r");
                        Assert.True(Flex.Receive(2000) == new Command("dev", "ready"));
                    }
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void TcpPortWithNobodyListeningTimesOut()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint) listener.LocalEndpoint).Port;
            // Stopping the listener leaves a port number that nobody listens on.
            listener.Stop();

            using (new FlexSession(null, "Dev=tcp://127.0.0.1:" + port + "?timeout=500"))
            {
                // The port connects when it is first asked for and gives up after the 500 ms given
                // in its URI.
                Assert.Throws<TimeoutException>(() => Flex.Port("Dev"));
            }
        }

        [Fact]
        public void AssemblyPortRunsItsHarnessInTheTestharnessDomain()
        {
            // The session is kept in a variable so its log can still be read after Dispose.
            FlexSession session = new FlexSession("H", "H=assembly:Zentevik.FlexUnit.Tests?class=Zentevik.FlexUnit.Tests.EchoHarness");
            using (session)
            {
                Flex.Send(new Command("dev", "ping"));

                Command answer = Flex.Receive();
                // The harness appended its domain's name, which is Testharness.
                Assert.Equal("dev,ping,Testharness", answer.ToString());
            }
            // Tearing down stops the harness, and its stopped frame is logged as received.
            Assert.Contains("H\tReceive\tharness,stopped", session.Log.Lines);
        }

        [Fact]
        public void SerialPortTakesItsDeviceAndBaudRateFromTheUri()
        {
            using (new FlexSession(null))
            {
                // The port is only built here; the test reads back the device path and baud rate
                // without sending anything.
                Ports.SerialPort port = (Ports.SerialPort) Flex.PortFactory.CreatePort(new Uri("comm:///dev/ttyS0?baudrate=19200"), "S");
                Assert.Equal("/dev/ttyS0", port.RealSerialPort.PortName);
                Assert.Equal(19200, port.RealSerialPort.BaudRate);
                port = (Ports.SerialPort) Flex.PortFactory.CreatePort(new Uri("comm:///dev/ttyS0"), "S");
                // Without a baudrate in the query, the rate is 9600.
                Assert.Equal(9600, port.RealSerialPort.BaudRate);
            }
        }

        [Fact]
        public void CommandTranslatorChangesWhatIsReceived()
        {
            using (new FlexSession("D", "D=dummy:"))
            {
                // The translator replaces each received command with a new one; here the echo
                // comes back with its function in capitals.
                Flex.DefaultPort.CommandTranslator = command => new Command(command.Component, command.Function.ToUpperInvariant());
                Flex.Send(new Command("dev", "ping"));

                Assert.True(Flex.Receive() == new Command("dev", "PING"));
            }
        }
    }
}
