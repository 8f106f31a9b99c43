using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PAConfigData;
using PACommon;
using Xunit;

namespace PAConfig.Tests.Data
{
    [Collection(ZapStandIn.Collection)]
    public class ZapMonitoringClientTests
    {
        /// <summary>
        /// Takes requests in arrival order and drops those that lack the text. It returns null once
        /// nothing arrives within 5 s. Each call consumes what it skips, so later calls only see
        /// later requests.
        /// </summary>
        private static string Next(BlockingCollection<string> requests, string containing)
        {
            while (requests.TryTake(out var r, 5000))
                if (r.Contains(containing)) return r;
            return null;
        }

        [Fact]
        public void SubscribesPassesNotificationsOnAcknowledgesAndReportsASilentDevice()
        {
            using (var device = new ZapStandIn())
            using (var monitoring = new ZapMonitoringClient("127.0.0.1", device.Port, (100, 1000, 1), 10))
            {
                var refs = new BlockingCollection<(string, string, string)>();
                var notifications = new BlockingCollection<string>();
                var disconnected = new ManualResetEventSlim();
                monitoring.NotifyRefs += (s, e) => refs.Add(e);
                monitoring.NotifyReceived += (s, e) => notifications.Add(e.MessageString);
                monitoring.NotifyDisconnected += (s, e) => disconnected.Set();

                // After the dashboard session request, NotifyRefs hands out three references. Each
                // must appear in the subscription request for its path, in the order active_calls,
                // alerts, warnings.
                Assert.True(monitoring.ConnectMonitoring(ZapSessionType.Dashboard));
                Assert.NotNull(Next(device.Requests, "EMT_DASHBOARD"));
                Assert.True(refs.TryTake(out var subscribed, 5000));
                Assert.Contains($"<ref>{subscribed.Item1}</ref>", Next(device.Requests, "/domain/state/active_calls"));
                Assert.Contains($"<ref>{subscribed.Item2}</ref>", Next(device.Requests, "/domain/state/alerts"));
                Assert.Contains($"<ref>{subscribed.Item3}</ref>", Next(device.Requests, "/domain/state/warnings"));

                // Other notifications may come first, so the loop skips them until f1 arrives. The
                // message is passed on with its form-feed frame end still attached.
                device.Notify("<notify>\n\t<event>\n\t\t<id>f1</id>\n\t</event>\n</notify>");
                string notified;
                do Assert.True(notifications.TryTake(out notified, 5000)); while (!notified.Contains("<id>f1</id>"));
                Assert.EndsWith("\f\n", notified);

                monitoring.SendAcknowledge("f1");
                Assert.Contains("f1", Next(device.Requests, "acknowledge"));
                monitoring.SendClear("f1");
                Assert.Contains("f1", Next(device.Requests, "clear"));
                Assert.True(monitoring.IsMonitoringConnected);

                device.Silent = true;
                Assert.True(disconnected.Wait(10000));
                Assert.True(SpinWait.SpinUntil(() => !monitoring.IsMonitoringConnected, 5000));
            }
        }

        [Fact]
        public void MonitoringAPortNothingListensOn_ReportsNoConnection()
        {
            // Gets a port nothing listens on. ConnectMonitoring's return value isn't checked; only
            // the disconnect event and the final false flag are.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var monitoring = new ZapMonitoringClient("127.0.0.1", port, (100, 1000, 1), 10))
            {
                var disconnected = new ManualResetEventSlim();
                monitoring.NotifyDisconnected += (s, e) => disconnected.Set();

                monitoring.ConnectMonitoring(ZapSessionType.Dashboard);
                Assert.True(disconnected.Wait(10000));
                Assert.True(SpinWait.SpinUntil(() => !monitoring.IsMonitoringConnected, 5000));
            }
        }
    }
}
