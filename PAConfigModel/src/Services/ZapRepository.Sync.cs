using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using Gurock.SmartInspect;
using PAConfigData.Enums;

namespace PAConfigData
{
    /// <summary>
    /// Controller sync over ZAP (ZapClient, one request at a time): the controller addresses are
    /// the eth1 addresses that the database holds (/config for the domain controller, the
    /// __config#A/__config#B endpoints for the controllers of an A/B system).
    /// SyncToController sends the config, config_endpoints and domain trees as edit (replace)
    /// requests; SyncFromController gets them back and puts them in place of the local ones;
    /// GetAndMergeConnectedIPs reads the addresses of the registered devices
    /// (/domain/state/endpoints: endpoint with username and ip_address) into their eth0 address.
    /// A controller that does not answer gives the error "Error: timeout".
    /// </summary>
    public partial class ZapRepository
    {
        public const string TimeoutError = "Error: timeout";

        /// <summary>The configuration trees that the controller holds (comments stay local).</summary>
        private static readonly string[] ControllerTrees = { "config", "config_endpoints", "domain" };

        private static readonly Random RefRandom = new Random();

        /// <summary>The controllers' ZAP port.</summary>
        public int Port { get; set; } = 50004;

        /// <summary>Connect, read and write timeout of a controller request, in milliseconds.</summary>
        public int Timeout { get; set; } = 5000;

        /// <summary>
        /// The eth1 address (without its prefix length) of the domain controller (systemId null),
        /// or of controller A or B; false when the database holds none.
        /// </summary>
        public bool GetDomainIpAddress(string systemId, out string ipAddress)
        {
            const string Eth1 = "/config/os_ip/interfaces/iface[name='eth1']/ipv4_cidr";
            string cidr = null;
            if (systemId != null)
            {
                cidr = GetData($"/config_endpoints/endpoints/endpoint[username='__config#{systemId}']{Eth1}")?[0]?.ToString();
            }
            if (string.IsNullOrEmpty(cidr) && (systemId == null || systemId == "A"))
            {
                cidr = GetData(Eth1)?[0]?.ToString();
            }
            ipAddress = string.IsNullOrEmpty(cidr) ? null : cidr.Split('/')[0];
            return ipAddress != null;
        }

        /// <summary>
        /// Sends the configuration to controller A or B (sysId), or with no sysId to the domain
        /// controller and, in an A/B system, to controller B too. err holds the first error.
        /// </summary>
        public bool SyncToController(string sysId, string credentials, out string err)
        {
            var systems = !string.IsNullOrEmpty(sysId) ? new[] { sysId } : HasController("B") ? new[] { null, "B" } : new string[] { null };
            foreach (var system in systems)
            {
                if (!GetDomainIpAddress(system, out var ipAddress))
                {
                    err = "Error: No controller address";
                    return false;
                }
                using (var client = Connect(ipAddress, out err))
                {
                    if (client == null)
                    {
                        return false;
                    }
                    foreach (var tree in ControllerTrees)
                    {
                        var data = Root.Element(tree) ?? new XElement(tree);
                        var reference = NewRef();
                        var reply = Request(client, ZapFrameBuilder.BuildZapEditMessage(data.ToString(SaveOptions.DisableFormatting), reference, "/" + tree, RpcEditOperator.Replace), out err);
                        if (reply == null)
                        {
                            return false;
                        }
                        if (!ZapParser.ValidResponse(reply, reference, out var message))
                        {
                            err = "Error: " + message;
                            return false;
                        }
                    }
                }
            }
            err = "Ok";
            return true;
        }

        /// <summary>
        /// Gets the configuration from the domain controller and puts it in place of the local
        /// one; on success err holds the database file, else the error.
        /// </summary>
        public bool SyncFromController(out string err)
        {
            if (!GetDomainIpAddress(null, out var ipAddress))
            {
                err = "Error: No controller address";
                return false;
            }
            var trees = new List<XElement>();
            using (var client = Connect(ipAddress, out err))
            {
                if (client == null)
                {
                    return false;
                }
                foreach (var tree in ControllerTrees)
                {
                    var reply = Request(client, ZapFrameBuilder.BuildZapGetMessage(NewRef(), "/" + tree), out err);
                    if (reply == null)
                    {
                        return false;
                    }
                    var data = ZapParser.ParseZapGetMessage(reply);
                    if (data == null)
                    {
                        err = "Error: " + (Regex.Match(reply, "<message>(.*?)</message>", RegexOptions.Singleline).Groups[1].Value is string m && m.Length > 0 ? m : "invalid reply to get " + tree);
                        return false;
                    }
                    trees.Add(XElement.Parse(data).Element(tree) ?? new XElement(tree));
                }
            }
            foreach (var tree in trees)
            {
                var local = Root.Element(tree.Name);
                if (local != null) local.ReplaceWith(tree);
                else Root.Add(tree);
            }
            Save(true);
            err = _dataBaseFile;
            return true;
        }

        /// <summary>
        /// Reads the addresses of the devices registered at the controller into the eth0 address
        /// of their endpoints; returns how many endpoints got one (0 also when the controller
        /// cannot be read).
        /// </summary>
        public int GetAndMergeConnectedIPs(string ipAddress)
        {
            string data;
            using (var client = Connect(ipAddress, out _))
            {
                var reply = client == null ? null : Request(client, ZapFrameBuilder.BuildZapGetMessage(NewRef(), "/domain/state/endpoints"), out _);
                data = reply == null ? null : ZapParser.ParseZapGetMessage(reply);
            }
            if (data == null)
            {
                return 0;
            }
            var merged = 0;
            foreach (var registered in XElement.Parse(data).Descendants("endpoint"))
            {
                var username = (string)registered.Element("username");
                var address = (string)registered.Element("ip_address");
                if (string.IsNullOrEmpty(address) || !Endpoints().Any(e => (string)e.Element("username") == username))
                {
                    continue;
                }
                Edit($"/config_endpoints/endpoints/endpoint[username='{username}']/config/os_ip/interfaces/iface[name='eth0']/ipv4_cidr",
                    ZapOperation.ReplaceAtData, $"<ipv4_cidr>{(address.Contains("/") ? address : address + "/24")}</ipv4_cidr>");
                merged++;
            }
            Save();
            return merged;
        }

        private bool HasController(string system)
        {
            return Endpoints().Any(e => (string)e.Element("username") == "__config#" + system);
        }

        /// <summary>A connected client, or null with the error in err.</summary>
        private ZapClient Connect(string ipAddress, out string err)
        {
            err = null;
            var client = new ZapClient(ipAddress, Port);
            if (client.SimpleConnect(Timeout))
            {
                return client;
            }
            client.Dispose();
            err = TimeoutError;
            SiAuto.Main.LogError("ZAP connect to {0}:{1} failed", ipAddress, Port);
            return null;
        }

        /// <summary>The reply to the request, or null with "Error: timeout" when none came.</summary>
        private static string Request(ZapClient client, string payload, out string err)
        {
            var reply = client.SendDataWithReply(ZapFrameBuilder.BuildZapFrame(payload));
            err = reply.EndsWith(ZapFrameBuilder.FrameEnd) ? null : TimeoutError;
            return err == null ? reply : null;
        }

        private static string NewRef()
        {
            const string Chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            lock (RefRandom)
            {
                return new string(Enumerable.Range(0, 11).Select(_ => Chars[RefRandom.Next(Chars.Length)]).ToArray());
            }
        }
    }
}
