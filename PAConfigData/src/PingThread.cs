/*
 * Checks that a ZAP server is alive, on a background thread the constructor starts. The thread
 * connects once with a timeout, then repeatedly sleeps, sends a session_info request and checks
 * the reply text against a pattern. Consecutive failures are counted, and any success resets the
 * count. Once the count exceeds the limit, the loop ends and PingFailed is raised. A failed
 * connection raises CouldNotConnect instead. Both events are raised on the ping thread.
 */
using PAConfigData.Enums;
using System;
using System.Text;
using System.Threading;
using Gurock.SmartInspect;

namespace PAConfigData
{
    class PingThread
    {
        /// <summary>
        /// Set only from the failure count in the loop, so the loop ends only after too many
        /// consecutive failures or an abort.
        /// </summary>
        private bool StopPing;
        public Thread Thr;
        public event EventHandler PingFailed;
        public event EventHandler CouldNotConnect;


        public PingThread(string ipAddress, int port, (int ThreadTimeoutMs, int TcpResponseTimeoutMs, int StopPingOnFailCount) pingOptions)
        {
            Thr = new Thread(RunThread) { Name = "EMTPingThread", IsBackground = true };
            // Tuple order: address, port, delay between pings, response timeout, fail limit.
            Thr.Start((ipAddress, port, pingOptions.ThreadTimeoutMs, pingOptions.TcpResponseTimeoutMs, pingOptions.StopPingOnFailCount));
        }


        private void RunThread(object threadParameters)
        {
            SiAuto.Main.EnterThread("EMTPingThread");
            // This order differs from MonitoringThread's tuple; it must match the tuple built in
            // this constructor.
            var (ipAddress, port, threadTimeoutMs, tcpResponseTimeoutMs, stopPingOnFailCount) =
                (ValueTuple<string, int, int, int, int>) threadParameters;
            var failures = 0;

            try
            {
                using (var socket = new ZapTcpClient())
                {
                    var connected = false;
                    try
                    {
                        var result = socket.BeginConnect(ipAddress, port, null, null);
                        // A refused attempt also ends the wait: connected only when the socket is.
                        connected = result.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(tcpResponseTimeoutMs)) && socket.Connected;
                    }
                    catch (ArgumentException)
                    {
                        SiAuto.Main.LogError($"Invalid ipaddress or port used when Ping Thread tried to connect to {ipAddress}");
                    }


                    if (connected)
                    {
                        using (var stream = socket.GetStream())
                        {
                            // The read timeout equals the response timeout, so a silent server
                            // fails a ping within that time.
                            stream.ReadTimeout = tcpResponseTimeoutMs;
                            stream.WriteTimeout = tcpResponseTimeoutMs;

                            // The request frame is encoded once and the same bytes are reused for
                            // every ping.
                            byte[] sendData = 
                                Encoding.UTF8.GetBytes(ZapFrameBuilder.BuildZapFrame(
                                    "<request>\n" +
                                    "	<rpc>\n" +
                                    "		<session_info></session_info>\n" +
                                    "	</rpc>\n" +
                                    "</request>\n"));
                            while (!StopPing)
                            {
                                // The sleep comes before each ping, so the first ping goes out one
                                // delay after connecting.
                                Thread.Sleep(threadTimeoutMs);

                                if (SendPing(ipAddress, stream, sendData))
                                {
                                    failures = 0;
                                }
                                else
                                {
                                    failures += 1;
                                }

                                // Example: with a limit of 3, failures 1 to 3 keep pinging and a
                                // fourth consecutive failure (4 > 3) stops. A limit of 0 stops at
                                // the first failure.
                                StopPing = failures > stopPingOnFailCount;
                            }

                            // Reached only when the loop ends because of failures, so this event
                            // always means the server stopped answering correctly.
                            PingFailed?.Invoke(this, null);
                        }
                    }
                    else
                    {
                        SiAuto.Main.LogError("Ping Thread Failed to connect to " + ipAddress);
                        CouldNotConnect?.Invoke(this, null);
                    }

                    socket.Close();
                }
            }
            catch (ThreadAbortException ex)
            {
                SiAuto.Main.LogException("EMTPingThread aborted", ex);
            }
            finally
            {
                SiAuto.Main.LeaveThread("EMTPingThread");
            }
        }

        private bool SendPing(string target, System.Net.Sockets.NetworkStream stream, byte[] byteData)
        {
            try
            {
                // The reply time is measured across both the write and the read, and it is logged
                // only on success.
                DateTime sendTime = DateTime.Now;
                if (stream.CanWrite)
                {
                    stream.Write(byteData, 0, byteData.Length);
                }

                string responseString = String.Empty;
                if (stream.CanRead)
                {
                   
                    // Buffer to store the response bytes.
                    var responseData = new Byte[1000];

                    // String to store the response text.
                    var response = new StringBuilder();
                    do
                    {
                        // Read the first batch of the TcpServer response bytes.
                        var bytes = stream.Read(responseData, 0, responseData.Length);
                        // When the peer closes, Read returns 0 and nothing is appended; the empty
                        // reply then fails the pattern.
                        response.Append(System.Text.Encoding.UTF8.GetString(responseData, 0, bytes));
                    } while (stream.DataAvailable);

                    responseString = response.ToString();
                }

                // The pattern needs this exact layout: newlines, tab indentation and a lowercase
                // hex sid. A reply indented with spaces or with uppercase hex counts as a failure.
                // It may appear anywhere in the text.
                if (System.Text.RegularExpressions.Regex.IsMatch(responseString,
                    $"<session_info>\\n\\t+<ok/>\\n\\t+<sid>[0-9a-f]+</sid>\\n\\t+</session_info>"))
                {
                    SiAuto.Main.LogDebug($"Ping ({target}) Reply time: {(DateTime.Now - sendTime).TotalMilliseconds}ms, Status: Success");
                    return true;
                }
            }
            catch (System.IO.IOException ex)
            {
                var soex = ex.InnerException as System.Net.Sockets.SocketException;
                // Timeouts (socket error 10060) are logged apart from other IO errors, but both
                // count as a failed ping.
                if (soex != null && soex.ErrorCode == 10060)
                {
                    SiAuto.Main.LogException("Ping Timeout ("+target+")", soex);
                }
                else
                {
                    SiAuto.Main.LogException("IO Exception", ex);
                }
            }

            // A reply that does not match, or an IO exception, returns false; other exceptions
            // leave this method and end the thread.
            return false;
        }
    }

}
