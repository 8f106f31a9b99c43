using System.Net.Sockets;

namespace PAConfigData
{
    /// <summary>
    /// TcpClient that knows when it can no longer be used: after Close or Dispose, or once its
    /// socket is gone. A dead client is replaced, never reconnected.
    /// </summary>
    public class ZapTcpClient : TcpClient
    {
        private bool _closed;

        public bool IsDead => _closed || Client == null;

        protected override void Dispose(bool disposing)
        {
            _closed = true;
            base.Dispose(disposing);
        }
    }
}
