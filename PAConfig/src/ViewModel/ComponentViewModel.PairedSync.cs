/*
 * Keeps the component tree and the configuration store in step when A/B paired endpoints change
 * their sync settings, and when audio programs, active amps or GPO functions change. Message
 * handlers receive an item with its xpath or a flag, find the matching tree node or the paired
 * endpoint, and write through EditData or _zap.EditData at xpaths built from the item's XPath. The
 * two sync-input handlers send the busy message, save the expanded tree nodes, and set the flag on
 * the paired endpoint's DeviceProperties. They then remove or append inherited configuration on
 * the B side of the pair and reload the endpoint in the background.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Gurock.SmartInspect;
using PAConfigData;
using PAConfigModel.Models;
using PACommon;
using PAConfigData.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Automation;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.TreeView;

namespace PAConfig.ViewModel
{
    public partial class ComponentViewModel
    {
        /// <summary>
        /// Looks for a tree node at the given XPath whose InputActions count equals count. When
        /// IsGroupByTypeChecked is set, an extra InputActionTypeItem level sits above the dial pad
        /// and call items. Each query is reversed, so the last matching node in tree order is
        /// tested first. Each loop's break leaves only that loop, so a match found by a later loop
        /// replaces one found by an earlier loop.
        /// </summary>
        bool FindInheritedInputActionItem(string path, out NodeItem nodeItem, int count)
        {
            nodeItem = null;
            if (!IsGroupByTypeChecked)
            {
                // Dial pad path: top node, then DialPadItem, then ControlItem, then two more
                // levels of any type, keeping children whose XPath matches.
                foreach (var dialPadItem in Nodes.SelectMany(h => h.Items).Where(x => x is DialPadItem).SelectMany(g => g.Items).Where(d => d is ControlItem).SelectMany(e => e.Items).SelectMany(c => c.Items).Where(p => p.XPath == path).Reverse())
                {
                    if (dialPadItem.InputActions.Count == count)
                    {
                        nodeItem = dialPadItem;
                        break;
                    }
                }

                // Call path: top node, then CallItem, then CallElementItem, then ControlItem, then
                // ModeItem, keeping ModeItem children whose XPath matches.
                foreach (var callElementItem in Nodes.SelectMany(h => h.Items).Where(a => a is CallItem).SelectMany(z => z.Items).Where(x => x is CallElementItem).SelectMany(c => c.Items).Where(v => v is ControlItem).SelectMany(b => b.Items).Where(n => n is ModeItem).SelectMany(m => m.Items).Where(p => p.XPath == path).Reverse())
                {
                    if (callElementItem.InputActions.Count == count)
                    {
                        nodeItem = callElementItem;
                        break;
                    }
                }
            }
            else
            {
                foreach (var dialPadItem in Nodes.SelectMany(h => h.Items).Where(x => x is InputActionTypeItem).SelectMany(f => f.Items).Where(x => x is DialPadItem).SelectMany(g => g.Items).Where(d => d is ControlItem).SelectMany(e => e.Items).SelectMany(c => c.Items).Where(p => p.XPath == path).Reverse())
                {
                    if (dialPadItem.InputActions.Count == count)
                    {
                        nodeItem = dialPadItem;
                        break;
                    }
                }

                foreach (var callElementItem in Nodes.SelectMany(h => h.Items).Where(x => x is InputActionTypeItem).SelectMany(f => f.Items).Where(a => a is CallItem).SelectMany(w => w.Items).Where(z => z is CallElementItem).SelectMany(x => x.Items).Where(c => c is ControlItem).SelectMany(v => v.Items).Where(b => b is ModeItem).SelectMany(m => m.Items).Where(p => p.XPath == path).Reverse())
                {
                    if (callElementItem.InputActions.Count == count)
                    {
                        nodeItem = callElementItem;
                        break;
                    }
                }

                // This query walks DialPadItems directly under the top nodes, with no
                // InputActionTypeItem level, the same shape as the ungrouped dial pad search.
                foreach (var modeChildItem in Nodes.SelectMany(h => h.Items).Where(x => x is DialPadItem).SelectMany(g => g.Items).Where(d => d is ControlItem).SelectMany(e => e.Items).SelectMany(c => c.Items).Where(p => p.XPath == path).Reverse())
                {
                    if (modeChildItem.InputActions.Count == count)
                    {
                        nodeItem = modeChildItem;
                        break;
                    }
                }
            }

            // True when any of the loops assigned a node.
            return nodeItem != null;
        }

        /// <summary>
        /// Key is the xpath and Value the PaProgram. The program is added once to the node returned
        /// by FindInheritedAudioProgramItem, and its UserComment summarises the list. For example,
        /// with one program it shows that program's name, and after a second is added the count is
        /// 2, so it shows "Multiple Programs...". The node at the xpath itself is then selected in
        /// ComponentTreeView.
        /// </summary>
        private void OnReceiveAudioProgramUpdate(KeyValuePair<string, object> data)
        {
            SiAuto.Main.LogObject(Level.Debug, "OnReceiveAudioProgramUpdate", data);

            var xpath = data.Key;
            var item = data.Value as PaProgram;
            NodeItem nodeItem;
            if (FindInheritedAudioProgramItem(xpath, out nodeItem, false) && !nodeItem.AudioPrograms.Contains(item))
            {
                nodeItem.AudioPrograms.Add(item);
                nodeItem.UserComment = nodeItem.AudioPrograms.Count > 1 ? "Multiple Programs..." : item.Name;
            }
            if (FindNodeItem(xpath, out nodeItem))
            {
                SelectItem(nodeItem, ComponentTreeView, false);
            }
        }

        private void OnReceiveDeleteAudioProgram(KeyValuePair<string, object> data)
        {
            SiAuto.Main.LogObject(Level.Debug, "OnReceiveDeleteAudioProgram", data);

            var xpath = data.Key;
            var item = data.Value as PaProgram;
            // Program number 0 is ignored. A null item makes item?.ProgramNumber null, so the
            // comparison is false and processing continues.
            if(item?.ProgramNumber == 0)
                return;

            NodeItem nodeItem;
            if (FindInheritedAudioProgramItem(xpath, out nodeItem, true) && nodeItem.AudioPrograms.Contains(item))
            {
                nodeItem.AudioPrograms.Remove(item);
                // An emptied list clears the comment and returns before the summary line, which
                // would otherwise index [0] on an empty list.
                if (nodeItem.AudioPrograms.Count == 0)
                {
                    nodeItem.UserComment = string.Empty;
                    return;
                }
                 // With exactly one program left, its name becomes the comment.
                 nodeItem.UserComment = nodeItem.AudioPrograms.Count > 1 ? "Multiple Programs..." : nodeItem.AudioPrograms[0].Name;
            }
        }

        private void OnreceiveRemoveProgramFromLines(string action)
        {
            RemoveProgramFromLines(action);
        }

        /// <summary>
        /// Writes the backing field directly instead of going through the SelectedNodeItem setter,
        /// so the change notification is raised by hand to update bindings.
        /// </summary>
        private void OnReceiveUnselectNodeItem()
        {
            if (SelectedNodeItem != null)
            {
                SelectedNodeItem.IsSelected = false;
                _selectedNodeItem = null;
                RaisePropertyChanged(SelectedNodeItemPropertyName);
            }
        }
        private void OnReceiveUpdateActiveAmp(ActiveAmp item)
        {
            UpdateActiveAmp(item);
        }

        /// <summary>
        /// With XPath "/x" and Kid "3", the target becomes "/x/active_amp[kid='3']", which is
        /// updated with the item's config string.
        /// </summary>
        private void UpdateActiveAmp(ActiveAmp item)
        {
            var value = item.GetConfigString();
            var xPath = item.XPath + "/active_amp[kid='" + item.Kid + "']";

            EditData(xPath, ZapOperation.Update, value);
        }

        /// <summary>
        /// Removes the comment and the data stored at the GPO's gpo_function path. It then resets
        /// the item to defaults (no output actions, "normal_open", delay 0) and passes a clone of
        /// it to OnReceiveGpoItem.
        /// </summary>
        private void OnReceiveDeleteNodeItem(GpoItem item)
        {
            var xPath = item.XPath + "/gpo_function";
            DeleteComment(xPath, true);

            // Delete node item
            EditData(xPath, ZapOperation.Delete, "");

            // Delete childrenS
            item.OutputActions.Clear();
            item.IdleMode = "normal_open";
            item.GpoDelay = 0;
            OnReceiveGpoItem((GpoItem)item.Clone());
        }

        /// <summary>
        /// An endpoint with no children is loaded first through the dispatcher, which runs at once
        /// on the UI thread and is queued otherwise. Nothing else happens unless FindPairedEndpoint
        /// finds a partner. The expanded nodes are captured before the background reload, the flag
        /// is stored on the paired endpoint, and the CI data is edited before the reload starts.
        /// </summary>
        private void OnReceiveSetSyncInputCmd(KeyValuePair<EndpointItem, bool> data)
        {
            var endpoint = data.Key;
            if (endpoint.Items.Count == 0)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => { LoadEndpoint(endpoint); } );
            }
            var setValue = data.Value;
            string id;
            if (FindPairedEndpoint(endpoint, out id))
            {
                Messenger.Default.Send(ViewModelMessage.ApplicationBusy);
                _expandedNodes = GetExpandedNodes(ComponentTreeView.ItemsSource);
                var pairedEndpointItem = GetPairedEndpointItem(endpoint, id);
                pairedEndpointItem.DeviceProperties.ab_double_send_cmd = setValue;
                SetSyncInputCmdData(endpoint, setValue, pairedEndpointItem);
                DoLoadEndpointBkg(endpoint);
            }
        }

        /// <summary>
        /// Edits whichever endpoint is the B side: the paired item when it is "B", and the given
        /// endpoint when the paired item is "A". Any other AbSystem value changes nothing. True
        /// appends inherited CIs and false deletes them.
        /// </summary>
        void SetSyncInputCmdData(EndpointItem endpoint, bool setValue, EndpointItem pairedEndpointItem)
        {
            if (pairedEndpointItem.AbSystem == "B")
            {
                if (!setValue)
                {
                    // Remove CIs inherited from A or AT Guests
                    RemoveInheritedCIs(pairedEndpointItem);
                }
                else
                {
                    // Remove physical CIs and Add CIs inherited from A or AT Guests
                    AddInheritedCIs(pairedEndpointItem);
                }
            }
            else if (pairedEndpointItem.AbSystem == "A")
            {
                if (!setValue)
                {
                    // Remove CIs inherited from A or AT Guests
                    RemoveInheritedCIs(endpoint);
                }
                else
                {
                    // Remove physical CIs and Add CIs inherited from A or AT Guests
                    AddInheritedCIs(endpoint);
                }
            }
        }

        /// <summary>
        /// Deletes the whole gpis container for the three ENA/SSC endpoint types, or the gpios
        /// container for the listed device models. EndpointType is tested first, so it takes
        /// precedence over DeviceModel. Other endpoints are left untouched and null is returned.
        /// </summary>
        private object RemoveInheritedCIs(EndpointItem endpointItem)
        {
            object data = null;
            if (endpointItem.EndpointType.Equals("ENA2") || endpointItem.EndpointType.Equals("ENA2_AC2") || endpointItem.EndpointType.Equals("_ESC1_SSC"))
            {
                data = _zap.EditData(endpointItem.XPath + "/gpis", ZapOperation.Delete, "", false);
            }
            else if (endpointItem.DeviceModel.Equals("TKIS-2") || endpointItem.DeviceModel.Equals("TKIE-1") || endpointItem.DeviceModel.Equals("TKIE-2") || endpointItem.DeviceModel.Equals("LCM-A") || endpointItem.DeviceModel.Equals("1670-Analog-Amplifier_TKIS-2"))
            {
                data = _zap.EditData(endpointItem.XPath + "/gpios", ZapOperation.Delete, "", false);
            }
            return data;
        }

        /// <summary>
        /// Appends the CI template under the same container that RemoveInheritedCIs deletes, chosen
        /// by the same type and model tests. Null is returned when neither test matches.
        /// </summary>
        private object AddInheritedCIs(EndpointItem endpointItem)
        {
            object data = null;
            var config = string.Empty;
            if (endpointItem.EndpointType.Equals("ENA2") || endpointItem.EndpointType.Equals("ENA2_AC2") || endpointItem.EndpointType.Equals("_ESC1_SSC"))
            {
                config = CommonFunctions.GetEnaSscCIConfig();
                data = _zap.EditData(endpointItem.XPath + "/gpis", ZapOperation.Append, config, false);
            }
            else if (endpointItem.DeviceModel.Equals("TKIS-2") || endpointItem.DeviceModel.Equals("TKIE-1") || endpointItem.DeviceModel.Equals("TKIE-2") || endpointItem.DeviceModel.Equals("LCM-A") || endpointItem.DeviceModel.Equals("1670-Analog-Amplifier_TKIS-2"))
            {
                config = CommonFunctions.GetKitCIConfig();
                data = _zap.EditData(endpointItem.XPath + "/gpios", ZapOperation.Append, config, false);
            }
            return data;
        }

        /// <summary>
        /// Same sequence as the command handler, but it sets ab_double_send_audio and edits lines
        /// instead of CIs.
        /// </summary>
        private void OnReceiveSetSyncInputAudio(KeyValuePair<EndpointItem, bool> data)
        {
            var endpoint = data.Key;
            if (endpoint.Items.Count == 0)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => { LoadEndpoint(endpoint); });
            }
            var setValue = data.Value;
            string id;
            if (FindPairedEndpoint(endpoint, out id))
            {
                Messenger.Default.Send(ViewModelMessage.ApplicationBusy);
                _expandedNodes = GetExpandedNodes(ComponentTreeView.ItemsSource);
                var pairedEndpointItem = GetPairedEndpointItem(endpoint, id);
                pairedEndpointItem.DeviceProperties.ab_double_send_audio = setValue;
                SetSyncInputAudioData(endpoint, setValue, pairedEndpointItem);
                DoLoadEndpointBkg(endpoint);
            }
        }

        /// <summary>
        /// Repeatedly reads the usernames of the audio_program directory entries for this endpoint
        /// and passes the first one to RemoveProgramFromLines. The loop stops only when the lookup
        /// returns null or its first element is null, so each call must take away the entry it was
        /// given.
        /// </summary>
        private void RemoveAudioProgramming(string endpointUsername)
        {
            var xPath = "/domain/config/directory/dir[feature='audio_program'][endpoint='" + endpointUsername + "']";

            while (true)
            {
                var xPathData = _zap.GetData(xPath + "/username");
                if (xPathData?[0] == null)
                    break;
                RemoveProgramFromLines(xPathData[0].ToString());
            }
        }

        /// <summary>
        /// Audio programming is cleared on both endpoints before any line changes, whatever
        /// setValue is. The B-side choice then follows the same rule as SetSyncInputCmdData.
        /// </summary>
        void SetSyncInputAudioData(EndpointItem endpoint, bool setValue, EndpointItem pairedEndpoinItem)
        {
            // Remove audio programming
            RemoveAudioProgramming(endpoint.UserName);
            RemoveAudioProgramming(pairedEndpoinItem.UserName);

            if (pairedEndpoinItem.AbSystem == "B")
            {
                if (!setValue)
                {
                    // Remove lines inherited from A or AT Guests
                    RemoveInheritedLines(pairedEndpoinItem);
                }
                else
                {
                    // Remove physical lines and Add lines inherited from A or AT Guests
                    AddInheritedLines(pairedEndpoinItem);
                }
            }
            else if (pairedEndpoinItem.AbSystem == "A")
            {
                if (!setValue)
                {
                    // Remove lines inherited from A or AT Guests
                    RemoveInheritedLines(endpoint);
                }
                else
                {
                    // Remove physical lines and Add lines inherited from A or AT Guests
                    AddInheritedLines(endpoint);
                }
            }
        }
        /// <summary>
        /// Appends line-in configuration under /lines, with the username chosen by device family.
        /// Only the result of the last append is returned.
        /// </summary>
        private object AddInheritedLines(EndpointItem endpointItem)
        {
            object data = null;
            var config = string.Empty;
            if (endpointItem.EndpointType.Equals("ENA2") || endpointItem.EndpointType.Equals("ENA2_AC2") || endpointItem.EndpointType.Equals("_ESC1_SSC"))
            {
                // Only children of the node whose Header is exactly "Audio Lines" are used.
                var lineIn = endpointItem.Items.Where(x => x.Header.Equals("Audio Lines")).SelectMany(z => z.Items).Where(y => y is LineInItem);
                foreach (LineInItem item in lineIn)
                {
                    // A directory number ending in "1" gets the endpoint username with its
                    // trailing digit set to 1, so "ep12" becomes "ep11". Any other number gets an
                    // empty string, and a username with no trailing digit stays unchanged.
                    var newUserName = item.DirectoryNumber.EndsWith("1") ? Regex.Replace(endpointItem.UserName, @"\d$", "1") : string.Empty;
                    config = CommonFunctions.GetEnaSscLineInConfig(newUserName, null);
                    data = _zap.EditData(endpointItem.XPath + "/lines", ZapOperation.Append, config, false);
                }
            }
            else if (endpointItem.DeviceModel.Equals("TKIS-2") || endpointItem.DeviceModel.Equals("LCM-A") || endpointItem.DeviceModel.Equals("1670-Analog-Amplifier_TKIS-2"))
            {
                // The last character is dropped and "1" is appended, so "kit4" becomes "kit1".
                var kitUserName = endpointItem.UserName.Remove(endpointItem.UserName.Length - 1, 1) + "1";
                config = CommonFunctions.GetKitLineInConfig(kitUserName);
                data = _zap.EditData(endpointItem.XPath + "/lines", ZapOperation.Append, config, false);
            }
            else if (endpointItem.DeviceModel.Equals("TKIE-1") || endpointItem.DeviceModel.Equals("TKIE-2"))
            {
                // Built the same way as the kit username, but passed as the second argument of the
                // extended-kit template.
                var extendedKitUserName = endpointItem.UserName.Remove(endpointItem.UserName.Length - 1, 1) + "1";
                config = CommonFunctions.GetExtendedKitLineInConfig(null, extendedKitUserName);
                data = _zap.EditData(endpointItem.XPath + "/lines", ZapOperation.Append, config, false);
            }
            return data;
        }
    }
}
