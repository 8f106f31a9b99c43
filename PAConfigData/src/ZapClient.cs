using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Gurock.SmartInspect;

using static Gurock.SmartInspect.SiAuto;

namespace PAConfigData
{
    /// <summary>
    /// Client for the framed text protocol: one TCP client and one stream per connection, with
    /// every frame ending in the frame terminator "\f\n".
    /// </summary>
    public class ZapClient : IDisposable
    {
        public ZapClient(string ipAddress, int port)
        {
            // IPAddress.Parse throws FormatException on a malformed address, so a bad address
            // fails here and not later at connect time.
            IpAddress = IPAddress.Parse(ipAddress);
            Port = port;
        }

        public IPAddress IpAddress { get; private set; }
        public int Port { get; private set; }

        /// <summary>
        /// Reports if the TcpClient is connected
        /// </summary>
        /// <returns>Boolean value indicating if connected</returns>
        public bool IsConnected()
        { return (Client != null) && (!Client.IsDead) && Client.Connected; }

        /// <summary> Actual connection to the server </summary>
        public ZapTcpClient Client { get; private set; }

        /// <summary>
        /// Simple connect to the client.  Create a new tcpClient if one doesn't exist or it's dead.  Disconnects if
        /// already connected.
        /// </summary>
        /// <param name="timeout">Connection timeout in milliseconds</param>
        /// <returns>True if the connection was established</returns>
        public bool SimpleConnect(int timeout = 100)
        {
            // The default of 100 ms here overrides the 1000 ms default of SimpleConnectClient,
            // because this value is always passed on.
            SiAuto.Main.EnterMethod(this);
            try
            {
                // A fresh ZapTcpClient is needed whenever the old one is missing, dead or still
                // connected, since a socket cannot be connected twice.
                if (Client == null)
                { Client = new ZapTcpClient(); }

                if (Client.IsDead)
                { Client = new ZapTcpClient(); }

                if (Client.Connected)
                {
                    // The old stream and client are closed before they are replaced, so the
                    // previous socket does not stay open.
                    Disconnect();
                    Client = new ZapTcpClient();
                }

                SiAuto.Main.LogDebug("Connect to {0}", IpAddress);

                // Exceptions from client creation end up in the catch below, so callers get false
                // and never an exception.
                return SimpleConnectClient(timeout);
            }
            catch (Exception e)
            {
                Main.LogException(e);
                return false;
            }
            finally
            {
                Main.LeaveMethod(this);
            }
        }

        /// <summary>
        /// Method that closes the stream connection
        /// </summary>
        public void Disconnect()
        {
            // Closing the stream first also ends any Read that is blocked on it. Closing a null or
            // dead client is skipped.
            _stream?.Close();
            if (!(Client?.IsDead ?? true))
            {
                Client?.Close();
            }
        }

        /// <summary>
        /// Base method to send XML data to the server 
        /// </summary>
        /// <param name="data">Data frame object to be sent over stream</param>
        /// <returns>Error message, empty string if no error</returns>
        public string SendData(string data)
        {
            // Errors come back as the exception message, so an empty string is the only sign of
            // success. A frame dropped silently because the client was not connected also returns
            // empty.
            SiAuto.Main.EnterMethod(this);
            string result = string.Empty;
            try
            {
                SendFrame(data);
            }
            catch (Exception e)
            {
                result = e.Message;
                SiAuto.Main.LogException(e);
            }
            finally
            {
                SiAuto.Main.LeaveMethod(this);
            }  

            return result;
        }

        /// <summary>
        /// Base method to send XML data to the server 
        /// </summary>
        /// <param name="data">XML string to be sent over stream</param>
        /// <returns>Reply message by the server, empty string if no message</returns>
        public string SendDataWithReply(string data)
        {
            SiAuto.Main.EnterMethod(this);
            string result = string.Empty;
            try
            {
                return SendFrameWithReply(data);
            }
            catch (Exception e)
            {
                result = e.Message;
                SiAuto.Main.LogException(e);
            }
            finally
            {
                SiAuto.Main.LeaveMethod(this);
            }

            return result;
        }

        /// <summary>
        /// Connects to the server and checks the connection with an empty frame
        /// </summary>
        /// <returns>bool value indicating connection was successful or failed</returns>
        bool SimpleConnectClient(int timeout = 1000)
        {
            // The handshake sends a bare frame terminator and expects exactly the same terminator
            // back. Any other reply, such as extra data or an error text from Read, counts as a
            // failed connection.
            if (Client.IsDead)
            { Client = new ZapTcpClient(); }

            try
            {
                var result = Client.BeginConnect(IpAddress, Port, null, null);
                // The timeout only bounds the wait. On timeout the pending socket is closed and
                // replaced, and on completion EndConnect checks the result.
                var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(timeout));

                if (success)
                {
                    Client.EndConnect(result);
                    Main.LogVerbose("Connected to {0}:{1}", IpAddress, Port);
                    _stream = Client.GetStream();
                    // The connect timeout is reused for each read and write. With the 100 ms
                    // default a slow server reply surfaces in Read as an IOException message.
                    _stream.ReadTimeout = timeout;
                    _stream.WriteTimeout = timeout;

                    SendFrame("\f\n");
                    string response = Read();
                    if (response.Equals("\f\n")) { return true; }
                }
                else
                {
                    Client.Close();
                    Client = new ZapTcpClient();
                    throw new Exception(string.Format("Failed to connect to {0}", IpAddress));
                }
            }
            catch (Exception e)
            {
                Main.LogException(e);
            }
            return false; 
        }

