/*
 * Turns AVC receiver selections and line-input items into XML fragments that are written through
 * EditData to configuration paths, and also answers string notification requests, restores tree
 * selection and expansion, and shows error and credential dialogs. OnReceiveAvcTargetReceivers is
 * the entry point for receiver changes. It resolves an AVC id, collects device data with
 * GetAvcDevices, refreshes the remotes and rebuilds the AVC profile's hostname list through
 * updateAvcReceiversHostname. It then writes either one endpoint's avc section and player
 * destination, or the player profile for a group. The credential prompt's Closed handlers all pass
 * into HandlePromptResult, which stores the entered credentials in amcCredentials before calling
 * the caller's success callback.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using PAConfigModel.Models;
using PAConfigData;
using System.Windows;
using Telerik.Windows.Controls;
using System.Windows.Controls;
using PAConfigData.Enums;
using System.Text;
using PAConfigModel.Helpers;
using PAConfig.Properties;
using System.Text.RegularExpressions;
using System.Collections;
using PAConfig.Controls;
using System.Linq;
using PACommon;

namespace PAConfig.ViewModel
{
    public partial class ComponentViewModel
    {
        #region Methods
        /// <summary>
        /// Rebuilds the complete avc_target for the profile _avc{avcId}. The target holds a
        /// local=false flag, then one audiodata_receivers entry per value in kvp.Value, then one
        /// entry per qualifying endpoint's eth0 address.
        /// </summary>
        private void updateAvcReceiversHostname(KeyValuePair<string, Dictionary<string, string>> kvp)
        {
            // GetAvcDevices fills all three collections, but only avcRemotes is read in this
            // method.
            var localAbStatus = new Dictionary<string, string>();
            var remoteSystemIps = new Dictionary<string, List<string>>();
            var avcRemotes = new List<string>();

            string avcId = kvp.Key;
            var remoteReceiversList = kvp.Value;

            GetAvcDevices(avcId, localAbStatus, remoteSystemIps, avcRemotes);

            // Selects the avc_target under profile _avc{avcId} in the emt profile set. The
            // fragment built below is sent to that path with EDIT, or the node is deleted.
            string stAddrHostnameModPath = $"/config_endpoints/profile_set[creator='emt']/profile[ref='_avc{avcId}']/config/audio/avc/avc_target";

            StringBuilder st_xml_hostname_mod = new StringBuilder();
            int iCnt = remoteReceiversList.Count(x => !x.Key.Equals("RemoteSelectionStrategy"));
            st_xml_hostname_mod.Append("<avc_target>");
            st_xml_hostname_mod.Append("<local>false</local>");

            foreach (var kp in remoteReceiversList.Where(x => !x.Key.Equals("RemoteSelectionStrategy")))
            {
                st_xml_hostname_mod.Append("<audiodata_receivers>");
                st_xml_hostname_mod.Append("<hostname>" + kp.Value + "</hostname>");
                st_xml_hostname_mod.Append("</audiodata_receivers>");
            }

            // An endpoint under the first root node qualifies only if it has a device type, its
            // UserName is one GetAvcDevices returned in avcRemotes, and its AvcReceiver flag is
            // set.
            var endpointNodes = Nodes[0].Items?.Where(x => x.EndpointDeviceType != null)
                .Where(x => avcRemotes.Contains((x as EndpointItem).UserName))
                .Where(x => (x as EndpointItem).AvcReceiver).ToArray();
            foreach (EndpointItem item in endpointNodes)
            {
                var st_ip_addr = _zap.GetData($"/config_endpoints/endpoints/endpoint[username='{item.UserName}']/config/os_ip/interfaces/iface[name='eth0']/ipv4_cidr");
                if (st_ip_addr != null && st_ip_addr[0] != null)
                {
                    var ip_cidr_split = st_ip_addr[0].ToString().Split('/');
                    if (!ip_cidr_split[0].Equals("0.0.0.0"))
                    {
                        st_xml_hostname_mod.Append("<audiodata_receivers>");
                        st_xml_hostname_mod.Append("<hostname>" + ip_cidr_split[0] + "</hostname>");
                        st_xml_hostname_mod.Append("</audiodata_receivers>");
                    }
                }
            }

            st_xml_hostname_mod.Append("</avc_target>");

            // This count includes the strategy entry and every qualifying endpoint, even an
            // endpoint skipped for 0.0.0.0. Delete is therefore chosen only when kvp.Value and the
            // endpoint list are both empty.
            iCnt = endpointNodes.Count() + remoteReceiversList.Count();

            EditData(stAddrHostnameModPath, iCnt > 0 ? ZapOperation.EDIT : ZapOperation.Delete, st_xml_hostname_mod.ToString(), false, false);
        }

        // This only deals with receiving the remote systems/receivers etc.
        private void OnReceiveAvcTargetReceivers(KeyValuePair<string, Dictionary<string, string>> kvp)
        {
            // A key that does not parse as an integer causes nothing to be written. A numeric key
            // names either an AVC group profile or an endpoint username.
            if (int.TryParse(kvp.Key, out int iId))
            {
                var localAbStatus = new Dictionary<string, string>();
                var remoteSystemIps = new Dictionary<string, List<string>>();
                var avcRemotes = new List<string>();

                string st_avc_mod_path = "";
                bool single_device = false;
                string avcId = "";
                // The loaded zone list is used only by FindPrimaryZone in the single-device
                // branch.
                var rootNodes = _zap.LoadGroups(false, false) as ZoneList;
                // Ids checked against 9001 to 9250 are group ids whose _avc profile is edited, so
                // "9005" targets profile _avc9005. Any other number, such as "123456", is an
                // endpoint username. Its AVC id is the primary zone that FindPrimaryZone finds for
                // it.
                if (CommonFunctions.IsNumberValid(iId, 9001, 9250))
                {
                    st_avc_mod_path = $"/config_endpoints/profile_set[creator='emt']/profile[ref='_avc{kvp.Key}']/config/audio/avc/avc_target";
                    avcId = kvp.Key;
                }
                else
                {
                    st_avc_mod_path = $"/config_endpoints/endpoints/endpoint[username='{kvp.Key}']/config/audio/avc";
                    single_device = true;
                    avcId = FindPrimaryZone(rootNodes, kvp.Key);
                }

                // The collections are filled for the resolved group id, not the raw key, so a
                // single endpoint works with its zone's devices.
                GetAvcDevices(avcId, localAbStatus, remoteSystemIps, avcRemotes);

                updateAvcReceiversRemotes(avcRemotes);

                // Places the local entries in a separate dictionary paired with avcId, which is
                // the shape updateAvcReceiversHostname expects.
                var localAbStatusKVlist = new Dictionary<string, string>();
                foreach (var item in localAbStatus)
                {
                    localAbStatusKVlist.Add(item.Key, item.Value);
                }

                var localAbStatusKV = new KeyValuePair<string, Dictionary<string, string>>(avcId, localAbStatusKVlist);

                // Rebuilds the group profile's hostname list from local devices before the
                // incoming receivers are written below.
                updateAvcReceiversHostname(localAbStatusKV);

                var remoteReceiversList = kvp.Value;

                var st_xml_mod = new StringBuilder();

                // The strategy entry is not counted. A map holding only RemoteSelectionStrategy
                // counts as zero and leads to the Delete operations below.
                int iCnt = remoteReceiversList.Count(x => !x.Key.Equals("RemoteSelectionStrategy"));

                // Only one device?
                if (single_device)
                {
                    var st_xml_avc_player_mod = $"<destination>{kvp.Key}</destination>";

                    // Selects only the destination element equal to this endpoint inside profile
                    // _avcPlayer{avcId}, so Add or Delete affects just this endpoint's entry.
                    string st_avc_player_path = $"/config_endpoints/profile_set[creator='emt']/profile[ref='_avcPlayer{avcId}']/destination[.='{kvp.Key}']";
                    if (iCnt > 0)
                    {
                        // Add receivers to AVC.
                        st_xml_mod.Append("<avc>"); // AVC tag needed since AVC section is wrapped inside.
                        st_xml_mod.Append("<avc_target>");
                        // For a single device, avc_id is the endpoint's own username.
                        st_xml_mod.Append("<avc_id>" + kvp.Key + "</avc_id>");
                        foreach (var kp in remoteReceiversList.Where(x => !x.Key.Equals("RemoteSelectionStrategy")))
                        {
                            st_xml_mod.Append("<audiodata_receivers>");
                            st_xml_mod.Append("<hostname>" + kp.Value + "</hostname>");
                            st_xml_mod.Append("</audiodata_receivers>");
                        }

                        st_xml_mod.Append("</avc_target>");
                        st_xml_mod.Append("</avc>");
                    }

                    // When receivers exist, assign player destination first. (Same check as above.)
                    EditData($"{st_avc_player_path}", iCnt > 0 ? ZapOperation.Add : ZapOperation.Delete, st_xml_avc_player_mod, false, false);

                    // Adds the endpoint's avc section with its receiver list when receivers exist.
                    // Otherwise it deletes the section using the empty fragment.
                    EditData(st_avc_mod_path, iCnt > 0 ? ZapOperation.Add : ZapOperation.Delete, st_xml_mod.ToString(), false, false);
                }
                else
                {
                    // Joins avcRemotes with semicolons, so ["A1","B2"] becomes "A1;B2". An empty
                    // list leaves an empty string.
                    string remoteIps = string.Empty;
                    foreach (var remoteip in avcRemotes)
                    {
                        if (remoteIps.Length > 0) remoteIps += ";";
                        remoteIps += remoteip;
                    }

                    // FirstOrDefault on a dictionary returns a default pair when the key is
                    // absent, so strategyValue.Value is then null.
                    var strategyValue = remoteReceiversList.FirstOrDefault(x => x.Key.Equals("RemoteSelectionStrategy"));

                    foreach (var target in remoteReceiversList.Where(x => !x.Key.Equals("RemoteSelectionStrategy")))
                    {
                        // A receiver key missing from remoteSystemIps gives a default pair, with a
                        // null key and null list, to ConfigureAvcPlayer.
                        var remoteReceiver = remoteSystemIps.FirstOrDefault(x => x.Key == target.Key);
                        ConfigureAvcPlayer(remoteIps, remoteReceiver, false);
                    }

                    if (remoteReceiversList.Count(x => !x.Key.Equals("RemoteSelectionStrategy")) > 0)
                    {
                        // Each remote system whose own avc_id equals its username is added as a
                        // source using output out_1. An empty remoteIps splits into a single empty
                        // name.
                        foreach (var system in remoteIps.Split(';'))
                        {
                            var remoteData = _zap.GetData($"/config_endpoints/endpoints/endpoint[username='{system}']/config/audio/avc/avc_target/avc_id");
                            if (remoteData?[0]?.ToString() == system)
                            {
                                remoteSystemIps.Add(system, new List<string> {"out_1"});
                            }
                        }

                        var st_avc_player_path = $"/config_endpoints/profile_set[creator='emt']/profile[ref='_avcPlayer{kvp.Key}']";
                        // The profile id passed on is kvp.Key only when at least one remote system
                        // was collected. Otherwise an empty string is passed.
                        ConfigureAvcPlayerProfile(remoteSystemIps, (remoteSystemIps.Count>0 ? kvp.Key : ""), strategyValue.Value, st_avc_player_path);
                    }
                }
            }
        }

        private void OnReceiveLineInItem(Tuple<LineInItem, string, string> item)
        {
            LineInItem node = item.Item1;

            // Match a string with a six digit (at least) number in it.
            Match m = Regex.Match(node.GetEndpointUsername(), @"\d{6,}");

            // Nothing is written unless the endpoint username contains a run of six or more
            // digits. That whole first run becomes the endpoint username, so "ep_1234567_x" gives
            // "1234567".
            if (m.Success)
            {
                string endpointUsername = m.Value;

                // Kids ln1 and ln2 both map to line id ln1, and every other kid maps to ln_in.
                string st_kid = node.LineInKid.Equals("ln1") || node.LineInKid.Equals("ln2") ? "ln1" : "ln_in";

                // The header text is escaped because it is embedded as element content in the
                // directory XML.
                string st_display = node.RootNodeItem.Header + ", Audio Input";

                string st_xml = "<dir>" +
                    "<username>" + node.DirectoryNumber + "</username>" +
                    "<display>" + System.Security.SecurityElement.Escape(st_display) + "</display>" +
                    "<feature>line</feature>" +
                    "<endpoint>" + endpointUsername + "</endpoint>" +
                    "<line_id>" + st_kid + "</line_id>" +
                    "</dir>";

                EditData($"/domain/config/directory/dir[username='{node.DirectoryNumber}']", ZapOperation.EDIT, st_xml);

                // Gain is written only for ln1 and ln2. Impedance is written only when it is
                // non-empty.
                string st_gain_xml = node.LineInKid.Equals("ln1") || node.LineInKid.Equals("ln2") ?
                        $"<gain>{node.Gain}</gain>" : string.Empty;

                string st_impedance = !string.IsNullOrEmpty(node.Impedance) ?
                    $"<impedance>{node.Impedance}</impedance>" : string.Empty;

                // The two phantom-mic elements are written together, and only when both values are
                // set.
                string st_phantom_mic_enable = node.PhantomMic.HasValue && node.PhantomMicMonitoring.HasValue ?
                    $"<ph_mic_enable>{node.PhantomMic}</ph_mic_enable>" +
                    $"<ph_mic_monitor_enable>{node.PhantomMicMonitoring}</ph_mic_monitor_enable>" :
                    string.Empty;

                string st_pilot_tone_enable = node.PilotToneSensing.HasValue ?
                    $"<pilot_tone_sensing_enable>{node.PilotToneSensing}</pilot_tone_sensing_enable>" :
                    string.Empty;

                // ln1 and mic record from mic_input. Everything else, including ln2 (which uses
                // line id ln1), records from line_input.
                string st_recorder = node.LineInKid.Equals("ln1") || node.LineInKid.Equals("mic")
                    ? $"<recorder><device>mic_input</device></recorder>"
                    : $"<recorder><device>line_input</device></recorder>";

                st_xml = "<line>" +
                    "<kid>" + st_kid + "</kid>" +
                    "<username>" + node.DirectoryNumber + "</username>" +
                    st_gain_xml +
                    st_impedance +
                    st_phantom_mic_enable +
                    st_pilot_tone_enable +
                    st_recorder +
                    "</line>";

                // The ln1 and ln2 lines are edited, while other kids are added. Program directory
                // entries are written only when the line write reports success and at least one
                // program exists. Each entry links the program username to this endpoint and line
                // id.
                if (EditData(
                        $"/config_endpoints/endpoints/endpoint[username='{endpointUsername}']/config/lines/line[kid='{st_kid}']",
                        node.LineInKid.Equals("ln1") || node.LineInKid.Equals("ln2") ? ZapOperation.EDIT : ZapOperation.Add,
                        st_xml)
                    && node.AudioPrograms.Count > 0)
                {
                    foreach (var prog in node.AudioPrograms)
                    {
                        st_xml = $"<dir>" +
                            $"<username>{prog.GetProgramUsername()}</username>" +
                            $"<endpoint>{endpointUsername}</endpoint>" +
                            $"<line_id>{st_kid}</line_id>" +
                            $"</dir>";

                        EditData($"/domain/config/directory/dir[username='{prog.GetProgramUsername()}']", ZapOperation.Add, st_xml);
                    }
                }
            }
        }

        private void SelectItem(NodeItem item, RadTreeView treeView, bool bringIntoView = false)
        {
            if (item != null && treeView != null)
            {
                var treePath = item.GetTreePath();
                // Selection is cleared before selecting by path.
                treeView.SelectedItem = null;
                treeView.SelectItemByPath(treePath);

                // The path is kept in _bringIntoViewPath only when scrolling is requested, and is
                // reset to empty otherwise.
                if (bringIntoView)
                {
                    _bringIntoViewPath = treePath;
                    // The Point is passed as the offset for bringing the path into view, followed
                    // by a refresh of the tree items.
                    treeView.BringPathIntoView(treePath, new System.Windows.Point(0, 100));
                    treeView.Items.Refresh();
                }
                else
                {
                    _bringIntoViewPath = string.Empty;
                }
            }
        }

        /// <summary>
        /// Walks the tree depth-first and returns the paths of expanded NodeItems, each parent
        /// before its children. Children of a collapsed node are never visited, even if they are
        /// expanded themselves.
        /// </summary>
        private List<string> GetExpandedNodes(IEnumerable items)
        {
            List<string> expandedNodes = new List<string>();
            foreach (var item in items)
            {
                if (item is NodeItem)
                {
                    NodeItem expandedItem = item as NodeItem;
                    if (expandedItem.IsExpanded)
                    {
                        expandedNodes.Add(expandedItem.GetTreePath());
                        expandedNodes.AddRange(GetExpandedNodes(expandedItem.Items));
                    }
                }
            }
            return expandedNodes;
        }

        /// <summary>
        /// Returns paths of expanded endpoints only. Expanded non-endpoint nodes are descended into
        /// but not recorded. Endpoints are recorded but not descended into.
        /// </summary>
        private List<string> GetExpandedEndpoints(IEnumerable items)
        {
            List<string> expandedEndpoints = new List<string>();
            foreach (var item in items)
            {
                if (item is EndpointItem)
                {
                    NodeItem expandedItem = item as NodeItem;
                    if (expandedItem.IsExpanded)
                    {
                        expandedEndpoints.Add(expandedItem.GetTreePath());
                    }
                }
                else if (item is NodeItem)
                {
                    NodeItem expandedItem = item as NodeItem;
                    if (expandedItem.IsExpanded)
                    {
                        expandedEndpoints.AddRange(GetExpandedEndpoints(expandedItem.Items));
                    }
                }
            }
            return expandedEndpoints;
        }

        private void OnReceiveStringNotificationMessage(NotificationMessageAction<string> msg)
        {
            // "GetKeys;<sender>" and "GetDisplayName;<username>" carry their argument after the
            // first semicolon. A message without a semicolon makes Split return one element, so
            // indexing [1] throws.
            if (msg.Notification.StartsWith("GetKeys"))
            {
                string st_sender = msg.Notification.Split(';')[1];
                string st_keyset = _zap.GetXmlData(st_sender);
                msg.Execute(st_keyset);
            }
            if (msg.Notification.StartsWith("GetDisplayName"))
            {
                var splitSender = msg.Notification.Split(';');
                string sender = splitSender[1];
                string data = $"/domain/config/directory/dir[username='{sender}']/display";
                var returnedData = _zap.GetData(data);
                // The callback runs only when a display value exists. Otherwise the requester gets
                // no reply.
                if (returnedData != null && returnedData[0] != null)
                {
                    string str_name = returnedData[0].ToString();
                    msg.Execute(str_name);
                }
            }
            if (msg.Notification == "RequestControllerIP")
            {
                StringBuilder IWhich_controller = new StringBuilder();
                string controllerIP = "";
                if (IsAbSystem())
                {
                    if (_zap.GetDomainIpAddress("A", out controllerIP))
                    {
                        IWhich_controller.Append(controllerIP);
                    }

                    if (_zap.GetDomainIpAddress("B", out controllerIP))
                    {
                        IWhich_controller.Append("|");
                        IWhich_controller.Append(controllerIP);
                    }
                }
                else
                {
                    if (_zap.GetDomainIpAddress(null, out controllerIP))
                    {
                        IWhich_controller.Append(controllerIP);
                    }
                }
                msg.Execute(IWhich_controller.ToString());
            }
        }

        /// <summary>
        /// An error from Controller A, with sendToBoth set, asks a Yes/No question. A Yes answer
        /// leads to OnTransferToAerrorClosed sending TransferTo. Every other message gets a plain
        /// alert.
        /// </summary>
        private static void DisplayZapErrorMessage(string message, bool sendToBoth = true)
        {
            // Message contains?
            Match m = Regex.Match(message, @"Error: \(Controller A\)");
            if (m.Success && sendToBoth)
            {
                RadWindow.Confirm(new DialogParameters()
                {
                    Owner = System.Windows.Application.Current.MainWindow,
                    Header = "Alert",
                    Content = Strings.ComponentViewModel_TransferToAfail_1 + "\n" + message + "\n\n" + Strings.ComponentViewModel_TransferToAfail_2,
                    CancelButtonContent = Strings.ButtonText_No,
                    OkButtonContent = Strings.ButtonText_Yes,
                    Closed = OnTransferToAerrorClosed
                });
            }
            else
            {
                RadWindow.Alert(new DialogParameters()
                {
                    Owner = System.Windows.Application.Current.MainWindow,
                    Content = "ZAP Error message:\n" + message,
                });
            }
        }

        private static void DisplayErrorMessage(string message, string header)
        {
            RadWindow.Alert(new DialogParameters()
            {
                Owner = System.Windows.Application.Current.MainWindow,
                Header = header,
                Content = message,
            });
        }

        /// <summary>
        /// Joins header and message with a colon, then broadcasts the text as GetErrorFromServer.
        /// </summary>
        private static void SendTransferMessage(string header, string message)
        {
            var alert = new KeyValuePair<ViewModelMessage, string>(ViewModelMessage.GetErrorFromServer, header + ":" + message);
            Messenger.Default.Send(alert);
        }

        private static void OnTransferToAerrorClosed(object sender, WindowClosedEventArgs e)
        {
            // Only a Yes answer sends TransferTo.
            if (e.DialogResult == true)
            {
                Messenger.Default.Send(ViewModelMessage.TransferTo);
            }
        }

        /// <summary>
        /// Chooses the prompt header and Closed handler from the controller letter in the error. B
        /// always uses the B header and handler. A with sendToBoth uses the generic header, extra
        /// message text and handler, with controller "". A without sendToBoth uses the A header and
        /// handler. A message naming no controller also uses the generic header and handler.
        /// </summary>
        private void RequestUserCredentials(string message, bool sendToBoth, Action<string, string> runOnSuccess)
        {
            UserCredentials userCredentials = new UserCredentials { onSuccess = runOnSuccess };

            // Match string pattern.
            Match m = Regex.Match(message, @"Error: \(Controller (A|B)\)");

            // Both controllers?
            if (m.Success && sendToBoth)
            {
                if (m.Groups[1].Value == "B")
                {
                    userCredentials.Header = Strings.UserCredentials_WrongUserPassHeader + " " + Strings.UserCredentials_ControllerB_Header;
                    userCredentials.Closed += OnUserCredentialsPromptBClosed;
                }
                else
                {
                    userCredentials.Header = Strings.UserCredentials_WrongUserPassHeader + " " + Strings.UserCredentials_Header;
                    userCredentials.credentialsMessage.Text = Strings.UserCredentials_MessageText;
                    userCredentials.Closed += OnUserCredentialsPromptClosed;
                }
            }
            else if (m.Success && !sendToBoth)
            {
                if (m.Groups[1].Value == "B")
                {
                    userCredentials.Header = Strings.UserCredentials_WrongUserPassHeader + " " + Strings.UserCredentials_ControllerB_Header;
                    userCredentials.Closed += OnUserCredentialsPromptBClosed;
                }
                else
                {
                    userCredentials.Header = Strings.UserCredentials_WrongUserPassHeader + " " + Strings.UserCredentials_ControllerA_Header;
                    userCredentials.Closed += OnUserCredentialsPromptAClosed;
                }
            }
            else
            {
                userCredentials.Header = Strings.UserCredentials_WrongUserPassHeader + " " + Strings.UserCredentials_Header;
                userCredentials.Closed += OnUserCredentialsPromptClosed;
            }

            // The success callback is stored on the dialog so HandlePromptResult can invoke it
            // after the prompt closes.
            userCredentials.ShowDialog();
        }

        private void OnUserCredentialsPromptAClosed(object sender, WindowClosedEventArgs e)
        {
            var promptWindow = sender as UserCredentials;
            bool result = e?.DialogResult ?? false;

            // Passes controller "A" so the success callback knows which controller the credentials
            // belong to.
            HandlePromptResult(sender, result, e.PromptResult, "A");
        }

        private void OnUserCredentialsPromptBClosed(object sender, WindowClosedEventArgs e)
        {
            var promptWindow = sender as UserCredentials;
            bool result = e?.DialogResult ?? false;

            // Passes controller "B" for the same purpose.
            HandlePromptResult(sender, result, e.PromptResult, "B");
        }

        private void OnUserCredentialsPromptClosed(object sender, WindowClosedEventArgs e)
        {
            bool result = e?.DialogResult ?? false;

            // An empty controller string means the credentials are not tied to a specific
            // controller.
            HandlePromptResult(sender, result, e.PromptResult, "");
        }

        /// <summary>
        /// A false result broadcasts a cancelled-by-user message and stops. An empty prompt result
        /// stops silently. Otherwise, when the dialog's own DialogResult is true, the credentials
        /// are stored first and then onSuccess is called with the controller letter and the prompt
        /// result.
        /// </summary>
        void HandlePromptResult(object sender, bool result, string promptResult, string controller)
        {
            if (result == false)
            {
                KeyValuePair<ViewModelMessage, string> transferCancelledReply = new KeyValuePair<ViewModelMessage, string>(ViewModelMessage.InformationalMessage, Strings.TransferControlViewModel_CancelledByUser);
                Messenger.Default.Send(transferCancelledReply);
                return;
            }

            if (string.IsNullOrEmpty(promptResult))
            {
                return;
            }

            var closedDialog = sender as UserCredentials;
            if(closedDialog?.DialogResult == true)
            {
                // Login successful:
                {
                    // Store credentials so that it is remembered for next attempt.
                    amcCredentials.Credentials = promptResult;

                    var userCredentials = (sender as UserCredentials);
                    userCredentials?.onSuccess(controller, promptResult);
                }
            }
        }
        #endregion
    }
}
