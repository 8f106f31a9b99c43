/*
 * Turns zone and input-action messages into XPath-addressed edits of the configuration data, and
 * keeps the AVC setup that depends on zone membership in step. Each handler builds a path under
 * /domain/config or /config_endpoints, reads the current values through _zap, and writes through
 * EditData with Put, Post or Delete. AVC work moves from the zone profile (_avc…) to the player
 * profile (_avcPlayer…) and then to each player endpoint's avc block and firewall filter. Tree
 * node items that show a line's zone or an input action are updated in place, so the view matches
 * the data without a reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using PAConfigData;
using PAConfigModel.Helpers;
using PAConfigModel.Models;
using PAConfigData.Actions;
using PAConfigData.Component;
using PAConfigData.Enums;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Gurock.SmartInspect;
using PACommon;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// </summary>
    public partial class ComponentViewModel
    {
        private void ConfigureAvcProfile(string group, string avcNodeUsername, string profilePath, bool addDefaultAlgorithm, string receiversList, bool putConfig)
        {
            // With putConfig set, an empty AVC node username means the zone no longer has an AVC
            // node, so the whole profile is deleted instead of rewritten.
            if (putConfig && string.IsNullOrEmpty(avcNodeUsername))
            {
                EditData(profilePath, ZapOperation.Delete);
                return;
            }

            string existingAlgorithm = string.Empty;

            // When the default algorithm is not requested, the algorithm already stored in the
            // profile is read first and passed on, so a rewrite does not reset it.
            if (!addDefaultAlgorithm)
            {
                // Keep the currently configured algorithm
                existingAlgorithm = _zap.GetXmlData(profilePath + "/config/audio/avc/algorithm");

            }
            var config = CommonFunctions.GetAvcConfigProfile(
                group,
                avcNodeUsername,
                addDefaultAlgorithm,
                addDefaultAlgorithm ? null : existingAlgorithm,
                receiversList
                );

            // Put replaces the existing profile; Post is used when the profile is being created.
            EditData(profilePath, putConfig ? ZapOperation.Put : ZapOperation.Post, config);

        }

        private void ConfigureAvcPlayers(Dictionary<string, List<string>> players, string avcRemotesList, bool putConfig, string group, string strategy)
        {
            // Each player entry passed in by the caller gets its own endpoint avc config before
            // the profile is written.
            foreach (var player in players)
            {
                ConfigureAvcPlayer(avcRemotesList, player, putConfig);
            }

            // Each remote that already has itself as avc_target gets its own "out_1" channel added
            // as a player. A username that is already a key in players is left as it is. An empty list
            // still yields one empty username.
            foreach (var username in avcRemotesList.ToString().Split(';'))
            {
                var userExist = _zap.GetData($"/config_endpoints/endpoints/endpoint[username='{username}']/config/audio/avc/avc_target/avc_id")?[0]?.ToString() == username;
                if (userExist && !players.ContainsKey(username))
                {
                    // Players added here are not passed to ConfigureAvcPlayer; they appear only in
                    // the player profile's list. This also changes the caller's dictionary.
                    players.Add(username, new List<string> { "out_1" }
                    );
                }
            }

            var profilePath = $"/config_endpoints/profile_set[creator='emt']/profile[ref='_avcPlayer{group}']";
            // An empty remotes list passes an empty group, which makes ConfigureAvcPlayerProfile
            // delete the _avcPlayer profile instead of writing it.
            ConfigureAvcPlayerProfile(players, string.IsNullOrEmpty(avcRemotesList) ? "" : group, strategy, profilePath);
        }

        private void ConfigureAvcPlayerProfile(Dictionary<string, List<string>> players, string group, string strategy, string profilePath)
        {
            // An empty group is the signal to remove the player profile; no config is built.
            if (string.IsNullOrEmpty(group))
            {
                EditData(profilePath, ZapOperation.Delete, objectMapping: false, updateParent: false);
                return;

            }

            var sb = new StringBuilder();
            // Joins the player usernames with ';', in the dictionary's enumeration order; keys "a"
            // and "b" give "a;b".
            foreach (var player in players)
            {
                if (sb.Length > 0)
                    sb.Append(";");
                sb.Append(player.Key);
            }

            var config = CommonFunctions.GetAvcPlayerConfigProfile(sb.ToString(), group, false, strategy);
            EditData(profilePath, ZapOperation.Put, config);
        }

        private void ConfigureAvcPlayer(string avcRemotesList, KeyValuePair<string, List<string>> player, bool putConfig = false)
        {
            // A player entry with no username or no channel list is skipped without any edit.
            if (player.Key == null || player.Value == null)
                return;


            // Rewriting with no remotes left removes both the player's avc block and its AudioData
            // firewall filter.
            if (putConfig && string.IsNullOrEmpty(avcRemotesList))
            {
                RemoveAvcPlayerConfig(player.Key);
                return;
            }

            var sb = new StringBuilder();
            // Channels are joined with ';', so a list of "out_1" and "out_2" gives "out_1;out_2".
            foreach (var channel in player.Value)
            {
                if (sb.Length > 0)
                    sb.Append(";");
                sb.Append(channel.ToString());
            }

            EditAvcPlayer(avcRemotesList, player.Key, sb.ToString(), putConfig);
        }

        private void RemoveAvcPlayerConfig(string username)
        {
            //avc config for AVC-Player is needed for backward compatibility with old AVC-Player records
            var path = $"/config_endpoints/endpoints/endpoint[username='{username}']/config/audio/avc";
            EditData(path, ZapOperation.Delete, objectMapping: false, updateParent: false);

            // Remove firewall filter config for avc audio streaming
            path = $"/config_endpoints/endpoints/endpoint[username='{username}']/config/os_ip/firewall/filter[name='AudioData']";
            EditData(path, ZapOperation.Delete, objectMapping: false, updateParent: false);
        }

        private void EditAvcPlayer(string avcRemotesList, string playerUsername, string channelList, bool putConfig)
        {
            var config = CommonFunctions.GetAvcPlayerConfig(avcRemotesList, channelList);

            //avc config for AVC-Player is needed for backward compatibility with old AVC-Player records
            var path = $"/config_endpoints/endpoints/endpoint[username='{playerUsername}']/config/audio/avc";
            // The generated config is wrapped in an <avc> element because the path addresses the
            // avc node itself.
            EditData(path, putConfig ? ZapOperation.Put : ZapOperation.Post, $"<avc>{config}</avc>");

            // Firewall filter config for avc audio streaming
            var filter = CommonFunctions.GetFirewallFilterConfig("AudioData", "udp", "eth0", 5035, 0);
            path = $"/config_endpoints/endpoints/endpoint[username='{playerUsername}']/config/os_ip/firewall";
            // The firewall filter is always posted, even when putConfig is set, so it is added
            // under the existing firewall node.
            EditData(path, ZapOperation.Post, $"<firewall>{filter}</firewall>");
        }

        /// <summary>
        /// Gets the chanel identifier.
        /// </summary>
        /// <param name="chanelNumber">The chanel number.</param>
        /// <returns>System.String.</returns>
        private static string GetChanelId(int chanelNumber)
        {
            // Channel 0 maps to "out_1"; any other number is shifted down by two, so 3 gives
            // "out_1" and 4 gives "out_2".
            string id;
            if (chanelNumber == 0)
            {
                id = "out_1";
            }
            else
            {
                id = $"out_{chanelNumber - 2}";
            }

            return id;
        }

        /// <summary>
        /// Called when [receive update primary zone].
        /// </summary>
        /// <param name="data">The data.</param>
        private void OnReceiveUpdatePrimaryZone(KeyValuePair<string, object> data)
        {
            var zoneKid = data.Key;
            var endpoint = data.Value as Endpoint;

            // sendNotify is false, so no "setPrimaryZone" message is sent back for this update.
            SetZoneReference(endpoint, zoneKid, false);

        }

        /// <summary>
        /// Called when [receive zone delte member data].
        /// </summary>
        /// <param name="data">The data.</param>
        private void OnReceiveZoneDeleteMemberData(KeyValuePair<string, object> data)
        {
            SiAuto.Main.LogVerbose("Delete member from Zone {0}", data.Key);

            var zoneKid = data.Key;
            var endpoint = data.Value as Endpoint;
            SiAuto.Main.LogObject(Level.Debug, "endpoint", endpoint);
            string type;
            // A zone inside a zone is stored as a group member and anything else as a line member;
            // the type also picks the element name in the delete path.
            if (endpoint.EndpointType == typeof(Zone))
            {
                type = "group";
            }
            else
            {
                type = "line";

                // Only when the removed zone is the line's primary zone is the zone reference on
                // the endpoint line cleared as well.
                if (zoneKid.Equals(endpoint.PrimaryZone))
                {
                    RemoveZoneReference(endpoint);
                }

            }

            var path = $"/domain/config/groups/group[username='{zoneKid}']/{type}[.='{endpoint.Username}']";
            // The AVC cleanup below runs only if the member entry was actually deleted.
            if (EditData(path, ZapOperation.Delete, objectMapping: false, updateParent: false))
            {
                // The zone counts as having an AVC player when its _avc profile has a ref entry.
                var zoneAvcPlayer = _zap.GetData($"/config_endpoints/profile_set[creator='emt']/profile[ref='_avc{zoneKid}']/ref")?[0] != null;

                var model = _zap.GetData($"/config_endpoints/endpoints/endpoint[username='{endpoint.Username}']/config/model")?[0]?.ToString();
                // The model stored in the data can mark the endpoint as an AVC node even if the
                // Endpoint object did not say so.
                var isAvc = model == "AVC-NODE" || model == "TCIS-1";
                if (isAvc)
                {
                    endpoint.IsAvcNode = true;
                }


                if (endpoint.IsAvcNode || zoneAvcPlayer)
                {
                    // Replaces the last digit of the username with 0 to address the base endpoint
                    // that holds the avc config; "1230045" becomes "1230040".
                    var usernameEnd0 = Regex.Replace(endpoint.Username, @"\d$", "0");
                    RemoveAvcConfigFromEndpoint(usernameEnd0);
                    // A non-AVC member passes an empty username, which ConfigureAvc receives with
                    // the zone name and the put flag set.
                    ConfigureAvc(zoneKid, endpoint.IsAvcNode ? endpoint.Username : string.Empty, true);
                }
            }
        }

        private void RemoveAvcConfigFromEndpoint(string endpointUsername)
        {
            var path = $"/config_endpoints/endpoints/endpoint[username='{endpointUsername}']/config/audio/avc";
            EditData(path, ZapOperation.Delete, objectMapping: false, updateParent: false);
        }

        private void RemoveZoneReference(Endpoint endpoint)
        {
            // Matches 6- or 7-digit usernames: two digits, an operation type of 2, 3 or 5, two or
            // three digits, then the channel digit. "1230045" gives type 3 and channel 5; for
            // "123045" the three-digit branch fails and the two-digit branch gives type 3, channel
            // 5. Usernames that do not match are left untouched.
            var regex = new Regex(@"^\d{2}([235])(\d{3}|\d{2})(\d)$");
            var match = regex.Match(endpoint.Username);
            if (match.Success)
            {
                SiAuto.Main.LogDebug("Unassign Zone from Endpoint line {0}", endpoint.Username);
                var primaryOperationType = Convert.ToInt32(match.Groups[1].Value);
                var channelIndex = Convert.ToInt32(match.Groups[3].Value);
                string kidPrefix;
                // GetLineKid maps the operation type and channel to the line's kid; if it reports
                // no mapping, nothing is deleted.
                if (CommonFunctions.GetLineKid(primaryOperationType, channelIndex, out kidPrefix))
                {
                    if (primaryOperationType.Equals(5) && endpoint.IsAvcNode)
                    {
                        // On an AVC node, type 5 lines use the "main" kid instead of the mapped
                        // one.
                        kidPrefix = "main";
                    }

                    // The line lives on the base endpoint, so the last character of the username
                    // is replaced with "0" before building the path.
                    var path = $"/config_endpoints/endpoints/endpoint[username='{endpoint.Username.Substring(0, endpoint.Username.Length - 1) + "0"}']/config/lines/line[kid='{kidPrefix}']/zone";
                    SiAuto.Main.LogDebug("Delete Path: {0}", path);

                    // Tree items are changed only after the data delete succeeds, so the view
                    // never drops a zone the data still has.
                    if (EditData(path, ZapOperation.Delete, objectMapping: false, updateParent: false))
                    {
                        var nodeItems = FindNodeItemLines(endpoint.Username);
                        foreach (var nodeItem in nodeItems)
                        {
                            if (nodeItem != null)
                            {
                                SiAuto.Main.LogObject("Found NodeItem", nodeItem);
                                // DeviceProperties is a dynamic object used here through its
                                // dictionary interface, so the key is checked before removal.
                                if (((IDictionary<string, object>)nodeItem.DeviceProperties).ContainsKey("zone"))
                                {
                                    ((IDictionary<string, object>)nodeItem.DeviceProperties).Remove("zone");
                                }
                            }
                        }
                    }
                }
            }
        }

        private void SetZoneReference(Endpoint endpoint, string zone, bool sendNotify = true)
        {
            SiAuto.Main.LogDebug("Assign Zone to Endpoint line {0}", endpoint.Username);
            var nodeItems = FindNodeItemLines(endpoint.Username);

            // When no tree item matches the username, the selected item still gets the zone if its
            // XPath ends at a channel (chN), amp or ln_out line.
            if (SelectedNodeItem != null)
            {
                var regex = new Regex(@"lines/line\[kid='(ch\d|amp|ln_out)'\]$");

                var match = regex.Match(SelectedNodeItem.XPath);

                if (nodeItems.Count() == 0 && match.Success)
                {
                    // The event handler is switched on before the zone is set, so the property
                    // change on the item is handled.
                    SelectedNodeItem.SetEventHandler(true);
                    SelectedNodeItem.DeviceProperties.zone = zone;
                }
            }

            foreach (var nodeItem in nodeItems)
            {
                if (nodeItem != null)
                {
                    // Meeting a SIP device item ends the method at once: later items are not
                    // updated and no notification is sent.
                    if (nodeItem is SipDeviceItem)
                    {
                        return;
                    }

                    SiAuto.Main.LogObject("Found NodeItem", nodeItem);

                    nodeItem.SetEventHandler(true);
                    nodeItem.DeviceProperties.zone = zone;
                }
            }

            if (sendNotify)
                NotifySetZoneMemberReferences(endpoint, zone);
        }

        private static void NotifySetZoneMemberReferences(Endpoint endpoint, string primaryZone)
        {
            var message = new KeyValuePair<string, string>(endpoint.Username, primaryZone);
            // The username and zone are sent as a KeyValuePair through the MVVM Light default
            // messenger under the "setPrimaryZone" token.
            Messenger.Default.Send(message, "setPrimaryZone");
        }

        /// <summary>
        /// Called when [reset zone].
        /// </summary>
        /// <param name="zone">The zone.</param>
        private void OnReceiveResetZone(Zone zone)
        {
            SiAuto.Main.LogObject(Level.Debug, "OnReceiveResetZone", zone);
            // Deletes every line member of the group but keeps the group, its directory entry and
            // its zone members.
            var path = $"/domain/config/groups/group[username='{zone.UserName}']/line";
            EditData(path, ZapOperation.Delete);
        }


        /// <summary>
        /// Called when [delete zone].
        /// </summary>
        /// <param name="zone">The zone.</param>
        private void OnReceiveDeleteZone(Zone zone)
        {
            SiAuto.Main.LogObject(Level.Debug, "OnReceiveDeleteZone", zone);

            var profilePath = $"/config_endpoints/profile_set[creator='emt']/profile[ref='_avc{ zone.UserName }']";
            // The AVC flag is read before the profile is removed, because the endpoint loop below
            // still needs it after the profile is gone.
            var zoneAvcPlayer = _zap.GetData($"{profilePath}/ref")?[0] != null;
            if (zoneAvcPlayer)
            {
                // An empty AVC node username with putConfig true takes ConfigureAvcProfile's
                // delete branch.
                ConfigureAvcProfile(zone.UserName, "", profilePath, false, "", true);
            }

            // Removes the zone from the "destination" leaf list before its member references and
            // its group are deleted.
            _zap.DeleteFromLeafList("destination", zone.UserName);


            if (zone.Endpoints != null)
            {
                foreach (Endpoint endpoint in zone.Endpoints)
                {
                    RemoveZoneReference(endpoint);

                    if (zoneAvcPlayer)
                    {
                        string usernameEnd0 = Regex.Replace(endpoint.Username, @"\d$", "0");
                        RemoveAvcConfigFromEndpoint(usernameEnd0);
                    }
                }
            }
            // Removes the zone from allGroups, then the group itself, then its directory entry.
            var path = $"/domain/config/groups/group[username='allGroups']/group[.='{zone.UserName}']";
            EditData(path, ZapOperation.Delete);
            path = $"/domain/config/groups/group[username='{zone.UserName}']";
            EditData(path, ZapOperation.Delete);
            path = $"/domain/config/directory/dir[username='{zone.UserName}']";
            EditData(path, ZapOperation.Delete);
            // Runs after all deletes so the version and updated state cover the whole removal.
            SetVersionAndUpdated(true);
        }

        /// <summary>
        /// Called when [add zone].
        /// </summary>
        /// <param name="zone">The zone.</param>
        private void OnReceiveAddZone(Zone zone)
        {
            SiAuto.Main.LogObject(Level.Debug, "OnReceiveAddZone", zone);
            var zoneList = _zap.LoadGroups() as ZoneList;
            // The zone list's current count is passed along with the name when the zone is added
            // to the "destination" leaf list.
            _zap.AddToLeafList("destination", zone.UserName, zoneList.Count);
            SetVersionAndUpdated(true);

            var sb = new StringBuilder();
            sb.Append("<config>");

            // Display names are escaped for XML; the booleans are interpolated with bool.ToString,
            // so they appear as "True" or "False".
            sb.Append($"<directory><dir><username>{ zone.UserName }</username><display>{ System.Security.SecurityElement.Escape(zone.DisplayName) }</display><feature>group</feature></dir></directory>");
            // The new group is also added as a member of allGroups, which OnReceiveDeleteZone
            // removes again.
            sb.Append($"<groups><group><username>{zone.UserName}</username><display>{System.Security.SecurityElement.Escape(zone.DisplayName)}</display><is_basic_zone>{zone.IsBasicZone}</is_basic_zone><enabled>{zone.Enabled}</enabled></group><group><username>allGroups</username><group>{zone.UserName}</group></group></groups>");
            sb.Append("</config>");
            // A single Post to /domain/config creates the directory entry and both group entries
            // together.
            EditData("/domain/config", ZapOperation.Post, sb.ToString());
        }

        /// <summary>
        /// Finds the node item.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="nodeItem">The found node item.</param>
        /// <returns><c>true</c> if a node item was found.</returns>
        private bool FindNodeItem(string path, out NodeItem nodeItem)
        {
            nodeItem = null;
            // Without a first node the tree is empty and no search is made.
            var first = Nodes.GetFirst() as NodeItem;
            if (first == null)
                return false;

            var finder = new NodeItemFinder();

            // The search starts from the first node and matches by path; a null result means no
            // item was found.
            nodeItem = finder.FindMatchingNodes(first, path);

            return nodeItem != null;
        }
        /// <summary>
        /// Called when [receive action data].
        /// </summary>
        /// <param name="data">The data.</param>
        private void OnReceiveActionData(KeyValuePair<string, object> data)
        {

            SiAuto.Main.LogObject(Level.Debug, "OnReceiveActionData", data);

            string contents = string.Empty;

            var inputAction = data.Value as InputAction;

            SiAuto.Main.LogObject(Level.Debug, "inputAction", inputAction);

            var path = data.Key;

            string actionProperty = string.Empty;

            // A path with a numeric action kid, such as "/action[kid=3]", is written as a whole
            // action element with that kid.
            var regex = new Regex(@"/action\[kid=(\d+)]");
            var match = regex.Match(path);
            if (match.Success)
            {
                // A keyed action keeps the event it runs on (on_event), as the paste does.
                inputAction.OnCallEvent = inputAction.OnCallEvent ?? _zap.GetData(path + "/on_event")?[0]?.ToString();
                contents = inputAction.GetConfigString("action", match.Groups[1].Value);
                EditData(path, ZapOperation.Put, contents);
            }
            else
            {
                // Otherwise the last path segment names the property, so
                // ".../gpio[kid='gpio1']/on_press" gives "on_press".
                actionProperty = data.Key.Substring(path.LastIndexOf('/') + 1);
                contents = inputAction.GetConfigString(actionProperty);

                regex = new Regex(@"/gpio\[kid='(gpio\d)']");
                match = regex.Match(path);
                if (match.Success)
                {
                    // Cuts the path after its last ']' to reach the gpio node, and posts gpio_type
                    // "gpi" so the pin is set as an input before the action is written.
                    var gpioPath = data.Key.Substring(0, path.LastIndexOf(']') + 1);
                    EditData(gpioPath + "/gpio_type", ZapOperation.Post, "<gpio_type>gpi</gpio_type>");
                }

                EditData(path, ZapOperation.Put, contents);
            }

            var sequenceNumber = string.Empty;
            // The sequence number is appended only when positive; name "Door", comment "x" and
            // sequence 3 give "Door;x;3".
            if (inputAction.SequenceNumber > 0)
                sequenceNumber = $";{inputAction.SequenceNumber}";

            SetComment(path, inputAction.Name + ";" + inputAction.UserComment + sequenceNumber);

            // An inherited item that has no input actions yet gets this action added to it.
            if (FindInheritedInputActionItem(path, out NodeItem nodeItem, 0))
            {
                if (nodeItem.InputActions.Count == 0)
                    nodeItem.InputActions.Add(inputAction);
            }


            // Selects the item at the edited path in the component tree so the change is visible
            // to the user.
            if (FindNodeItem(path, out NodeItem nodeItem2))
            {
                SelectItem(nodeItem2, ComponentTreeView, true);
            }
        }
    }
}
