/*
 * Turns edits made in the component tree and in property views into edits of the configuration
 * document held by `_zap`, and also dispatches view-model messages. Each edit is an XPath, a
 * `ZapOperation` and an XML fragment passed to `EditData`. User comments are stored as comment
 * entries under a `/comments` element. When a node's XPath starts with an endpoint whose username
 * has six or more digits, that endpoint's own `/comments` is used and the stored path is made
 * relative to the endpoint, with single quotes swapped for double quotes. Property messages become
 * delete, modify or append edits, and an optional callback reports success or the value now
 * stored. Adding a member to a group also rebuilds the group's AVC profile and player settings
 * from the group's lines.
 */
namespace PAConfig.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;

    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using GalaSoft.MvvmLight.Threading;
    using GalaSoft.MvvmLight.Views;

    using Telerik.Windows.Controls;
    using PAConfigModel.Models;
    using PAConfigData.Component;
    using PAConfigData.Actions;
    using PAConfigData.Interfaces;
    using PAConfigData.Enums;
    using PACommon;
    using PAConfig.Properties;
    using PAConfigModel.Helpers;
    using Gurock.SmartInspect;

    /// <summary>
    /// This view model manages the data model from which the tree view of endpoint
    /// and group configurations is populated.  When a component is selected, a view is
    /// opened for the component.
    /// </summary>
    public partial class ComponentViewModel
    {
        #region Methods
        /// <summary>
        /// Marks a GPO on `backupAmp` as the backup for the currently selected node, so
        /// `SelectedNodeItem` must be set before this is called. It stores a comment whose text is
        /// "Backup Takeover;" followed by the GPO's new user comment. That comment goes either
        /// under the top-level `/comments` or under the matching endpoint's comments.
        /// </summary>
        private void UpdateBackupAmp(EndpointItem backupAmp, ActiveAmp activeAmp)
        {
            SiAuto.Main.LogObject(Level.Debug, "activeAmp", activeAmp);
            
            // The display is set from the selected node's header before `UpdateActiveAmp` is
            // called, so that call sees the new display value.
            activeAmp.Display = SelectedNodeItem.Header;
            UpdateActiveAmp(activeAmp);

            GpoItem gpo = backupAmp.GetGpoItem(activeAmp.Kid);

            // The same "Backup for ..." text is used as both the stored user comment and the
            // header postfix.
            gpo.UserComment = "Backup for " + SelectedNodeItem.Header;
            gpo.HeaderPostfix = gpo.UserComment;

            string baseXpath = @"/comments";
            int index = 0;

            // Example: `XPath` "/config_endpoints/endpoints/endpoint[username='123456']/gpos"
            // matches. The base becomes that endpoint prefix plus "/comments", and `index` skips
            // the prefix. A username with fewer than six digits does not match, so the comment
            // goes to the top-level `/comments` with the full path.
            Match foundEndpoint = Regex.Match(backupAmp.XPath, @"/config_endpoints/endpoints/endpoint\[username='\d{6,}'\]", RegexOptions.IgnoreCase);
            if (foundEndpoint.Success)
            {
                baseXpath = foundEndpoint.Value + @"/comments";
                index = foundEndpoint.Length;
            }

            // Example: if `backupAmp.XPath` is exactly the matched endpoint prefix and the GPO kid
            // is 3, the substring is empty. The path becomes "/gpos/gpo[kid='3']/gpo_function",
            // which matches the "/gpo_function" suffix added for output-only nodes when comments
            // are edited.
            string path = backupAmp.XPath.Substring(index) + string.Format("/gpos/gpo[kid='{0}']/gpo_function", gpo.Kid);
            // Double quotes let this path sit inside a single-quoted predicate such as
            // `comment[path='...']`, which the delete branch of the comment handler builds.
            path = path.Replace('\'', '"');
            string text = "Backup Takeover;" + gpo.UserComment;
            // Only the text is escaped with `SecurityElement.Escape`, so characters such as <, &
            // and quotes in the comment become entities; the path is inserted as it stands.
            string xmlContent = string.Format("<comments><comment><path>{0}</path><text>{1}</text></comment></comments>", path, System.Security.SecurityElement.Escape(text));

            EditData(baseXpath, ZapOperation.Append, xmlContent, false, false);
        }

        /// <summary>
        /// Reacts only to `UserComment` changes on the selected node. A node with an XPath gets an
        /// append, or a delete when the final text is empty. A node with an empty XPath is treated
        /// as the project and gets an entry with path /domain/config. A null selection does
        /// nothing.
        /// </summary>
        private void OnSelectedNodeItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UserComment")
            {
                // The selection is read once, so every later step works on the same node even if
                // the selection changes.
                NodeItem currentNodeItem = SelectedNodeItem;

                if (currentNodeItem != null && !string.IsNullOrEmpty(currentNodeItem.XPath))
                {
                    string baseXpath = @"/comments";
                    int index = 0;

                    // The same endpoint-prefix rule as in `UpdateBackupAmp` decides whether the
                    // comment lives under the endpoint or under the top-level `/comments`.
                    Match foundEndpoint = Regex.Match(currentNodeItem.XPath, @"/config_endpoints/endpoints/endpoint\[username='\d{6,}'\]", RegexOptions.IgnoreCase);
                    if (foundEndpoint.Success)
                    {
                        baseXpath = foundEndpoint.Value + @"/comments";
                        index = foundEndpoint.Length;
                    }

                    string text = currentNodeItem.UserComment;

                    // For GPIO or GPO nodes that have an output action, the stored text is
                    // "ActionName;comment". Semicolons are stripped from the comment, so the first
                    // semicolon always separates the two parts. Example: action "Chime" with
                    // comment "a;b" gives "Chime;ab". Without an output action, the raw comment is
                    // kept.
                    if (currentNodeItem.XPath.Contains("gpio[kid=") || currentNodeItem.XPath.Contains("gpo[kid="))
                    {
                        if (currentNodeItem.OutputActions.Count > 0)
                        {
                            currentNodeItem.HeaderPostfix = currentNodeItem.UserComment;
                            text = ((OutputAction)currentNodeItem.OutputActions.GetFirst()).Name + ";" + currentNodeItem.UserComment.Replace(";", "");
                        }
                    }

                    // Action nodes follow the same "Name;comment" rule, using the first input
                    // action instead of the first output action.
                    if (currentNodeItem.XPath.Contains("on_action") || currentNodeItem.XPath.Contains("off_action") ||
                        currentNodeItem.XPath.Contains("press_action") || currentNodeItem.XPath.Contains("release_action"))
                    {
                        if (currentNodeItem.InputActions.Count > 0)
                        {
                            currentNodeItem.HeaderPostfix = currentNodeItem.UserComment;
                            text = ((InputAction)currentNodeItem.InputActions.GetFirst()).Name + ";" + currentNodeItem.UserComment.Replace(";", "");
                        }
                    }

                    // SIP trunk comments always carry the trunk's `EndpointInfo`, followed by
                    // ";comment" only when the comment is non-empty. Clearing the comment
                    // therefore still stores the endpoint info unless that is empty too. The cast
                    // assumes any node at this XPath is a `SipTrunkItem`.
                    if (Regex.Match(currentNodeItem.XPath, @"/domain/config/sip_trunks/sip_trunk\[id='\d+'\]").Success)
                    {
                        text = currentNodeItem.UserComment.Length > 0 ? ((SipTrunkItem)currentNodeItem).EndpointInfo + ";" + currentNodeItem.UserComment : ((SipTrunkItem)currentNodeItem).EndpointInfo;
                    }

                    // The path is made relative to the endpoint prefix when one was found (`index`
                    // > 0); otherwise it is the full XPath. In both cases single quotes become
                    // double quotes.
                    string path = currentNodeItem.XPath.Substring(index).Replace('\'', '"');

                    // Output-only nodes point the comment at their "/gpo_function" child, the same
                    // target `UpdateBackupAmp` writes to.
                    if (currentNodeItem.OutputActions.Count > 0 && currentNodeItem.InputActions.Count == 0)
                    {
                        path += "/gpo_function";
                    }

                    ZapOperation operation = ZapOperation.Append;
                    string xmlContent = "<comments><comment><path>" + path + "</path><text>" + System.Security.SecurityElement.Escape(text) + "</text></comment></comments>";

                    // An empty final text removes the existing entry instead of appending.
                    // Example: the base becomes
                    // "/comments/comment[path='/gpos/gpo[kid="3"]/gpo_function']" under the
                    // endpoint, with no XML content.
                    if (string.IsNullOrEmpty(text))
                    {
                        baseXpath = baseXpath + "/comment[path='" + path + "']";
                        operation = ZapOperation.Delete;
                        xmlContent = string.Empty;
                    }

                    EditData(baseXpath, operation, xmlContent, false, false);
                }
                else if (currentNodeItem != null && string.IsNullOrEmpty(currentNodeItem.XPath)) // Project level comment
                {
                    // A project-level comment is always appended to the top-level `/comments` with
                    // the fixed path /domain/config.
                    string baseXpath = @"/comments";
                    string xmlContent = "<comments><comment><path>/domain/config</path><text>" + System.Security.SecurityElement.Escape(currentNodeItem.UserComment) + "</text></comment></comments>";

                    EditData(baseXpath, ZapOperation.Append, xmlContent, false, false);
                }
            }
        }

        /// <summary>
        /// Applies a boolean option by name; names other than the three handled here are ignored.
        /// Entry and exit are logged in try/finally, so the exit is logged even when a step throws.
        /// </summary>
        private void OnBoolPropertyChanged(string propertyName, bool value)
        {
            SiAuto.Main.EnterMethod(Level.Debug, this, "OnBoolPropertyChanged");
            try
            {
                if (propertyName == "AutoSave")
                {
                    // Turning auto-save off points auto-save at a temporary file beside the
                    // project file. Example: path "C:/proj" with file "site.xml" gives
                    // "C:/proj/tmp_site.xml". `SetSelectedProject` makes the same choice from
                    // saved settings when a project loads.
                    if (value)
                    {
                        _zap.SetAutoSave();
                    }
                    else
                    {
                        string tmpFileName = _currentProject.Path + "/tmp_" + _currentProject.ConfigFileName;
                        _zap.SetAutoSave(tmpFileName);
                    }
                }
                else if (propertyName == "ShowConnectingLines")
                {
                    ShowConnectingLines = value;
                }
                else if (propertyName == "IsOutputLine")
                {
                    // Marks the selected node as an output line with a comment whose text is the
                    // literal "IsOutputLine", keyed by the sanitized XPath. `SelectedNodeItem`
                    // must not be null here.
                    string xpath = CommonFunctions.SanitizeXpath(SelectedNodeItem.XPath);

                    if (value)
                    {
                        string basepath = @"/comments";
                        string xmlContent = "<comments><comment><path>" + xpath + "</path><text>IsOutputLine</text></comment></comments>";

                        EditData(basepath, ZapOperation.Append, xmlContent, false, false);
                    }
                    else
                    {
                        // Clearing the flag deletes that comment. If the raw XPath holds a numeric
                        // username, the line is then removed from zones. Example:
                        // "username='100234'" gives `DeleteAgaLineFromZones("100234")`. Unlike the
                        // comment prefix rule, any number of digits matches here.
                        string path = "/comments/comment[path='" + xpath + "']";

                        EditData(path, ZapOperation.Delete, string.Empty, false, false);

                        Match m = Regex.Match(SelectedNodeItem.XPath, "username='(\\d+)'");
                        if (m.Success)
                        {
                            DeleteAgaLineFromZones(m.Groups[1].Value);
                        }
                    }
                }
            }
            finally
            {
                SiAuto.Main.LeaveMethod(Level.Debug, this, "OnBoolPropertyChanged");
            }
        }

        /// <summary>
        /// Routes each `ViewModelMessage` to one handler; values with no case are ignored. Replies
        /// go out through `Messenger` from the called methods, or directly for the two index
        /// requests.
        /// </summary>
        private void OnReceiveViewModelMessage(ViewModelMessage action)
        {
            switch (action)
            {
                case ViewModelMessage.NewProject:
                    {
                        // A new project empties the tree and its root header.
                        Nodes.Clear();
                        this.RootHeader = string.Empty;
                    }
                    break;
                case ViewModelMessage.SendDataToServer:
                    {
                        // The three send requests call the same transfer, differing only in the
                        // target argument (empty, "A" or "B"), and all use the same stored
                        // credentials.
                        OnTransferSendConfig(string.Empty, amcCredentials.Credentials);
                    }
                    break;
                case ViewModelMessage.SendDataToServerA:
                    {
                        OnTransferSendConfig("A", amcCredentials.Credentials);
                    }
                    break;
                case ViewModelMessage.SendDataToServerB:
                    {
                        OnTransferSendConfig("B", amcCredentials.Credentials);
                    }
                    break;
                case ViewModelMessage.GetDataFromServer:
                    {
                        // `return` ends the method the same way `break` would, since nothing
                        // follows the switch.
                        this.OnTransferGetLocalConfig(true);
                    }
                    return;
                case ViewModelMessage.GetAudioSourceList:
                    {
                        LookupAudioSources();
                    }
                    break;
                case ViewModelMessage.GetProgramSequences:
                    {
                        LookupProgramSequences();
                    }
                    break;
                case ViewModelMessage.GetAudioOutputSourceList:
                    {
                        LookupAudioOutputSources();
                    }
                    break;
                case ViewModelMessage.GetAudioSourceListWithAudioOutput:
                    {
                        LookupAudioSourceListWithAudioOutput();
                    }
                    break;
                case ViewModelMessage.GetTickToneSourceList:
                    {
                        LookupTickToneSources();
                    }
                    break;
                case ViewModelMessage.GetExternalEndpoints:
                    {
                        LookupExternalEndpoints();
                    }
                    break;
                case ViewModelMessage.GetExternalSources:
                    {
                        LookupExternalSources();
                    }
                    break;
                case ViewModelMessage.GetFlowires:
                    {
                        LookupFlowires();
                    }
                    break;
                case ViewModelMessage.GetEndpoints:
                    {
                        LookupEndpoints();
                    }
                    break;
                case ViewModelMessage.GetMessageSources:
                    {
                        LookupMessageSources();
                    }
                    break;
                case ViewModelMessage.GetAllEndpoints:
                    {
                        LookupAllEndpoints();
                    }
                    break;
                case ViewModelMessage.GetSystemMessageTypes:
                    {
                        this.LookupSystemMessageTypes();
                    }
                    break;
                case ViewModelMessage.GetProjectInfo:
                    {
                        this.SendCurrentProjectInfo();
                    }
                    break;
                case ViewModelMessage.GetProjectVolOverridePriority:
                    this.SendCurrentProjectVolOverridePriority();
                    break;
                case ViewModelMessage.GetProjectDelayMissingReport:
                    this.SendCurrentProjectDelayMissingReport();
                    break;
                case ViewModelMessage.GetGlobalMib2Setting:
                    this.SendGlobalMib2Settings();
                    break;
                case ViewModelMessage.GetSystemConfiguration:
                    this.SendSystemConfiguration();
                    break;
                case ViewModelMessage.GetAmplifiers:
                    this.LookupAmplifiers();
                    break;
                case ViewModelMessage.GetCtrlOutputs:
                    this.LookupCtrlOutputs();
                    break;
                case ViewModelMessage.GetDomainIp:
                    this.LookupDomainIp();
                    break;
                case ViewModelMessage.GetProjectSystemType:
                    this.LookupProjectSystemType();
                    break;
                case ViewModelMessage.GetDirnoRangeIndex:
                    // The two indexes are sent with string tokens, so only receivers registered
                    // for "dirnoRangeIndex" or "systemIdIndex" get them.
                    Messenger.Default.Send(_currentProject.DirnoRangeIndex, "dirnoRangeIndex");
                    break;
                case ViewModelMessage.GetSystemIdIndex:
                    Messenger.Default.Send(_currentProject.SystemIdIndex, "systemIdIndex");
                    break;
                case ViewModelMessage.ReconnectToZapServerRequest:
                    // A reconnect request reloads the database from the current project's path and
                    // file name.
                    this.SetZapSource();
                    break;
                case ViewModelMessage.GetSipTrunks:
                    this.LookupSipTrunks();
                    break;
                case ViewModelMessage.SelectRootNode:
                    // A null `Nodes` collection leaves the selection null.
                    this.SelectedNodeItem = Nodes?[0];
                    break;
            }
        }

        /// <summary>
        /// Reads sys_name, sys_location and sys_contact from the "_mib2" profile. The list always
        /// holds three pairs in that order, with an empty string for any value that is missing, and
        /// it is sent under the "globalMib2" token.
        /// </summary>
        private void SendGlobalMib2Settings()
        {
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
            object[] val = _zap.GetData("/config_endpoints/profile_set[creator='emt']/profile[ref='_mib2']/config/snmp_settings/mib_2_settings/sys_name");
            if (val?[0] != null)
                result.Add(new KeyValuePair<string, string>("sysName", val[0].ToString()));
            else
                result.Add(new KeyValuePair<string, string>("sysName", ""));

            val = _zap.GetData("/config_endpoints/profile_set[creator='emt']/profile[ref='_mib2']/config/snmp_settings/mib_2_settings/sys_location");
            if (val?[0] != null)
                result.Add(new KeyValuePair<string, string>("sysLocation", val[0].ToString()));
            else
                result.Add(new KeyValuePair<string, string>("sysLocation", ""));

            val = _zap.GetData("/config_endpoints/profile_set[creator='emt']/profile[ref='_mib2']/config/snmp_settings/mib_2_settings/sys_contact");
            if (val?[0] != null)
                result.Add(new KeyValuePair<string, string>("sysContact", val[0].ToString()));
            else
                result.Add(new KeyValuePair<string, string>("sysContact", ""));

            Messenger.Default.Send(result, "globalMib2");
        }

        /// <summary>
        /// Reloads the current project's database through `DoLoadDatabase`.
        /// </summary>
        private void SetZapSource()
        {
            SiAuto.Main.LogDebug("Set ZAP source");
            DoLoadDatabase(_currentProject.Path, _currentProject.ConfigFileName);
        }

        /// <summary>
        /// Points `_zap` at the current project file and loads it. Returns null without touching
        /// auto-save when loading yields nothing; otherwise it sets up auto-save, as the "AutoSave"
        /// option handler does, from saved settings and returns the loaded tree.
        /// </summary>
        private object[] SetSelectedProject()
        {
            _zap.SetDataBasePath(_currentProject.Path, _currentProject.ConfigFileName);

            var dataTree = _zap.LoadLocalDataBase(false, false, false);
            if (dataTree == null)
            {
                return null;
            }

            SiAuto.Main.LogString(Level.Debug, "Lua DataTree", dataTree.ToString());

            if (Settings.Default.AutoSave)
            {
                _zap.SetAutoSave();
            }
            else
            {
                string tmpFileName = string.Format("{0}/tmp_{1}", _currentProject.Path, _currentProject.ConfigFileName);
                _zap.SetAutoSave(tmpFileName);
            }

            return dataTree;
        }

        /// <summary>
        /// Turns one property change into a document edit. The message key is an XPath, and its
        /// last segment names the element. A null value deletes the element at the key. A key
        /// ending in '/' gives an empty name, and the value is used as the replacement XML for a
        /// modify. Otherwise an `&lt;name&gt;value&lt;/name&gt;` fragment is appended.
        /// </summary>
        private void OnReceivePropertyData(PropertyChangeMessage message)
        {
            var data = message.MessageData;
            var callbackMethod = message.MessageCallback;

            SiAuto.Main.LogObject(Level.Debug, "OnReceivePropertyData", data);

            // Example: key ".../config/display" gives "display". A key with no '/' gives the whole
            // key, because `LastIndexOf` returns -1 and -1 + 1 is 0.
            string xmlElementName = data.Key.Substring(data.Key.LastIndexOf('/') + 1);
            string xmlContent = string.Empty;
            ZapOperation operation;

            // If data.Value is null, the value was deleted; otherwise, if xmlElementName is an empty string,
            // the value represents the list of items to be set; otherwise, the value is a simple element type.
            if (data.Value == null)
            {
                operation = ZapOperation.Delete;
            }
            else if (string.IsNullOrEmpty(xmlElementName))
            {
                operation = ZapOperation.Modify;
                xmlContent = data.Value.ToString();
            }
            else
            {
                operation = ZapOperation.Append;
                // A display name is text, so it is escaped; other values may hold markup.
                xmlContent = string.Format("<{0}>{1}</{2}>", xmlElementName, xmlElementName.Equals("display") ? System.Security.SecurityElement.Escape(data.Value.ToString()) : data.Value, xmlElementName);
            }

            // A playback delay above zero shows the playback nodes, and zero or less hides them.
            // This only happens when the value arrives boxed as a double.
            if (xmlElementName.Equals("group_pb_delay") && data.Value is double)
            {
                bool visibility = ((double)data.Value) > 0 ? true : false;
                SetPlaybackNodeVisibility(visibility);
            }

            if (xmlElementName.Equals("display"))
            {
                // A display-name change empties both cached audio source lists.
                if (audioSourceList.Count > 0)
                {
                    audioSourceList.Clear();
                }

                if (audioSourceWithOutputList.Count > 0)
                {
                    audioSourceWithOutputList.Clear();
                }

            }

            if (xmlElementName.Equals("vol_override_on_audio_pri"))
            {
                // This value arrives as a double and is stored as an integer. `Convert.ToInt32`
                // rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4. The same key and
                // value are then re-sent as a new message with no callback.
                xmlContent = string.Format("<{0}>{1}</{2}>", xmlElementName, Convert.ToInt32((double)data.Value), xmlElementName);
                //send the messsage proactively for checkbox
                var message_ = new PropertyChangeMessage(new KeyValuePair<string, object>(data.Key, data.Value), null);
                Messenger.Default.Send(message_);
            }

            bool success = EditData(data.Key, operation, xmlContent, operation != ZapOperation.Delete, false);

            // On success the callback gets (true, null). On failure it gets (false, value now
            // stored at the key), and it is not called at all when the store returns nothing for
            // the key.
            if (callbackMethod != null)
            {
                if (success)
                {
                    callbackMethod(new KeyValuePair<bool, object>(true, null));
                }
                else
                {
                    var dataValue = _zap.GetData(data.Key);
                    if (dataValue != null)
                    {
                        callbackMethod(new KeyValuePair<bool, object>(false, dataValue[0]));
                    }
                }
            }
        }

        /// <summary>
        /// Shows or hides playback nodes under the lines of the listed device types. The path is
        /// device, then its child ending in "/lines", then a line ending in "']", then a child
        /// ending in "/playback". With grouping by type on, devices sit one level lower, inside
        /// `DeviceGroupItem` nodes.
        /// </summary>
        private void SetPlaybackNodeVisibility(bool visibility)
        {
            if (IsGroupByTypeChecked)
            {
                foreach (NodeItem node in Nodes.SelectMany(z => z.Items)
                                               .Where(y => y is DeviceGroupItem)
                                               .SelectMany(a => a.Items)
                                               .Where(x => x.DeviceType != null && (x.DeviceType.Equals("ENA2200")
                                                                                 || x.DeviceType.Equals("ENA2400")
                                                                                 || x.DeviceType.Equals("ENA2400AC")
                                                                                 || x.DeviceType.Equals("ENA2100AC")
                                                                                 || x.DeviceType.Equals("ENA2200-AC2")
                                                                                 || x.DeviceType.Equals("ENA2400-AC2")))
                                               .SelectMany(b => b.Items)
                                               .Where(b => b.XPath.EndsWith("/lines"))
                                               .SelectMany(d => d.Items)
                                               .Where(d => d.XPath.EndsWith("']"))
                                               .SelectMany(e => e.Items)
                                               .Where(e => e.XPath.EndsWith("/playback")))
                {
                    node.IsVisible = visibility;
                }
            }
            else
            {
                foreach (NodeItem node in Nodes.SelectMany(z => z.Items)
                                               .Where(x => x.DeviceType != null && (x.DeviceType.Equals("ENA2200")
                                                                                 || x.DeviceType.Equals("ENA2400")
                                                                                 || x.DeviceType.Equals("ENA2400AC")
                                                                                 || x.DeviceType.Equals("ENA2100AC")
                                                                                 || x.DeviceType.Equals("ENA2200-AC2")
                                                                                 || x.DeviceType.Equals("ENA2400-AC2")))
                                               .SelectMany(b => b.Items)
                                               .Where(b => b.XPath.EndsWith("/lines"))
                                               .SelectMany(d => d.Items)
                                               .Where(d => d.XPath.EndsWith("']"))
                                               .SelectMany(e => e.Items)
                                               .Where(e => e.XPath.EndsWith("/playback")))
                {
                    node.IsVisible = visibility;
                }
            }

            // "ESC1" devices are searched only directly under the top-level nodes, and this pass
            // runs whichever grouping is active.
            foreach (NodeItem node in Nodes.SelectMany(z => z.Items)
                                               .Where(x => x.DeviceType != null && x.DeviceType.Equals("ESC1"))
                                               .SelectMany(b => b.Items)
                                               .Where(b => b.XPath.EndsWith("/lines"))
                                               .SelectMany(d => d.Items)
                                               .Where(d => d.XPath.EndsWith("']"))
                                               .SelectMany(e => e.Items)
                                               .Where(e => e.XPath.EndsWith("/playback")))
            {
                node.IsVisible = visibility;
            }
        }

        /// <summary>
        /// Adds an endpoint to the group whose username is the message key. Zones are added as
        /// `&lt;group&gt;` entries and all other members as `&lt;line&gt;` entries. A non-zone,
        /// non-SIP member whose primary zone is this group also gets its zone reference set first.
        /// </summary>
        private void OnReceiveZoneMemberData(KeyValuePair<string, object> data)
        {
            SiAuto.Main.LogObject(Level.Debug, "OnReceiveZoneMemberData", data);

            string xmlContent = string.Empty;
            string groupUsername = data.Key;
            Endpoint member = (data.Value as Endpoint);

            if (member.EndpointType == typeof(Zone))
            {
                xmlContent = "<group>" + member.Username + "</group>";
            }
            else if (member.EndpointType == typeof(SipDeviceItem))
            {
                xmlContent = "<line>" + member.Username + "</line>";
            }
            else
            {
                xmlContent = "<line>" + member.Username + "</line>";

                if (groupUsername.Equals(member.PrimaryZone))
                {
                    SetZoneReference(member, groupUsername, true);
                }
            }

            string path = "/domain/config/groups/group[username='" + groupUsername + "']";

            if (EditData(path, ZapOperation.Add, xmlContent))
            {
                // The group counts as already having AVC when the "_avc" profile for this group
                // has a ref. AVC is then reconfigured if either that profile exists or the new
                // member is an AVC node. The member's username is passed only in the second case.
                var avcProfile = _zap.GetData(@"/config_endpoints/profile_set[creator='emt']/profile[ref='_avc" + groupUsername + "']/ref");
                bool groupAvcProfileExists = (avcProfile?[0] != null) ? true : false;

                bool avcMemberAdded = member.IsAvcNode;

                if (avcMemberAdded || groupAvcProfileExists)
                {
                    this.ConfigureAvc(groupUsername, avcMemberAdded ? member.Username : string.Empty);
                }
            }
        }

        private void ConfigureAvc(string group, string avcNodeUsername, bool memberDeleted = false)
        {
            string avcProfilePath = @"/config_endpoints/profile_set[creator='emt']/profile[ref='_avc" + group + "']";
            /* check if Avc profile exists */
            var avcProfile = _zap.GetData(avcProfilePath + "/ref");

            // identify the ip addresses and profiles of group memebers
            Dictionary<string, string> avcReceivers = new Dictionary<string, string>(); // fill with receiver username and ip address of port 0
            Dictionary<string, List<string>> avcPlayers = new Dictionary<string, List<string>>(); // fill with avcPlayer username and chanels used
            List<string> avcRemotes = new List<string>(); // fill with remote username and chosen avc player

            GetAvcDevices(group, avcReceivers, avcPlayers, avcRemotes);

            // prepare data
            var destinations = new StringBuilder();
            foreach (KeyValuePair<string, string> avcReceiver in avcReceivers)
            {
                if (destinations.Length > 0)
                {
                    destinations.Append(";");
                }
                destinations.Append(avcReceiver.Value);
            }

            var remotes = new StringBuilder();
            foreach ( string remote in avcRemotes )
            {
                if (remotes.Length > 0)
                {
                    remotes.Append(";");
                }
                remotes.Append(remote);
            }

            // create or update avc profile
            // step 1 - avc profile or update in progres
            this.ConfigureAvcProfile(group, (memberDeleted ? remotes.ToString() : avcNodeUsername), avcProfilePath, ((avcProfile != null ? avcProfile[0] : null) == null), destinations.ToString(), memberDeleted);

            // configure avc playes with remote selection strategy and remotes
            // step 2 avc players
            // Get remote_selection_strategy
            var rss = _zap.GetData(@"/config_endpoints/profile_set[creator='emt']/profile[ref='_avcPlayer" + group + "']/config/audio/avc/avc_player/remote_selection_strategy");
            // The players keep the group's existing remote selection strategy, or "highest" when
            // none is stored.
            this.ConfigureAvcPlayers(avcPlayers, remotes.ToString(), memberDeleted, group, rss?[0]?.ToString() ?? "highest");
        }

        /// <summary>
        /// Sorts a group's lines into AVC players, receivers and remotes. Each line's endpoint is
        /// the line username with its last digit replaced by 0, and the channel is that last digit.
        /// Example: "1002343" gives endpoint "1002340" and channel 3. The last character must be a
        /// digit, or `int.Parse` throws.
        /// </summary>
        private void GetAvcDevices(string group, Dictionary<string, string> receivers, Dictionary<string, List<string>> avcPlayers, List<string> avcRemotes)
        {
            var groupLines = _zap.GetLeafListData("/domain/config/groups/group[username='" + group + "']/line");
            foreach (string groupLine in groupLines)
            {
                string endpoint = Regex.Replace(groupLine, @"\d$", "0");
                int chanelNumber = int.Parse(groupLine.Substring(groupLine.Length - 1));
                var model = _zap.GetData(@"/config_endpoints/endpoints/endpoint[username='" + endpoint + "']/config/model");

                if (model != null && model[0] != null)
                {
                    if (!model[0].ToString().Equals("AVC-NODE") && !model[0].ToString().Equals("TCIS-1"))
                    {
                        var ipadees = _zap.GetData(@"/config_endpoints/endpoints/endpoint[username='" + endpoint + "']/config/os_ip/interfaces/iface[name='eth0']/ipv4_cidr");
                        if (ipadees != null && ipadees[0] != null)
                        {
                            string[] splitAddr = ipadees[0].ToString().Split('/');
                            if (!splitAddr[0].Equals("0.0.0.0"))
                            {
                                UpdateAvcPlayersCollection(avcPlayers, endpoint, chanelNumber);
                                UpdateAvcReceiversCollection(receivers, endpoint, splitAddr[0]);
                            }
                        }
                    }
                    else
                    {
                        avcRemotes.Add(endpoint);
                    }
                }
            }

        }

        /// <summary>
        /// Keeps one IP per endpoint; a later line of the same endpoint overwrites the earlier
        /// entry.
        /// </summary>
        private static void UpdateAvcReceiversCollection(Dictionary<string, string> receivers, string endpointUsername, string ipAddress)
        {
            if (receivers.ContainsKey(endpointUsername))
            {
                receivers[endpointUsername] = ipAddress;
            }
            else
            {
                receivers.Add(endpointUsername, ipAddress);
            }
        }

        /// <summary>
        /// Keeps, per endpoint, the channel ids from `GetChanelId` without duplicates, in the order
        /// they were first seen.
        /// </summary>
        private static void UpdateAvcPlayersCollection(Dictionary<string, List<string>> avcPlayers, string endpointUsername, int chanelNumber)
        {
            string entry = GetChanelId(chanelNumber);
            if (avcPlayers.ContainsKey(endpointUsername))
            {
                if (!avcPlayers[endpointUsername].Contains(entry))
                {
                    avcPlayers[endpointUsername].Add(entry);
                }
            }
            else
            {
                avcPlayers.Add(endpointUsername, new List<string>() { entry });
            }
        }
        #endregion // Methods
    }
}
