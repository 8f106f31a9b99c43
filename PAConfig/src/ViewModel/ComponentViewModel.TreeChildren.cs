/*
 * Turns view messages about tree nodes and device settings into reads and edits of the XML
 * configuration. Request handlers read through _zap: some answer through the message's callback,
 * and others send the parsed list back through the default Messenger under a fixed token. Data
 * handlers build an XPath and an XML fragment and pass them to EditData as an insert, update or
 * delete. Several handlers, such as the NTP hostname and firewall filter handlers, delete an old
 * entry before inserting the new one. The LED handler also copies its new values onto the matching
 * item already in the Nodes tree.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using PAConfigData;
using PAConfigData.Actions;
using PAConfigData.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Dynamic;

namespace PAConfig.ViewModel
{
    public partial class ComponentViewModel : ViewModelBase, IDisposable
    {
        #region Tree children requests/inits/updates
        /// <summary>
        /// Expects the notification as "Command;path;nodeName", with at least three
        /// semicolon-separated parts; the path and node name come from parts 1 and 2.
        /// </summary>
        private void OnReceiveNodeItemNotificationMessage(NotificationMessageAction<PAConfigModel.Models.NodeItem> msg)
        {
            string[] parameters = msg.Notification.Split(';');
            string path = parameters[1];
            string nodeName = parameters[2];

            // An empty path still answers the caller, but with null, so a waiting requester gets a
            // reply.
            if (string.IsNullOrEmpty(path))
            {
                msg.Execute(null);
                return;
            }

            if (msg.Notification.StartsWith("RequestNodeItemProperties"))
            {
                // The node item is read fresh from the configuration, and its DeviceProperties are
                // filled with defaults before it is returned.
                var nodeItem = _zap.GetNodeItem(path, nodeName, true) as PAConfigModel.Models.NodeItem;

                // Matches a username of at least five digits whose third digit is 2 or 3; for
                // example username='12345' matches and username='12145' does not. Only such nodes
                // get a default enable flag.
                if (System.Text.RegularExpressions.Regex.Match(nodeItem.XPath, "username='\\d{2}[23]\\d{2,}'").Success)
                {
                    // DeviceProperties is read as a string-keyed dictionary to test whether a key
                    // exists; a value that is already set is never overwritten.
                    if (!((IDictionary<String, object>)nodeItem.DeviceProperties).ContainsKey("enable"))
                        nodeItem.DeviceProperties.enable = true;
                }

                if (!((IDictionary<String, object>)nodeItem.DeviceProperties).ContainsKey("vol_master"))
                    nodeItem.DeviceProperties.vol_master = 0.0d;

                if (!((IDictionary<String, object>)nodeItem.DeviceProperties).ContainsKey("vol_override_on_audio_pri"))
                    nodeItem.DeviceProperties.vol_override_on_audio_pri = 0.0d;

                msg.Execute(nodeItem);
            }
            else if (msg.Notification.StartsWith("RequestInheritedNodeItemProperties"))
            {
                PAConfigModel.Models.NodeItem nodeItem;

                // The callback runs only when a matching node is found in the loaded tree; if none
                // is found, the requester gets no reply at all.
                if (FindNodeItem(path, out nodeItem))
                    msg.Execute(nodeItem);
            }
        }

        private void OnReceiveInputActionNotificationMessage(NotificationMessageAction<InputAction> msg)
        {
            if (msg.Notification.StartsWith("RequestInputAction"))
            {
                // The input action path is the second semicolon-separated part of the
                // notification.
                string path = msg.Notification.Split(';')[1];
                var inputAction = _zap.GetInputAction(path) as InputAction;
                msg.Execute(inputAction);
            }
        }
        #endregion

        private void OnReceiveLocalMuteData(PAConfigModel.Models.AudioSource program)
        {
            // Both the XPath key and the inserted element use the program's user name, so the
            // insert targets the dir entry with that username.
            string action = string.Format("/domain/config/directory/dir[username='{0}']", program.UserName);
            // User name and display name are XML-escaped before they go into the fragment, so
            // characters such as < or & remain text.
            string data = string.Format("<dir><feature>call_event</feature><username>{0}</username><display>{1}</display></dir>", System.Security.SecurityElement.Escape(program.UserName), System.Security.SecurityElement.Escape(program.DisplayName));

            // The cached audio source lists are cleared only after a successful insert; if the
            // edit fails, they are left as they were.
            if (EditData(action, ZapOperation.Insert, data))
            {
                audioSourceList.Clear();
                audioSourceWithOutputList.Clear();
            }
        }

        private void OnReceivePscIpData(KeyValuePair<string, string> serverProfileData)
        {
            string[] address = serverProfileData.Value.Split(';');
            string primary = address[0].Split('/')[0];
            string secondary = address[1].Split('/')[0];

            string dap_system = serverProfileData.Key;
            string dir = string.Format("<ab_system>{0}</ab_system>", dap_system);

            // Outside an AB system both the system name and the ab_system element are cleared.
            // This leaves the server profile without that element and skips the endpoint insert
            // below.
            if (!IsAbSystem())
            {
                dap_system = string.Empty;
                dir = string.Empty;
            }

            // The dip server entry for the primary address is deleted first, then a server profile
            // for the secondary address is inserted under the same _dip profile.
            string path = "/config_endpoints/profile_set[creator='emt']/profile[ref='_dip']/config/servers/dip[server='" + primary + "']";
            EditData(path, ZapOperation.Delete, "", false, false);

            path = "/config_endpoints/profile_set[creator='emt']/profile[ref='_dip']";
            string data = PACommon.CommonFunctions.CreateServerProfileXml(secondary, dir);
            EditData(path, ZapOperation.Insert, data);

            if (!string.IsNullOrEmpty(dap_system) || !string.IsNullOrEmpty(dir))
            {
                // The endpoint username is "__config#" followed by the system name; its XML gets
                // the full secondary entry, including any "/suffix".
                path = "/config_endpoints/endpoints/endpoint[username='__config#" + dap_system + "']";
                data = PACommon.CommonFunctions.CreatePscEndpointXml(address[1], dap_system, dir);
                EditData(path, ZapOperation.Insert, data);
            }
        }

        private void OnReceiveMonitoringOptionsItem(PAConfigModel.Models.MonitoringOptionsItem item)
        {
            // The item builds its own XML, which replaces the node at its XPath.
            string data = item.GetConfigString();

            EditData(item.XPath, ZapOperation.Update, data);
        }

        private void OnReceiveNtpHostnamesRequest(string path)
        {
            // Each list entry is expected as "key:value"; the value after the colon becomes the
            // hostname.
            List<string> requestedData = _zap.GetListData(path);

            if (requestedData != null)
            {
                List<PAConfigModel.Models.NtpHostname> ntpHostnames = new List<PAConfigModel.Models.NtpHostname>();

                foreach (string data in requestedData)
                {
                    string[] datum = data.Split(':');
                    PAConfigModel.Models.NtpHostname ntpHostname = new PAConfigModel.Models.NtpHostname();

                    // Entries that do not split into exactly two parts are dropped; for example
                    // "a:b:c" yields three parts and is skipped.
                    if (datum != null && datum.Length == 2)
                    {
                        ntpHostname.Hostname = datum[1];
                        ntpHostnames.Add(ntpHostname);
                    }
                }

                // The list is sent even when it is empty; a null read from _zap sends nothing.
                Messenger.Default.Send<List<PAConfigModel.Models.NtpHostname>>(ntpHostnames, "requestedNtpHostnames");
            }
        }

        private void OnReceiveDeleteNtpHostnameData(string path)
        {
            EditData(path, ZapOperation.Delete, "");
        }

        private void OnReceiveNtpHostnameData(KeyValuePair<string, PAConfigModel.Models.NtpHostname> action)
        {
            string path = action.Key;
            PAConfigModel.Models.NtpHostname ntpHostname = action.Value;
            string data = string.Format("<server><hostname>{0}</hostname></server>", ntpHostname.Hostname);

            // When the hostname was renamed, the entry with the old hostname is deleted before the
            // new one is inserted, so the old entry does not remain beside the new one.
            if (!string.IsNullOrEmpty(ntpHostname.GetOldHostname()))
            {
                EditData(string.Format("{0}[hostname='{1}']", path, ntpHostname.GetOldHostname()), ZapOperation.Delete, "");
            }

            EditData(string.Format("{0}[hostname='{1}']", path, ntpHostname.Hostname), ZapOperation.Insert, data);
        }

        /// <summary>
        /// Filters come from two sources: the requested path first, then the fixed _dip profile
        /// path, whose filters are marked as coming from the profile. The merged list is sorted
        /// before it is sent.
        /// </summary>
        private void OnReceiveFirewallFiltersRequest(string action)
        {
            List<string> requestedData = _zap.GetListData(action);

            if (requestedData != null)
            {
                List<PAConfigModel.Models.FirewallFilter> firewallFilters = new List<PAConfigModel.Models.FirewallFilter>();

                if (requestedData.Count > 0)
                {
                    ParseRequestedFirewallFilterData(requestedData, firewallFilters);
                }

                string path = "/config_endpoints/profile_set[creator='emt']/profile[ref='_dip']/config/os_ip/firewall/filter";
                requestedData = _zap.GetListData(path);

                if (requestedData != null && requestedData.Count > 0)
                {
                    ParseRequestedFirewallFilterData(requestedData, firewallFilters, true);
                }

                firewallFilters.Sort();
                Messenger.Default.Send<List<PAConfigModel.Models.FirewallFilter>>(firewallFilters, "requestedFirewallFilters");
            }
        }

        /// <summary>
        /// Each record is a set of "key:value" fields joined by '|'. A field that splits into three
        /// parts has a value containing one colon, which is joined back together for name,
        /// filter_chain and port; for example "port:1000:2000" gives Port "1000:2000". Fields with
        /// more colons, and unknown keys, are ignored.
        /// </summary>
        private static void ParseRequestedFirewallFilterData(List<string> requestedData, List<PAConfigModel.Models.FirewallFilter> firewallFilters, bool fromProfile = false)
        {
            foreach (string data in requestedData)
            {
                string[] fields = data.Split('|');
                PAConfigModel.Models.FirewallFilter firewallFilter = new PAConfigModel.Models.FirewallFilter();

                foreach (string field in fields)
                {
                    string[] tokens = field.Split(':');

                    if (tokens != null && tokens.Length == 2)
                    {
                        switch (tokens[0])
                        {
                            case "name":
                                firewallFilter.Name = tokens[1];
                                break;
                            case "filter_chain":
                                firewallFilter.FilterChain = tokens[1];
                                break;
                            case "protocol":
                                // A protocol that does not parse as an IPProtocol name is logged
                                // and set to IPProtocol.Any, so one bad field does not drop the
                                // whole filter.
                                try
                                {
                                    firewallFilter.Protocol = (IPProtocol)Enum.Parse(typeof(IPProtocol), tokens[1]);
                                }
                                catch (Exception ex)
                                {
                                    Gurock.SmartInspect.SiAuto.Main.LogException("OnReceiveFirewallFiltersRequest exception", ex);
                                    firewallFilter.Protocol = IPProtocol.Any;
                                }
                                break;
                            case "port":
                                firewallFilter.Port = tokens[1];
                                break;
                            case "iface":
                                try
                                {
                                    firewallFilter.Iface = (FirewallInterface)Enum.Parse(typeof(FirewallInterface), tokens[1]);
                                }
                                catch (Exception ex)
                                {
                                    Gurock.SmartInspect.SiAuto.Main.LogException("OnReceiveFirewallFiltersRequest exception", ex);
                                    firewallFilter.Iface = FirewallInterface.Any;
                                }
                                break;
                            default:
                                break;
                        }
                    }

                    if (tokens != null && tokens.Length == 3)
                    {
                        switch (tokens[0])
                        {
                            case "name":
                                firewallFilter.Name = tokens[1] + ":" + tokens[2];
                                break;
                            case "filter_chain":
                                firewallFilter.FilterChain = tokens[1] + ":" + tokens[2];
                                break;
                            // For protocol and iface, only the part before the second colon is
                            // parsed; the rest of the value is ignored.
                            case "protocol":
                                try
                                {
                                    firewallFilter.Protocol = (IPProtocol)Enum.Parse(typeof(IPProtocol), tokens[1]);
                                }
                                catch (Exception ex)
                                {
                                    Gurock.SmartInspect.SiAuto.Main.LogException("OnReceiveFirewallFiltersRequest exception", ex);
                                    firewallFilter.Protocol = IPProtocol.Any;
                                }
                                break;
                            case "port":
                                firewallFilter.Port = tokens[1] + ":" + tokens[2];
                                break;
                            case "iface":
                                try
                                {
                                    firewallFilter.Iface = (FirewallInterface)Enum.Parse(typeof(FirewallInterface), tokens[1]);
                                }
                                catch (Exception ex)
                                {
                                    Gurock.SmartInspect.SiAuto.Main.LogException("OnReceiveFirewallFiltersRequest exception", ex);
                                    firewallFilter.Iface = FirewallInterface.Any;
                                }
                                break;
                        }
                    }
                }

                // The source flag is set before the duplicate check, so it takes part in any
                // equality the FirewallFilter type defines.
                firewallFilter.FromProfile = fromProfile;

                // A record already in the list, by the type's equality, is not added a second
                // time.
                if (!firewallFilters.Contains(firewallFilter))
                {
                    firewallFilters.Add(firewallFilter);
                }
            }
        }

        private void OnReceiveDeleteFirewallFilterData(string action)
        {
            EditData(action, ZapOperation.Delete, "");
        }

        private void OnReceiveFirewallFilterData(KeyValuePair<string, PAConfigModel.Models.FirewallFilter> action)
        {
            string path = action.Key;
            PAConfigModel.Models.FirewallFilter firewallFilter = action.Value;

            // A filter that came from the _dip profile but is being saved to a path outside that
            // profile is only deleted, by name, at the given path; nothing is inserted.
            if (firewallFilter.FromProfile && !path.Contains("profile[ref='_dip']"))
            {
                EditData(path + "[name='" + firewallFilter.Name + "']", ZapOperation.Delete, "");
                return;
            }

            // Otherwise the filter is written as its own entry at the given path, so it is no
            // longer marked as coming from the profile.
            firewallFilter.FromProfile = false;
            string data = string.Format("<filter><name>{0}</name><port>{1}</port><protocol>{2}</protocol><filter_chain>{3}</filter_chain><iface>{4}</iface></filter>",
                firewallFilter.Name, firewallFilter.Port, firewallFilter.Protocol, firewallFilter.FilterChain, firewallFilter.Iface);

            // The insert is keyed by filter name; enum values are written using their names.
            EditData(path + "[name='" + firewallFilter.Name + "']", ZapOperation.Insert, data);
        }

        private void OnReceiveLedItem(PAConfigModel.Models.LedItem item)
        {
            Gurock.SmartInspect.SiAuto.Main.LogObject(Gurock.SmartInspect.Level.Debug, "OnReceiveLedItem", item);

            string data = item.GetConfigString();

            // After the configuration is updated, the same values are copied onto the matching
            // LedItem in the tree, so the shown item agrees with the saved data.
            EditData(item.XPath, ZapOperation.Update, data);

            PAConfigModel.Models.LedItem node;

            if (FindInheritedLedItem(item.XPath, out node))
            {
                node.Brightness = item.Brightness;
                node.Mode = item.Mode;
                node.MinBrightness = item.MinBrightness;
            }
        }

        /// <summary>
        /// Looks for a LedItem in the tree whose XPath is contained in the given path, searching
        /// the matching nodes from last to first. With grouping by type, the tree has extra levels,
        /// so the search runs one and then two levels deeper. A match at the deeper level replaces
        /// one found at the shallower level.
        /// </summary>
        private bool FindInheritedLedItem(string path, out PAConfigModel.Models.LedItem nodeItem)
        {
            nodeItem = null;

            if (!IsGroupByTypeChecked)
            {
                foreach (var node in Nodes.SelectMany(item => item.Descendants()).Where(item => path.Contains(item.XPath)).Reverse())
                {
                    if (node is PAConfigModel.Models.LedItem)
                    {
                        nodeItem = node as PAConfigModel.Models.LedItem;
                        break;
                    }
                }
            }
            else
            {
                foreach (var node in Nodes.SelectMany(item => item.Descendants()).SelectMany(item => item.Descendants()).Where(item => path.Contains(item.XPath)).Reverse())
                {
                    if (node is PAConfigModel.Models.LedItem)
                    {
                        nodeItem = node as PAConfigModel.Models.LedItem;
                        break;
                    }
                }

                foreach (var node in Nodes.SelectMany(item => item.Descendants()).SelectMany(item => item.Descendants()).SelectMany(item => item.Descendants()).Where(item => path.Contains(item.XPath)).Reverse())
                {
                    if (node is PAConfigModel.Models.LedItem)
                    {
                        nodeItem = node as PAConfigModel.Models.LedItem;
                        break;
                    }
                }
            }

            return nodeItem != null;
        }

        private void OnReceiveMib2ItemData(PAConfigModel.Models.Mib2Item item)
        {
            string path = string.Empty;
            string data = string.Empty;

            // "[ref='_mib2']" is 13 characters long, so the substring keeps the path up to and
            // including that predicate. For example "/p/profile[ref='_mib2']/config" becomes
            // "/p/profile[ref='_mib2']".
            int index = item.XPath.LastIndexOf("[ref='_mib2']");

            // A path inside the _mib2 profile gets profile XML; any other path gets plain config
            // XML from the same three values.
            if (index >= 0)
            {
                path = item.XPath.Substring(0, index + 13);
                data = PACommon.CommonFunctions.GetMib2Profile(item.SysName, item.SysLocation, item.SysContact);
            }
            else
            {
                path = item.XPath;
                data = PACommon.CommonFunctions.GetMib2Config(item.SysName, item.SysLocation, item.SysContact);
            }

            EditData(path, ZapOperation.Update, data, true, true);
        }

        private void OnReceiveAgcItem(PAConfigModel.Models.AgcItem item)
        {
            // The item builds its own XML, which updates the node at its XPath.
            string data = item.GetConfigString();

            EditData(item.XPath, ZapOperation.Update, data);
        }

        private void OnReceiveNtpItem(PAConfigModel.Models.NtpItem item)
        {
            string data = item.GetConfigString();

            // Unlike the other item handlers, the NTP item is written with Insert, not Update.
            EditData(item.XPath, ZapOperation.Insert, data);
        }
    }
}
