/*
 * Removes and copies endpoints in the configuration tree, and pushes zone, header-rename and
 * project-comment edits into the XML store reached through _zap and EditData. A copy runs off the
 * UI thread between busy and idle messages. The source endpoint's XML and directory entries are
 * read, renamed by plain string replacement to a username built from a device id looked up through
 * _zap, and added back; the tree can then be reloaded. Paired operations act on the selected
 * endpoint first, then search the top-level or device-group nodes for its partner, matched through
 * Header and InheritFrom. Renames and zone changes spread to inheritance links, backup amplifier
 * references and per-line volume settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

using PAConfigData;
using PAConfigModel.Models;
using PACommon;
using Telerik.Windows.Controls;
using System.ComponentModel.DataAnnotations;
using PAConfigData.Enums;
using static Gurock.SmartInspect.SiAuto;
using System.Windows;
using Gurock.SmartInspect;
using Telerik.Windows.Controls.TreeView;
using System.Text.RegularExpressions;
using PAConfigModel;
using System.Security.Principal;

namespace PAConfig.ViewModel
{
    public partial class ComponentViewModel
    {
        /// <summary>
        /// Deletes the selected endpoints, then deletes every top-level endpoint paired with them.
        /// A partner is found by the key recorded for each paired deletion: its InheritFrom when
        /// set, otherwise its Header. For example, deleting "Door" (no InheritFrom) records "Door",
        /// and a node whose InheritFrom is "Door" is then removed as well.
        /// </summary>
        private async Task DeletePairedItemsFromSystemNodeAsync()
        {
            // Keys of paired endpoints removed by the user; used below to find the partners that
            // must go with them.
            List<string> deletedEndpoints = new List<string>();
            // With a multi-selection the tree's SelectedItems is used; otherwise only
            // SelectedNodeItem is handled, and it is skipped when it is not an EndpointItem.
            if (ComponentTreeView.SelectedItems.Count > 1)
            {
                // The foreach casts every selected item to EndpointItem, so a selection holding
                // any other node type throws InvalidCastException. Reverse() copies the selection
                // before the loop starts, so deletions do not disturb the enumeration.
                foreach (EndpointItem endpoint in ComponentTreeView.SelectedItems.Reverse())
                {
                    if (endpoint.IsPaired)
                    {
                        // An inheriting endpoint is keyed by its source name, so both its source
                        // and its other inheritors match below.
                        deletedEndpoints.Add(string.IsNullOrEmpty(endpoint.InheritFrom) ? endpoint.Header : endpoint.InheritFrom);
                    }
                    await DeleteOneEndpointAsync(endpoint);
                }
            }
            else
            {
                EndpointItem endpoint = SelectedNodeItem as EndpointItem;
                if (endpoint != null)
                {
                    if (endpoint.IsPaired)
                    {
                        deletedEndpoints.Add(string.IsNullOrEmpty(endpoint.InheritFrom) ? endpoint.Header : endpoint.InheritFrom);
                    }
                    await DeleteOneEndpointAsync(endpoint);
                }
            }

            // Only direct children of the root nodes are searched; SipTrunk items and items
            // without a DeviceType are left out. Reverse buffers all matches before the first one
            // is yielded, so the loop walks a snapshot while endpoints are being deleted.
            IEnumerable<NodeItem> systemEndpointsReverse = Nodes.SelectMany(z => z.Items).Where(x => x.DeviceType != "SipTrunk" && x.DeviceType != null).Reverse();
            foreach (NodeItem node in systemEndpointsReverse)
            {
                // A node matches when it is the recorded endpoint itself (Header) or inherits from
                // it (InheritFrom). Every node that passes the filter must be an EndpointItem for
                // this cast.
                if (deletedEndpoints.Contains(node.Header) || deletedEndpoints.Contains(((EndpointItem)node).InheritFrom))
                {
                    await DeleteOneEndpointAsync((EndpointItem)node);
                }
            }
        }

        /// <summary>
        /// Same selection and pairing rules as the system-node variant, but partners are searched
        /// one level deeper: inside the items of each DeviceGroupItem under the root nodes.
        /// </summary>
        private async Task DeletePairedItemsFromDeviceGroupAsync()
        {
            List<string> deletedEndpoints = new List<string>();
            if (ComponentTreeView.SelectedItems.Count > 1)
            {
                foreach (EndpointItem endpoint in ComponentTreeView.SelectedItems.Reverse())
                {
                    if (endpoint.IsPaired)
                    {
                        deletedEndpoints.Add(string.IsNullOrEmpty(endpoint.InheritFrom) ? endpoint.Header : endpoint.InheritFrom);
                    }
                    await DeleteOneEndpointAsync(endpoint);
                }
            }
            else
            {
                EndpointItem endpoint = SelectedNodeItem as EndpointItem;
                if (endpoint != null)
                {
                    if (endpoint.IsPaired)
                    {
                        deletedEndpoints.Add(string.IsNullOrEmpty(endpoint.InheritFrom) ? endpoint.Header : endpoint.InheritFrom);
                    }
                    await DeleteOneEndpointAsync(endpoint);
                }
            }

            // Walks root children, keeps DeviceGroupItems, flattens their items and drops SipTrunk
            // or untyped entries; Reverse snapshots the result before deletions start.
            IEnumerable<NodeItem> devGroupNodesReverse = Nodes.SelectMany(z => z.Items).Where(y => y is DeviceGroupItem).SelectMany(q => q.Items).Where(x => x.DeviceType != "SipTrunk" && x.DeviceType != null).Reverse();
            foreach (NodeItem node in devGroupNodesReverse)
            {
                // Deletes any grouped endpoint that is a recorded endpoint or inherits from one.
                if (deletedEndpoints.Contains(node.Header) || deletedEndpoints.Contains(((EndpointItem)node).InheritFrom))
                {
                    await DeleteOneEndpointAsync((EndpointItem)node);
                }
            }
        }
        /// <summary>
        /// Wraps DuplicateOneEndpointInZdb with the application busy/idle messages and returns the
        /// new username it produces. reloadDataTree is false when a paired copy is made, so the
        /// tree reloads only once, after the partner has been copied.
        /// </summary>
        private async Task<string> DuplicateOneEndpointAsync(EndpointItem item, EndpointItem itemToSelect, RadTreeView treeView, string inheritFrom = "", bool reloadDataTree = true)
        {
            Messenger.Default.Send(ViewModelMessage.SetApplicationBusy);

            string result;
            try
            {
                // The store edits run on a thread-pool task so the UI stays responsive; any
                // exception surfaces here through the await.
                result = await Task.Run(() => DuplicateOneEndpointInZdb(item, inheritFrom));

                if (reloadDataTree)
                {
                    // Reload happens after the data write, selecting itemToSelect in the given
                    // tree.
                    await ReloadDataTreeAsync(itemToSelect, treeView, true);
                }
            }
            finally
            {
                // Sent in finally so the application leaves the busy state even when duplication
                // or reload throws.
                Messenger.Default.Send(ViewModelMessage.SetApplicationIdle);
            }

            return result;
        }

        /// <summary>
        /// Builds the copy's display name and username, then picks the copy routine from the
        /// endpoint's type and model. It also adds the copy to the allEna group for the listed ENA
        /// device types and copies the endpoint's stored comment under the new username.
        /// </summary>
        private string DuplicateOneEndpointInZdb(EndpointItem item, string inheritFrom = "")
        {
            // Counts directory entries whose value starts with the header. A count of 0 or 1 gives
            // "-copy"; for example, the entries "Lobby" and "Lobby-copy" give 2, so the name
            // becomes "Lobby-copy2". Any other name sharing the prefix is counted too.
            int endpointCount = _zap.GetDirectoryEndpoints().Count(x => x.Value.StartsWith(item.Header));
            string nextDisplay = item.Header + "-copy";
            if (endpointCount > 1)
            {
                nextDisplay = string.Format("{0}-copy{1}", item.Header, endpointCount);
            }

            string userName = item.UserName;
            // The username must have at least three characters: its first two and its third
            // character are passed to GetDeviceId, and the first element of the returned array
            // becomes the id placed in the new username.
            string origDeviceId = _zap.GetDeviceId(userName.Substring(2, 1), userName.Substring(0, 2), null)[0].ToString();
            string nextUsername = GetNextUserName(userName, origDeviceId);

            // The endpoint XML is read from the item's XPath with its last seven characters cut
            // off, so XPath must be at least seven characters long.
            string nodePath = item.XPath.Substring(0, item.XPath.Length - 7);

            string endpointData = _zap.GetXmlData(nodePath);
            // The username is placed inside single quotes in the XPath predicate.
            string directoryData = _zap.GetXmlData("/domain/config/directory/dir[username='" + userName + "']");

            bool result;

            // ENA2-family endpoints and TKIE models are copied with lines ending 0 to 4. The
            // TKIS-2 group is split by IsIpSpeaker into the single-username speaker copy or the
            // kit copy. Every other endpoint copies only its own username.
            if (item.EndpointType.Equals("ENA2") || item.EndpointType.Equals("ENA2_AC2") || item.DeviceModel.Equals("TKIE-1") || item.DeviceModel.Equals("TKIE-2"))
            {
                result = DuplicateEndpointData(endpointData, directoryData, userName, nextUsername, 4, item.Header, nextDisplay, inheritFrom);
            }
            else if (item.DeviceModel.Equals("TKIS-2") || item.DeviceModel.Equals("IP-SPEAKER") || item.DeviceModel.Equals("LCM-A") || item.DeviceModel.Equals("1670-Analog-Amplifier_TKIS-2"))
            {
                if (item.IsIpSpeaker)
                {
                    result = DuplicateIpSpeakerData(endpointData, directoryData, userName, nextUsername, item.Header, nextDisplay, inheritFrom);
                }
                else
                {
                    result = DuplicateKitData(endpointData, directoryData, userName, nextUsername, item.Header, nextDisplay, inheritFrom);
                }
            }
            else
            {
                // This branch passes no inheritFrom, so the copy keeps its <ab_inherit> value as
                // read.
                result = DuplicateEndpointData(endpointData, directoryData, userName, nextUsername, 0, item.Header, nextDisplay);
            }

            // If ENA-node, then add new endpoint to the group with username "allEna"
            if (  (item.DeviceType).Equals("ENA2200")
               || (item.DeviceType).Equals("ENA2400")
               || (item.DeviceType).Equals("ENA2400AC")
               || (item.DeviceType).Equals("ENA2100AC")
               || (item.DeviceType).Equals("ENA2200-AC2")
               || (item.DeviceType).Equals("ENA2400-AC2") )
            
            {
                // Adds the new username as a <line> under the allEna group.
                EditData("/domain/config/groups/group[username='allEna']", ZapOperation.AddNodeItem, "<line>" + nextUsername + "</line>");
            }



            // Duplicate comments:
            string comment = _zap.GetXmlData("comments/comment[path='/config_endpoints/endpoints/endpoint[username=\"" + userName + "\"]']");

            // An endpoint without a stored comment has none to copy.
            if (comment != null)
            {
                // replace userName with nextUserName:
                comment = comment.Replace("username=\"" + userName + "\"", "username=\"" + nextUsername + "\"");

                // Add comment to database
                result = EditData("/comments", ZapOperation.AddNodeItem, comment);
            }

            // Returns the new username, not the EditData result; the paired-duplication methods
            // feed it as inheritFrom to the partner's copy.
            return nextUsername;
        }
        /// <summary>
        /// Copies the selected endpoint without reloading, then copies the first partner found
        /// among top-level endpoints. A partner is the node the selection inherits from, or a node
        /// inheriting from the selection. The partner's copy gets &lt;ab_inherit&gt; set to the
        /// first copy's username, and the tree is reloaded with the original selection reselected.
        /// </summary>
        private async Task DuplicatePairedItemsInSystemNodeAsync(RadTreeView treeView)
        {
            string inheritSource = string.Empty;
            string inheritDestination = string.Empty;
            string eaName = string.Empty;
            EndpointItem itemToSelect = null;
            if (SelectedNodeItem is EndpointItem endpoint)
            {
                inheritSource = endpoint.InheritFrom;
                inheritDestination = endpoint.Header;
                // The empty inheritFrom leaves the first copy's <ab_inherit> untouched; reload is
                // deferred to the partner copy.
                eaName = await DuplicateOneEndpointAsync(endpoint, endpoint, treeView, string.Empty, false);
                itemToSelect = endpoint;
            }

            // Reverse snapshots the matching top-level endpoints, so the last matching partner in
            // tree order is found first.
            IEnumerable<NodeItem> systemEndpointsReverse = Nodes.SelectMany(z => z.Items).Where(x => x.DeviceType != "SipTrunk" && x.DeviceType != null).Reverse();
            foreach (NodeItem node in systemEndpointsReverse)
            {
                // Example: the selection "B" inherits from "A"; then inheritSource is "A" and the
                // node with Header "A" matches. If the selection is "A", a node whose InheritFrom
                // is "A" matches instead.
                if (node.Header == inheritSource || ((EndpointItem)node).InheritFrom == inheritDestination)
                {
                    await DuplicateOneEndpointAsync((EndpointItem)node, itemToSelect, treeView, eaName, true);
                    // Only one partner is copied; the break also keeps the tree from reloading
                    // more than once.
                    break;
                }
            }
        }

        /// <summary>
        /// Same pairing as DuplicatePairedItemsInSystemNodeAsync, but the partner is looked for
        /// among the endpoints inside DeviceGroupItems.
        /// </summary>
        private async Task DuplicatePairedItemsInDeviceGroupAsync(RadTreeView treeView)
        {
            string inheritSource = string.Empty;
            string inheritDestination = string.Empty;
            string eaName = string.Empty;
            EndpointItem itemToSelect = null;
            if (SelectedNodeItem is EndpointItem endpoint)
            {
                inheritSource = endpoint.InheritFrom;
                inheritDestination = endpoint.Header;
                eaName = await DuplicateOneEndpointAsync(endpoint, endpoint, treeView, string.Empty, false);
                itemToSelect = endpoint;
            }

            // Endpoints from every device group, SipTrunk and untyped items removed, snapshotted
            // in reverse order.
            IEnumerable<NodeItem> devGroupNodesReverse = Nodes.SelectMany(z => z.Items).Where(y => y is DeviceGroupItem).SelectMany(q => q.Items).Where(x => x.DeviceType != "SipTrunk" && x.DeviceType != null).Reverse();
            foreach (NodeItem node in devGroupNodesReverse)
            {
                if (node.Header == inheritSource || ((EndpointItem)node).InheritFrom == inheritDestination)
                {
                    await DuplicateOneEndpointAsync((EndpointItem)node, itemToSelect, treeView, eaName, true);
                    // Stops after the first partner so only one extra copy is made.
                    break;
                }
            }
        }

        /// <summary>
        /// Writes a zone's directory and group entries in one EditComplex, then its comment text,
        /// then the volume-override and playback-delay settings on one line of each endpoint in the
        /// zone.
        /// </summary>
        private void OnZonePropertiesChanged(Zone zone)
        {
            Main.LogObject(Level.Debug, "zone", zone);

            // replace source and username attribute with destination
            StringBuilder sbx = new StringBuilder();

            // The same base path serves both the combined directory/group edit and, extended
            // below, the comment's path value.
            const string domainConfigPath = "/domain/config";
            string finalPath = domainConfigPath;

            sbx.Append("<config>");
            // DisplayName is XML-escaped before it is placed in the markup; UserName is inserted
            // as is.
            sbx.Append("<directory><dir><username>" + zone.UserName + "</username><display>" + System.Security.SecurityElement.Escape(zone.DisplayName) + "</display></dir></directory>");
            sbx.Append(string.Format("<groups>" +
                "<group>" +
                "<username>{0}</username>" +
                "<display>{1}</display>" +
                "<is_basic_zone>{2}</is_basic_zone>" +
                "<enabled>{3}</enabled>" +
                "</group>" +
                "</groups>",
                zone.UserName, System.Security.SecurityElement.Escape(zone.DisplayName), zone.IsBasicZone, zone.Enabled));
            sbx.Append("</config>");

            // One EditComplex on /domain/config carries both the <directory> and the <groups>
            // fragment.
            EditData(domainConfigPath, ZapOperation.EditComplex, sbx.ToString());

            // Update comment
            finalPath += string.Format("/groups/group[username='{0}']", zone.UserName).Replace('\'', '"');

            // The group path's quotes were switched to double quotes just before this, so it can
            // sit inside the single-quoted path='...' predicate.
            string commentPathX = "/comments/comment[path='" + finalPath + "']";

            // Empty descriptions drop the "description:" part. For example, Description "Hall"
            // gives text starting "description:Hall;vol_override_on_audio_pri:", while an empty
            // one starts with ";vol_override_on_audio_pri:".
            string commentDescription = string.IsNullOrEmpty(zone.Description) ? "" : "description:" + zone.Description;
            // Save new comment to database

            EditData(commentPathX, ZapOperation.EditComplex,
                string.Format("<comment><path>{0}</path><text>{1};vol_override_on_audio_pri:{2};override_pb_delay:{3};</text></comment>",
                    finalPath,
                    System.Security.SecurityElement.Escape(commentDescription),
                    zone.VolOverridePriority,
                    zone.DisablePlaybackDelay),
                    setProjectChanged: false,
                    isUndoable: false);

            // influence Endpoints in zone:
            foreach (Endpoint endpoint in zone.Endpoints)
            {
                // store IsAvcNode, if any for later saving
                object[] modelData = _zap.GetData("/config_endpoints/endpoints/endpoint[username='" + endpoint.Username + "']/config/model");
                // AVC-NODE and TCIS-1 endpoints are flagged and get no line settings below; the
                // flag is only ever set here, never cleared.
                if (modelData?[0]?.ToString() == "AVC-NODE" || modelData?[0]?.ToString() == "TCIS-1")
                {
                    endpoint.IsAvcNode = true;
                }

                if (!endpoint.IsAvcNode)
                {
                    // find endpointUsername containing '0'
                    string epxUsername = Regex.Replace(endpoint.Username, "\\d$", "0");
                    object[] modelDataEpx = _zap.GetData("/config_endpoints/endpoints/endpoint[username='" + epxUsername + "']/config/model");
                    string kid = string.Empty;
                    string epxModel = modelDataEpx?[0]?.ToString();

                    // An IP-SPEAKER base always uses the amp line. Otherwise a username ending 3
                    // selects amp on TKIS-2, TKIE, LCM-A and analog-amplifier models, or ch1 on
                    // others; one ending 4 selects ln_out or ch2 in the same way.
                    if (epxModel == "IP-SPEAKER")
                    {
                        kid = "amp";
                    }
                    else if (endpoint.Username.EndsWith("3"))
                    {
                        kid = epxModel == "TKIS-2" || epxModel == "TKIE-2" || epxModel == "TKIE-1" || epxModel == "LCM-A" || epxModel == "1670-Analog-Amplifier_TKIS-2" ? "amp" : "ch1";
                    }
                    else if (endpoint.Username.EndsWith("4"))
                    {
                        kid = epxModel == "TKIS-2" || epxModel == "TKIE-2" || epxModel == "TKIE-1" || epxModel == "LCM-A" || epxModel == "1670-Analog-Amplifier_TKIS-2" ? "ln_out" : "ch2";
                    }
                    // Usernames ending in any other digit leave kid empty, so nothing is written
                    // for them.
                    if (!string.IsNullOrEmpty(kid))
                    {
                        // Both settings target the same line under the base endpoint, selected by
                        // kid.
                        SetVolOverridePriority(zone.VolOverridePriority, "/config_endpoints/endpoints/endpoint[username='" + epxUsername + "']/config/lines/line[kid='" + kid + "']/vol_override_on_audio_pri");
                        SetDisablePlaybackDelay(zone.DisablePlaybackDelay, "/config_endpoints/endpoints/endpoint[username='" + epxUsername + "']/config/lines/line[kid='" + kid + "']/override_pb_delay");
                    }
                }
            }

        }

        /// <summary>
        /// Handles string property changes from two senders. A Header change on the selected
        /// endpoint is validated and then carried into inheritance links and backup amplifiers. A
        /// ProjectComment change from ConfigProjectsViewModel is stored as the comment for /config.
        /// </summary>
        private void OnStringPropertyChanged(PropertyChangedMessage<string> action)
        {
            if (action.Sender is EndpointItem)
            {
                var clickedItem = (EndpointItem)action.Sender;

                // Only renames of the currently selected endpoint are handled; changes to any
                // other property or item are ignored.
                if (clickedItem == SelectedNodeItem && action.PropertyName == "Header")
                {
                    // replace endpoint.InhertiFrom 
                    if (!Regex.IsMatch(action.NewValue, @"^[A-Z0-9ÆØÅ \.\-_]+$", RegexOptions.IgnoreCase))
                    {
                        // Allows letters, digits, Æ, Ø, Å, space, dot, hyphen and underscore,
                        // ignoring case; an empty name also fails since at least one character is
                        // required.
                        throw new ValidationException("Illegal character");
                    }
                    string oldName = action.OldValue;
                    string newName = action.NewValue;

                    // When the tree is grouped by type, inheritors are searched inside device
                    // groups, except for ESC1 endpoints, which fall back to the top-level search.
                    if (IsGroupByTypeChecked && !SelectedNodeItem.DeviceType.Equals("ESC1"))
                    {
                        foreach (
                            EndpointItem node in
                                Nodes.SelectMany(z => z.Items)
                                .Where(y => y is DeviceGroupItem)
                                .SelectMany(a => a.Items)
                                .Where(x => x.DeviceType != "SipTrunk" && x.DeviceType != null))
                        {
                            if (node != SelectedNodeItem && node.InheritFrom != null)
                            {
                                if (node.InheritFrom == oldName)
                                {
                                    node.InheritFrom = newName;
                                    // Only the first inheritor of the old name is renamed; later
                                    // ones keep the old name.
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (EndpointItem node in Nodes.SelectMany(z => z.Items).Where(x => x.DeviceType != "SipTrunk" && x.DeviceType != null))
                        {
                            if (node != SelectedNodeItem && node.InheritFrom != null)
                            {
                                if (node.InheritFrom == oldName)
                                {
                                    node.InheritFrom = newName;
                                    break;
                                }
                            }
                        }
                    }

                    // is clickedItem a backup amplifier
                    if (!SelectedNodeItem.IsBackupAmplifier)
                    {
                        // Only direct children of the root nodes are checked for backup
                        // amplifiers; their references are updated only when the renamed endpoint
                        // is not a backup amplifier itself.
                        IEnumerable<NodeItem> backupAmplifierEndpoints = Nodes.SelectMany(x => x.Items).Where(endpt => endpt.IsBackupAmplifier);
                        if (backupAmplifierEndpoints.Count() > 0)
                        {
                            UpdateBackupAmplifiers(backupAmplifierEndpoints);
                        }
                    }
                }
            }
            else if (action.Sender is ConfigProjectsViewModel && action.PropertyName.Equals("ProjectComment"))
            {
                string commentPath = @"/comments";
                string commentDescription = @"<comments><comment><path>/config</path><text>" + System.Security.SecurityElement.Escape(action.NewValue) + "</text></comment></comments>";
                // The comment text is XML-escaped; the edit neither marks the project changed nor
                // enters undo history.
                EditData(commentPath, ZapOperation.EditComplex, commentDescription, setProjectChanged: false, isUndoable: false);
            }
        }

        /// <summary>
        /// Finds the first run of six or more digits in the selected endpoint's username and
        /// updates each active-amp entry of every backup amplifier whose Username equals it. For
        /// example, "ep1234567" yields "1234567". With no such run the key stays empty and only
        /// entries whose Username is "" match.
        /// </summary>
        private void UpdateBackupAmplifiers(IEnumerable<NodeItem> backupAmplifiers)
        {
            string oldUsername = string.Empty;
            Match usernameMatch = Regex.Match(SelectedNodeItem.GetEndpointUsername(), @"\d{6,}");
            if (usernameMatch.Success)
            {
                oldUsername = usernameMatch.Value;
            }

            foreach (EndpointItem backupAmp in backupAmplifiers)
            {
                foreach (ActiveAmp activeAmp in backupAmp.ActiveAmpsList)
                {
                    if (activeAmp.Username != null && activeAmp.Username.Equals(oldUsername))
                    {
                        UpdateBackupAmp(backupAmp, activeAmp);
                    }
                }
            }
        }

        private bool DuplicateEndpointData(string endpointData, string directoryData, string userName, string nextUsername, int numberOfLines, string originalDisplay, string newDisplay, string inheritFrom = "")
        {
            bool result = false;

            string newEndpointData = endpointData;

            // If signalEndpoint replace source endpoint name with destination endpoint name for it and child endpoints
            for (int i = numberOfLines; i >= 0; i--)
            {
                // Example: userName "0110050" and nextUsername "0111250" with numberOfLines 4 map
                // "0110054"→"0111254" down to "0110050"→"0111250". Only exact <username> elements
                // are rewritten.
                var signalUsername = Regex.Replace(userName, @"\d$", i.ToString());
                var nextSignalUsername = Regex.Replace(nextUsername, @"\d$", i.ToString());
                newEndpointData = newEndpointData.Replace("<username>" + signalUsername + "</username>", "<username>" + nextSignalUsername + "</username>");
            }

            // replace <display>?endpoint</display>
            newEndpointData = newEndpointData.Replace(originalDisplay, newDisplay);

            if (!string.IsNullOrEmpty(inheritFrom))
            {
                string replaceInherit = "<ab_inherit>" + inheritFrom + "</ab_inherit>";
                // Only <ab_inherit> values made of digits are replaced; any other value stays as
                // it was.
                Regex regex = new Regex(@"<ab_inherit>\d+</ab_inherit>");
                newEndpointData = regex.Replace(newEndpointData, replaceInherit);
            }

            result = EditData("/config_endpoints/endpoints", ZapOperation.AddNodeItem, newEndpointData);

            // replace source and username attribute with destination
            string newDirectoryData2 = directoryData.Replace("<username>" + userName + "</username>", "<username>" + nextUsername + "</username>");
            newDirectoryData2 = newDirectoryData2.Replace(originalDisplay, newDisplay);
            // The single <dir> fragment is wrapped in <directory> so it can be merged with
            // EditComplex at the directory path.
            newDirectoryData2 = "<directory>" + newDirectoryData2 + "</directory>";

            int nextStInd = FindNextStInd(newDirectoryData2, numberOfLines);
            // The element from InsertStIndElement is added only when FindNextStInd returns a
            // positive value.
            if (nextStInd > 0)
            {
                newDirectoryData2 = InsertStIndElement(newDirectoryData2, nextStInd);
            }

            result = EditData("/domain/config/directory", ZapOperation.EditComplex, newDirectoryData2);

            // If endpoint exists in directory -> add extra dirs
            for (int i = 1; i <= numberOfLines; i++)
            {
                var signalUsername = Regex.Replace(userName, @"\d$", i.ToString());
                var nextSignalUsername = Regex.Replace(nextUsername, @"\d$", i.ToString());

                // Reuses the directoryData parameter for each line's entry; lines with no
                // directory entry are skipped.
                directoryData = _zap.GetXmlData("/domain/config/directory/dir[username='" + signalUsername + "']");
                if (directoryData != null)
                {
                    // replace source and username attribute with destination
                    string newDirectoryData3 = directoryData.Replace("<username>" + signalUsername + "</username>", "<username>" + nextSignalUsername + "</username>");
                    // The line entry's <endpoint> reference is moved from the source's base
                    // username to the new one.
                    newDirectoryData3 = newDirectoryData3.Replace("<endpoint>" + userName + "</endpoint>", "<endpoint>" + nextUsername + "</endpoint>");
                    newDirectoryData3 = newDirectoryData3.Replace(originalDisplay, newDisplay);
                    newDirectoryData3 = "<directory>" + newDirectoryData3 + "</directory>";

                    int nextStInd2 = FindNextStInd(newDirectoryData3, numberOfLines);
                    if (nextStInd2 > 0)
                    {
                        newDirectoryData3 = InsertStIndElement(newDirectoryData3, nextStInd2);
                    }
                    result = EditData("/domain/config/directory", ZapOperation.EditComplex, newDirectoryData3);
                }
            }
            return result;
        }

        private bool DuplicateKitData(string endpointData, string directoryData, string userName, string nextUsername, string originalDisplay, string newDisplay, string inheritFrom = "")
        {
            bool result = false;
            int numberOfLines = 4;

            string newEndpointData = endpointData;

            // If signalEndpoint replace source endpoint name with destination endpoint name for it and child endpoints
            for (int i = numberOfLines; i >= 0; i--)
            {
                var signalUsername = Regex.Replace(userName, @"\d$", i.ToString());
                var nextSignalUsername = Regex.Replace(nextUsername, @"\d$", i.ToString());
                newEndpointData = newEndpointData.Replace("<username>" + signalUsername + "</username>", "<username>" + nextSignalUsername + "</username>");
                // After i is 3, the extra decrement plus the loop's own makes the next pass 1, so
                // 2 is never visited.
                if (i == 3)
                {
                    i--;
                }
            }

            // replace <display>?endpoint</display>
            newEndpointData = newEndpointData.Replace(originalDisplay, newDisplay);

            if (!string.IsNullOrEmpty(inheritFrom))
            {
                string replaceInherit = "<ab_inherit>" + inheritFrom + "</ab_inherit>";
                Regex regex = new Regex(@"<ab_inherit>\d+</ab_inherit>");
                newEndpointData = regex.Replace(newEndpointData, replaceInherit);
            }

            result = EditData("/config_endpoints/endpoints", ZapOperation.AddNodeItem, newEndpointData);

            // replace source and username attribute with destination
            string newDirectoryData2 = directoryData.Replace("<username>" + userName + "</username>", "<username>" + nextUsername + "</username>");
            newDirectoryData2 = newDirectoryData2.Replace(originalDisplay, newDisplay);
            newDirectoryData2 = "<directory>" + newDirectoryData2 + "</directory>";

            int nextStInd = FindNextStInd(newDirectoryData2, numberOfLines);
            if (nextStInd > 0)
            {
                newDirectoryData2 = InsertStIndElement(newDirectoryData2, nextStInd);
            }

            result = EditData("/domain/config/directory", ZapOperation.EditComplex, newDirectoryData2);

            // If endpoint exists in directory -> add extra dirs
            for (int i = 1; i <= numberOfLines; i++)
            {
                var signalUsername = Regex.Replace(userName, @"\d$", i.ToString());
                var nextSignalUsername = Regex.Replace(nextUsername, @"\d$", i.ToString());

                directoryData = _zap.GetXmlData("/domain/config/directory/dir[username='" + signalUsername + "']");
                if (directoryData != null)
                {
                    // replace source and username attribute with destination
                    string newDirectoryData3 = directoryData.Replace("<username>" + signalUsername + "</username>", "<username>" + nextSignalUsername + "</username>");
                    newDirectoryData3 = newDirectoryData3.Replace("<endpoint>" + userName + "</endpoint>", "<endpoint>" + nextUsername + "</endpoint>");
                    newDirectoryData3 = newDirectoryData3.Replace(originalDisplay, newDisplay);
                    newDirectoryData3 = "<directory>" + newDirectoryData3 + "</directory>";

                    int nextStInd2 = FindNextStInd(newDirectoryData3, numberOfLines);
                    if (nextStInd2 > 0)
                    {
                        newDirectoryData3 = InsertStIndElement(newDirectoryData3, nextStInd2);
                    }
                    result = EditData("/domain/config/directory", ZapOperation.EditComplex, newDirectoryData3);
                }
                if (i == 1)
                {
                    i++;
                }
            }
            return result;
        }

        /// <summary>
        /// Copies an IP speaker under one username only: no sibling line usernames and no extra
        /// directory entries, with 0 passed to FindNextStInd.
        /// </summary>
        private bool DuplicateIpSpeakerData(string endpointData, string directoryData, string userName, string nextUsername, string originalDisplay, string newDisplay, string inheritFrom = "")
        {
            string newEndpointData = endpointData;
            bool result;

            // switch username
            newEndpointData = newEndpointData.Replace("<username>" + userName + "</username>", "<username>" + nextUsername + "</username>");

            // replace <display>?endpoint</display>
            newEndpointData = newEndpointData.Replace(originalDisplay, newDisplay);

            if (!string.IsNullOrEmpty(inheritFrom))
            {
                string replaceInherit = "<ab_inherit>" + inheritFrom + "</ab_inherit>";
                Regex regex = new Regex(@"<ab_inherit>\d+</ab_inherit>");
                // As in the other copy routines, only digit-only <ab_inherit> values take the
                // inheritFrom username.
                newEndpointData = regex.Replace(newEndpointData, replaceInherit);
            }

            result = EditData("/config_endpoints/endpoints", ZapOperation.AddNodeItem, newEndpointData);

            // replace source and username attribute with destination
            string newDirectoryData2 = directoryData.Replace("<username>" + userName + "</username>", "<username>" + nextUsername + "</username>");
            newDirectoryData2 = newDirectoryData2.Replace(originalDisplay, newDisplay);
            newDirectoryData2 = "<directory>" + newDirectoryData2 + "</directory>";

            int nextStInd = FindNextStInd(newDirectoryData2, 0);
            if (nextStInd > 0)
            {
                newDirectoryData2 = InsertStIndElement(newDirectoryData2, nextStInd);
            }

            result = EditData("/domain/config/directory", ZapOperation.EditComplex, newDirectoryData2);

            return result;
        }

        /// <summary>
        /// Overwrites characters of the username with the device id and keeps everything else. A
        /// one-character id replaces index 4; a two-character id replaces indexes 3 and 4. For
        /// example, "0110050" with id "12" gives "0111250". Any other id length returns the
        /// username unchanged, and usernames shorter than five characters throw.
        /// </summary>
        private static string GetNextUserName(string userName, string nextDeviceId)
        {
            char[] userNameArray = userName.ToCharArray();
            char[] nextDeviceIdArray = nextDeviceId.ToCharArray();
            if (nextDeviceIdArray.Length == 1)
            {
                userNameArray[4] = nextDeviceIdArray[0];
            }
            else if (nextDeviceIdArray.Length == 2)
            {
                userNameArray[3] = nextDeviceIdArray[0];
                userNameArray[4] = nextDeviceIdArray[1];
            }
            return new string(userNameArray);
        }

        /// <summary>
        /// Returns the text between the last '/' and the last '['. For example,
        /// "/config/lines/line[kid='ch1']" gives "line". A path whose last '[' comes before its
        /// last '/' yields a negative length and throws.
        /// </summary>
        private static string FindElementName(string path)
        {
            int startIndex = path.LastIndexOf('/') + 1;
            int endIndex = path.LastIndexOf('[');
            return path.Substring(startIndex, endIndex - startIndex);
        }

        /// <summary>
        /// Looks for a kid predicate such as kid='p1', kid='pi3' or kid='gpi2'; on success kid
        /// holds the whole match, including "kid=" and the quotes, and the match is logged at debug
        /// level.
        /// </summary>
        private static bool FindKidString(string path, out string kid)
        {
            kid = string.Empty;
            Match kidMatch = Regex.Match(path, @"kid='g?pi?\d'");
            if (kidMatch.Success)
            {
                Main.LogString(Level.Debug, "Kid Match", kidMatch.Value);
                kid = kidMatch.Value;
                // On no match, kid stays empty and false is returned.
                return true;
            }
            // no match
            return false;
        }
    }
}
