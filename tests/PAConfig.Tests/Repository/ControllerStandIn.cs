/*
 * Runs a loopback TCP server that stores each edit's data under its path and answers each get with
 * the data held under that path. A background thread accepts connections and gives each client its
 * own thread. That thread buffers the received text, cuts out complete requests at a form feed
 * followed by a newline, and writes one framed reply per request unless Silent is set. Held is
 * shared by all client threads and the test, so it is a concurrent dictionary that the test can
 * read and change directly.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace PAConfig.Tests.Repository
{
    /// <summary>
    /// Plain ZAP controller stand-in on 127.0.0.1 that holds a configuration: an edit stores its
    /// data under its path, a get answers what is stored there. While Silent it answers nothing,
    /// not even the handshake.
    /// </summary>
    internal sealed class ControllerStandIn : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port; Port reads the chosen one back after Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public ControllerStandIn()
        {
            // Raises the thread pool's minimum worker and I/O threads to 32 each, so the pool can
            // create that many threads on demand without its gradual injection.
            ThreadPool.SetMinThreads(32, 32);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
        /// <summary>
        /// Read by every client thread for each reply, hence volatile. While it is true, requests
        /// are still read and edits still stored, but nothing is written back, so the client waits
        /// until its own timeout.
        /// </summary>
        public volatile bool Silent;
        public readonly ConcurrentDictionary<string, string> Held = new ConcurrentDictionary<string, string>();

        private void Accept()
        {
            try
            {
                while (true)
                {
                    // Blocks until a client connects. Dispose stops the listener, which makes this
                    // call throw a SocketException and ends the loop.
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { } // listener stopped
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var pending = new StringBuilder();
                var buffer = new byte[8192];
                int n;
                try
                {
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        pending.Append(Encoding.UTF8.GetString(buffer, 0, n));
                        int end;
                        // One read may carry several requests or only part of one. Each complete
                        // request is handled in turn, and any remainder waits for the next read.
                        while ((end = pending.ToString().IndexOf("\f\n", StringComparison.Ordinal)) >= 0)
                        {
                            // The request passed on includes its terminator. A bare terminator on
                            // its own is the handshake.
                            var reply = Reply(pending.ToString(0, end + 2));
                            pending.Remove(0, end + 2);
                            var bytes = Encoding.UTF8.GetBytes(reply);
                            if (!Silent) stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // client gone
            }
        }

        private string Reply(string request)
        {
            // The handshake is echoed back unchanged, with no reply header.
            if (request == "\f\n") return "\f\n";
            var r = Regex.Match(request, "<ref>(.*?)</ref>").Groups[1].Value;
            var path = Regex.Match(request, "<path>(.*?)</path>").Groups[1].Value;
            if (request.Contains("<edit>"))
            {
                Held[path] = Regex.Match(request, "<data>(.*)</data>", RegexOptions.Singleline).Groups[1].Value.Trim();
                return Frame($"<reply>\n\t<ref>{r}</ref>\n\t<out>\n\t\t<edit>\n\t\t\t<path>{path}</path>\n\t\t\t<ok/>\n\t\t</edit>\n\t</out>\n</reply>");
            }
            // An unknown path leaves data null, which interpolates as an empty data element.
            Held.TryGetValue(path, out var data);
            return Frame($"<reply>\n\t<ref>{r}</ref>\n\t<out>\n\t\t<get>\n\t\t\t<path>{path}</path>\n\t\t\t<data>{data}</data>\n\t\t</get>\n\t</out>\n</reply>");
        }

        /// <summary>
        /// Every reply has a header line and a blank line, then the XML, then the form feed
        /// terminator that the client splits on.
        /// </summary>
        private static string Frame(string xml) => "encode:xml\n\n" + xml + "\n\f\n";

        public void Dispose() => _listener.Stop();
    }
}
