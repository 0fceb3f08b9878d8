using System;
using System.Text;
using System.Net.Sockets;

namespace Zentevik.FlexUnit.Ports
{
    public class TcpSocketPort : Port
    {
        private Uri uri;
        private string bufCommand = "";

        private NetworkStream stream;
		private TcpClient client = null;
        /// <summary>
        /// Zero means a blocking connect with no timeout of its own.
        /// </summary>
        private int timeout = 0;
        private byte[] bufData = new byte[ 1024 ];

        private const string PORT_NEWLINE_CHAR = "\r";


        public TcpSocketPort(string name, Uri uri, int timeout) : base(name)
        {
            this.uri = uri;
            this.timeout = timeout;
        }

		public TcpSocketPort(string name, Uri uri) : this(name,uri,0)
		{
		}
        
        public override void Open()
        {
            // Close sets client to null, so a port can be reopened with a fresh TcpClient.
            if (client==null)
            {
                client = new TcpClient();
            }

            if ( 0 == timeout )
            {
                client.Connect( uri.Host, uri.Port );
            }
            else
            {
                IAsyncResult ar = client.BeginConnect( uri.Host, uri.Port, null, null );
                System.Threading.WaitHandle wh = ar.AsyncWaitHandle;
                try
                {
                    // On timeout or error the client is closed and dropped before throwing, so a
                    // later Open starts over.
                    if ( !ar.AsyncWaitHandle.WaitOne( TimeSpan.FromMilliseconds(timeout), false ) )
                    {
                        // No error, but operation didn't complete within time.
                        // Clean up and throw timeoutexception.
                        client.Close();
                        client = null;
                        throw new System.TimeoutException(String.Format("Could not open the port ({0}:{1}) within the required time.", uri.Host, uri.Port));
                    }
                    // EndConnect raises the connect error, which is then reported as a
                    // TimeoutException after the failed client is closed and dropped.
                    client.EndConnect( ar );
                }
                catch ( System.Net.Sockets.SocketException ex )
                {
                    client.Close();
                    client = null;
                    throw new System.TimeoutException(String.Format("Could not open the port ({0}:{1}) within the required time.", uri.Host, uri.Port), ex);
                }
                finally
                {
                    // The wait handle is released on every path, including the throws above.
                    wh.Close();
                }
            }

            stream = client.GetStream();

            // Start a async stream read; the stream is handed on, so a read pending on a closed
            // stream never touches the stream of a reopened port.
            stream.BeginRead( bufData, 0, bufData.Length, new AsyncCallback(DataReceived), stream );
        }

        public override bool IsOpen()
        {
			if (client == null)
			{
				return false;
			}
			
            // Connected reflects the last socket operation, so a silently dropped peer can still
            // report open.
            return client.Connected;
        }

        public override void Close()
        {
			if (stream != null)
            {
                stream.Close();
                stream = null;
            }
			
			if (client != null)
            {
                client.Close();
                client = null;
            }
        }


        public override void Send(Command command)
        {
            // Before Open and after Close, sends are dropped silently and no CommandSent event is
            // raised.
            if ( null != stream )
            {
                Send(SerialPacket.Compose(command, true));
                OnCommandSent(command);
            }
        }


        public void Send(string data)
        {
            if (null != stream)
            {
                byte[] bufData = Encoding.ASCII.GetBytes(data);
                stream.Write(bufData, 0, bufData.Length);
            }
        }


        /// <summary>
        /// Called when the stream receives data.
        /// </summary>
        /// <param name="ar">
        /// The async result from the BeginRead call.
        /// </param>
        private void DataReceived(IAsyncResult ar)
        {
            NetworkStream stream = (NetworkStream) ar.AsyncState;

            // Once the stream is closed, the callback ends here and no new read is started.
            if ( !stream.CanRead ) return;

            int bytesRead = 0;
            try
            {
                // IOException marks a dropped connection, and no bytes read a connection the peer
                // closed; afterwards IsOpen reports false, so Flex reopens the port on the next use.
                bytesRead = stream.EndRead(ar);
            }
            catch ( System.IO.IOException )
            {
            }
            catch ( ObjectDisposedException )
            {
                // Close ran after the check above; the stream is closed.
            }

            if ( 0 == bytesRead )
            {
                // The socket closed before anything was read, so close the stream, and the client
                // unless the port was closed or reopened in the meantime. The fields are cleared
                // first, so IsOpen reports false only when Open can start over.
                if ( this.stream == stream )
                {
                    TcpClient droppedClient = client;
                    this.stream = null;
                    client = null;
                    droppedClient.Close();
                }
                stream.Close();
                return;
            }

            // ASCII decoding turns bytes above 127 into "?", so checksums of such text will not
            // match.
            string sread = Encoding.ASCII.GetString( bufData, 0, bytesRead );

            if (sread.Length > 0)
            {
                bufCommand += sread;

                int n;
                while ((n = bufCommand.IndexOf('\r')) != -1)
                {
                    string unparsedMsg = bufCommand.Substring(0, n + 1);
                    bufCommand = bufCommand.Substring(n + 1);
                    // Frame extraction matches SerialPort: take the text from the last "[" to a
                    // "]" right before "\r".
                    int i = unparsedMsg.LastIndexOf('[');
                    if (i != -1)
                    {
                        int j = unparsedMsg.IndexOf(']', i);
                        if (j == unparsedMsg.Length - 2)
                        {
                            Command cmd = SerialPacket.Parse(unparsedMsg.Substring(i, n - i + 1));
                            if (cmd != null)
                            {
                                OnCommandReceived( cmd );
                            }
                        }
                    }
                }
            }

            // Start another async stream read if stream is still connected.
            if ( stream.CanRead && 0 < bytesRead)
            {
                stream.BeginRead( bufData, 0, bufData.Length, new AsyncCallback(DataReceived), stream );
            }
        }

    }
}
