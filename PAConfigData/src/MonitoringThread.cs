/*
 * Runs a background TCP session to a ZAP server for dashboard monitoring. The constructor starts
 * the thread, which connects with a timeout and exchanges a "\f\n" handshake. It then reports a
 * dashboard session and subscribes to the active calls, alerts and warnings lists. After that it
 * loops, reading notification bytes and raising ReceivedBytes with them. The three subscription
 * references are raised once through ReceivedRefs so callers can tell which list a notification
 * belongs to. Acknowledge and clear requests come in through public delegate fields and are
 * written, on the caller's thread, to the stream the worker stored in _stream. Stopping is
 * cooperative: invoking StopReceive sets a flag the worker checks between receive passes.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PAConfigData.Enums;
using Gurock.SmartInspect;
using PACommon;

namespace PAConfigData
{
    class MonitoringThread
    {
        /// <summary>
        /// Set by the StopReceive handler and read by the worker loop after each receive pass and
        /// sleep; once true, the session ends and the connection closes.
        /// </summary>
        private bool _stopReceive;
        public Thread Thr;

        /// <summary>
        /// These are public delegate fields rather than events, so outside code invokes them
        /// directly to ask the thread to stop, acknowledge or clear.
        /// </summary>
        public EventHandler StopReceive;
        public event EventHandler<byte[]> ReceivedBytes;
        public EventHandler<string> SendAcknowledge;
        public EventHandler<string> SendClear;
        public event EventHandler<(string activeCallList, string faultList, string warningList)> ReceivedRefs;

        /// <summary>
        /// Holds the worker's open stream for the acknowledge and clear handlers. It is null before
        /// a connection exists, and SendFrame then sends nothing.
        /// </summary>
        private NetworkStream _stream;

        public MonitoringThread(string ipAddress, int port, (int TcpResponseTimeoutMs, int ThreadTimeoutMs) receiveOptions)
        {
            Thr = new Thread(RunThread) { Name = "EMTMonitoringThread", IsBackground = true };
            Thr.Start((ipAddress, port, receiveOptions.TcpResponseTimeoutMs, receiveOptions.ThreadTimeoutMs));

            StopReceive += MonitoringThread_StopReceive;
            SendAcknowledge += MonitoringThread_SendAcknowledge;
            SendClear += MonitoringThread_SendClear;
        }

        private void MonitoringThread_SendClear(object sender, string faultId)
        {
            // A clear always targets one fault, so a null or empty id sends nothing. This differs
            // from acknowledge, where an empty id means all faults.
            if (string.IsNullOrEmpty(faultId)) return;

            var refNum = GetRefString();

            var reply = "";
            
            reply = ZapFrameBuilder.BuildClearMessage(refNum, faultId);

            var sendFrame = ZapFrameBuilder.BuildZapFrame(reply, ZapFrameEncoding.Xml);

            SendData(_stream, sendFrame);
        }

        private void MonitoringThread_SendAcknowledge(object sender, string faultId)
        {
            var refNum = GetRefString();

            var reply = "";

            // A null or empty id sends an acknowledge-all request instead of a request for a
            // single fault.
            if (string.IsNullOrEmpty(faultId))
            {
                reply = ZapFrameBuilder.BuildAcknowledgeAllMessage(refNum);
            }
            else
            {
                reply = ZapFrameBuilder.BuildAcknowledgeMessage(refNum, faultId);
            }

            var sendFrame = ZapFrameBuilder.BuildZapFrame(reply, ZapFrameEncoding.Xml);

            SendData(_stream, sendFrame);
        }

        private void MonitoringThread_StopReceive(object sender, EventArgs e)
        {
            _stopReceive = true;
        }

        private void RunThread(object threadParameters)
        {
            SiAuto.Main.EnterThread("EMTMonitoringThread");
            // Unpacks the tuple built in the constructor; the element order and types must match
            // exactly, or the cast throws.
            var (ipAddress, port, tcpResponseTimeoutMs, threadTimeoutMs) =
                (ValueTuple<string, int, int, int>) threadParameters;

            try
            {
                using (var socket = new ZapTcpClient())
                {
                    var connected = false;
                    try
                    {
                        var result = socket.BeginConnect(ipAddress, port, null, null);
                        // The wait is bounded by tcpResponseTimeoutMs. If it times out or the
                        // attempt is refused, connected stays false; a pending attempt ends when
                        // the client is disposed.
                        connected = result.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(tcpResponseTimeoutMs)) && socket.Connected;
                    }
                    catch (ArgumentException)
                    {
                        SiAuto.Main.LogError($"Invalid ipaddress or port used when Monitoring Thread tried to connect to {ipAddress}");
                    }

                    if (connected)
                    {
                        SiAuto.Main.LogVerbose("EMTMonitoringThread Connected to {0}:{1}", ipAddress, port);
                        using (var stream = socket.GetStream())
                        {
                            // Example: a 500 ms response timeout gives a 5000 ms read timeout. A
                            // read that times out surfaces as an IOException with socket error
                            // 10060, which RunReceiveLoop does not log, so a quiet server only
                            // ends the current pass.
                            stream.ReadTimeout = tcpResponseTimeoutMs*10;
                            stream.WriteTimeout = tcpResponseTimeoutMs;
                            _stream = stream;

                            // Handshake: a bare "\f\n" is sent and exactly "\f\n" must come back.
                            // Any other reply, including an exception message returned by Read,
                            // skips the session with no subscriptions and closes the connection.
                            SendFrame(stream, "\f\n");
                            var response = Read(stream);
                            if (response.Equals("\f\n"))
                            {
                                // Frames go out in this order: session type first, then the three
                                // subscriptions.
                                ReportSessionType(stream, ZapSessionType.Dashboard);
                                SendSubscribe(stream);

                                while (!_stopReceive)
                                {
                                    try
                                    {
                                        // Each pass reads whatever has arrived. Any exception
                                        // escaping it ends the session instead of retrying.
                                        RunReceiveLoop(stream);
                                    }
                                    catch (Exception ex)
                                    {
                                        SiAuto.Main.LogException(ex);
                                        _stopReceive = true;
                                    }

                                    // A stop request is only seen after the current blocking read
                                    // returns and this sleep finishes, so stopping can take up to
                                    // the read timeout plus this delay.
                                    Thread.Sleep(threadTimeoutMs);
                                }
                            }
                        }
                    }
                    else
                    {
                       SiAuto.Main.LogError("Monitoring Thread Failed to connect to " + ipAddress);
                    }

                    // Closes the client explicitly before the using block disposes it.
                    socket.Close();
                }
            }
            catch (ThreadAbortException ex)
            {
                // The handlers are detached only on the abort path; a normal exit leaves them
                // attached.
                StopReceive -= MonitoringThread_StopReceive;
                SendAcknowledge -= MonitoringThread_SendAcknowledge;
                SendClear -= MonitoringThread_SendClear;
                SiAuto.Main.LogException("EMTMonitoringThread aborted", ex);
            }
            finally
            {
                SiAuto.Main.LeaveThread("EMTMonitoringThread");
            }
        }

        private void RunReceiveLoop(NetworkStream stream)
        {
            try
            {
                var responseData = new List<byte>();
                do
                {
                    // Reads repeat while DataAvailable is true, so one burst becomes a single
                    // notification. Bytes that arrive after the check go to the next pass, so
                    // handlers may receive one message in pieces.
                    var data = new byte[10000];
                    // A null stream counts as zero bytes read, and the loop condition then ends
                    // the pass.
                    var bytes = stream?.Read(data, 0, data.Length) ?? 0;
                    if (bytes > 0)
                        responseData.AddRange(new ArraySegment<byte>(data, 0, bytes));
                } while (stream != null && stream.DataAvailable);

                if (responseData.Count > 0)
                {
                    SiAuto.Main.LogString("ZAP Notify", Encoding.UTF8.GetString(responseData.ToArray(), 0, responseData.Count));
                    
                    RaiseZapNotify(responseData.ToArray());
                }
            }
            catch (ObjectDisposedException ex)
            {
                SiAuto.Main.LogException(ex);
            }
            catch (System.IO.IOException ex)
            {
                // Socket error 10060 is the Winsock timeout code; read timeouts are expected while
                // the server is idle, so they are not logged. Other IO errors are logged. In both
                // cases the method returns normally, so the outer loop keeps going.
                if (!(ex.InnerException is SocketException soex) || soex.ErrorCode != 10060)
                {
                    SiAuto.Main.LogException(ex);
                }
            }
        }

        private void RaiseZapNotify(byte[] v)
        {
            ReceivedBytes?.Invoke(this, v);
        }

        private void ReportSessionType(NetworkStream stream, ZapSessionType sessionType)
        {
            var request = "";
            // Any session type not listed returns early without sending a frame.
            switch (sessionType)
            {
                default:
                    return;
                case ZapSessionType.Configuration:
                    request = ZapFrameBuilder.BuildConfigSessionInfoMessage();
                    break;
                case ZapSessionType.Dashboard:
                    request = ZapFrameBuilder.BuildDashboardSessionInfoMessage();
                    break;
                case ZapSessionType.Operations:
                    request = ZapFrameBuilder.BuildOperationsSessionInfoMessage();
                    break;
            }

            var sendFrame = ZapFrameBuilder.BuildZapFrame(request, ZapFrameEncoding.Xml);
            SendFrame(stream, sendFrame);
        }
        
        private void SendSubscribe(NetworkStream stream)
        {
            var activeCallListRef = SubscribeActiveCallList(stream);
            var faultListRef      = SubscribeFaultList(stream);
            var warningsListRef   = SubscribeWarningsList(stream);

            // Raised once all three subscribe frames have been written; no reply is awaited here,
            // so the server's answers arrive later through the receive loop.
            ReceivedRefs?.Invoke(this,(activeCallListRef,faultListRef,warningsListRef));
        }


        private string SubscribeActiveCallList(NetworkStream stream)
        {
            string reference = GetRefString();
            // Each subscription gets its own random reference, which the server's notifications
            // can be matched against.
            var subscribeMessage = ZapFrameBuilder.BuildSubscribeMessage(reference, "/domain/state/active_calls");

            var sendFrame = ZapFrameBuilder.BuildZapFrame(subscribeMessage, ZapFrameEncoding.Xml);

            SendData(stream, sendFrame);
            return reference;
        }

        private string SubscribeFaultList(NetworkStream stream)
        {
            string reference = GetRefString();
            var subscribeMessage = ZapFrameBuilder.BuildSubscribeMessage(reference, "/domain/state/alerts");

            var sendFrame = ZapFrameBuilder.BuildZapFrame(subscribeMessage, ZapFrameEncoding.Xml);

            SendData(stream, sendFrame);
            return reference;
        }

        private string SubscribeWarningsList(NetworkStream stream)
        {
            string reference = GetRefString();
            var subscribeMessage = ZapFrameBuilder.BuildSubscribeMessage(reference, "/domain/state/warnings");

            var sendFrame = ZapFrameBuilder.BuildZapFrame(subscribeMessage, ZapFrameEncoding.Xml);

            SendData(stream, sendFrame);
            return reference;
        }

        /// <summary>
        /// Returns an empty string, or the message of an exception that escapes SendFrame.
        /// </summary>
        public string SendData(NetworkStream stream, string data)
        {
            SiAuto.Main.EnterMethod(Level.Debug, this, nameof(SendData));
            var resultString = String.Empty;
            
            try
            {
                SendFrame(stream, data);
            }
            catch(Exception ex)
            {
                resultString = ex.Message;
                SiAuto.Main.LogException(ex);
            }
            finally
            {
                SiAuto.Main.LeaveMethod(Level.Debug, this, nameof(SendData));
            }

            return resultString;
        }

        private void SendFrame(NetworkStream stream, string dataFrame)
        {
            SiAuto.Main.EnterMethod(Level.Debug, this, nameof(SendFrame));
            // A null stream means nothing is sent and nothing is logged apart from the method
            // entry.
            if (stream == null) return;
            try
            {
                // When the stream is not writable, the frame is dropped without any log entry.
                if (stream.CanWrite)
                {
                    var sendData = Encoding.UTF8.GetBytes(dataFrame);
                    SiAuto.Main.LogString(Level.Debug, "dataFrame",dataFrame);
                    stream.Write(sendData, 0, sendData.Length);
                }
            }
            catch (SocketException ex)
            {
                SiAuto.Main.LogException("SocketException",ex);
            }
            catch (Exception ex)
            {
                SiAuto.Main.LogException(ex);
            }
            finally
            {
                SiAuto.Main.LeaveMethod(Level.Debug, this,nameof(SendFrame));
            }
        }


        /// <summary>
        /// Keeps reading until the text ends with "\f\n" and no more data is waiting, or the peer
        /// closes. On an exception, the exception message is returned in place of the response.
        /// </summary>
        private string Read(NetworkStream stream)
        {
            SiAuto.Main.EnterMethod(Level.Debug, this, nameof(Read));

            var responseString = String.Empty;
            try
            {
                if (stream.CanRead)
                {
                    // Buffer to store the response bytes.
                    var data = new Byte[1024];

                    // String to store the response text.
                    var sb = new StringBuilder();
                    do
                    {
                        // Read the first batch of the TcpServer response bytes.
                        var bytes = stream.Read(data, 0, data.Length);
                        // Zero bytes: the peer closed the connection, and nothing more will come.
                        if (bytes == 0) break;
                        sb.Append(System.Text.Encoding.UTF8.GetString(data, 0, bytes));
                    } while (stream.DataAvailable || !sb.ToString().EndsWith("\f\n"));

                    responseString = sb.ToString();

                    SiAuto.Main.LogString(Level.Debug, "Response", responseString);
                }
            }
            catch (System.IO.IOException ex)
            {
                SiAuto.Main.LogException(ex);
                // The exception message stands in for the response, so the handshake comparison
                // fails and no session is set up.
                responseString = ex.Message;
            }
            catch (Exception ex)
            {
                SiAuto.Main.LogException(ex);
                responseString = ex.Message;
            }
            finally
            {
                SiAuto.Main.LeaveMethod(Level.Debug, this, nameof(Read));
            }

            return responseString;
        }
        /// <summary>
        /// GetRandomFileName gives an 8.3-style random name; removing the dot leaves an
        /// 11-character lowercase alphanumeric reference.
        /// </summary>
        private static string GetRefString()
        {
            var reference = System.IO.Path.GetRandomFileName();
            reference = reference.Replace(".", "");
            return reference;
        }
    }
}
