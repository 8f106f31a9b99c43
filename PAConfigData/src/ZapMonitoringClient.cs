/*
 * Wraps a monitoring connection to one IP endpoint using two helper objects: one receives bytes
 * and reference triples, and the other pings. ConnectMonitoring creates the receive helper first,
 * pauses for 10 ms, then creates the ping helper. It reports success only from whether the ping
 * helper's thread is alive. Received bytes are re-raised as ZapNotify events, and only the first
 * reference triple is forwarded. A ping failure or connect failure triggers DisconnectMonitoring,
 * which aborts both threads, while Dispose disconnects without raising NotifyDisconnected.
 */
using System;
using PACommon;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gurock.SmartInspect;
using System.IO;

namespace PAConfigData
{
    public class ZapMonitoringClient : IDisposable
    {
        internal int ReceiveThreadInterval { get; set; }
        internal int PingThreadInterval { get; set; }
        internal int PingThreadTimeout { get; set; }
        internal int PingThreadRetries { get; set; }

        private MonitoringThread _receiveThread = null;
        private PingThread _pingThread = null;

        public event EventHandler<ZapNotify> NotifyReceived;
        public event EventHandler NotifyDisconnected;
        public event EventHandler<(string, string, string)> NotifyRefs;

        /// <summary>
        /// IPAddress.Parse throws on a malformed address string. The pingOptions tuple is read in
        /// the order interval, timeout, retries.
        /// </summary>
        public ZapMonitoringClient(string ipAddress, int port, (int, int, int) pingOptions, int readInterval)
        {
            IpAddress = IPAddress.Parse(ipAddress);
            Port = port;
            ReceiveThreadInterval = readInterval;
            PingThreadInterval = pingOptions.Item1;
            PingThreadTimeout = pingOptions.Item2;
            PingThreadRetries = pingOptions.Item3;

        }

        public IPAddress IpAddress { get; private set; }
        public int Port { get; private set; }
        /// <summary>
        /// Reports false when no ping helper exists, which is the case before connecting and after
        /// DisconnectMonitoring clears the field.
        /// </summary>
        public bool IsMonitoringConnected => _pingThread?.Thr.IsAlive ?? false;

        /// <summary>
        /// Any exception is logged and turned into a false result instead of propagating to the
        /// caller.
        /// </summary>
        public bool ConnectMonitoring(ZapSessionType sessionType = ZapSessionType.STANDARD_SESSION)
        {
            SiAuto.Main.EnterMethod(Level.Debug, this, nameof(ConnectMonitoring));
            try
            {
                return ConnectMonitoringClient(sessionType);
            }
            catch (Exception ex)
            {
                SiAuto.Main.LogException(ex);
            }
            finally
            {
                SiAuto.Main.LeaveMethod(Level.Debug, this, nameof(ConnectMonitoring));
            }
            return false;
        }

        /// <summary>
        /// NotifyDisconnected is raised before the helpers are torn down. StopReceive is invoked
        /// before the receive thread is aborted. Both fields are nulled afterwards so that a later
        /// connect builds fresh helpers, since StartReceiveThread skips creation while its field is
        /// non-null.
        /// </summary>
        public void DisconnectMonitoring(bool raiseDisconnected = true)
        {
            if (raiseDisconnected)
            {
                RaiseDisconnected();
            }
            _receiveThread?.StopReceive?.Invoke(this, null);
            _receiveThread?.Thr.Abort();
            _receiveThread = null;

            _pingThread?.Thr.Abort();
            _pingThread = null;
        }

        /// <summary>
        /// Does nothing when no receive helper exists. Without an argument, an empty faultId is
        /// sent.
        /// </summary>
        public void SendAcknowledge(string faultId = "")
            => _receiveThread?.SendAcknowledge?.Invoke(this, faultId);

        public void SendClear(string faultId)
            => _receiveThread?.SendClear?.Invoke(this, faultId);

        private static string GetRefString()
        {   var reference = Path.GetRandomFileName();
            reference = reference.Replace(".", "");
            return reference; 
        }

        /// <summary>
        /// connectTimeout is handed to the receive helper as the first tuple item, paired with
        /// ReceiveThreadInterval.
        /// </summary>
        private bool ConnectMonitoringClient(ZapSessionType sessionType, int connectTimeout = 1000)
        {
            try
            {
                StartReceiveThread(connectTimeout);
                Thread.Sleep(10);
                StartPingThread();
                // The result reflects only the ping thread's state at this instant and does not
                // check the receive helper.
                return IsMonitoringConnected;
            }
            catch (Exception ex)
            {
                SiAuto.Main.LogException(ex);
            }
            return false;
        }

        private void StartPingThread()
        {
            // A live ping helper is kept, but one whose thread has ended is replaced.
            if(_pingThread?.Thr.IsAlive ?? false)
            {
                return;
            }
            _pingThread = new PingThread(IpAddress.ToString(), Port, (PingThreadInterval, PingThreadTimeout, PingThreadRetries));
            _pingThread.CouldNotConnect += HandleCouldNotConnect;
            _pingThread.PingFailed += HandlePingFailed;
        }

        /// <summary>
        /// Both handlers are detached before disconnecting. DisconnectMonitoring nulls _pingThread,
        /// so this step could not be done afterwards.
        /// </summary>
        private void HandleCouldNotConnect(object sender, EventArgs e)
        {
            _pingThread.PingFailed -= HandlePingFailed;
            _pingThread.CouldNotConnect -= HandleCouldNotConnect;
            DisconnectMonitoring();
        }

        /// <summary>
        /// Only PingFailed is detached here, so CouldNotConnect stays attached to the discarded
        /// helper.
        /// </summary>
        private void HandlePingFailed(object sender, EventArgs e)
        {
            _pingThread.PingFailed -= HandlePingFailed;
            DisconnectMonitoring();
        }

        private void StartReceiveThread(int timeout)
        {
            // Unlike the ping guard, this checks only for null and not for thread liveness.
            if(_receiveThread != null)
            {
                return;
            }
            _receiveThread = new MonitoringThread(IpAddress.ToString(), Port, (timeout, ReceiveThreadInterval));
            _receiveThread.ReceivedBytes += HandleReceiveBytes;
            _receiveThread.ReceivedRefs += HandleReceivedRefs;
        }

        /// <summary>
        /// The handler removes itself after forwarding, so only the first triple per receive helper
        /// reaches NotifyRefs.
        /// </summary>
        private void HandleReceivedRefs(object sender, (string, string, string) e)
        {
            NotifyRefs?.Invoke(this, (e.Item1, e.Item2, e.Item3));
            _receiveThread.ReceivedRefs -= HandleReceivedRefs;
        }

        private void HandleReceiveBytes(object sender, byte[] e)
        {
            RaiseZapNotify(e);
        }

        private void RaiseZapNotify(byte[] message)
        {
            NotifyReceived?.Invoke(this, new ZapNotify(message));
        }

        private void RaiseDisconnected()
        {
            NotifyDisconnected?.Invoke(this, null);
        }

        #region Dispose and Finalize pattern
        #region IDisposable Support
        private bool disposedValue = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposedValue makes repeated calls no-ops. When disposing is false, no disconnect
        /// happens, and subscribers are never sent NotifyDisconnected during disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    DisconnectMonitoring(false);
                }

                disposedValue = true;
            }
        }
        #endregion

        #endregion

    }
}
