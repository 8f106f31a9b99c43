/*
 * Turns messages about audio, VAD, program-sequence, AVC and system-numbering settings into XML
 * edits of the configuration database, mostly through EditData with an XPath, an operation and an
 * XML fragment. Tree items under Nodes are kept in step with those edits, for example by adding or
 * clearing VAD action children and mirroring them onto an inherited copy. System and directory
 * renumbering works differently: it rewrites the database file text on disk with regular
 * expressions, then saves the new indexes to the project and asks for a reconnect so the rewritten
 * file is read again.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using PAConfig.Properties;
using PAConfigData;
using PAConfigData.Enums;
using PAConfigData.Interfaces;
using PAConfigModel;
using PAConfigModel.Models;
using PACommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight.Threading;
using Telerik.Windows.Controls.GridView;
using System.Windows.Media.Effects;
using System.Windows.Shell;
using System.Windows.Controls;
using Gurock.SmartInspect;
using System.Text;
using static Gurock.SmartInspect.SiAuto;

namespace PAConfig.ViewModel
{
    public partial class ComponentViewModel
    {
        /// <summary>
        /// Changes a line's volume-override priority only if its stored value still equals
        /// oldValue, so a line set to something else keeps its own value. A missing node reads as
        /// "0", so a line with no override counts as matching when oldValue is 0.
        /// </summary>
        private void HandleLineVolOverrideSetting(int oldValue, int newValue, string endpointUsername, string lineKid)
        {
            string path =
                $"/config_endpoints/endpoints/endpoint[username='{endpointUsername}']/config/lines/line[kid='{lineKid}']/vol_override_on_audio_pri";

            if (int.Parse(_zap.GetData(path)?[0]?.ToString() ?? "0").Equals(oldValue))
            {
                SetVolOverridePriority(newValue, path);
            }
        }

        /// <summary>
        /// Replaces the whole vol_override_on_audio_pri node at path with an element holding the
        /// new number.
        /// </summary>
        private void SetVolOverridePriority(int newValue, string path)
        {
            string data = $"<vol_override_on_audio_pri>{newValue}</vol_override_on_audio_pri>";
            EditData(path, ZapOperation.Replace, data);
        }

        /// <summary>
        /// The bool is written with its C# text, so the element holds "True" or "False".
        /// </summary>
        private void SetDisablePlaybackDelay(bool newValue, string path)
        {
            string data = $"<override_pb_delay>{newValue}</override_pb_delay>";
            EditData(path, ZapOperation.Replace, data);
        }

        private void OnReceiveAudioDeviceMode(KeyValuePair<string, string> item)
        {
            string userName = item.Key;
            string value = item.Value;
            SetAudioDeviceMode(userName, value);
        }

        /// <summary>
        /// Uses Create rather than Replace to write the audio mode element under the endpoint's
        /// config.
        /// </summary>
        private void SetAudioDeviceMode(string userName, string value)
        {
            string path = $"/config_endpoints/endpoints/endpoint[username='{userName}']/config/audio/mode";
            string data = $"<mode>{value}</mode>";
            EditData(path, ZapOperation.Create, data);
        }

        /// <summary>
        /// Enabling creates do_missing_debounce with "True"; disabling deletes the node instead of
        /// storing "False", so an absent node means off.
        /// </summary>
        private void OnReceiveDoMissingDebounceData(KeyValuePair<string, bool> item)
        {
            string userName = item.Key;
            bool isEnabled = item.Value;
            string path = $"/config_endpoints/endpoints/endpoint[username='{userName}']/do_missing_debounce";
            string doMissingDebounceString = $"<do_missing_debounce>{isEnabled}</do_missing_debounce>";

            EditData(path, isEnabled ? ZapOperation.Create : ZapOperation.Delete, doMissingDebounceString);
        }

        private void OnReceiveDeviceModel(KeyValuePair<string, string> item)
        {
            string userName = item.Key;
            string value = item.Value;
            SetDeviceModel(userName, value);
        }

        /// <summary>
        /// Uses Create to write the endpoint's model element under its config, in the same way as
        /// SetAudioDeviceMode.
        /// </summary>
        private void SetDeviceModel(string userName, string value)
        {
            string path = $"/config_endpoints/endpoints/endpoint[username='{userName}']/config/model";
            string data = $"<model>{value}</model>";
            EditData(path, ZapOperation.Create, data);
        }

        /// <summary>
        /// Enabling writes the VAD config and, the first time only, adds the On and Off action
        /// children at action kid 1 and 2, wires their event handlers and expands the tree.
        /// Disabling deletes the comments on both actions, writes the config and removes the
        /// children. Both branches copy the VAD values onto an inherited item in another root when
        /// one is found. Tree changes happen only when the edit succeeds.
        /// </summary>
        private void OnReceiveVadItem(VadItem item)
        {
            if (item.VadEnabled)
            {
                string xml = item.GetConfigString();
                if (EditData(item.XPath, ZapOperation.Create, xml))
                {
                    // An item that already has children keeps them, so re-enabling does not
                    // duplicate the On and Off actions.
                    if (item.Items.Count == 0)
                    {
                        item.Items.Add(new ActionCallEventItem(item, "On Action", "on")
                                           { XPath = item.XPath + "/action[kid=1]" });

                        item.Items.Add(new ActionCallEventItem(item, "Off Action", "off")
                                           { XPath = item.XPath + "/action[kid=2]" });

                        // Walks the new children so each gets its event handler, keyed by the
                        // item's ReportId.
                        item.Traverse(SetEventHandlerWorker, item.ReportId);
                        ComponentTreeView.ExpandItemByPath(item.GetTreePath());
                    }

                    if (FindInheritedVadItem(item.XPath, item.RootHeader, out VadItem inherittedItem))
                    {
                        // Children on the inherited copy are made non-editable, so they can only
                        // be changed through the item that owns them.
                        if (inherittedItem.Items.Count == 0)
                        {
                            inherittedItem.Items.Add(new ActionCallEventItem(inherittedItem, "On Action", "on")
                            { XPath = inherittedItem.XPath + "/action[kid=1]", IsEditable = false });

                            inherittedItem.Items.Add(new ActionCallEventItem(inherittedItem, "Off Action", "off")
                            { XPath = inherittedItem.XPath + "/action[kid=2]", IsEditable = false });
                        }

                        inherittedItem.VadEnabled = item.VadEnabled;
                        inherittedItem.MinAmplitude = item.MinAmplitude;
                        inherittedItem.MinDuration = item.MinDuration;
                        inherittedItem.MinReactivationTimeEnabled = item.MinReactivationTimeEnabled;
                        inherittedItem.MinReactivationTime = item.MinReactivationTime;
                        inherittedItem.ReportOffTime = item.ReportOffTime;
                    }
                }
            }
            else
            {
                // The action comments are removed before the config is replaced, so they do not
                // outlive the actions.
                DeleteComment(item.XPath + "/action[kid=1]", false);
                DeleteComment(item.XPath + "/action[kid=2]", false);
                if (EditData(item.XPath, ZapOperation.Replace, item.GetConfigString()))
                {
                    if (FindInheritedVadItem(item.XPath, item.RootHeader, out VadItem inherittedItem))
                    {
                        inherittedItem.Items.Clear();
                        inherittedItem.VadEnabled = item.VadEnabled;
                        inherittedItem.MinAmplitude = item.MinAmplitude;
                        inherittedItem.MinDuration = item.MinDuration;
                        inherittedItem.MinReactivationTimeEnabled = item.MinReactivationTimeEnabled;
                        inherittedItem.MinReactivationTime = item.MinReactivationTime;
                        inherittedItem.ReportOffTime = item.ReportOffTime;
                    }

                    // The children are cleared only after a successful edit; the item is then
                    // selected again in the tree.
                    item.Items.Clear();
                    SelectItem(item, ComponentTreeView, true);
                }
            }
        }

        /// <summary>
        /// Searches four levels down under each top node for items whose XPath equals path, going
        /// through DefaultVadSettings components. It returns the last such item, in tree order,
        /// whose RootHeader differs from header, so the item that made the change is never picked.
        /// Returns false with nodeItem null when nothing matches.
        /// </summary>
        private bool FindInheritedVadItem(string path, string header, out VadItem nodeItem)
        {
            nodeItem = null;
            // Without grouping by type, every referenced component is searched in one pass.
            if (IsGroupByTypeChecked == false)
            {
                var vadNodesList = Nodes.SelectMany(x => x.Items).Where(x => x.RefComponentType != null)
                    .SelectMany(x => x.Items).Where(x => x.RefComponentType == ReferenceComponentType.DefaultVadSettings)
                    .SelectMany(x => x.Items).SelectMany(x => x.Items).Where(x => x.XPath == path);

                // Reverse makes the first hit in the loop the last matching item in tree order.
                foreach (var vadItem in vadNodesList.Reverse())
                {
                    if (!header.Equals(vadItem.RootHeader))
                    {
                        nodeItem = vadItem as VadItem;
                        break;
                    }
                }
            }
            else
            {
                // With grouping by type, components that are not location sound players are
                // searched first.
                var vadNodesList1 = Nodes.SelectMany(x => x.Items).Where(x => x.RefComponentType != null)
                    .SelectMany(x => x.Items)
                    .Where(x => Array.TrueForAll(SharedData.LocationSoundPlayerComponentTypes, t =>
                                    t != x.RefComponentType))
                    .SelectMany(x => x.Items).Where(x => x.RefComponentType == ReferenceComponentType.DefaultVadSettings)
                    .SelectMany(x => x.Items).SelectMany(x => x.Items).Where(x => x.XPath == path);
                foreach (var vadItem in vadNodesList1.Reverse())
                {
                    if (!header.Equals(vadItem.RootHeader))
                    {
                        nodeItem = vadItem as VadItem;
                        break;
                    }
                }

                // Location sound player components are searched second; a hit here overwrites any
                // hit from the first pass, so it wins.
                var vadNodesList2 = Nodes.SelectMany(x => x.Items)
                    .Where(x => Array.Exists(SharedData.LocationSoundPlayerComponentTypes,
                                    t => t == x.RefComponentType))
                    .SelectMany(x => x.Items).Where(x => x.RefComponentType == ReferenceComponentType.DefaultVadSettings)
                    .SelectMany(x => x.Items).SelectMany(x => x.Items).Where(x => x.XPath == path);
                foreach (var vadItem in vadNodesList2.Reverse())
                {
                    if (!header.Equals(vadItem.RootHeader))
                    {
                        nodeItem = vadItem as VadItem;
                        break;
                    }
                }
            }

            return nodeItem != null;
        }

        /// <summary>
        /// The key is the base XPath and the value holds the multicast base address (Item1) and the
        /// multicast rule (Item2).
        /// </summary>
        private void OnReceiveAudioNetworkConfig(KeyValuePair<string, Tuple<string, string>> item)
        {
            string path = item.Key + "/audio_network_settings";
            string data = "<audio_network_settings>" + $"<mcast_base_address>{item.Value.Item1}</mcast_base_address>"
                                                      + $"<mcast_rule>{item.Value.Item2}</mcast_rule>"
                                                      + "</audio_network_settings>";
            EditData(path, ZapOperation.Create, data);
            // On an AB system, settings written under a path that starts with /config/os_ip are
            // also written to the os_ip node of the __config#A endpoint, so both copies hold the
            // same values.
            if (IsAbSystem() && item.Key.StartsWith("/config/os_ip"))
            {
                EditData("/config_endpoints/endpoints/endpoint[username='__config#A']/config/os_ip/audio_network_settings", ZapOperation.Create, data);
            }
        }

        /// <summary>
        /// Creates a directory entry of feature "group" for the sequence, then replaces its group
        /// with one line element per audio program, in AudioPrograms order. Display names are
        /// escaped for XML; usernames are inserted as they are.
        /// </summary>
        private void OnReceiveProgramSequenceData(ProgramSequence item)
        {
            if (item == null) return;
            string path = $"/domain/config/directory/dir[username='{item.SequenceUserName}']";
            string data = $"<dir><feature>group</feature><username>{item.SequenceUserName}</username>" +
                          $"<display>{System.Security.SecurityElement.Escape(item.DisplayName)}</display></dir>";
            EditData(path, ZapOperation.Create, data);

            path = $"/domain/config/groups/group[username='{item.SequenceUserName}']";
            StringBuilder programBuilder = new StringBuilder();

            foreach (var audioProgram in item.AudioPrograms)
            {
                programBuilder.Append("<line>" + audioProgram.UserName + "</line>");
            }

            data = $"<group><username>{item.SequenceUserName}</username><display>{System.Security.SecurityElement.Escape(item.DisplayName)}</display>" +
                          $"{programBuilder.ToString()}<enabled>true</enabled></group>";
            // Step actions are updated and programSequenceList is emptied only when the group edit
            // succeeds.
            if (EditData(path, ZapOperation.Replace, data))
            {
                UpdateProgramStepActions(item.SequenceNumber, item.AudioPrograms);
                programSequenceList.Clear();
            }
        }

        /// <summary>
        /// Deletes the group first and then the directory entry; programSequenceList is emptied
        /// only when the second delete succeeds.
        /// </summary>
        private void OnReceiveDeleteProgramSequence(string username)
        {
            Main.LogString(Level.Debug, "Receive Delete Flowire Request", username);
            string path = $"/domain/config/groups/group[username='{username}']";
            EditData(path, ZapOperation.Delete, "");

            path = $"/domain/config/directory/dir[username='{username}']";
            if (EditData(path, ZapOperation.Delete, "", false, false))
            {
                programSequenceList.Clear();
            }
        }

        /// <summary>
        /// Item1 is the A system id, Item2 the B system id and Item3 the directory-number range
        /// index, as the log calls show. All renumbering is done on the file text in memory; a
        /// conflict found before writing returns at once, leaving both the file and the project
        /// indexes unchanged.
        /// </summary>
        private void OnReceiveSystemIDs(Tuple<int, int, int> item)
        {
            Main.LogValue(Level.Verbose, "Set SystemID A", item.Item1);
            Main.LogValue(Level.Verbose, "Set SystemID B", item.Item2);
            Main.LogValue(Level.Verbose, "Set Directory number Index", item.Item3);
            string file_path = Path.Combine(_currentProject.Path, DataBaseFile);
            string fileText = File.ReadAllText(file_path);
            // The B prefix is renumbered only inside this block, so it is reached only when the A
            // id changes.
            if (item.Item1 != _currentProject.SystemIdIndex)
            {
                // Before renumbering, any existing value (element text) that already starts with
                // the target A or B prefix and has four or more more digits counts as a conflict.
                // The whole change is abandoned if one is found, so the file is left unwritten.
                string conflicts = FindConflictingUsernames(fileText, ">" + $"({item.Item1:00}" + "\\d{4,})<");
                // Conflict lists for A and B are joined; each entry already ends with a line
                // break.
                conflicts += FindConflictingUsernames(fileText, ">" + $"({item.Item2:00}" + "\\d{4,})<");
                if (conflicts.Length > 0)
                {
                    // The error box is shown on the UI thread because this handler may run
                    // elsewhere.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        DisplayErrorMessage(
                            Strings.ComponentViewModel_DuplicateDirnosMessage + ".\n\n" + conflicts,
                            Strings.ComponentViewModel_DuplicateDirnosMessageHeader);
                    });
                    return;
                }
                var sip_trunk_list = _zap.GetListData("/domain/config/sip_trunks/sip_trunk");
                // Trunk ids are renumbered before the username passes below, working on the same
                // text.
                if (sip_trunk_list?.Count > 0) fileText = SetNewTrunkIDs(item, fileText, sip_trunk_list);

                // Moves every element value of the form >0<old id><3+ digits>< to the new
                // two-digit system id while keeping the tail, e.g. with old id 1 and new id 12,
                // <username>01234</username> becomes <username>12234</username>. The old prefix
                // is written with two digits, as the new one is.
                fileText = Regex.Replace(fileText, ">" + $"{_currentProject.SystemIdIndex:00}" + "((?<idx>\\d{3,}))<",
                    ">" + $"{item.Item1:00}" + "${idx}<");
                // Same renumbering for numbers in double quotes inside element text, as the
                // comment paths hold them (endpoint[username="01234"]). The element-value pass
                // above does not match these.
                fileText = Regex.Replace(fileText, "\"" + $"{_currentProject.SystemIdIndex:00}" + "((?<idx>\\d{3,}))\"",
                    "\"" + $"{item.Item1:00}" + "${idx}\"");
                // The controller id is matched and written without padding, e.g. with old id 1 and
                // new id 12, <controller_id>1< becomes <controller_id>12<.
                fileText = Regex.Replace(fileText, "<controller_id>" + _currentProject.SystemIdIndex.ToString() + "<",
                    "<controller_id>" + item.Item1.ToString() + "<");
                if (IsAbSystem())
                {
                    // The B prefix is the old A id plus one, padded to two digits, e.g. old A id 1
                    // gives "02" and old A id 9 gives "10". Every >02ddd< and "02ddd" value is
                    // then given the new B id as its prefix.
                    string s0 = _currentProject.SystemIdIndex + 1 >= 10 ? "" : "0";
                    string s1 = $"{_currentProject.SystemIdIndex + 1}";
                    string s2 = "((?<idx>\\d{3,}))<";
                    fileText = Regex.Replace(fileText, ">" + s0 + s1 + s2, ">" + $"{item.Item2:00}" + "${idx}<");
                    s2 = "((?<idx>\\d{3,}))\"";
                    fileText = Regex.Replace(fileText, "\"" + s0 + s1 + s2, "\"" + $"{item.Item2:00}" + "${idx}\"");
                    // The B controller id is likewise the old A id plus one, unpadded.
                    fileText = Regex.Replace(fileText, "<controller_id>" + (_currentProject.SystemIdIndex + 1).ToString() + "<",
                        "<controller_id>" + item.Item2.ToString() + "<");
                }
            }

            // A directory number here is 9, a feature digit, the range index and a tail, e.g. with
            // range 2 changed to 5, 93207 becomes 93507.
            if (item.Item3 != _currentProject.DirnoRangeIndex)
            {
                // Any value that already starts with 9, a digit from 3 to 8 and the new range
                // index counts as a conflict and stops the whole change.
                string conflicts = FindConflictingUsernames(fileText, ">(9[3-8]" + item.Item3.ToString() + "\\d{1,})<");
                if (conflicts.Length > 0)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        DisplayErrorMessage(Strings.ComponentViewModel_DuplicateDirnosMessage + ".\n\n" + conflicts,
                            Strings.ComponentViewModel_DuplicateDirnosMessageHeader);
                    });
                    return;
                }

                // The rewrite takes feature digits 3 to 9 and exactly two trailing digits, in
                // element text and in double quotes alike.
                fileText = Regex.Replace(fileText,
                    ">9((?<feature>[3-9]))" + _currentProject.DirnoRangeIndex.ToString() + "((?<idx>\\d{2}))<",
                    ">9${feature}" + item.Item3.ToString() + "${idx}<");
                fileText = Regex.Replace(fileText,
                    "\"9((?<feature>[3-9]))" + _currentProject.DirnoRangeIndex.ToString() + "((?<idx>\\d{2}))\"",
                    "\"9${feature}" + item.Item3.ToString() + "${idx}\"");
            }
            // The database file is changed directly on disk, so the database is loaded again
            // afterwards (ReconnectToZapServerRequest) to pick up the new contents.
            File.WriteAllText(file_path, fileText);
            // The in-memory project and the project file are updated only after the database file
            // is written.
            _currentProject.SystemIdIndex = item.Item1;
            _currentProject.DirnoRangeIndex = item.Item3;
            _configProjectFileService.SetConfigSystemElement("SystemIdIndex", item.Item1, _currentProject.Path);
            _configProjectFileService.SetConfigSystemElement("DirnoRangeIndex", item.Item3, _currentProject.Path);

            Messenger.Default.Send(ViewModelMessage.ReconnectToZapServerRequest);
        }

        /// <summary>
        /// Each trunk string is a list of "key:value" pairs separated by '|'; only the "id" pair is
        /// read. A trunk's new id is the new A id plus an offset (2 on AB systems, 1 otherwise)
        /// plus its position in the list. Every &lt;id&gt;, &lt;trunk_id&gt; and [id="..."]
        /// occurrence of the old id is replaced.
        /// </summary>
        private string SetNewTrunkIDs(Tuple<int, int, int> item, string text, List<string> sip_trunk_list)
        {
            int sip_trunk_index = sip_trunk_list.Count;
            int port_id_offset = IsAbSystem() ? 2 : 1;
            // Replacements run one after another over the whole text, so order matters. With old
            // ids 2 and 3 and new ids 3 and 4, going forward would turn 2 into 3 and then both 3s
            // into 4. Going in reverse turns 3 into 4 first and then 2 into 3.
            IEnumerable<string> enumerable = item.Item1 > _currentProject.SystemIdIndex ? sip_trunk_list.AsEnumerable().Reverse() : sip_trunk_list;
            if (item.Item1 <= _currentProject.SystemIdIndex)
            {
                // When the id goes down or stays the same, positions count up from 0 in list
                // order; when it goes up, they count down from Count-1.
                sip_trunk_index = 0;
            }
            foreach (string trunk_string in enumerable)
            {
                foreach (string trunk_param in trunk_string.Split('|'))
                {
                    string[] subarray = trunk_param.Split(':');
                    if (subarray[0].Equals("id"))
                    {
                        int old_trunk_id = int.Parse(subarray[1]);
                        int new_trunk_id;
                        if (item.Item1 > _currentProject.SystemIdIndex)
                        {
                            sip_trunk_index--;
                            new_trunk_id = item.Item1 + port_id_offset + sip_trunk_index;
                        }
                        else
                        {
                            new_trunk_id = item.Item1 + port_id_offset + sip_trunk_index;
                            sip_trunk_index++;
                        }
                        text = Regex.Replace(text, "<id>" + old_trunk_id.ToString() + "<", "<id>" + new_trunk_id.ToString() + "<");
                        text = Regex.Replace(text, "<trunk_id>" + old_trunk_id.ToString() + "<", "<trunk_id>" + new_trunk_id.ToString() + "<");
                        text = Regex.Replace(text, "\\[id=\"" + old_trunk_id.ToString() + "\"", "[id=\"" + new_trunk_id.ToString() + "\"");
                        // Only the first "id" pair of a trunk is used.
                        break;
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Returns one line per match, "captured value - display", with the display name looked up
        /// in the directory entry of that username. Returns an empty string when nothing matches,
        /// which callers treat as no conflict.
        /// </summary>
        private string FindConflictingUsernames(string text, string pattern)
        {
            StringBuilder result = new StringBuilder();
            for (Match m = Regex.Match(text, pattern); m.Success; m = m.NextMatch())
            {
                var dispItem = _zap.GetData($"/domain/config/directory/dir[username='{m.Groups?[1]?.Value}']/display");
                result.AppendLine(m.Groups?[1]?.Value + " - " + dispItem?[0]);
            }
            return result.ToString();
        }

        /// <summary>
        /// The key is appended to "_avc" to name the profile. The algorithm node is replaced
        /// through _zap directly, and its result is not checked.
        /// </summary>
        private void OnReceiveAvcAlgorithmData(KeyValuePair<string, AvcAlgorithm> kvp)
        {
            var line = kvp.Key;
            var algorithm = kvp.Value;
            Main.LogObject(Level.Debug, "Received AvcAlgoritm", algorithm);
            var path = "/config_endpoints/profile_set[creator='emt']/profile[ref='_avc" + line + "']/config/audio/avc/algorithm";
            var xml = algorithm.GetConfigString();
            _zap.EditData(path, ZapOperation.Replace, xml, false);
        }

        /// <summary>
        /// Takes the endpoints under Nodes[0] whose usernames are in remotes. Each endpoint that is
        /// an AVC receiver gets an avc_player node listing every AVC receiver among them, itself
        /// included, each on channel out_1. Any other endpoint, or any endpoint when no receiver is
        /// found, has its avc_player node deleted.
        /// </summary>
        private void updateAvcReceiversRemotes(List<string> remotes)
        {
            var endpointCategory = Nodes[0].Items?.Where(x => x.EndpointDeviceType != null).Where(x => remotes.Contains((x as EndpointItem).UserName)).ToArray();
            foreach (EndpointItem endpoint in endpointCategory)
            {
                // The receiver list and the XML are the same for every endpoint in the loop; only
                // the target path and the operation change.
                var avcEndpoints = endpointCategory.Where(x => (x as EndpointItem).AvcReceiver).ToArray();
                StringBuilder sb = new StringBuilder();
                if ((avcEndpoints != null))
                {
                    sb.Append("<avc_player>");
                    foreach (EndpointItem endpoint2 in avcEndpoints)
                    {
                        sb.Append("<avc_remotes>");
                        sb.Append("<remote_id>" + endpoint2.UserName + "</remote_id>");
                        sb.Append("<audio_channels>");
                        sb.Append("<channel_id>out_1</channel_id>");
                        sb.Append("</audio_channels>");
                        sb.Append("</avc_remotes>");
                    }
                    sb.Append("</avc_player>");
                }
                string path = "/config_endpoints/endpoints/endpoint[username='" + endpoint.UserName + "']/config/audio/avc/avc_player";
                EditData(path, (endpoint.AvcReceiver && avcEndpoints != null && avcEndpoints.Length > 0) ? ZapOperation.Replace : ZapOperation.Delete, sb.ToString(), false, false);
            }
        }
    }
}
