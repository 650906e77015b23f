/*
 * Sends ASCII text commands to a device over TCP and reads its replies, with host, port,
 * post-command delay and termination character held in settable properties. WriteString opens the
 * shared _Client through ConnectClient when needed, appends the termination character, writes,
 * then sleeps CommandTimeout ms. ReadString reads from that same client, so a write must come
 * first. It waits up to 3000 ms for data, decodes it as UTF-8, disconnects and trims the
 * terminator. CheckPing and CheckSocket test reachability with their own Ping and Socket and leave
 * _Client untouched.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Net.NetworkInformation;

namespace Elvadex.Hardware
{
    public class TPCIPConnection
    {
        /// <summary>
        /// The one connection shared by the write, read, connect and disconnect methods; it is null
        /// whenever no connection is held.
        /// </summary>
        private TcpClient _Client;

        private string _IpAddress;
        /// <summary>
        /// Kept as text and parsed with Convert.ToInt32 at each use, so a non-numeric value throws
        /// in CheckSocket and is traced inside ConnectClient.
        /// </summary>
        private string _Port;
        /// <summary>
        /// Not an I/O timeout: it is the Thread.Sleep delay in milliseconds after each write and
        /// each read.
        /// </summary>
        private int _Timeout;
        /// <summary>
        /// Null means nothing is appended or trimmed; with '\n', the command "*IDN?" is sent as
        /// "*IDN?\n".
        /// </summary>
        private char? _EOS_byte;

        public string IpAddress
        {
            get { return _IpAddress; }
            set { _IpAddress = value; }
        }

        public string PortNumber
        {
            get { return _Port; }
            set { _Port = value; }
        }

        public int CommandTimeout
        {
            get { return _Timeout; }
            set { _Timeout = value; }
        }

        public char? TerminationChar
        {
            get { return _EOS_byte; }
            set { _EOS_byte = value; }
        }


        /// <summary>
        /// Defaults are port 200, a 100 ms delay after each command, and NUL as the termination
        /// character.
        /// </summary>
        public TPCIPConnection()
        {
            //DEFAULTS
            _IpAddress = "172.16.0.21";
            _Port = "200";
            _Timeout = 100;
            _EOS_byte = '\0';
        }

        public bool CheckPing(int timeout = 3000)
        {
            System.Net.NetworkInformation.Ping oPinger = new System.Net.NetworkInformation.Ping();
            PingReply oPingRet = oPinger.Send(IpAddress, timeout);

            // Only an IPStatus.Success reply counts as reachable; any other status gives false.
            if (oPingRet != null && oPingRet.Status == IPStatus.Success)
            {
                return true;
            }

            return false;
        }

        public bool CheckSocket(int timeout = 3000)
        {
            Socket mSocket;

            // IPAddress.Parse needs a literal address here, while ConnectClient passes the string
            // to TcpClient.BeginConnect, which also accepts host names.
            IPAddress mIpAddress = IPAddress.Parse(IpAddress);
            int port = Convert.ToInt32(PortNumber);

            // Only ports 1 to 49150 are accepted; for example "80" passes, while "0" or "49151"
            // throws ArgumentException before any socket is created.
            if (port < 49151 && port > 0)
            {
                // The socket is IPv4 only (InterNetwork).
                mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            }
            else
            {
                throw new ArgumentException("Invalid Port number", "port");
            }

            IPEndPoint endPoint = new IPEndPoint(mIpAddress, port);

            try
            {
                //Try Connecting
                IAsyncResult connectionResult = mSocket.BeginConnect(endPoint, null, null);

                // The wait's return value is not checked; mSocket.Connected alone decides the
                // result, and the finally block closes the socket on every path.
                connectionResult.AsyncWaitHandle.WaitOne(timeout, true);

                //Check if Connected
                if (mSocket.Connected)
                {
                    // EndConnect completes the connect that has succeeded.
                    mSocket.EndConnect(connectionResult);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                mSocket.Close();
            }
        }

        public void WriteString(String cmd)
        {
            byte[] arrBytesWrite;

            //Get connection to Client
            ConnectClient();

            string data;

            if (TerminationChar != null)
            {
                data = cmd + TerminationChar.ToString();
            }
            else
            {
                data = cmd;
            }

            //Send Bytes
            arrBytesWrite = Encoding.ASCII.GetBytes(data);

            System.Net.Sockets.NetworkStream stream;

            try
            {
                // If ConnectClient failed, _Client is null, the call throws, and the command is
                // dropped after tracing.
                stream = _Client.GetStream();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString() + " " + ex.ToString());
                DisconnectClient();
                return;
            }
            

            try
            {
                stream.Write(arrBytesWrite, 0, arrBytesWrite.Length);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString() + " " + ex.ToString());
                DisconnectClient();
            }


            //Flush
            stream.Flush();

            //Delay Gathering Command
            Thread.Sleep(CommandTimeout);
        }

        public string ReadString()
        {
            // Callers can only tell a failure by comparing the result against this exact text.
            string strResp = "error reading";

            System.Net.Sockets.NetworkStream stream;
            int bytesAvailable;
            int bytesReceived;
            byte[] arrBytesRecieved;
            char[] arrCharsRecieved;

            try
            {
                stream = _Client.GetStream();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString() + " " + ex.ToString());
                return strResp;
            }

            //Timeout (Wait Time)
            stream.ReadTimeout = 3000;

            //Read bytes into buffer            
            bytesReceived = 0;
            bytesAvailable = _Client.Available;
            arrBytesRecieved = new byte[1024];

            Decoder utf8Decoder = Encoding.UTF8.GetDecoder();
            try
            {
                //Wait for Bytes to be Received
                Stopwatch waitTimer = Stopwatch.StartNew();
                // Polls Available every 1 ms until a byte arrives or the limit passes; a timeout
                // is traced like any other read error.
                while (bytesAvailable <= 0)
                {
                    if (waitTimer.ElapsedMilliseconds > stream.ReadTimeout)
                    {
                        throw new TimeoutException("Read Timeout");
                    }
                    Thread.Sleep(1);
                    bytesAvailable = _Client.Available;
                }

                // Only the byte count seen as available when polling stopped is requested from the
                // stream.
                while (bytesReceived < bytesAvailable)
                {
                    bytesReceived = stream.Read(arrBytesRecieved, 0, bytesAvailable);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString() + " " + ex.ToString());
                DisconnectClient();
                return "error reading";
            }

            arrCharsRecieved = new char[bytesReceived];

            utf8Decoder.GetChars(arrBytesRecieved, 0, bytesReceived, arrCharsRecieved, 0);
            strResp = new string(arrCharsRecieved);

            //Disconnect
            DisconnectClient();

            if (TerminationChar.HasValue)
            {
                // TrimEnd removes every trailing copy, so with '\n' the reply "1.23\n\n" becomes
                // "1.23".
                strResp = strResp.TrimEnd(TerminationChar.Value);
            }

            Thread.Sleep(CommandTimeout);

            return strResp;
        }


        //Conenct / Disconnect
        
        public void ConnectClient()
        {
            //check if connected
            if ((_Client != null) && (_Client.Connected))
            {
                return;
            }

            if (_Client == null)
            {
                _Client = new TcpClient();
                // Settings are applied only to a new client; a client from a failed connect is
                // dropped.
                _Client.ReceiveBufferSize = 1024;
                _Client.NoDelay = true;
            }

            try
            {
                //Connect Client
                IAsyncResult result = _Client.BeginConnect(IpAddress, Convert.ToInt32(PortNumber), null, null);
                // Fixed 3000 ms limit, independent of CommandTimeout; a timeout or error is traced
                // and the client dropped, so callers go on without a connection.
                if (!result.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(3000)))
                {
                    throw new Exception("Connection Timeout");
                }

                _Client.EndConnect(result);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(DateTime.Now.ToString() + " " + ex.ToString());
                _Client.Close();
                _Client = null;
            }
        }

        public void DisconnectClient()
        {
            // A client that exists but is not connected is kept, and ConnectClient then calls
            // BeginConnect again on that same object.
            if ((_Client != null) && (_Client.Connected))
            {
                _Client.Close();
                _Client = null;
            }
        }
    }
}
