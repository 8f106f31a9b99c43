/*
 * Builds the context-menu command lists for the component tree's selected node and carries out
 * those commands. The commands copy an action to the clipboard, switch an endpoint between the A
 * and B systems, copy CO output actions to a paired endpoint, and group or ungroup device nodes
 * under the system node. SetCommands picks commands by the node's concrete type and xpath, and
 * GetEndpointItemCommands may first load an endpoint that has no children and replace
 * _selectedNodeItem. Copy-to-paired work reads XML through _zap, swaps the username in the xpath,
 * writes it back, then saves the expanded nodes and reloads the endpoint. CleanupAsync waits on
 * autoEvent before tearing down handlers, messages, bwMutex and _zap.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Gurock.SmartInspect;
using PACommon;
using PAConfig.Helpers;
using PAConfig.Properties;
using PAConfigData;
using PAConfigData.Actions;
using PAConfigData.Enums;
using PAConfigModel.Helpers;
using PAConfigModel.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;
using Telerik.Windows.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PAConfig.ViewModel
{
    /// <summary>
    ///   This class contains properties that a View can data bind to.
    ///   <para>
    ///     See http://www.galasoft.ch/mvvm
    ///   </para>
    /// </summary>
    public partial class ComponentViewModel
    {
        #region Public Methods

        /// <summary>
        /// Groups all amp, backup amp, panel and kit devices into 4 groups: Amp, Backup Amp, Panel, and Kits
        /// </summary>
        /// <param name="systemNode">A reference to the System node.</param>
        private static void GroupDevicesByType(NodeItem systemNode)
        {
            SiAuto.Main.EnterMethod(nameof(GroupDevicesByType));

            // All four group nodes are created and appended to the system node, even when a group
            // ends up with no devices; each is constructed with the system node as its parent.
            DeviceGroupItem ampGroup = CreateDeviceGroupItem(systemNode, "Amplifiers", "Amplifiers group", DeviceGroupType.Amplifier);
            DeviceGroupItem backupAmpGroup = CreateDeviceGroupItem(systemNode, "Backup Amplifiers", "Backup Amplifiers group", DeviceGroupType.BackupAmplifier);
            DeviceGroupItem panelGroup = CreateDeviceGroupItem(systemNode, "Panels", "Panels group", DeviceGroupType.Panel);
            DeviceGroupItem kitGroup = CreateDeviceGroupItem(systemNode, "Kits", "Kits group", DeviceGroupType.Kit);

            // A device joins a group only when its DeviceType exactly matches an entry in one of
            // these lists; any device with a null or unlisted type stays directly under the system
            // node.
            string[] amplifierDevices = { "ENA2200", "ENA2400", "ENA2400AC", "ENA2100AC", "ENA2200-AC2", "ENA2400-AC2" };
            string[] panelDevices = { "CRM-V", "CRM-V-48", "CRM-V-96", "EAPFX-1", "EAPFX-6", "EAPFX-1-V2", "EAPFX-6-V2", "EAPII-1", "EAPII-6", "EAPIR-8", "ECPIR-3P", "ECPIR-P" };
            string[] kitDevices = { "TKIS-2", "TKIE-1", "TKIE-2", "IP-SPEAKER", "AVC-NODE", "LCM-A", "1670-Analog-Amplifier_TKIS-2" };

            // Walking backwards lets RemoveAt(i) run without shifting the items still to be
            // visited, and inserting at index 0 keeps the original order. For example, amplifiers
            // [X, Y] visit Y first, giving group [Y], then X is inserted in front, giving [X, Y].
            for (int i = systemNode.Items.Count - 1; i >= 0; i--)
            {
                if (systemNode.Items[i].DeviceType != null && amplifierDevices.Contains(systemNode.Items[i].DeviceType))
                {
                    // Only amplifier types are split on IsBackupAmplifier; panels and kits each go
                    // to a single group.
                    if (systemNode.Items[i].IsBackupAmplifier)
                    {
                        systemNode.Items[i].Parent = backupAmpGroup;
                        backupAmpGroup.Items.Insert(0, systemNode.Items[i]);
                    }
                    else
                    {
                        systemNode.Items[i].Parent = ampGroup;
                        ampGroup.Items.Insert(0, systemNode.Items[i]);
                    }

                    // The node leaves the system list only after its Parent is reassigned and it
                    // has been added to the group.
                    systemNode.Items.RemoveAt(i);
                }
                else if (systemNode.Items[i].DeviceType != null && panelDevices.Contains(systemNode.Items[i].DeviceType))
                {
                    systemNode.Items[i].Parent = panelGroup;
                    panelGroup.Items.Insert(0, systemNode.Items[i]);
                    systemNode.Items.RemoveAt(i);
                }
                else if (systemNode.Items[i].DeviceType != null && kitDevices.Contains(systemNode.Items[i].DeviceType))
                {
                    systemNode.Items[i].Parent = kitGroup;
                    kitGroup.Items.Insert(0, systemNode.Items[i]);
                    systemNode.Items.RemoveAt(i);
                }
            }

            // Groups are appended after the devices left ungrouped, in the fixed order amplifiers,
            // backup amplifiers, panels, kits; UngroupDevices undoes this.
            systemNode.Items.Add(ampGroup);
            systemNode.Items.Add(backupAmpGroup);
            systemNode.Items.Add(panelGroup);
            systemNode.Items.Add(kitGroup);
            SiAuto.Main.LeaveMethod(nameof(GroupDevicesByType));
        }

        /// <summary>
        /// Returns a group node that has the given parent, header, description and group type, but
        /// no children yet.
        /// </summary>
        private static DeviceGroupItem CreateDeviceGroupItem(NodeItem parent, string header, string description, DeviceGroupType deviceType)
        {
            return new DeviceGroupItem(parent)
            {
                Header = header,
                Description = description,
                DeviceGroupType = deviceType
            };
        }

        /// <summary>
        /// Ungroups all grouped devices.
        /// </summary>
        /// <param name="systemNode">A reference to the System node.</param>
        private static void UngroupDevices(NodeItem systemNode)
        {
            // Children of every DeviceGroupItem are collected and the group node is removed.
            // Because the scan runs backwards and inserts at index 0, devices come back in group
            // order and in their order within each group. Nodes that are not groups keep their
            // place.
            List<NodeItem> deviceGroups = new List<NodeItem>();
            for (int i = systemNode.Items.Count - 1; i >= 0; i--)
            {
                if (systemNode.Items[i] is DeviceGroupItem)
                {
                    deviceGroups.InsertRange(0, systemNode.Items[i].Items.ToList());
                    systemNode.Items.RemoveAt(i);
                }
            }
            // With no groups present the system node is left as it was.
            if (deviceGroups.Count > 0)
            {
                foreach (NodeItem device in deviceGroups)
                {
                    // Each device is reparented to the system node and appended after the nodes
                    // that were never grouped.
                    device.Parent = systemNode;
                    systemNode.Items.Add(device);
                }
            }
        }
        #endregion

        #region Command methods
        /// <summary>
        /// Copy is allowed only on editable nodes. Input actions take precedence, so on a node with
        /// both kinds only the first input action decides; only index 0 of either list is
        /// consulted.
        /// </summary>
        private bool CanExecuteCopyCommand()
        {
            if (!SelectedNodeItem.IsEditable)
            {
                return false;
            }

            if (SelectedNodeItem.InputActions != null && SelectedNodeItem.InputActions.Count > 0)
            {
                return SelectedNodeItem.InputActions[0].CanActionBeCopied();
            }

            if (SelectedNodeItem.OutputActions != null && SelectedNodeItem.OutputActions.Count > 0)
            {
                return SelectedNodeItem.OutputActions[0].CanActionBeCopied();
            }

            return false;
        }

        private void ExecuteCopyCommand()
        {
            // Uses the same precedence as CanExecuteCopyCommand: the first input action is copied
            // if one exists, otherwise the first output action.
            if (SelectedNodeItem.InputActions != null && SelectedNodeItem.InputActions.Count > 0)
            {
                var inputAction = SelectedNodeItem.InputActions[0];
                string actionXml = inputAction.GetConfigString();
                // Metadata is "name;comment", with ";sequenceNumber" appended for source_step
                // actions. The clipboard holds the config string and the metadata joined by "|"
                // under the "input_action" format.
                string metadata = inputAction.Name + ";" + inputAction.UserComment;

                if (inputAction.SetupAction == "source_step")
                {
                    metadata = $"{metadata};{inputAction.SequenceNumber}";
                }

                // Clearing first drops any data left on the clipboard in other formats.
                System.Windows.Clipboard.Clear();
                System.Windows.Clipboard.SetData("input_action", actionXml + "|" + metadata);
                SiAuto.Main.LogVerbose("Copied Input Action to Clipboard");
                return;
            }

            if (SelectedNodeItem.OutputActions != null && SelectedNodeItem.OutputActions.Count > 0)
            {
                // Output actions go through CopyPasteHelper, which is also given the owning node.
                CopyPasteHelper.CopyOutputAction(SelectedNodeItem.OutputActions[0], SelectedNodeItem);
            }
        }

        /// <summary>
        /// Returns true only for an EndpointItem that is neither a backup amplifier nor paired.
        /// </summary>
        private bool CanExecuteAssignToSystemCommand()
        {
            // Only input devices can assigned to a system
            if (SelectedNodeItem is EndpointItem endpointItem && !endpointItem.IsBackupAmplifier && !endpointItem.IsPaired)
            {
                return true;
            }

            return false;
        }

        private void ExecuteAssignToSystemCommand()
        {
            // The confirmation dialog does not itself change anything; the switch happens in
            // OnAssignToSystemConfirmClosed when the dialog closes.
            RadWindow.Confirm(new DialogParameters
            {
                Header = Strings.ComponentView_AssignToSystemConfirmHeader,
                Content = Strings.ComponentView_AssignToSystemConfirmContent,
                Owner = Application.Current.MainWindow,
                DialogStartupLocation = WindowStartupLocation.CenterOwner,
                Closed = OnAssignToSystemConfirmClosed,
            });
        }

        private void OnAssignToSystemConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            // DialogResult is a nullable bool, so only an explicit confirmation proceeds; a cancel
            // or a closed window leaves the endpoint unchanged.
            if (e.DialogResult == true)
            {
                // Toggles A to B or B to A and relabels the existing menu entry so it offers the
                // other system again; any other AbSystem value does nothing. The entry is found by
                // IndexOf with a CommandModel built from the header text alone.
                if (((EndpointItem)SelectedNodeItem).AbSystem == "A")
                {
                    ((EndpointItem)SelectedNodeItem).AbSystem = "B";
                    int cmdIndex = SelectedNodeItem.Commands.IndexOf(new CommandModel(Strings.ComponentView_AssignToSystemB_CommandHeader));
                    SelectedNodeItem.ReplaceCommandText(cmdIndex, Strings.ComponentView_AssignToSystemA_CommandHeader);
                }
                else if (((EndpointItem)SelectedNodeItem).AbSystem == "B")
                {
                    ((EndpointItem)SelectedNodeItem).AbSystem = "A";
                    int cmdIndex = SelectedNodeItem.Commands.IndexOf(new CommandModel(Strings.ComponentView_AssignToSystemA_CommandHeader));
                    SelectedNodeItem.ReplaceCommandText(cmdIndex, Strings.ComponentView_AssignToSystemB_CommandHeader);
                }
            }
        }

        private void ExecuteCopyToPairedCommand()
        {
            // The root endpoint is captured up front for the reload at the end; the cast relies on
            // SetCommands offering these commands only when the root is an EndpointItem.
            EndpointItem epi = (EndpointItem)SelectedNodeItem.RootNodeItem;
            // A CO node copies itself. A header node copies each of its children once any child is
            // a CO, and every child is passed, not just the CO ones.
            if (SelectedNodeItem.IsCO)
            {
                ExecuteCopyCoSingleToPairedCommand(SelectedNodeItem);
            }
            else if (SelectedNodeItem.Items.FirstOrDefault(c => c.IsCO) != null)
            {
                // CO's are nested within an item (the header with the Select All option)
                foreach (var item in SelectedNodeItem.Items)
                {
                    ExecuteCopyCoSingleToPairedCommand(item);
                }
            }
            else
            {
                // Nothing was copied, so the expanded-node capture and the reload are skipped.
                return;
            }

            // The expanded nodes are stored in _expandedNodes before DoLoadEndpointBkg reloads the
            // endpoint.
            _expandedNodes = GetExpandedNodes(ComponentTreeView.ItemsSource);
            DoLoadEndpointBkg(epi);
        }

        private void ExecuteCopyCoSingleToPairedCommand(NodeItem node)
        {
            EndpointItem epi = (EndpointItem)node.RootNodeItem;
            string xpath = node.XPath;
            // Returns silently when there is no paired device, no XML at the xpath, or an empty
            // xpath; GetXmlData is called before the xpath is checked.
            bool result = FindPairedEndpoint(epi, out string pairedDevice);
            string copiedCO = _zap.GetXmlData(xpath);
            if (copiedCO == null || !result || string.IsNullOrEmpty(xpath))
            {
                return;
            }

            Messenger.Default.Send(ViewModelMessage.ShowWaitCursor);

            var pairedEpi = GetPairedEndpointItem(epi, pairedDevice);
            string pairedDeviceUserName = pairedEpi.UserName;
            // The paired CO's path is the source path with its username predicate swapped. For
            // example, "...[username='Lobby1']/gpos/gpo..." with paired user "Lobby2" becomes
            // "...[username='Lobby2']/gpos/gpo...". The match is exact text, so any other quoting
            // leaves the path unchanged.
            string newXpath = xpath.Replace($"username='{epi.UserName}'", $"username='{pairedDeviceUserName}'");

            // The copied CO XML replaces the data at the paired device's matching path.
            _zap.EditData(newXpath, ZapOperation.ReplaceSpecific, copiedCO, false);

            // There should only be 1 OutputAction even though OutputActions is technically a list
            if (node.OutputActions.Count == 1)
            {
                // Comments are stored on the paired CO's gpo_function child as "name;comment".
                // When a source filter exists, a filter comment is also written with lowercase
                // booleans, for example "Filter1;true" and "false", where a null SingleSource or
                // SingleZone yields "false".
                string actionXPath = node.XPath.Replace($"username='{epi.UserName}'", $"username='{pairedDeviceUserName}'") + "/gpo_function";
                var outputAction = node.OutputActions[0];
                SetComment(actionXPath, outputAction.Name + ";" + outputAction.UserComment);

                if (outputAction.SourceFilter != null)
                {
                    string inputSourceComment = $"{outputAction.SourceFilter};{outputAction.SingleSource.GetValueOrDefault().ToString().ToLower()}";
                    string zoneSourceComment = $"{outputAction.SingleZone.GetValueOrDefault().ToString().ToLower()}";
                    SetSourceFilterComment(actionXPath, inputSourceComment, zoneSourceComment);
                }
            }
        }

        /// <summary>
        /// Sets the possible commands based on the type of the selected node item
        /// </summary>
        private void SetCommands()
        {
            // The type checks run in order, so an EndpointItem never reaches the generic branch
            // below. Sip trunks, SIP devices and action calls get only Delete.
            if (SelectedNodeItem is EndpointItem)
            {
                List<CommandModel> commands = GetEndpointItemCommands();
                SelectedNodeItem.AddCommands(commands);
            }
            else if (SelectedNodeItem is SipTrunkItem)
            {
                var deleteCommand = GetDeleteCommand();
                SelectedNodeItem.AddCommand(deleteCommand);
            }
            else if (SelectedNodeItem is SipDeviceItem)
            {
                var deleteCommand = GetDeleteCommand();
                SelectedNodeItem.AddCommand(deleteCommand);
            }
            else if (SelectedNodeItem is ActionCallItem)
            {
                var deleteCommand = GetDeleteCommand();
                SelectedNodeItem.AddCommand(deleteCommand);
            }
            else if (SelectedNodeItem is SystemItem)
            {
                // Group-by-type is a checkable command whose initial state mirrors
                // IsGroupByTypeChecked; Set System ID is added after it.
                SelectedNodeItem.AddCommand(new CommandModel(Strings.ComponentView_GroupByTypeLabel, GroupByTypeCommand, true)
                {
                    IsChecked = IsGroupByTypeChecked
                });
                SelectedNodeItem.AddCommand(new CommandModel(Strings.ComponentView_SetSystemIdLabel, SetSystemIdsCommand));
            }
            else if (SelectedNodeItem != null)
            {
                // Gateway commands are only available for the filters
                if (SelectedNodeItem.XPath?.Contains("/rule[name='modbus") ?? false)
                {
                    // The filter nodes have a unique xpath which ends with "]", whereas the primary modbus node ends
                    // with ">"
                    if (SelectedNodeItem.XPath?.EndsWith("]") ?? false)
                    {
                        var deleteCommand = GetDeleteCommand();
                        SelectedNodeItem.AddCommand(deleteCommand);
                    }
                }

                // Copy and Paste are added together whenever the node accepts either kind of
                // paste.
                if (SelectedNodeItem.CanPasteInputAction || SelectedNodeItem.CanPasteOutputAction)
                {
                    List<CommandModel> commands = GetCopyPasteCommands();
                    SelectedNodeItem.AddCommands(commands);
                }

                // Delete is offered when the node holds any audio program, input action or output
                // action; the lists are read without null checks here.
                if (SelectedNodeItem.AudioPrograms.Count > 0 || SelectedNodeItem.InputActions.Count > 0 || SelectedNodeItem.OutputActions.Count > 0)
                {
                    var deleteCommand = GetDeleteCommand();
                    SelectedNodeItem.AddCommand(deleteCommand);
                }

                if (SelectedNodeItem?.RootNodeItem is EndpointItem)
                {
                    // A single gpo node with an output action on a paired endpoint gets a
                    // single-CO copy command bound to CopyToPairedDevice.
                    if (((EndpointItem)SelectedNodeItem?.RootNodeItem).IsPaired)
                    {
                        if (SelectedNodeItem.XPath.Contains("/gpos/gpo") && SelectedNodeItem.OutputActions.Count > 0)
                        {
                            var copyCoToPairedCmd = new CommandModel("Copy CO Action to Paired Device", CopyToPairedDevice)
                            {
                                ToolTip = "The CO Action will be copied to the corresponding CO on the Paired Device"
                            };
                            SelectedNodeItem.AddCommand(copyCoToPairedCmd);
                        }
                    }
                }

                if (SelectedNodeItem?.RootNodeItem is EndpointItem)
                {
                    if (((EndpointItem)SelectedNodeItem?.RootNodeItem).IsPaired)
                    {
                        // A gpos or gpo node on a paired endpoint gets the copy-all command bound
                        // to CopyCoToPairedDevice, so a gpo node ending in "/gpo" with an output
                        // action receives both commands.
                        if (SelectedNodeItem.XPath.EndsWith("/gpos") || SelectedNodeItem.XPath.EndsWith("/gpo"))
                        {
                            var copyCoToPairedCmd = new CommandModel("Copy All CO Actions to Paired Device", CopyCoToPairedDevice)
                            {
                                ToolTip = "All CO Actions will be copied to the corresponding CO on the Paired Device"
                            };
                            SelectedNodeItem.AddCommand(copyCoToPairedCmd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An endpoint with no children is treated as not loaded. The loaded copy is selected and
        /// written to the _selectedNodeItem backing field directly; if LoadEndpoint returns null,
        /// the original selection is kept.
        /// </summary>
        private List<CommandModel> GetEndpointItemCommands()
        {
            //if node is not yet loaded, load it

            if (SelectedNodeItem.Items.Count == 0)
            {
                EndpointItem epi = LoadEndpoint((EndpointItem)SelectedNodeItem);
                if (epi != null)
                {
                    epi.IsSelected = true;
                    _selectedNodeItem = epi;
                }
            }

            List<CommandModel> commands = new List<CommandModel>();

            // ESC-1 modules can not be deleted once added
            if (_selectedNodeItem.EndpointDeviceType == "ESC1")
            {
                // For ESC1 only the delete-expansion command can appear, and only when expansion
                // modules exist; the list may come back empty.
                if (((EndpointItem)SelectedNodeItem).HasExpansionModules())
                {
                    commands.Add(new CommandModel(Strings.ComponentView_DeleteExpansionSelected, DeleteExpansionModulesCommand));
                }

                return commands;
            }

            if (_selectedNodeItem.EndpointDeviceType == "LCM-A")
            {
                // For LCM-A, each child of the "Control Inputs" node whose header starts with
                // "External CI" has HasMonitor cleared. A missing "Control Inputs" node yields an
                // empty sequence, and each match is cast to GpiItem.
                var externalCis = _selectedNodeItem.Items?
                    .FirstOrDefault(H => H.Header == "Control Inputs")?.Items
                    .Where(i => i.Header.StartsWith("External CI")) ?? Enumerable.Empty<NodeItem>();

                foreach (var externalCi in externalCis)
                {
                    ((GpiItem)externalCi).HasMonitor = false;
                }
            }

            // Menu order for other endpoints is Delete, then Delete Expansion when modules exist,
            // then Duplicate, then the assign entry.
            commands.Add(GetDeleteCommand());

            if (((EndpointItem)SelectedNodeItem).HasExpansionModules())
            {
                commands.Add(new CommandModel(Strings.ComponentView_DeleteExpansionSelected, DeleteExpansionModulesCommand));
            }

            commands.Add(new CommandModel(Strings.ComponentView_DuplicateSelected, DuplicateCommand)
            {
                ToolTip = Strings.ComponentView_DuplicateSelectedTooltip
            });

            // Only input devices (not backup amps) can be assigned to a system
            if (!((EndpointItem)SelectedNodeItem).IsPaired && ((EndpointItem)SelectedNodeItem).AbSystem == "A")
            {
                // The label names the target system: an endpoint on A is offered B and one on B is
                // offered A. A paired endpoint, or any other AbSystem value, gets no assign entry.
                commands.Add(new CommandModel(Strings.ComponentView_AssignToSystemB_CommandHeader, AssignToSystemCommand));
            }
            if (!((EndpointItem)SelectedNodeItem).IsPaired && ((EndpointItem)SelectedNodeItem).AbSystem == "B")
            {
                commands.Add(new CommandModel(Strings.ComponentView_AssignToSystemA_CommandHeader, AssignToSystemCommand));
            }

            return commands;
        }

        private CommandModel GetDeleteCommand()
        {
            // Each call builds a new CommandModel bound to DeleteCommand.
            return new CommandModel(Strings.ComponentView_DeleteSelected, DeleteCommand);
        }

        private List<CommandModel> GetCopyPasteCommands()
        {
            // Copy is listed before Paste, each bound to its own command.
            return new List<CommandModel>()
            {
                new CommandModel(Strings.ActionEditor_CopyButtonText, CopyCommand),
                new CommandModel(Strings.ComponentView_PasteSelected, PasteCommand),
            };
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Teardown waits until autoEvent is available and then disables drag and drop. It detaches
        /// handlers and unregisters messages before disposing bwMutex and _zap and clearing Nodes.
        /// _zap is set to null after disposal, and the MVVM base cleanup runs last.
        /// </summary>
        private async Task CleanupAsync()
        {
            SiAuto.Main.EnterMethod(Level.Debug, this, nameof(CleanupAsync));
            await autoEvent.WaitAsync();

            IsDragDropEnabled = false;
            UnsetEventHandler();
            UnregisterMessages();
            bwMutex.Dispose();
            _zap.Dispose();
            _zap = null;
            Nodes.Clear();

            base.Cleanup();
            SiAuto.Main.LeaveMethod(Level.Debug, this, nameof(CleanupAsync));
        }
        #endregion
    }

}
