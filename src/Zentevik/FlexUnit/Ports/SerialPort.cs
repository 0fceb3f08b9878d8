/*
 * Runs a Port over a System.IO.Ports serial port. Outgoing commands are composed with a checksum
 * and written as ASCII. Incoming text is buffered, split at carriage returns and parsed into
 * commands that raise CommandReceived. Open, Close and the receive handler share the closing flag
 * under a lock on the underlying port.
 */
using System;
using System.Text;
using System.IO.Ports; 

namespace Zentevik.FlexUnit.Ports
{
    public class SerialPort : Port
    {
        public System.IO.Ports.SerialPort RealSerialPort
        {
            get
            {
                return serialPort;
            }
        }

        private const string PORT_NEWLINE_CHAR = "\r";

        /// <summary>
        /// Created once per instance and reused when the port is closed and opened again.
        /// </summary>
        private System.IO.Ports.SerialPort serialPort = new System.IO.Ports.SerialPort();
        /// <summary>
        /// Holds text after the last carriage return until a later DataReceived call completes the
        /// line.
        /// </summary>
        private string bufCommand = "";
        private bool closing = false;

        public SerialPort(string name, string path, int baudRate) : base(name)
        {
            serialPort.BaudRate = baudRate;
            serialPort.NewLine = PORT_NEWLINE_CHAR;
            serialPort.PortName = path;
        }

        public override void Open()
        {
            // Close sets closing, so a reopened port must clear it to read again.
            closing = false;
            serialPort.Open();
            // Discarding both buffers means only bytes arriving after Open are parsed.
            serialPort.DiscardInBuffer();
            serialPort.DiscardOutBuffer();
            // Open adds one handler and Close removes one, so each Open must be paired with a
            // Close to avoid handling data twice.
            serialPort.DataReceived += new SerialDataReceivedEventHandler(DataReceived);
        }

        public override bool IsOpen()
        {
            return serialPort.IsOpen;
        } 

        public override void Close()
        {
            serialPort.DataReceived -= new SerialDataReceivedEventHandler(DataReceived);
            // DataReceived reads the flag under the same lock, so no ReadExisting starts once
            // closing is set.
            lock (serialPort)
            {
                closing = true;
            }
            serialPort.Close();
        }

        public override void Send(Command command)
        {
            // CommandSent is raised only after the write returns, so a failed write logs nothing.
            Send(SerialPacket.Compose(command, true));
            OnCommandSent(command);
        }

        public void Send(string data)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] asciiBytes = encoding.GetBytes(data); 
            serialPort.Write(asciiBytes, 0, asciiBytes.Length);
        }

        private void DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            string bytesReceived = "";
            
            lock (serialPort)
            {
                if (!closing) 
                {
                    bytesReceived = serialPort.ReadExisting();
                }
            }

            if (bytesReceived.Length > 0)
            {                      
                bufCommand += bytesReceived;

                int n;
                // For a buffer holding "xx[dev,on]\r[dev", n is 10, so the line is "xx[dev,on]\r"
                // and "[dev" is kept in the buffer. i is 2 and j is 9, which equals 11 minus 2, so
                // "[dev,on]\r" is parsed.
                while ((n = bufCommand.IndexOf('\r')) != -1)
                {
                    string unparsedMsg = bufCommand.Substring(0, n + 1);
                    bufCommand = bufCommand.Substring(n + 1);
                    // Only text from the last opening bracket onward is used, which drops noise
                    // before it.
                    int i = unparsedMsg.LastIndexOf('[');
                    if (i != -1)
                    {
                        int j = unparsedMsg.IndexOf(']', i);
                        // The line is skipped unless ']' sits directly before the carriage return.
                        if (j == unparsedMsg.Length - 2)
                        {
                            Command cmd = SerialPacket.Parse(unparsedMsg.Substring(i, n - i + 1));
                            if (cmd != null)
                            {
                                // Raised from the serial event thread, so subscribers such as
                                // ReceiveQueue lock their own state.
                                OnCommandReceived(cmd);
                            }
                        }
                    }
                }
            }
        }
    }
}