        /// <summary>
        /// Sends a frame to the zap server using the provided network stream.
        /// </summary>
        /// <param name="stream">The network stream to use for sending the frame.</param>
        /// <param name="dataFrame">The data frame to be sent.</param>
        void SendFrame(NetworkStream stream, string dataFrame)
        {
            SiAuto.Main.EnterMethod(this);
            // Socket and other errors are logged and passed on to the caller.
            if (stream == null) { return; }
            try
            {
                if (stream.CanWrite)
                {
                    Byte[] sendBytes = Encoding.UTF8.GetBytes(dataFrame);
                    
                    Main.LogString("dataFrame", dataFrame);
                    
                    stream.Write(sendBytes, 0, sendBytes.Length);
                }
            }
            catch (SocketException e)
            {
                Main.LogException("SocketException", e);
                throw;
            }
            catch (Exception e)
            {
                Main.LogException(e);
                throw;
            }
            finally
            {
                SiAuto.Main.LeaveMethod(this);
            }           
        }

        /// <summary>
        /// Sends a frame over the _stream connection
        /// </summary>
        /// <param name="dataFrame">The data frame to be sent.</param>
        void SendFrame(string dataFrame)
        {
            Main.LogBool("_client.Connected", Client.Connected);
            // Frames sent while not connected are dropped without an error.
            if (!Client.Connected) { return; }
            SendFrame ( _stream, dataFrame);
        }

        /// <summary>
        /// Sends a frame over the _stream connection and reads the reply
        /// </summary>
        /// <param name="dataFrame">The data frame to be sent.</param>
        /// <returns>Reply by the server, empty string if nothing was sent</returns>
        string SendFrameWithReply(string dataFrame)
        {
            SiAuto.Main.EnterMethod(this);
            try 
            {  
                Main.LogBool("_client.Connected", Client.Connected);
                if (!Client.Connected) { return string.Empty; }
                if (_stream.CanWrite)
                {
                    Byte[] sendBytes = Encoding.UTF8.GetBytes(dataFrame);

                    Main.LogString("dataFrame", dataFrame);

                    _stream.Write(sendBytes, 0, sendBytes.Length);
                    // The reply is read on the same stream right after writing, so only one
                    // request may be in flight at a time.
                    return Read();
                }
            }
            catch (SocketException e)
            {
                Main.LogException("SocketException", e);
            }
            catch (Exception e)
            {
                Main.LogException(e);
            }
            finally
            {
                SiAuto.Main.LeaveMethod(this);
            }            
            return string.Empty;
        }
        
        /// <summary>
        /// Reads responses from the TCP stream. 
        /// A reply always ends with the frame end.
        /// </summary>
        /// <returns>XML response string</returns>
        string Read(NetworkStream stream)
        {
            SiAuto.Main.EnterMethod(this);
            string result = string.Empty;
            try
            {
                if (stream.CanRead)
                {
                    // Reads in 2048-byte chunks. A multi-byte UTF-8 character split across two
                    // chunks is decoded separately on each side of the split.
                    Byte[] data = new Byte[2048];
                    StringBuilder sb = new StringBuilder();

                    while (true)
                    {
                        Int32 bytes = stream.Read(data, 0, data.Length);
                        // A zero-byte read means the peer closed the connection, and whatever was
                        // gathered so far is returned.
                        if (bytes == 0) { break; }
                        sb.Append(Encoding.UTF8.GetString(data, 0, bytes));
                        // The loop stops only when no more bytes are waiting and the text ends
                        // with "\f\n". A terminator followed by more data keeps the loop reading.
                        if (!stream.DataAvailable)
                        {
                            if (sb.ToString().EndsWith("\f\n")) { break; }
                        }
                    }
                    result = sb.ToString();
                    Main.LogString("Response", result);
                }
            }
            catch (System.IO.IOException e)
            {
                Main.LogException(e);
                // Failures, including read timeouts, come back as the exception message, so
                // callers cannot tell an error from a reply by type.
                result = e.Message;
            }
            catch (Exception e)
            {
                Main.LogException(e);
                result = e.Message;
            }
            finally
            {
                SiAuto.Main.LeaveMethod(this);
            }
            return result;
        }


        string Read()
        {
            return Read(_stream);
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        NetworkStream _stream;

        bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Disconnect();
                }

                try
                {
                    // Close can run twice here, once through Disconnect and once directly, when
                    // disposing is true. Any exception is rethrown after logging, which leaves
                    // disposedValue false.
                    Client?.Close();
                }
                catch(Exception e)
                {
                    SiAuto.Main.LogException(e);
                    throw;
                }
                
                Client = null;

                disposedValue = true;
            }
        }
#endregion
    }
}
