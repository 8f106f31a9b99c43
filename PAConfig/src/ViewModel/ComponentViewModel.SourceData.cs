/*
 * Saves and reads configuration for the component view. Each OnReceive handler takes a model
 * object from a dialog, builds an XML fragment, and writes it at an XPath through EditData, or
 * reads values through _zap and sends them back. Writes that succeed clear the cached source and
 * endpoint lists that the new data affects. Audio-line handling also updates a paired endpoint and
 * reloads the selected endpoint in the tree. System configuration is stored in three places: the
 * store, the _currentProject object with its project file, and a text of name:value pairs held by
 * SaveProjectSetting.
 */
namespace PAConfig.ViewModel
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Messaging;
    using Gurock.SmartInspect;
    using PACommon;
    using PAConfigData;
    using PAConfigData.Alarms;
    using PAConfigData.Component;
    using PAConfigData.Enums;
    using PAConfigData.Interfaces;
    using PAConfigModel.Interfaces;
    using PAConfigModel.Models;
    using Telerik.Windows.Controls;

    public partial class ComponentViewModel
    {
        /// <summary>The on receive set audio lines.</summary>
        /// <param name="audioLinesData">The audio lines data.</param>
        private void OnReceiveSetAudioLines(KeyValuePair<string, AudioLines> audioLinesData)
        {
            // The key is the XPath of the endpoint's lines node, and the value holds the edited
            // settings.
            var xPath = audioLinesData.Key;
            var audioLines = audioLinesData.Value;

            // Removing the endpoint's own line_voltage makes OnReceiveRequestAudioLinesData find
            // nothing there and fall back to the _monitoring profile value.
            if (audioLines.FromProfile)
            {
                this.EditData(xPath + "/line_voltage", ZapOperation.Delete, string.Empty, addParentNode: false, connectDialog: false);
            }
            else
            {
                // Set writes a whole lines fragment at xPath. For example, a LineVoltage of 100
                // gives "<lines><line_voltage>100</line_voltage></lines>".
                const string XmlTemplate = "<lines><line_voltage>{0}</line_voltage></lines>";
                var xmlData = string.Format(XmlTemplate, audioLines.LineVoltage);
                this.EditData(xPath, ZapOperation.Set, xmlData);
            }

            // if the one channel mode is visible set the channel one and two enable
            if (audioLines.OneChannelModeVisible)
            {
                const string OneChannelEnableXmlTemplate = "<enable>{0}</enable>";
                // The same enable fragment is created on both channels, so ch1 and ch2 always get
                // the same value from this handler.
                var data = string.Format(OneChannelEnableXmlTemplate, audioLines.LinesEnabled);

                // XPath to channels one and two
                foreach (var sel in System.Linq.Enumerable.Range(1, 2))
                {
                    // Range(1, 2) gives the XPaths ".../line[kid='ch1']/enable" and
                    // ".../line[kid='ch2']/enable".
                    this.EditData(
                        string.Format("{0}/line[kid='ch{1}']/enable", xPath, sel),
                        ZapOperation.Create,
                        data,
                        addParentNode: false,
                        connectDialog: false);
                }
            }

            // If the one channel mode is visible and it is changed.
            if (audioLines.OneChannelModeVisible && audioLines.OneChannelModeUpdated)
            {
                // The ConfigSaved message goes out before any of the one-channel edits below are
                // made.
                Messenger.Default.Send(ViewModelMessage.ConfigSaved);

                const string OneChannelModeTemplate = "<one_chan_mode>{0}</one_chan_mode>";
                var data = string.Format(OneChannelModeTemplate, audioLines.OneChannelMode);
                // The node is set when the mode is on and deleted when it is off. With the node
                // gone, bool.TryParse in OnReceiveRequestAudioLinesData fails and oneChannelMode
                // is read back as null.
                this.EditData(
                    xPath + "/one_chan_mode",
                    audioLines.OneChannelMode ? ZapOperation.Set : ZapOperation.Delete,
                    data,
                    addParentNode: false,
                    connectDialog: false);

                // The selected node must sit under an EndpointItem root, or this cast throws
                // InvalidCastException.
                var inputEndpointItem = (EndpointItem)this.SelectedNodeItem.RootNodeItem;

                // Keep the current state of the treeview
                this._expandedNodes = this.GetExpandedNodes(ComponentTreeView.ItemsSource);

                // This stays null for unpaired endpoints. Each later use is guarded by
                // inputEndpointItem.IsPaired.
                EndpointItem pairedEndpointItem = null;

                // If it is paired search for paired endpoint
                if (inputEndpointItem.IsPaired)
                {
                    string pairedUserName;
                    // FindPairedEndpoint outputs the partner's user name, and
                    // GetPairedEndpointItem uses that name to get the partner's tree item.
                    this.FindPairedEndpoint(inputEndpointItem, out pairedUserName);
                    pairedEndpointItem = this.GetPairedEndpointItem(inputEndpointItem, pairedUserName);
                }

                // For the partner, "/lines" is appended to its endpoint XPath. The local xPath
                // already points at the lines node.
                if (audioLines.OneChannelMode)
                {
                    // One-channel mode removes ch2 from this endpoint and, if paired, from its
                    // partner as well.
                    this.EditData(xPath + "/line[kid='ch2']", ZapOperation.Delete, string.Empty);

                    if (inputEndpointItem.IsPaired)
                    {
                        this.EditData(
                            pairedEndpointItem.XPath + "/lines/line[kid='ch2']",
                            ZapOperation.Delete,
                            string.Empty);
                    }
                }
                else
                {
                    // Turning one-channel mode off recreates ch2. The zone list is loaded once
                    // here and reused for the partner lookup.
                    var zones = this._zap.LoadGroups(false, false) as ZoneList;
                    // Only a final digit is replaced. For example, "ena12" becomes "ena14", and a
                    // name with no trailing digit is left unchanged.
                    var primaryZoneUsername =
                        Regex.Replace(inputEndpointItem.UserName, "\\d$", "4"); // must be 4 to get the primary zone
                    // This is an empty string when no zone contains that username, and it is
                    // passed to GetEnaChannelConfig as is.
                    var primaryZone = FindPrimaryZone(zones, primaryZoneUsername);
                    this.EditData(
                        xPath + "/line[kid='ch2']",
                        ZapOperation.Set,
                        CommonFunctions.GetEnaChannelConfig("ch2", primaryZoneUsername, primaryZone));

                    if (inputEndpointItem.IsPaired)
                    {
                        primaryZoneUsername =
                            Regex.Replace(pairedEndpointItem.UserName, "\\d$", "4"); // must be 4 to get the primary zone
                        primaryZone = FindPrimaryZone(zones, primaryZoneUsername);

                        this.EditData(
                            pairedEndpointItem.XPath + "/lines/line[kid='ch2']",
                            ZapOperation.Set,
                            CommonFunctions.GetEnaChannelConfig(
                                "ch2",
                                primaryZoneUsername,
                                primaryZone));
                    }
                }

                // The reload runs after every ch2 edit, on both endpoints, has been written.
                this.DoLoadEndpointBkg(inputEndpointItem);
            }
        }

        /// <summary>The find primary zone.</summary>
        /// <param name="zones">The zones.</param>
        /// <param name="lineUsername">The line username.</param>
        /// <returns>The <see cref="string" />.</returns>
        private static string FindPrimaryZone(ZoneList zones, string lineUsername)
        {
            // Find the zone contains the change line and set it as the primary zone
            var primaryZone = string.Empty;
            // Zones are scanned in list order. The first zone with an endpoint whose Username
            // equals lineUsername wins, and later zones are not checked.
            foreach (var zone in zones)
            {
                // Where followed by FirstOrDefault acts as a containment test here: a non-null
                // result means at least one endpoint matched.
                if (System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Where(zone.Endpoints, (Endpoint x) => x.Username == lineUsername)) != null)
                {
                    primaryZone = zone.UserName;
                    break;
                }
            }

            // An empty string is returned when no zone matches, including when the list is empty.
            return primaryZone;
        }

        /// <summary>
        /// Request data for the channels one dan two
        /// </summary>
        /// <param name="xPath">The x path.</param>
        private void OnReceiveRequestAudioLinesData(string xPath)
        {
            // The model stays null when neither the endpoint nor the profile has a line voltage,
            // and then no reply is sent.
            AudioLines model = null;

            // The null-conditional indexing lets a missing node fall through to TryParse with
            // null. That leaves oneChannelMode null, as does any text that is not a boolean.
            var val = this._zap.GetData(xPath + "/one_chan_mode");
            bool? oneChannelMode = null;
            if (bool.TryParse(val?[0]?.ToString(), out var mode))
            {
                oneChannelMode = mode;
            }

            bool? linesEnabled = null;
            // Each list entry is a string of name:value properties. Only entries containing
            // "kid:ch1" or "kid:ch2" are considered.
            var lines = this._zap.GetListData(xPath + "/line");
            foreach (var line in lines)
            {
                if (!Regex.IsMatch(line, "kid:ch[12]"))
                {
                    continue;
                }

                // If both channels carry an enable value, the one later in the list wins. For
                // example, ch1 "enable:True" followed by ch2 "enable:False" yields false. An entry
                // without a match leaves the previous value.
                var enableProperty = Regex.Match(line, "enable:(True|False)");
                if (enableProperty.Success)
                {
                    linesEnabled = bool.Parse(enableProperty.Groups[1].Value);
                }
            }

            // The endpoint's own voltage takes precedence and is reported with from_profile false.
            // OnReceiveSetAudioLines keys its delete-or-set choice on that same flag.
            val = this._zap.GetData(xPath + "/line_voltage");
            if (val != null && val[0] != null)
            {
                // Load the endpoint line voltage
                model = new AudioLines(val[0].ToString(), from_profile: false, oneChannelMode, linesEnabled);
            }
            else
            {
                // Load the device profile monitoring if exist
                const string ProfileLoader =
                    "/config_endpoints/profile_set[creator='emt']/profile[ref='_monitoring']/config/lines/line_voltage";
                // This reads the line_voltage written into the _monitoring profile by
                // OnReceiveSystemConfiguration.
                val = this._zap.GetData(ProfileLoader);

                if (val != null && val[0] != null)
                {
                    model = new AudioLines(val[0].ToString(), from_profile: true, oneChannelMode, linesEnabled);
                }
            }

            if (model != null)
            {
                // The reply is sent with the token "requestedAudioLinesData", so only recipients
                // registered for that token get it.
                Messenger.Default.Send(model, "requestedAudioLinesData");
            }
        }

        /// <summary>The on receive alarm sequence.</summary>
        /// <param name="sequence">The sequence.</param>
        private void OnReceiveAlarmSequence(PaAlarm sequence)
        {
            // The alarm's Feature value is used as the directory username, and the dir entry is
            // addressed by it.
            var createNodeXPath = string.Format("/domain/config/directory/dir[username='{0}']", sequence.Feature);
            const string XmlTemplate = "<dir><feature>alarmsignal</feature><username>{0}</username><display>{1}</display>"
                                       + "<alarm_params><sequence>{2}</sequence><repeats>{3}</repeats><amplitude>{4}</amplitude></alarm_params>"
                                       + "</dir>";
            // Only the name passes through SecurityElement.Escape, which turns &, <, > and quotes
            // into XML entities. The other values are inserted as formatted.
            var xmlData = string.Format(
                XmlTemplate,
                sequence.Feature,
                System.Security.SecurityElement.Escape(sequence.Name),
                sequence.Sequence,
                sequence.Repeats,
                sequence.Amplitude);
            // The cached source lists are cleared only when EditData reports success.
            if (this.EditData(createNodeXPath, ZapOperation.Set, xmlData))
            {
                this.audioSourceList.Clear();
                this.audioSourceWithOutputList.Clear();
            }
        }

        /// <summary>The on receive message data.</summary>
        /// <param name="message">The message.</param>
        private void OnReceiveMessageData(MessageAudioSource message)
        {
            // Configure the message path
            var createNodeXPath = string.Format("/domain/config/directory/dir[username='{0}']", message.UserName);

            // Build the config message
            const string XmlTemplate = "<dir><feature>audio_message</feature><username>{0}</username><display>{1}</display>"
                                       + "<message_params><filename>#{2}</filename></message_params>"
                                       + "</dir>";
            // The file index is written with a leading "#". For example, FileIndex 3 gives
            // "<filename>#3</filename>".
            var xmlData = string.Format(
                XmlTemplate,
                message.UserName,
                System.Security.SecurityElement.Escape(message.DisplayName),
                message.FileIndex);

            // A successful write clears both audio source caches, as the alarm handler does.
            if (this.EditData(createNodeXPath, ZapOperation.Set, xmlData))
            {
                this.audioSourceList.Clear();
                this.audioSourceWithOutputList.Clear();
            }
        }

        /// <summary>The on receive chime data.</summary>
        /// <param name="message">The message.</param>
        private void OnReceiveChimeData(MessageAudioSource message)
        {
            // Configure the message path
            var createNodeXPath = string.Format("/domain/config/directory/dir[username='{0}']", message.UserName);

            // Build the config message
            const string XmlTemplate = "<dir><feature>audio_message</feature><username>{0}</username><display>{1}</display>"
                                       + "<message_params><filename>#{2}</filename></message_params>"
                                       + "</dir>";
            // This writes the same audio_message directory entry as OnReceiveMessageData, built
            // from the same MessageAudioSource fields.
            var xmlData = string.Format(
                XmlTemplate,
                message.UserName,
                System.Security.SecurityElement.Escape(message.DisplayName),
                message.FileIndex);

            // A successful write clears both audio source caches.
            if (this.EditData(createNodeXPath, ZapOperation.Set, xmlData))
            {
                this.audioSourceList.Clear();
                this.audioSourceWithOutputList.Clear();
            }
        }

        /// <summary>The on receive program data.</summary>
        /// <param name="program">The program.</param>
        private void OnReceiveProgramData(AudioSource program)
        {
            // Configure the message path
            var createNodeXPath = "/domain/config/directory/dir[username='" + program.UserName + "']";

            // Build the config message
            const string XmlTemplate = "<dir><feature>audio_program</feature><username>{0}</username><display>{1}</display></dir>";
            // Only the display name is escaped. The username goes into both the XPath and the
            // fragment unchanged.
            var xmlData = string.Format(
                XmlTemplate,
                program.UserName,
                System.Security.SecurityElement.Escape(program.DisplayName));

            // Tree lines are updated only when the store write succeeded.
            if (this.EditData(createNodeXPath, ZapOperation.Set, xmlData))
            {
                this.audioSourceList.Clear();
                this.audioSourceWithOutputList.Clear();

                // This can return null when the username does not match the 95xyy pattern. The
                // foreach then has nothing to update.
                var selectedNodeItems = this.FindNodeItemLinesWithAudioProgram(program.UserName);

                foreach (var nodeItem in selectedNodeItems ?? Enumerable.Empty<NodeItem>())
                {
                    // A line carrying more than one program shows "Multiple Programs..." as its
                    // header postfix. Otherwise the new display name is shown.
                    nodeItem.HeaderPostfix = (nodeItem.AudioPrograms.Count > 1) ? "Multiple Programs..." : program.DisplayName;
                    // This renames the program on the line whose username equals the edited
                    // program's.
                    nodeItem.AudioPrograms.FirstOrDefault(a => a.GetProgramUsername() == program.UserName).Name = program.DisplayName;
                }
            }
        }

        /// <summary>The find node item lines with audio program.</summary>
        /// <param name="programUsername">The program username.</param>
        /// <returns>The <see cref="System.Collections.Generic.IEnumerable{NodeItem}"/>.</returns>
        private System.Collections.Generic.IEnumerable<NodeItem> FindNodeItemLinesWithAudioProgram(string programUsername)
        {
            // The tree has two layouts, and each search walks the matching one.
            return this.IsGroupByTypeChecked
                ? this.FindGroupedNodeItemLinesWithAudioProgram(programUsername)
                : this.FindNotGroupedNodeItemLinesWithAudioProgram(programUsername);
        }

        /// <summary>The find not grouped node item lines with audio program.</summary>
        /// <param name="programUsername">The program username.</param>
        /// <returns>The <see cref="System.Collections.Generic.IEnumerable{NodeItem}"/>.</returns>
        private System.Collections.Generic.IEnumerable<NodeItem> FindNotGroupedNodeItemLinesWithAudioProgram(string programUsername)
        {
            // The username must be "95" followed by exactly three digits. For example, "95312"
            // gives priority 3 and program number 12, and any other form returns null.
            var match = System.Text.RegularExpressions.Regex.Match(programUsername, "^95(\\d)(\\d{2})$");
            if (!match.Success)
            {
                return null;
            }

            // Both groups are all digits once the match has succeeded, so these parses succeed.
            int.TryParse(match.Groups?[2].Value, out var programNumber);
            int.TryParse(match.Groups?[1].Value, out var programPriority);

            // The probe carries an empty name. Only its number and priority come from the
            // username.
            var targetPaProgram = new PaProgram(string.Empty, programNumber, programPriority);

            // The first search walks four levels of the tree (root, endpoint, config item, line)
            // and keeps lines whose program list contains the probe.
            System.Collections.Generic.IEnumerable<NodeItem> matchingLinesList =
                from root in this.Nodes
                from endpoint in root.Items
                from configItem in endpoint.Items
                from lineItem in configItem.Items
                where lineItem.AudioPrograms.Count > 0 && lineItem.AudioPrograms.Contains(targetPaProgram)
                select lineItem;

            // When no line matches directly, the search goes one level deeper below each config
            // item and keeps only AgaLineItem entries.
            if (matchingLinesList.Count() == 0)
            {
                matchingLinesList = from root in this.Nodes
                                    from endpoint in root.Items
                                    from configItem in endpoint.Items
                                    from agaLineContainer in configItem.Items
                                    from lineItem in agaLineContainer.Items
                                    where (lineItem is AgaLineItem) && lineItem.AudioPrograms.Contains(targetPaProgram)
                                    select lineItem;
            }

            // The query is deferred, so it is evaluated against this.Nodes whenever the caller
            // enumerates it.
            return matchingLinesList;
        }

        /// <summary>The find grouped node item lines with audio program.</summary>
        /// <param name="programUsername">The program username.</param>
        /// <returns>The <see cref="System.Collections.Generic.IEnumerable{NodeItem}"/>.</returns>
        private System.Collections.Generic.IEnumerable<NodeItem> FindGroupedNodeItemLinesWithAudioProgram(string programUsername)
        {
            // The username is parsed the same way as in the ungrouped search. A non-matching
            // username returns null.
            var match = System.Text.RegularExpressions.Regex.Match(programUsername, "^95(\\d)(\\d{2})$");
            if (!match.Success)
            {
                return null;
            }

            int.TryParse(match.Groups?[2].Value, out var programNumber);
            int.TryParse(match.Groups?[1].Value, out var programPriority);

            // As in the ungrouped search, the probe holds only number and priority.
            var targetPaProgram = new PaProgram(string.Empty, programNumber, programPriority);

            // This direct four-level search is the same one the ungrouped layout tries first.
            System.Collections.Generic.IEnumerable<NodeItem> matchingLinesList =
                from root in this.Nodes
                from endpoint in root.Items
                from configItem in endpoint.Items
                from lineItem in configItem.Items
                where lineItem.AudioPrograms.Count > 0 && lineItem.AudioPrograms.Contains(targetPaProgram)
                select lineItem;

            // A non-empty direct result is returned as is. Otherwise the search continues inside
            // the device groups.
            if (Telerik.Windows.Data.EnumerableExtensions.Count(matchingLinesList) > 0)
            {
                return matchingLinesList;
            }

            // The fallback takes only DeviceGroupItem children of each root, giving root, group,
            // endpoint, config item, line.
            return from root in this.Nodes
                   from groupItem in root.Items.Where(item => item is DeviceGroupItem)
                   from endpoint in groupItem.Items
                   from configItem in endpoint.Items
                   from lineItem in configItem.Items
                   where lineItem.AudioPrograms.Count > 0 && lineItem.AudioPrograms.Contains(targetPaProgram)
                   select lineItem;
        }

        /// <summary>The on receive external endpoint data.</summary>
        /// <param name="endpoint">The endpoint.</param>
        private void OnReceiveExternalEndpointData(ExternalEndpoint endpoint)
        {
            // Configure the message path
            var createNodeXPath = string.Format("/domain/config/directory/dir[username='{0}']", endpoint.Username);

            // Build the config message
            const string XmlTemplate = "<dir><feature>external_device</feature><username>{0}</username><display>{1}</display></dir>";
            // This follows the same pattern as the source handlers but uses feature
            // external_device, with only the display name escaped.
            var xmlData = string.Format(
                XmlTemplate,
                endpoint.Username,
                System.Security.SecurityElement.Escape(endpoint.DisplayName));

            // A successful write clears the external endpoint cache and the all-endpoints cache.
            if (this.EditData(createNodeXPath, ZapOperation.Set, xmlData))
            {
                this.externalEndpointList.Clear();
                this.allEndpointsList.Clear();
            }
        }

        /// <summary>The on receive external source data.</summary>
        /// <param name="source">The source.</param>
        private void OnReceiveExternalSourceData(ExternalSource source)
        {
            // Configure the message path
            var createNodeXPath = string.Format("/domain/config/directory/dir[username='{0}']", source.Username);

            // Build the config message
            const string XmlTemplate = "<dir><feature>external_source</feature><username>{0}</username><display>{1}</display></dir>";
            // The external source entry uses feature external_source, with only the display name
            // escaped.
            var xmlData = string.Format(
                XmlTemplate,
                source.Username,
                System.Security.SecurityElement.Escape(source.DisplayName));

            // A successful write clears the audio-source-with-output cache and the external source
            // cache.
            if (this.EditData(createNodeXPath, ZapOperation.Set, xmlData))
            {
                this.audioSourceWithOutputList.Clear();
                this.externalSourceList.Clear();
            }
        }

        /// <summary>The on receive flowire data.</summary>
        /// <param name="endpoint">The endpoint.</param>
        private void OnReceiveFlowireData(FlowireEndpoint endpoint)
        {
            // The Flowire record lives under config_endpoints and is addressed by username.
            var xPath = string.Format("/config_endpoints/endpoints/endpoint[username='{0}']", endpoint.Username);
            var debounceNode = string.Empty;
            // When debounce is on, the node is embedded in the Set fragment below. When it is off,
            // any existing node is deleted explicitly first.
            if (endpoint.DoMissingDebounce)
            {
                debounceNode = endpoint.DoMissingDebounce ? "<do_missing_debounce>true</do_missing_debounce>" : string.Empty;
            }
            else
            {
                var debounceXpath = "/config_endpoints/endpoints/endpoint[username='" + endpoint.Username + "']/do_missing_debounce";
                this.EditData(debounceXpath, ZapOperation.Delete, string.Empty);
            }

            // Set writes the full endpoint record: device type Flowire, schema model_flowire, a
            // config username, and the optional debounce node.
            var xmlData = $"<endpoint><username>{endpoint.Username}</username><device_type>Flowire</device_type><schema>model_flowire</schema><config><username>{endpoint.Username}</username></config>{debounceNode}</endpoint>";
            var endpointSet = this.EditData(xPath, ZapOperation.Set, xmlData);

            // The second write targets the directory entry for the same username.
            xPath = string.Format("/domain/config/directory/dir[username='{0}']", endpoint.Username);
            // An empty or null display name deletes the directory entry instead of writing an
            // empty display.
            if (string.IsNullOrEmpty(endpoint.DisplayName))
            {
                // endpointSet is overwritten by the directory write, so only that result decides
                // whether allEndpointsList is cleared.
                endpointSet = this.EditData(xPath, ZapOperation.Delete, string.Empty, false, false);
            }
            else
            {
                xmlData = $"<dir><feature>endpoint</feature><username>{endpoint.Username}</username><display>{System.Security.SecurityElement.Escape(endpoint.DisplayName)}</display></dir>";
                endpointSet = this.EditData(xPath, ZapOperation.Set, xmlData);
            }

            if (endpointSet)
            {
                this.allEndpointsList.Clear();
            }
        }

        /// <summary>The on receive system configuration.</summary>
        /// <param name="systemConfig">The system config.</param>
        private void OnReceiveSystemConfiguration(SystemConfig systemConfig)
        {
            // generates the default settings for rack, panel, and kits.
            const string CreateProfile = "/config_endpoints/profile_set[creator='emt']";
            // This builds a single profile_set with creator emt holding three profiles: _gui,
            // _defaultCallPanels and _monitoring. The whole set is written in one Set.
            var createProfiles = new StringBuilder();
            createProfiles.Append("<profile_set>");
            createProfiles.Append("<creator>emt</creator>");
            createProfiles.Append("<profile>");
            createProfiles.Append("<ref>_gui</ref>");
            createProfiles.Append("<schema>model_exigo_ena2</schema>");
            createProfiles.Append("<config>");
            // The _gui profile receives the rack Eth1/Eth2 port monitoring flags and the AC and DC
            // power monitoring flags.
            createProfiles.Append(
                $"<os_ip><eth_switch><port><port_id>Eth1</port_id><monitored>{systemConfig.RackEth1Monitoring}</monitored></port><port><port_id>Eth2</port_id><monitored>{systemConfig.RackEth2Monitoring}</monitored></port></eth_switch></os_ip><power_sources><power_source><kid>ac_power</kid><monitored>{systemConfig.RackACMonitoring}</monitored></power_source><power_source><kid>dc_power</kid><monitored>{systemConfig.RackDCMonitoring}</monitored></power_source></power_sources>");
            createProfiles.Append("</config>");
            createProfiles.Append("</profile>");

            createProfiles.Append("<profile>");
            createProfiles.Append("<ref>_defaultCallPanels</ref>");
            createProfiles.Append("<schema>model_exigo_turbine</schema>");
            createProfiles.Append("<config>");
            // The _defaultCallPanels profile receives only the panel Eth1/Eth2 port monitoring
            // flags.
            createProfiles.Append(
                $"<os_ip><eth_switch><port><port_id>Eth1</port_id><monitored>{systemConfig.PanelEth1Monitoring}</monitored></port><port><port_id>Eth2</port_id><monitored>{systemConfig.PanelEth2Monitoring}</monitored></port></eth_switch></os_ip>");
            createProfiles.Append("</config>");
            createProfiles.Append("</profile>");

            createProfiles.Append("<profile>");
            createProfiles.Append("<ref>_monitoring</ref>");
            createProfiles.Append("<schema>model_exigo_ena2</schema>");
            createProfiles.Append("<destination>allEna</destination>");
            createProfiles.Append("<config>");
            createProfiles.Append("<lines>");
            // Line fault severity is "warning" when LineFaultsAsWarning is set and "crit"
            // otherwise, applied to the _all_outputs line.
            createProfiles.Append(
                $"<line><kid>_all_outputs</kid><monitoring_options><severity>{(systemConfig.LineFaultsAsWarning ? "warning" : "crit")}</severity></monitoring_options></line>");
            // This line_voltage is the profile value that OnReceiveRequestAudioLinesData falls
            // back to.
            createProfiles.Append($"<line_voltage>{systemConfig.LineVoltage}</line_voltage>");
            createProfiles.Append("</lines>");
            createProfiles.Append("</config>");
            createProfiles.Append("</profile>");

            createProfiles.Append("</profile_set>");

            this.EditData(CreateProfile, ZapOperation.Set, createProfiles.ToString());

            // Registrar configuration
            this.EditData(" /domain/config/registrar_settings", ZapOperation.Set, $"<registrar_settings><missing_report_time>{(systemConfig.EnableMissingReportTime ? systemConfig.MissingReportTime : -1)}</missing_report_time><missing_debounce_time>{systemConfig.MissingDebounceTime}</missing_debounce_time></registrar_settings>");

            // The endpoint list is fetched once and reused by the missing-report, AB-system and
            // audio-mode loops below.
            var endpointItems = this.GetAllEndpoints();

            // Update this._currentProject.DelayMissingReport
            this._currentProject.DelayMissingReport = systemConfig.DelayMissingReport;
            // DelayMissingReport is kept in the project object, the project file, and the settings
            // text under the key do_missing_debounce.
            this._configProjectFileService.SetConfigSystemElement(
                "DelayMissingReport",
                this._currentProject.DelayMissingReport,
                this._currentProject.Path);

            const string AuxKeyCombineAppend = "do_missing_debounce";
            this.SaveProjectSetting(AuxKeyCombineAppend, this._currentProject.DelayMissingReport.ToString());

            // Enable the missing report on the endpoints
            foreach (EndpointItem currentEndpoint in endpointItems)
            {
                // Each endpoint gets its do_missing_debounce node created when the delay is on and
                // deleted when it is off.
                this.EditData(
                    "/config_endpoints/endpoints/endpoint[username='" + currentEndpoint.UserName
                    + "']/do_missing_debounce",
                    systemConfig.DelayMissingReport ? ZapOperation.Create : ZapOperation.Delete,
                    string.Format("<do_missing_debounce>{0}</do_missing_debounce>", systemConfig.DelayMissingReport),
                    addParentNode: false,
                    connectDialog: true);
            }

            // Enable the missing report on the flowires
            var flowires = this._zap.GetFlowires();
            // Flowires are read from _zap and keyed by username. They receive the same
            // create-or-delete as the endpoints.
            foreach (var flowire in flowires)
            {
                this.EditData(
                    "/config_endpoints/endpoints/endpoint[username='" + flowire.Key + "']/do_missing_debounce",
                    systemConfig.DelayMissingReport ? ZapOperation.Create : ZapOperation.Delete,
                    string.Format("<do_missing_debounce>{0}</do_missing_debounce>", systemConfig.DelayMissingReport),
                    addParentNode: false,
                    connectDialog: true);
            }

            // Store the no cancel tone setting
            this.EditData(
                "/config/audio/no_cancel_tone",
                systemConfig.NoCancelTone ? ZapOperation.Create : ZapOperation.Delete,
                $"<no_cancel_tone>{systemConfig.NoCancelTone}</no_cancel_tone>",
                addParentNode: false,
                connectDialog: true);

            // save the missing reporting for rack, panels, and kits
            // changes need to be made in GetEndpointItemMissingReporting if this code gets updated
            // Could probably combine the 3 categories back together but added the check just in case in the future
            // we need them to be different
            if (this.IsAbSystem())
            {
                // Each category is saved only when non-empty, so an empty value keeps the
                // previously stored one.
                if (!string.IsNullOrEmpty(systemConfig.RackMissingReporting))
                {
                    this._currentProject.RackMissingReporting =
                    systemConfig.RackMissingReporting;
                    this._configProjectFileService.SetConfigSystemElement(
                        "RackMissingReporting",
                        this._currentProject.RackMissingReporting,
                        this._currentProject.Path);
                }

                if (!string.IsNullOrEmpty(systemConfig.PanelsMissingReporting))
                {
                    this._currentProject.PanelsMissingReporting =
                    systemConfig.PanelsMissingReporting;
                    this._configProjectFileService.SetConfigSystemElement(
                        "PanelsMissingReporting",
                        this._currentProject.PanelsMissingReporting,
                        this._currentProject.Path);
                }

                if (!string.IsNullOrEmpty(systemConfig.KitsMissingReporting))
                {
                    this._currentProject.KitsMissingReporting =
                    systemConfig.KitsMissingReporting;
                    this._configProjectFileService.SetConfigSystemElement(
                        "KitsMissingReporting",
                        this._currentProject.KitsMissingReporting,
                        this._currentProject.Path);
                }

                // update the override for for each end point
                foreach (EndpointItem currentEndpoint in endpointItems)
                {
                    // This loop runs after the three project values above are updated, so each
                    // endpoint is set from the new values.
                    this.SetEndpointItemMissingReporting(
                        currentEndpoint,
                        currentEndpoint.UserName);
                }

                // In an AB system, no_cancel_tone is also written into the __config#A and
                // __config#B endpoint configs.
                this.EditData(
                    "/config_endpoints/endpoints/endpoint[username='__config#A']/config/audio/no_cancel_tone",
                    systemConfig.NoCancelTone ? ZapOperation.Create : ZapOperation.Delete,
                    $"<no_cancel_tone>{systemConfig.NoCancelTone}</no_cancel_tone>",
                    addParentNode: false,
                    connectDialog: true);
                this.EditData(
                    "/config_endpoints/endpoints/endpoint[username='__config#B']/config/audio/no_cancel_tone",
                    systemConfig.NoCancelTone ? ZapOperation.Create : ZapOperation.Delete,
                    $"<no_cancel_tone>{systemConfig.NoCancelTone}</no_cancel_tone>",
                    addParentNode: false,
                    connectDialog: true);
            }

            // HD audio device mode
            if (!string.IsNullOrEmpty(systemConfig.AudioDeviceMode))
            {
                // The mode is stored in the project and its file before the endpoint loop reads it
                // back from _currentProject.
                this._currentProject.AudioDeviceMode = systemConfig.AudioDeviceMode;
                this._configProjectFileService.SetConfigSystemElement(
                    "AudioDeviceMode",
                    this._currentProject.AudioDeviceMode,
                    this._currentProject.Path);

                // update the device based on system defaults not another endpoint override
                // set for endpoints but not field panels, racks, or exigo turbines
                foreach (EndpointItem currentEndpoint in endpointItems)
                {
                    // Models starting with EAP, ECP or CRM are skipped and keep their current
                    // audio mode.
                    if (currentEndpoint.DeviceModel.StartsWith("EAP")
                        || currentEndpoint.DeviceModel.StartsWith("ECP")
                        || currentEndpoint.DeviceModel.StartsWith("CRM"))
                    {
                        continue;
                    }

                    var audioMode = string.IsNullOrEmpty(this._currentProject.AudioDeviceMode)
                                    ? "HD-Audio"
                                    : this._currentProject.AudioDeviceMode;
                    var modeVal = "<mode>" + audioMode + "</mode>";
                    // This create passes addParentNode true, unlike the other endpoint edits in
                    // this method.
                    this.EditData(
                        "/config_endpoints/endpoints/endpoint[username='" + currentEndpoint.UserName
                        + "']/config/audio/mode",
                        ZapOperation.Create,
                        modeVal,
                        addParentNode: true,
                        connectDialog: false);
                }
            }

            // The previous value is captured before it is overwritten, so
            // SetEndpointItemVolOverridePriority receives both old and new.
            var existingVolOverridePriority = this._currentProject.VolOverridePriority;

            this._currentProject.VolOverridePriority = systemConfig.VolOverridePriority;
            this._configProjectFileService.SetConfigSystemElement(
                "VolOverridePriority",
                this._currentProject.VolOverridePriority,
                this._currentProject.Path);
            // The value is stored in the settings text under the key vol_override_on_audio_pri.
            this.SaveProjectSetting("vol_override_on_audio_pri", this._currentProject.VolOverridePriority.ToString());

            // update endpoints based on EMT base config
            this.SetEndpointItemVolOverridePriority(existingVolOverridePriority, this._currentProject.VolOverridePriority);
        }

        /// <summary>The save project setting.</summary>
        /// <param name="settingName">The setting name.</param>
        /// <param name="settingValue">The setting value.</param>
        /// <returns>The <see cref="bool" />.</returns>
        private bool SaveProjectSetting(string settingName, string settingValue)
        {
            var isNodeEdited = false;

            // Settings live as semicolon-separated name:value pairs in the text of the comment
            // node whose path is /comments.
            var commentNode = this._zap.GetData("/comments/comment[path='/comments']/text")?[0]?.ToString();
            if (!string.IsNullOrEmpty(commentNode))
            {
                var newCommentNode = string.Empty;
                // Contains is a plain substring test. The regex replaces the name, colon and
                // following word characters. For example, "a:1;do_missing_debounce:False" with
                // "True" becomes "a:1;do_missing_debounce:True".
                if (commentNode.Contains(settingName))
                {
                    newCommentNode = System.Text.RegularExpressions.Regex.Replace(commentNode, settingName + @":[\w]+", settingName + ":" + settingValue);
                }
                else
                {
                    // A new setting is appended after a semicolon. For example, "a:1" becomes
                    // "a:1;vol_override_on_audio_pri:2".
                    newCommentNode = commentNode + ";" + settingName + ":" + settingValue;
                }

                // The whole comment node is rewritten with Set each time, carrying the full
                // updated text.
                isNodeEdited = this.EditData(" /comments/comment[path='/comments']", ZapOperation.Set, "<comment><path>/comments</path><text>" + newCommentNode + "</text></comment>");
            }
            else
            {
                // With no existing text, the first pair is written without a leading semicolon.
                isNodeEdited = this.EditData(" /comments/comment[path='/comments']", ZapOperation.Set, "<comment><path>/comments</path><text>" + settingName + ":" + settingValue + "</text></comment>");
            }

            return isNodeEdited;
        }

        /// <summary>The on receive config data notification message.</summary>
        /// <param name="action">The action.</param>
        private void OnReceiveConfigDataNotificationMessage(NotificationMessageAction<string> action)
        {
            // The notification text is an XPath, and its form selects which _zap query is used.
            var paths = action.Notification;

            // A path with a "[.=" predicate is answered from the leaf list, using its first entry.
            if (paths.Contains("[.="))
            {
                var zapNodes = this._zap.GetLeafListData(paths);
                if (zapNodes != null && zapNodes.Count > 0)
                {
                    action.Execute(zapNodes[0]);
                }
                else
                {
                    action.Execute(string.Empty);
                }

                return;
            }

            // A path ending in "']" is answered with the first list entry.
            if (paths.EndsWith("']"))
            {
                var zapListData = this._zap.GetListData(paths);
                if (zapListData != null && zapListData.Count > 0)
                {
                    action.Execute(zapListData[0]);
                }
                else
                {
                    action.Execute(string.Empty);
                }

                return;
            }

            // Any other path uses the first GetData value. The callback runs exactly once, with an
            // empty string when nothing is found.
            var zapData = this._zap.GetData(paths);
            if (zapData != null && zapData.Count() > 0 && zapData[0] != null)
            {
                action.Execute(zapData[0].ToString());
            }
            else
            {
                action.Execute(string.Empty);
            }
        }

        /// <summary>The on receive project setting notification message.</summary>
        /// <param name="message">The message.</param>
        private void OnReceiveProjectSettingNotificationMessage(NotificationMessageAction<object> message)
        {
            var notification = message.Notification;
            // Only "VolOverridePriority" is answered. Any other name never invokes the callback.
            switch (notification)
            {
                case "VolOverridePriority":
                    message.Execute(this._currentProject.VolOverridePriority);
                    break;
            }
        }

        /// <summary>The on receive input destination request.</summary>
        /// <param name="path">The path.</param>
        private void OnReceiveInputDestinationRequest(string path)
        {
            // The request path is logged at debug level, and the destinations are sent back with
            // the token "destinationList".
            SiAuto.Main.LogString(Level.Debug, @"ReceiveDestinationRequest Path", path);

            Messenger.Default.Send(this.GetDestinationData(path), "destinationList");
        }

        /// <summary>The on receive always include destination request.</summary>
        /// <param name="path">The path.</param>
        private void OnReceiveAlwaysIncludeDestinationRequest(string path)
        {
            // This uses the same lookup as the input destination request but replies with the
            // token "alwaysIncludeDestinationList".
            SiAuto.Main.LogString(Level.Debug, @"ReceiveDestinationRequest Path", path);
            Messenger.Default.Send(this.GetDestinationData(path), "alwaysIncludeDestinationList");
        }
    }
}
