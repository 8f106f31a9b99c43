/*
 * Serves the device-settings editors: request handlers read list data from the `_zap` store and
 * reply through Messenger.Default, and data handlers turn edited objects back into store edits.
 * Each list entry arrives as a '|'-separated string of "key:value" fields. It is parsed into a
 * model object, and the whole list is sent under a token such as "requestedLets". Writes build
 * small XML fragments and pass them to EditData with a copy-merge, merge, offset, add or delete
 * operation, at a path whose predicate selects the entry by kid, name or port_id. Ethernet port
 * and power source lists join custom entries with profile entries, then are trimmed by the
 * endpoint's model as read from the store. Action calls and Modbus event rules are created through
 * modal prompts whose Closed handlers write the new entries and then reload the tree on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Gurock.SmartInspect;
using PAConfig.Controls;
using PAConfig.Properties;
using PAConfigData;
using PAConfigData.ActionCalls;
using PAConfigData.Devices;
using PAConfigData.Enums;
using PAConfigData.EventRules;
using PAConfigData.Interfaces;
using PAConfigModel.Interfaces;
using PAConfigModel.Models;
using PACommon;
using Telerik.Windows.Controls;


namespace PAConfig.ViewModel
{
    public partial class ComponentViewModel
    {

        /// <summary>
        /// Reads the pin code list at path and turns each entry into a PinCode. For example,
        /// "kid:3|pin:1234|username:op" gives Kid 3, Pin "1234" and UserName "op", with access
        /// level left at its default.
        /// </summary>
        private void OnReceivePinCodeRequest(string path)
        {
            var pinCodes = _zap.GetListData(path);
            // When the store returns null, nothing is sent, so listeners get no reply.
            // OnReceiveLetRequest sends an empty list in that case instead.
            if (pinCodes != null)
            {
                List<PinCode> requestedAudioSources = new List<PinCode>();

                foreach (var audioSource in pinCodes)
                {
                    var fields = audioSource.Split('|');
                    var newAudioSource = new PinCode();
                    foreach (var field in fields)
                    {
                        // A field with no ':' or with more than one splits into a count other than
                        // two and is skipped. Unknown keys are ignored, so their properties keep
                        // their defaults.
                        var pair = field.Split(':');
                        if (pair.Length == 2)
                        {
                            switch (pair[0])
                            {
                                case "kid":
                                    // ushort.Parse throws on a non-numeric value or one above
                                    // 65535, and that aborts the whole request.
                                    newAudioSource.Kid = ushort.Parse(pair[1]);
                                    break;
                                case "pin":
                                    newAudioSource.Pin = pair[1];
                                    break;
                                case "access_level":
                                    // Enum.Parse is case-sensitive here and also accepts a numeric
                                    // string. An unknown name throws.
                                    newAudioSource.PinCodeLevel = (AccessLevel)Enum.Parse(typeof(AccessLevel), pair[1]);
                                    break;
                                case "username":
                                    newAudioSource.UserName = pair[1];
                                    break;
                            }
                        }
                    }
                    requestedAudioSources.Add(newAudioSource);
                }
                Messenger.Default.Send(requestedAudioSources, "requestedPinCodes");
            }
        }

        /// <summary>
        /// The key is the list path and the value is the edited pin code. The fragment carries all
        /// four leaves, and it is merged into the entry whose kid matches.
        /// </summary>
        private void OnReceivePinCodeData(KeyValuePair<string, PinCode> pinCodeData)
        {
            var path = pinCodeData.Key;
            var pinCode = pinCodeData.Value;

            var pinCodeConfig = "<pin_code>" +
                                $"<kid>{pinCode.Kid}</kid>" +
                                $"<pin>{pinCode.Pin}</pin>" +
                                $"<access_level>{pinCode.PinCodeLevel}</access_level>" +
                                $"<username>{pinCode.UserName}</username>";
            pinCodeConfig += "</pin_code>";

            // For a path "/x/pin_code" and Kid 4, the target is "/x/pin_code[kid=4]". The kid
            // predicate is unquoted, unlike the name and port_id predicates below.
            EditData($"{path}[kid={pinCode.Kid}]", ZapOperation.ZAP_EDIT_xPATHOP_COPYMERGE, pinCodeConfig); // Use CopyMerge instead of Set method, to preserve custom PinCode configured leaves
        }

        private void OnReceiveDeletePinCodeData(string path)
        {
            // An empty payload is enough for a delete, because the path alone selects what goes.
            EditData(path, ZapOperation.Delete, "");
        }

        private void OnReceiveLetRequest(string path)
        {
            var lets = _zap.GetListData(path);

            // The list is created before the null check, so an empty list is still sent when the
            // store returns null.
            var requestedLets = new List<Let>();

            if (lets != null)
            {
                foreach (var audioSource in lets)
                {
                    var fields = audioSource.Split('|');
                    var newAudioSource = new Let();
                    foreach (var field in fields)
                    {
                        var pair = field.Split(':');
                        if (pair.Length == 2)
                        {
                            switch (pair[0])
                            {
                                case "kid":
                                    newAudioSource.Kid = ushort.Parse(pair[1]);
                                    break;
                                case "enabled":
                                    // bool.Parse accepts "True" or "false" in any case and throws
                                    // on anything else, such as "1".
                                    newAudioSource.Enabled = bool.Parse(pair[1]);
                                    break;
                                case "failed_counter":
                                    newAudioSource.FailedCounter = ushort.Parse(pair[1]);
                                    break;
                                case "let_description":
                                    newAudioSource.Description = pair[1];
                                    break;
                            }
                        }
                    }
                    requestedLets.Add(newAudioSource);
                }
            }

            Messenger.Default.Send(requestedLets, "requestedLets");
        }

        /// <summary>
        /// An enabled LET is copy-merged with all its leaves. A disabled one is deleted from the
        /// config instead, so no entry with enabled false is ever written.
        /// </summary>
        private void OnReceiveLetData(KeyValuePair<string, Let> letData)
        {
            var path = letData.Key;
            var let = letData.Value;

            string finalAction;
            if (let.Enabled)
            {
                var letConfig = "<let>" +
                                $"<kid>{let.Kid}</kid>" +
                                $"<enabled>{let.Enabled}</enabled>" +
                                $"<failed_counter>{let.FailedCounter}</failed_counter>" +
                                $"<let_description>{let.Description}</let_description>";
                letConfig += "</let>";
                
                finalAction = $"{path}[kid={let.Kid}]";
                EditData(finalAction, ZapOperation.ZAP_EDIT_xPATHOP_COPYMERGE, letConfig); // Use CopyMerge instead of Set method, to preserve custom LET configured leaves
            }
            else
            {
                // The delete payload names only the kid. The path's [kid=N] predicate already
                // selects the entry.
                var letConfig = "<let>" +
                                $"<kid>{let.Kid}</kid>" +
                                "</let>";
                
                finalAction = $"{path}[kid={let.Kid}]";
                EditData(finalAction, ZapOperation.Delete, letConfig);
            }
        }

        private void OnReceiveDeleteLetData(string path)
        {
            // Passes false for both of EditData's optional flags, where the pin code delete uses
            // their defaults.
            EditData(path, ZapOperation.Delete, "", false, false);
        }

        /// <summary>
        /// Reads the interface list. For the two known paths, it also fetches eth1's ipv4_cidr from
        /// the counterpart location: the __config#B endpoint for the global list, and the global
        /// config for that endpoint. Each Iface then carries that address as ValidateAddress. For
        /// any other path, ValidateAddress stays empty.
        /// </summary>
        private void OnReceiveIfaceRequest(string path)
        {
            var ifaces = _zap.GetListData(path);

            if (ifaces != null)
            {
                string validationAddress = string.Empty;

                if (path.Equals("/config/os_ip/interfaces/iface"))
                {
                    //look for the iface eth1 ip in the profile
                    var objects = _zap.GetData("/config_endpoints/endpoints/endpoint[username='__config#B']/config/os_ip/interfaces/iface[name='eth1']/ipv4_cidr");

                    if (objects?[0] != null)
                    {
                        validationAddress = objects[0].ToString();
                    }
                }
                else if (path.Equals("/config_endpoints/endpoints/endpoint[username='__config#B']/config/os_ip/interfaces/iface"))
                {
                    //look for the iface eth1 ip in the global config
                    var objects = _zap.GetData("/config/os_ip/interfaces/iface[name='eth1']/ipv4_cidr");

                    if (objects?[0] != null)
                    {
                        validationAddress = objects[0].ToString();
                    }
                }

                var requestedIfaces = new List<Iface>();
                foreach (var iface in ifaces)
                {
                    var fields = iface.Split('|');
                    var newIface = new Iface();
                    foreach (var field in fields)
                    {
                        var pair = field.Split(':');
                        if (pair.Length == 2)
                        {
                            switch (pair[0])
                            {
                                case "name":
                                    newIface.IfaceName = pair[1];
                                    // ValidateAddress is set only when the entry has a "name"
                                    // field, so an entry without one leaves it unset.
                                    newIface.ValidateAddress = validationAddress;
                                    break;
                                case "ipv4_cidr":
                                    newIface.IpAddress = pair[1];
                                    break;
                                case "use_dhcp":
                                    newIface.UseDhcp = bool.Parse(pair[1]);
                                    break;
                            }
                        }
                    }
                    requestedIfaces.Add(newIface);
                }
                // As with pin codes, a null list from the store sends no reply.
                Messenger.Default.Send(requestedIfaces, "requestedIfaces");
            }
        }

        /// <summary>
        /// Saves an interface. If the interface already had an address, audio receivers whose
        /// hostname equals the old IP are first moved to the new IP. Only then is the interface
        /// itself written.
        /// </summary>
        private void OnReceiveIfaceData(KeyValuePair<string, Iface> ifaceData)
        {
            var path = ifaceData.Key;
            var iface = ifaceData.Value;

            #region AudioControlProcessing
            var ifaceData1 = _zap.GetData($"{path}[name='{iface.IfaceName}']/ipv4_cidr");
            // The rewrite runs only when a stored address exists, so a new interface or an empty
            // address skips straight to the write.
            if (!string.IsNullOrEmpty(ifaceData1?.GetValue(0)?.ToString()))
            {
                string oldIp = ifaceData1[0].ToString().Split('/')[0];
                string newIp = iface.IpAddress.Split('/')[0];

                // Only the "hostname" pairs are kept. Each value holds the leaf's text before the
                // first ':' and its path after it.
                var pairs = _zap.GetListDataWithPaths("/config_endpoints/profile_set[creator='emt']/profile/config/audio/avc/avc_target/audiodata_receivers").Where(r => r.Key == "hostname");
                foreach (var pair in pairs)
                {
                    var parts = pair.Value.Split(':');
                    var fullPath = parts[0];
                    var hostPath = parts[1].Substring(0, parts[1].LastIndexOf('/'));

                    if (fullPath == oldIp)
                    {
                        var newPath = Regex.Replace(hostPath, @"hostname='[\w\.]+'", $@"hostname='{newIp}'");
                        // The receiver is re-added only if the delete succeeded, so it is never
                        // added under the new address while the old one remains.
                        if (EditData(hostPath, ZapOperation.Delete, ""))
                        {
                            EditData(newPath, ZapOperation.Add, $"<hostname>{newIp}</hostname>");
                        }
                    }
                } 
            }
            #endregion

            var ifaceConfig = "<iface>" +
                             $"<name>{iface.IfaceName}</name>" +
                             $"<ipv4_cidr>{iface.IpAddress}</ipv4_cidr>" +
                             $"<use_dhcp>{iface.UseDhcp}</use_dhcp>" +
                             "</iface>";
                        
            // Quotes the name in the predicate and copy-merges, so any other leaves of an existing
            // interface survive.
            EditData($"{path}[name='{iface.IfaceName}']", ZapOperation.ZAP_EDIT_xPATHOP_COPYMERGE, ifaceConfig);
        }

        /// <summary>
        /// Builds the port list for an endpoint. Custom ports are parsed first. For endpoint paths
        /// whose username has at least six digits, profile ports are then added and the list is
        /// trimmed by model. The result is sorted and sent.
        /// </summary>
        private void OnReceiveEthPortRequest(string path)
        {
            var ethPorts = _zap.GetListData(path);

            if (ethPorts != null)
            {
                var requestedEthPorts = new List<EthPort>();

                if (ethPorts.Count > 0)
                {
                    // Custom entries go in first. ParseRequestedEthPortData skips any entry
                    // already present, so a custom port outranks a profile port that EthPort
                    // equality treats as the same.
                    ParseRequestedEthPortData(ethPorts, requestedEthPorts);
                }

                // Now look for profile port, to adjust ports for device model and in case of an ActiveControl, maybe add the HDA port using the profile values
                var regex = new Regex(@"endpoint\[username='(\d{6,})'\]", RegexOptions.IgnoreCase); // match only at least 6 negits for username value
                var match = regex.Match(path);
                if (match.Success)
                {
                    // The profile is chosen from the username digits, as GetProfilePath shows.
                    var profilepath = GetProfilePath(match);

                    // Now look for profile port, to adjust ports for device model and in case of an ActiveControl, maybe add the HDA port using the profile values
                    ethPorts = _zap.GetListData(profilepath);
                    if (ethPorts != null && ethPorts.Count > 0)
                    {
                        ParseRequestedEthPortData(ethPorts, requestedEthPorts, true);
                    }
                    // Trimming happens after the merge, so it applies to custom and profile ports
                    // alike.
                    AdjustEthForDeviceModel(requestedEthPorts, match);
                }
                
                // Sorting uses EthPort's own comparison. The merge order decides precedence only,
                // not the display order.
                requestedEthPorts.Sort();  
                Messenger.Default.Send(requestedEthPorts, "requestedEthPorts");
            }
        }

        /// <summary>
        /// This method is trying to adjust the eth ports available, to the type of device model
        /// </summary>
        /// <param name="ethPorts"></param>
        private void AdjustEthForDeviceModel(List<EthPort> ethPorts, Match match)
        {
            // If no model is stored, the list is left unchanged. EAPFX- models lose Eth2. TKIS-,
            // IP-SPEAKER and LCM models get an empty list. Any other model keeps every port.
            if (GetEndpointModel(match, out var model))
            {
                if (model.StartsWith("EAPFX-"))
                {
                    // List.Remove finds the port through EthPort's Equals. A probe carrying only
                    // PortId removes the first entry that Equals accepts.
                    ethPorts.Remove(new EthPort {PortId = "Eth2"});
                }
                else if(model.StartsWith("TKIS-") || model.StartsWith("IP-SPEAKER") || model.StartsWith("LCM"))
                {
                    ethPorts.Clear();
                }
            }

        }

        /// <summary>
        /// Get profile path to look for the profile config

        /// </summary>
        /// <param name="usernameMatch"></param>
        /// <returns></returns>
        private static string GetProfilePath(Match usernameMatch)
        {
            string profilepath;
            // Group 1 is the run of digits captured from the username predicate.
            var dirno = usernameMatch.Groups[1].Value;

            // Requires two digits, then a 1 or a 5, then at least one more digit. For example,
            // "201234" has '1' as its third digit and gets _defaultCallPanels, while "203456"
            // falls back to _gui.
            var regex = new Regex(@"^\d{2}[15]\d+", RegexOptions.IgnoreCase);
            if (regex.Match(dirno).Success)
            {
                profilepath = "/config_endpoints/profile_set[creator='emt']/profile[ref='_defaultCallPanels']/config/os_ip/eth_switch/port";
            }
            else
            {
                profilepath = "/config_endpoints/profile_set[creator='emt']/profile[ref='_gui']/config/os_ip/eth_switch/port";
            }

            return profilepath;
        }

        /// <summary>
        /// Parses port entries, stamps each with fromProfile, and appends only those not already in
        /// ethPorts. Earlier calls therefore take precedence, and duplicates within one call are
        /// dropped too.
        /// </summary>
        private static void ParseRequestedEthPortData(List<string> requestedData, List<EthPort> ethPorts, bool fromProfile = false)
        {

            foreach (var ethPort in requestedData)
            {
                var fields = ethPort.Split('|');
                var newEthPort = new EthPort();
                foreach (var field in fields)
                {
                    var pair = field.Split(':');
                    if (pair.Length == 2)
                    {
                        switch (pair[0])
                        {
                            case "port_id":
                                newEthPort.PortId = pair[1];
                                break;
                            case "monitored":
                                newEthPort.Monitored = bool.Parse(pair[1]);
                                break;
                        }
                    }
                }

                // This flag later tells OnReceiveEthPortData whether to delete the port or
                // copy-merge it.
                newEthPort.FromProfile = fromProfile;

                if (!ethPorts.Contains(newEthPort))
                {
                    ethPorts.Add(newEthPort);
                }
            }
        }

        /// <summary>
        /// Saving a profile-origin port deletes any custom entry with that port_id, so the endpoint
        /// holds no override for it. A custom port is copy-merged with its monitored flag.
        /// </summary>
        private void OnReceiveEthPortData(KeyValuePair<string, EthPort> ethPortData)
        {
            var path = ethPortData.Key;
            var ethPort = ethPortData.Value;

            if (ethPort.FromProfile)
            {
                // This is a profile Eth Port, delete from custom config only if present
                EditData($"{path}[port_id='{ethPort.PortId}']", ZapOperation.Delete, "");
            }
            else
            {
                var ethPortConfig = "<port>" +
                                    $"<port_id>{ethPort.PortId}</port_id>" +
                                    $"<monitored>{ethPort.Monitored}</monitored>" +
                                    "</port>";

                EditData($"{path}[port_id='{ethPort.PortId}']", ZapOperation.ZAP_EDIT_xPATHOP_COPYMERGE, ethPortConfig);
            }
        }

        /// <summary>
        /// Works like OnReceiveEthPortRequest, with one difference. The profile list always comes
        /// from the _gui profile and is merged whether or not the path names an endpoint. Model
        /// trimming still needs the six-digit username match.
        /// </summary>
        private void OnReceivePowerSourceRequest(string path)
        {
            var powerSources = _zap.GetListData(path);
            
            if (powerSources != null)
            {
                var requestedPowerSources = new List<PowerSource>();

                if (powerSources.Count > 0)
                {
                    ParseRequestedPowerSourceData(powerSources, requestedPowerSources);
                }

                var profilepath = @"/config_endpoints/profile_set[creator='emt']/profile[ref='_gui']/config/power_sources/power_source";

                // Now look for profile power source
                powerSources = _zap.GetListData(profilepath);
                // Profile entries come after the custom ones, so a custom power source with an
                // equal identity wins.
                if (powerSources != null && powerSources.Count > 0)
                {
                    ParseRequestedPowerSourceData(powerSources, requestedPowerSources, true);
                }

                // To adjust power sources for device model
                var regex = new Regex(@"endpoint\[username='(\d{6,})'\]", RegexOptions.IgnoreCase); // match only at least 6 negits for username value
                var match = regex.Match(path);
                if (match.Success)
                {
                    AdjustPowerSourceForDeviceModel(requestedPowerSources, match);
                }
                
                requestedPowerSources.Sort();
                Messenger.Default.Send(requestedPowerSources, "requestedPowerSources");
            }
        }
        /// <summary>
        /// This method is trying to adjust the power sources available, to the type of device model
        /// </summary>
        /// <param name="powerSources"></param>
        /// <param name="match"></param>
        private void AdjustPowerSourceForDeviceModel(List<PowerSource> powerSources, Match match)
        {
            if (GetEndpointModel(match, out var model))
            {
                // The checks use exact Equals, so "ENA2400AC" does not hit the DC-only branch. An
                // unlisted model keeps both sources.
                if (model.Equals("ENA2400")) // ENA2400 DC only
                {
                    powerSources.Remove(new PowerSource { PowerSourceID = "ac_power" });
                }
                else if (model.Equals("ENA2400AC") || model.Equals("ENA2100AC") || model.Equals("ENA2200-AC2") || model.Equals("ENA2400-AC2")) // ENA2400AC AC only, ENA2100AC AC only, ENA2200 / ENA2400 series 2 AC only
                {
                    powerSources.Remove(new PowerSource { PowerSourceID = "dc_power" });
                }
            }
        }

        /// <summary>
        /// Same pattern as the port parser. Here the "kid" field becomes PowerSourceID, which is
        /// also the value the model trimming removes by.
        /// </summary>
        private static void ParseRequestedPowerSourceData(List<string> requestedData, List<PowerSource> powerSources, bool fromProfile = false)
        {

            foreach (var ethPort in requestedData)
            {
                var fields = ethPort.Split('|');
                var newPowerSource = new PowerSource();
                foreach (var field in fields)
                {
                    var pair = field.Split(':');
                    if (pair.Length == 2)
                    {
                        switch (pair[0])
                        {
                            case "kid":
                                newPowerSource.PowerSourceID = pair[1];
                                break;
                            case "monitored":
                                newPowerSource.Monitored = bool.Parse(pair[1]);
                                break;
                        }
                    }
                }

                newPowerSource.FromProfile = fromProfile;

                if (!powerSources.Contains(newPowerSource))
                {
                    powerSources.Add(newPowerSource);
                }
            }
        }

        /// <summary>
        /// A profile-origin source deletes its custom entry, as with Ethernet ports. Otherwise the
        /// source is copy-merged at a quoted kid predicate, unlike the unquoted kid used for pin
        /// codes and LETs.
        /// </summary>
        private void OnReceivePowerSourceData(KeyValuePair<string, PowerSource> powerSourceData)
        {
            var path = powerSourceData.Key;
            var powerSource = powerSourceData.Value;

            if (powerSource.FromProfile)
            {
                // This is a profile Power Source, delete from custom config only if present
                EditData($"{path}[kid='{powerSource.PowerSourceID}']", ZapOperation.Delete, "");
            }
            else
            {
                var powerSourceConfig = "<power_source>" +
                                        $"<kid>{powerSource.PowerSourceID}</kid>" +
                                        $"<monitored>{powerSource.Monitored}</monitored>" +
                                        "</power_source>";

                EditData($"{path}[kid='{powerSource.PowerSourceID}']", ZapOperation.ZAP_EDIT_xPATHOP_COPYMERGE, powerSourceConfig);
            }
        }


        /// <summary>
        /// Reads the model leaf of the endpoint named by the match. For username 201234 the path is
        /// "/config_endpoints/endpoints/endpoint[username='201234']/config/model". Returns true
        /// only for a non-empty model, and model is empty whenever it returns false.
        /// </summary>
        private bool GetEndpointModel(Match usernameMatch, out string model)
        {
            // Retrieves the model for the endpoint
            model = string.Empty;
            var username = usernameMatch.Groups[1].Value;
            var modelPath = $"/config_endpoints/endpoints/endpoint[username='{username}']/config/model";
            var modelResult = _zap.GetData(modelPath);
            if (modelResult != null && modelResult[0] != null)
            {
                model = modelResult[0].ToString();
            }
            return !string.IsNullOrEmpty(model);
        }

        /// <summary>
        /// For program usernames, the program is taken out of lines and sequence groups before its
        /// directory entry is deleted. The cached endpoint and source lists are cleared only if
        /// that delete succeeds.
        /// </summary>
        private void OnReceiveDeleteDirno(string username)
        {
            SiAuto.Main.LogString(Level.Debug, "Receive Delete Dirno Request", username);
            if (CommonFunctions.IsUsernameProgram(username, _currentProject.DirnoRangeIndex))
            {
                RemoveProgramFromLines(username);
                RemoveProgramFromSequenceGroups(username);
            }

            var findPath = $"/domain/config/directory/dir[username='{username}']";
            if (EditData(findPath, ZapOperation.Delete, ""))
            {
                audioSourceList.Clear();
                deviceEndpointList.Clear();
                externalEndpointList.Clear();
                externalSourceList.Clear();
                audioSourceWithOutputList.Clear();
                allEndpointsList.Clear();
            }
        }

        private void OnReceiveDeleteFlowire(string username)
        {
            SiAuto.Main.LogString(Level.Debug, "Receive Delete Flowire Request", username);

            // Delete from directory
            var findPath = $"/domain/config/directory/dir[username='{username}']";
            // The directory delete's result is ignored. Only the endpoint delete below decides
            // whether allEndpointsList is cleared.
            EditData(findPath, ZapOperation.Delete, "", false, false);

            // Delete from endpoints

            findPath = $"/config_endpoints/endpoints/endpoint[username='{username}']";

            if (EditData(findPath, ZapOperation.Delete, ""))
            {
                allEndpointsList.Clear();
            }
        }

        /// <summary>
        /// A PaDevice has the id from the key written into its trunk_id node, and that node's
        /// children are copy-merged into the directory. A non-empty comment is added and the tree
        /// reloads. Any other value is merged at the key path as text. Both branches set the reboot
        /// request in the project and its file.
        /// </summary>
        private async Task OnReceiveNewSipDeviceDataAsync(KeyValuePair<string, object> passedData)
        {
            var localMessageData = passedData.Value;
            string localConfig = string.Empty;
            string editPath = "/domain/config/directory";
            if (localMessageData is PaDevice)
            {
                // For a key containing "id='7'", group 1 is "7", and that becomes the trunk_id
                // text.
                Match match = Regex.Match(passedData.Key, @"id='(\d+)'");
                if (match.Success)
                {
                    var node = ((PaDevice)localMessageData).DirectoryData.SelectSingleNode("//trunk_id");
                    if (node != null)
                    {
                        node.InnerText = match.Groups[1].Value;
                        localConfig = ((PaDevice)localMessageData).DirectoryData.InnerXml;
                    }
                }

                // When the id or the trunk_id node is missing, localConfig is still empty, and
                // EditData is called with an empty payload.
                EditData(editPath, ZapOperation.ZAP_EDIT_xPATHOP_COPYMERGE, localConfig);
                // InnerXml of CommentData is used, so only its children are added under /comments,
                // and only when a text node exists with content.
                var comment = ((PaDevice) localMessageData).CommentData.SelectSingleNode("//text");
                if (comment != null)
                {
                    if (!String.IsNullOrEmpty(comment.InnerText))
                    {
                        EditData("/comments", ZapOperation.Add, ((PaDevice)localMessageData).CommentData.InnerXml);
                    }
                }
                await ReloadDataTreeAsync(SelectedNodeItem, ComponentTreeView, false);
            }
            else
            {
                localConfig = localMessageData.ToString();
                EditData(passedData.Key, ZapOperation.ZAP_EDIT_xPATHOP_MERGE, localConfig);
            }

            _currentProject.RequestControllerReboot = true;
            _configProjectFileService.SetConfigSystemElement("RequestControllerReboot", true, _currentProject.Path);
        }

        /// <summary>
        /// Like the SIP device handler, but ConfigData's children are wrapped in &lt;sip_trunks&gt;
        /// only when an id node exists anywhere inside it. A non-PaDevice value uses the offset
        /// operation, and no reboot is requested.
        /// </summary>
        private async Task OnReceiveNewSipTrunkDataAsync(KeyValuePair<string, object> passedData)
        {
            var localMessageData = passedData.Value;
            string localConfig = string.Empty;
            string editPath = "/domain/config/sip_trunks";
            if (localMessageData is PaDevice)
            {
                XmlNode outerCfg = ((PaDevice)localMessageData).ConfigData;
                if (outerCfg.SelectSingleNode("//id") != null)
                {
                    localConfig = $"<sip_trunks>{outerCfg.InnerXml}</sip_trunks>";
                }

                EditData(editPath, ZapOperation.ZAP_EDIT_xPATHOP_COPYMERGE, localConfig);
                var comment = ((PaDevice)localMessageData).CommentData.SelectSingleNode("//text");
                if (comment != null)
                {
                    if (!String.IsNullOrEmpty(comment.InnerText))
                    {
                        EditData("/comments", ZapOperation.Add, ((PaDevice)localMessageData).CommentData.InnerXml);
                    }
                }
                await ReloadDataTreeAsync(SelectedNodeItem, ComponentTreeView, false);
            }
            else
            {
                localConfig = localMessageData.ToString();
                EditData(passedData.Key, ZapOperation.ZAP_EDIT_xPATHOP_OFFSET, localConfig);
            }
        }

        private void OnActionCallDropped(KeyValuePair<NodeItem, ActionCall> action)
        {
            var dirnos = _zap.GetListData(@"/domain/config/directory/dir[feature='action']");
            // MaxActionCalls is the limit on action dirnos. When it is reached, the dialog is replaced by an
            // alert.
            if (dirnos.Count < Constants.MaxActionCalls)
            {
                // The prompt is told how many more calls fit. With a limit of 20 and 15 existing
                // action entries, it would offer 5.
                AddActionCalls addActionCallsPrompt = new AddActionCalls(Constants.MaxActionCalls - dirnos.Count);
                // The handler is attached before ShowDialog, so it runs when the dialog closes.
                addActionCallsPrompt.Closed += OnActionCallPromptClosed;
                addActionCallsPrompt.ShowDialog();

            }
            else
            {
                RadWindow.Alert(Strings.ActionEditor_MaxNumberConfigured);
                return;
            }
        }

        /// <summary>
        /// Continues only when the dialog was confirmed and returned non-empty text. Cancel, close,
        /// or an empty entry all leave the config untouched.
        /// </summary>
        private void OnActionCallPromptClosed(object sender, WindowClosedEventArgs e)
        {
            if (!e.DialogResult.HasValue)
            {
                return;
            }

            if (!e.DialogResult.Value)
            {
                return;
            }

            if (String.IsNullOrEmpty(e.PromptResult))
            {
                return;
            }

            AddActionDirectoryNumbers(e.PromptResult);
        }

        private void AddActionDirectoryNumbers(string numbers)
        {
            // int.Parse throws if the prompt text is not a whole number.
            int addNumbers = int.Parse(numbers);
            // As "a|b|name:number" entries, the number last (a list entry ends in its display,
            // which the user may rename).
            var dirnos = _zap.GetLeafListData(@"/domain/config/directory/dir[feature='action']/username").Select(x => $"dir|action|username:{x}").ToList();
            // Ascending order matters: HandleActionStringRange stops at the first gap, so it needs
            // the numbers in rising order.
            dirnos.Sort(new DirnoComparer()); // Ascending order
            int dirnoIndex = _currentProject.DirnoRangeIndex;

            string config = BuildActionCallConfigString(addNumbers, dirnos, dirnoIndex);

            // All new entries go in one copy-merge, and this calls the store directly rather than
            // the EditData wrapper.
            _zap.EditData("/domain/config/directory", ZapOperation.ZAP_EDIT_xPATHOP_COPYMERGE, $"<directory>{config}</directory>", false);

            audioSourceList.Clear();
            audioSourceWithOutputList.Clear();
            // Runs at once when already on the UI thread, and is otherwise queued to the
            // dispatcher.
            DispatcherHelper.CheckBeginInvokeOnUI(async () =>
            {
                await ReloadDataTreeAsync(SelectedNodeItem, ComponentTreeView, false);
            });
        }

        /// <summary>
        /// Fills free slots in range 98 first, then range 99, one slot per iteration. Example with
        /// dirnoIndex 3 and existing 98301, 98302 and 98304: slot 3 is free, so its entry is
        /// appended, and "new|new|new:98303" is inserted so the next pass sees it taken. Requests
        /// that fit neither range are not added.
        /// </summary>
        private static string BuildActionCallConfigString(int addNumbers, List<string> dirnos, int dirnoIndex)
        {
            // Build new action calls
            
            StringBuilder sb = new StringBuilder();
            int addedCounter = 0;
            for (int i = 1; i <= addNumbers; i++)
            {
                // The anchored pattern keeps only entries ending in ":98" + index + two digits.
                // With index 3 it keeps ":98307" but not ":983071".
                var result = HandleActionStringRange(dirnos.Where(x => Regex.IsMatch(x, $@":98{dirnoIndex}\d\d$")), dirnoIndex, 98, sb);
                if (result.Item1)
                {
                    addedCounter++;
                    sb.Append(CommonFunctions.GetActivCallDirno(result.Item2, dirnoIndex, 98));
                    // The insert position does not need to be exact, because the list is re-sorted
                    // right after. The placeholder follows the "a|b|name:number" shape the parser
                    // splits.
                    dirnos.Insert(result.Item2 - 1, $@"new|new|new:98{dirnoIndex}{result.Item2.ToString("00")}");
                    dirnos.Sort(new DirnoComparer()); // Ascending order
                }
            }

            // Only the shortfall is attempted in range 99. For example, asking for 5 with 2 added
            // in range 98 tries 3 more here.
            if (addedCounter < addNumbers)
            {
                // Couldn't add all programs in the specified range (98), insert in range 99

                for (int i = 1; i <= addNumbers - addedCounter; i++)
                {
                    var result = HandleActionStringRange(dirnos.Where(x => Regex.IsMatch(x, $@":99{dirnoIndex}\d\d$")), dirnoIndex, 99, sb);
                    if (result.Item1)
                    {
                        sb.Append(CommonFunctions.GetActivCallDirno(result.Item2, dirnoIndex, 99));
                        dirnos.Insert(result.Item2 - 1, $@"new|new|new:99{dirnoIndex}{result.Item2.ToString("00")}");
                        dirnos.Sort(new DirnoComparer()); // Ascending order
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Walks the ascending entries and returns the first free two-digit slot. Numbers 1..99
        /// count as available; 100, meaning all are taken, does not.
        /// </summary>
        private static Tuple<bool,int> HandleActionStringRange(IEnumerable<string> dirnos, int dirnoIndex, int dirnoPrefix, StringBuilder builder)
        {
            bool available = false;
            int number = 1;
            foreach (var dirno in dirnos)
            {
                // "dir|action|username:98307" goes to "username:98307", then "98307", then "07",
                // which parses to 7. This assumes a single-digit range index, so the slot is the
                // last two characters.
                var dirnoString = dirno.Split('|')[2].Split(':')[1].Substring(3);
                var dirnoFromFile = int.Parse(dirnoString);

                //Check the Dirno directly
                if (number < dirnoFromFile)
                    break;

                // Moves past the taken number. After 01 and 02, the next candidate is 3.
                number = dirnoFromFile + 1;
            }

            if (number >= 1 && number < 100)
            {
                available = true;
            }

            return new Tuple<bool, int>(available, number);
        }

        private void OnEventRuleDropped(KeyValuePair<NodeItem, EventRule> item)
        {
            RequestEventRuleNumber();
        }

        /// <summary>
        /// A non-empty coilNumber prefills the prompt, which is how a duplicate coil is asked for
        /// again.
        /// </summary>
        private void RequestEventRuleNumber(string coilNumber = "")
        {
            AddEventRule addEventRulePrompt = new AddEventRule(coilNumber);
            addEventRulePrompt.Closed += EventRulePromptClosed;
            addEventRulePrompt.ShowDialog();
        }

        /// <summary>
        /// Same guard as the action prompt: only a confirmed, non-empty result adds a rule.
        /// </summary>
        private void EventRulePromptClosed(object sender, WindowClosedEventArgs e)
        {
            if (!e.DialogResult.HasValue)
            {
                return;
            }

            if (!e.DialogResult.Value)
            {
                return;
            }

            if (String.IsNullOrEmpty(e.PromptResult))
            {
                return;
            }

            AddModbusEvent(e.PromptResult);
        }

        /// <summary>
        /// Checks existing rule names for this coil. If none is found, it adds the pair of rules
        /// and reloads the tree. If the coil exists, it reopens the prompt with that number. A null
        /// rule list does nothing.
        /// </summary>
        private void AddModbusEvent(string coilNumber)
        {
            string path = "/config/event_rules/rule";
            var modbusRules = _zap.GetListData(path);
            if (modbusRules != null)
            {
                bool eventNumberDoesntExist = true;
                foreach (var rule in modbusRules)
                {
                    string[] properties = rule.Split('|');
                    // Only the first field is checked, so a rule whose name is not listed first is
                    // never compared.
                    if (properties[0].StartsWith("name:"))
                    {
                        // For a name such as "modbus12#0", group 1 is "12", which is compared as
                        // text with the prompt value.
                        Match match = Regex.Match(properties[0].Split(':')[1], @"^modbus(\d+)#0|1$");
                        if (match.Success)
                        {
                            if (match.Groups[1].Value == coilNumber)
                            {
                                eventNumberDoesntExist = false;
                                break;
                            }
                        }
                    }
                }
                if (eventNumberDoesntExist)
                {
                    AddModBusEventHandlers(coilNumber);
                    DispatcherHelper.CheckBeginInvokeOnUI(async() =>
                    {
                        await ReloadDataTreeAsync(SelectedNodeItem, ComponentTreeView, false);
                    });
                    
                }
                else
                {
                    RequestEventRuleNumber(coilNumber);
                    return;
                }
            }

        }

        /// <summary>
        /// Adds two rules per coil, named modbusN#0 and modbusN#1, one for each value of modbus
        /// index N. Each has action id 1 and an empty rpc element.
        /// </summary>
        private void AddModBusEventHandlers(string coilNumber)
        {
            // Build new EventRule config string
            StringBuilder sb = new StringBuilder();

            sb.Append("<event_rules><rule>");
            sb.Append($"<name>modbus{coilNumber}#0</name>");
            sb.Append("<condition><modbus>");
            sb.Append($"<index>{coilNumber}</index><value>0</value>");
            sb.Append("</modbus></condition>");
            sb.Append("<action>");
            sb.Append("<id>1</id>");
            sb.Append("<rpc></rpc>");
            sb.Append("</action>");
            sb.Append("</rule>");

            sb.Append("<rule>");
            sb.Append($"<name>modbus{coilNumber}#1</name>");
            sb.Append("<condition><modbus>");
            sb.Append($"<index>{coilNumber}</index><value>1</value>");
            sb.Append("</modbus></condition>");
            sb.Append("<action>");
            sb.Append("<id>1</id>");
            sb.Append("<rpc></rpc>");
            sb.Append("</action>");
            sb.Append("</rule></event_rules>");

            // The Add operation appends both rules in one edit.
            _zap.EditData("config/event_rules", ZapOperation.Add, sb.ToString(), false);

        }

        /// <summary>
        /// Collects one value per directory entry: the first field starting with requestedLeaf. For
        /// example, "username" applied to "...|username:201234" yields "201234". Entries without
        /// that field add nothing.
        /// </summary>
        private void OnReceiveRequestDirectory(string requestedLeaf)
        {
            string path = @"/domain/config/directory/dir";
            var dirnos = _zap.GetListData(path);
            if (dirnos != null)
            {
                var requestedDirnos = new List<string>();

                foreach (var dir in dirnos)
                {
                    var fields = dir.Split('|');
                    foreach (var field in fields)
                    {
                        if (field.StartsWith(requestedLeaf))
                        {
                            var pair = field.Split(':');
                            // The match is by prefix, so any field name that begins with
                            // requestedLeaf is taken. Its text after the first ':' is what gets
                            // collected.
                            requestedDirnos.Add(pair[1]);
                            break;
                        }
                    }
                }
                Messenger.Default.Send(requestedDirnos, "requestedDirnos");
            }
        }

        /// <summary>
        /// Writes the value at the given path with the offset operation, calling the store
        /// directly.
        /// </summary>
        private void OnReceiveSetSipPriorities(KeyValuePair<string, string> action)
        {
            string findPath = action.Key;
            string value = action.Value;
            _zap.EditData(findPath, ZapOperation.ZAP_EDIT_xPATHOP_OFFSET, value, false);
        }
    }
}
