/*
 * A loopback TCP server for the ZAP client tests. Accept runs on a background thread and starts
 * one thread per connection. Serve splits the received UTF-8 text into frames ending in form feed
 * and newline, records each in Requests, and writes back the reply that Reply builds. The list of
 * open streams, locked on itself, lets Notify push a frame to every client and Dispose close them
 * all. Silent stops replies while requests are still recorded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace PAConfig.Tests.Data
{
    /// <summary>
    /// Plain ZAP device stand-in on 127.0.0.1 for the tests: answers the handshake, pings, get,
    /// edit, subscribe and alert requests with replies built from what it was sent. An edit of a
    /// path containing "invalid" is refused. While Silent it reads but answers nothing.
    /// </summary>
    internal sealed class ZapStandIn : IDisposable
    {
        /// <summary>The tests that talk to a stand-in run one after another.</summary>
        public const string Collection = "ZAP stand-in";

        /// <summary>
        /// The xUnit collection definition bound to the Collection name. Test classes marked with
        /// that name run sequentially.
        /// </summary>
        [CollectionDefinition(Collection)]
        public class StandInCollection { }

        /// <summary>
        /// Port 0 lets the system pick a free port, which Port reads back after Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<NetworkStream> _streams = new List<NetworkStream>();

        public ZapStandIn()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            // Under Mono the first asynchronous connect of a process can take more than a second,
            // longer than the clients' connect timeouts: make it here.
            using (var warmUp = new TcpClient())
                warmUp.BeginConnect("127.0.0.1", Port, null, null).AsyncWaitHandle.WaitOne(10000);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
        /// <summary>
        /// Marked volatile because the test thread sets it while Serve threads read it.
        /// </summary>
        public volatile bool Silent;
        public readonly BlockingCollection<string> Requests = new BlockingCollection<string>();

        /// <summary>Sends a notification frame to every connected client.</summary>
        public void Notify(string xml)
        {
            lock (_streams)
                foreach (var s in _streams) Write(s, Frame(xml));
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    // AcceptTcpClient throws once Dispose stops the listener, and the catches
                    // below end the loop quietly.
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { } // listener stopped
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            // The stream is registered before the first read, so Notify reaches the client as soon
            // as it is connected.
            lock (_streams) _streams.Add(stream);
            var pending = new StringBuilder();
            var buffer = new byte[8192];
            try
            {
                int n;
                // A read of 0 bytes means the client closed the connection. Any exception ends the
                // loop too, and both paths unregister the stream.
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Text builds up across reads until a terminator appears, since one read may
                    // hold several frames or part of one. For example, "a\f\nb" yields the request
                    // "a\f\n" and keeps "b" for the next read.
                    pending.Append(Encoding.UTF8.GetString(buffer, 0, n));
                    int end;
                    while ((end = pending.ToString().IndexOf("\f\n", StringComparison.Ordinal)) >= 0)
                    {
                        var request = pending.ToString(0, end + 2);
                        pending.Remove(0, end + 2);
                        Requests.Add(request);
                        var reply = Reply(request);
                        // Each request is logged even while Silent, so tests still see what the
                        // client sent.
                        if (reply != null && !Silent) Write(stream, reply);
                    }
                }
            }
            catch (Exception) { } // client gone
            lock (_streams) _streams.Remove(stream);
            client.Close();
        }

        private static string Reply(string request)
        {
            // A bare terminator is a ping, and it is answered with a bare terminator.
            if (request == "\f\n") return "\f\n";
            // Group values of a failed match are empty, so a request without ref or path elements
            // gives empty strings here.
            var r = Regex.Match(request, "<ref>(.*?)</ref>").Groups[1].Value;
            var path = Regex.Match(request, "<path>(.*?)</path>").Groups[1].Value;
            // The checks run in order: session info, get, edit, then any other request carrying a
            // reference. The first match decides the reply.
            if (request.Contains("<session_info></session_info>"))
                return Frame("<reply>\n\t<out>\n\t\t<session_info>\n\t\t\t<ok/>\n\t\t\t<sid>5e55</sid>\n\t\t</session_info>\n\t</out>\n</reply>");
            if (request.Contains("<get>"))
                return Frame($"<reply>\n\t<ref>{r}</ref>\n\t<out>\n\t\t<get>\n\t\t\t<path>{path}</path>\n\t\t\t<data><name>stand-in</name></data>\n\t\t</get>\n\t</out>\n</reply>");
            if (request.Contains("<edit>"))
                return Frame($"<reply>\n\t<ref>{r}</ref>\n\t<out>\n\t\t<edit>\n\t\t\t<path>{path}</path>\n\t\t\t" +
                    (path.Contains("invalid") ? "<error>\n\t\t\t\t<message>no such node</message>\n\t\t\t</error>" : "<ok/>") +
                    "\n\t\t</edit>\n\t</out>\n</reply>");
            if (r != "")
                return Frame($"<reply>\n\t<ref>{r}</ref>\n\t<out>\n\t\t<ok/>\n\t</out>\n</reply>");
            // A request that matches none of the checks gets no reply.
            return null;
        }

        private static string Frame(string xml) => "encode:xml\n\n" + xml + "\n\f\n";

        private static void Write(NetworkStream stream, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            // Write errors are swallowed; a closed client is removed by its own Serve loop.
            try { stream.Write(bytes, 0, bytes.Length); } catch (Exception) { }
        }

        public void Dispose()
        {
            // Stopping the listener ends Accept, and closing each stream makes its Serve read fail
            // and exit.
            _listener.Stop();
            lock (_streams) foreach (var s in _streams) s.Close();
        }
    }
}
