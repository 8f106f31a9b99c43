using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using PAConfigData.Actions;
using PAConfigData.Alarms;
using PAConfigData.Enums;
using PAConfigData.Messages;
using PAConfigData.Programs;
using PAConfigModel.Models;

namespace PAConfigData
{
    /// <summary>
    /// The model objects built from the database. The tree (GetNodeList) is one system node
    /// (/domain/config) holding an endpoint per device (header: its directory display), the
    /// system-wide SNMP, MIB-2 and NTP settings of the emt profiles _snmpAC, _mib2 and _ntp, the GUI settings of _gui, and the
    /// "Integration" node with the SIP trunks and their SIP devices. Endpoints come as load-on-demand placeholders;
    /// GetEndpoint builds one with its configuration: a node per container of its config (keys,
    /// gpis, gpos, gpios and lines under their tree headers, list entries under their key,
    /// actions as "Press Action", "On Action" ... with their InputAction, an output's
    /// gpo_function as its OutputAction, voice activity detection as its VadItem, with its
    /// actions as action[kid=1] and action[kid=2], interfaces, Ethernet ports, firewall filters,
    /// LETs, power sources, PIN codes and NTP servers as one list node at their entries' path (Ethernet ports, firewall filters and
    /// power sources also when the device holds none, as their editors take them from the profiles); audio
    /// lines, LEDs, AGC, NTP, SNMP, MIB-2, monitoring options and SLM thresholds as the items their
    /// editors take, with their settings), each node's leaves in its DeviceProperties; a controller
    /// (ESC1) also with its own settings (/config, on controller B __config#B's), their os_ip as its DomainAddressItem.
    /// </summary>
    public partial class ZapRepository
    {
        private static readonly Dictionary<string, string> SectionHeaders = new Dictionary<string, string>
        {
            { "keys", "Programmable Keys" }, { "gpis", "Control Inputs" }, { "gpos", "Control Outputs" },
            { "gpios", "Control In/Outputs" }, { "lines", "Audio Lines" }
        };

        private static readonly Dictionary<string, string> ActionHeaders = new Dictionary<string, string>
        {
            { "press_action", "Press Action" }, { "release_action", "Release Action" },
            { "on_action", "On Action" }, { "off_action", "Off Action" }, { "action", "On Action" }
        };

        /// <summary>
        /// Settings that their editor stores even when empty (all off), and lists whose editors fill them from the
        /// profiles, so that they get a node then too.
        /// </summary>
        private static readonly string[] KeptEmpty = { "voice_activity_detection", "monitoring_options", "leds", "agc", "mib_2_settings", "eth_switch", "firewall", "power_sources", "gui" };

        /// <summary>Settings that their editor reads and writes whole: no nodes below them.</summary>
        private static readonly string[] WholeSettings = { "leds", "agc", "ntp", "mib_2_settings", "monitoring_options", "slm_thresholds" };

        /// <summary>Leaves whose text stays text even when it looks like a number.</summary>
        private static readonly string[] TextLeaves = { "username", "display", "st_ind", "zone", "ab_inherit", "pin" };

        public object GetNodeList()
        {
            var system = new SystemItem(null, "System", "/domain/config");
            foreach (var endpoint in Endpoints().Where(e => !((string)e.Element("username") ?? "__").StartsWith("__")))
            {
                system.Items.Add(NewEndpointItem(system, endpoint));
            }
            // The system-wide SNMP settings (_snmpAC), MIB-2 (_mib2) and NTP (_ntp, as the new-project wizard writes it), kept as profiles that their editors save whole.
            foreach (var profile in new[] { "[ref='_snmpAC']/config", "[ref='_mib2']/config/snmp_settings", "[ref='_ntp']/config/os_ip" }.Select(p => "/config_endpoints/profile_set[creator='emt']/profile" + p))
            {
                var settings = Root.XPathSelectElement(ToXPath(profile));
                if (settings != null)
                {
                    AddChildren(system, settings, profile);
                }
            }
            // The GUI settings that their editor saves in the _gui profile, also before the profile holds them.
            const string gui = "/config_endpoints/profile_set[creator='emt']/profile[ref='_gui']/config";
            AddChildren(system, new XElement("config", Root.XPathSelectElement(ToXPath(gui + "/gui")) ?? new XElement("gui")), gui);
            var integration = NodeItem.CreateNodeItem(system, "Integration", "/domain/config/sip_trunks");
            foreach (var trunk in Root.XPathSelectElements("./domain/config/sip_trunks/sip_trunk"))
            {
                var id = (string)trunk.Element("id");
                var path = $"/domain/config/sip_trunks/sip_trunk[id='{id}']";
                var name = (string)Root.XPathSelectElement($"./comments/comment[path='/domain/config/sip_trunks/sip_trunk[id=\"{id}\"]']/text");
                var item = new SipTrunkItem(integration, name ?? "SIP Trunk " + id, path, null) { DeviceType = "SipTrunk", IsLoadOnDemand = false };
                Fill(item, trunk);
                AddChildren(item, trunk, path);
                // Its devices: the directory entries that name the trunk (trunk_id), as the SIP device editor adds and edits them.
                foreach (var dir in DirEntries().Where(d => d.Descendants("trunk_id").Any(t => t.Value == id)))
                {
                    var dirPath = $"/domain/config/directory/dir[username='{(string)dir.Element("username")}']";
                    var device = new SipDeviceItem(item, (string)dir.Element("display") ?? (string)dir.Element("username"), dirPath) { UserComment = Comment(dirPath) };
                    Fill(device, dir);
                    item.Items.Add(device);
                }
                integration.Items.Add(item);
            }
            system.Items.Add(integration);
            // The action calls (directory entries of feature action) with their call actions, as the drop and the wizard add them.
            var actionCalls = NodeItem.CreateNodeItem(system, "Action Calls", "/domain/config/directory");
            foreach (var dir in DirEntries().Where(d => Feature(d) == "action"))
            {
                var username = (string)dir.Element("username");
                var path = $"/domain/config/directory/dir[username='{username}']";
                var call = new ActionCallItem(actionCalls, (string)dir.Element("display") ?? username, username[2] - '0') { XPath = path, UserComment = Comment(path) };
                Fill(call, dir);
                AddChildren(call, dir, path);
                actionCalls.Items.Add(call);
            }
            system.Items.Add(actionCalls);
            return new NodeList { system };
        }

        /// <summary>
        /// The endpoint with its whole configuration, a child of parent; null when the database
        /// has no such endpoint.
        /// </summary>
        public object GetEndpoint(object parent, string username, bool keepExpandedConfig = false)
        {
            var endpoint = Endpoints().FirstOrDefault(e => (string)e.Element("username") == username);
            if (endpoint == null)
            {
                return null;
            }
            var item = NewEndpointItem(parent as NodeItem, endpoint);
            item.IsLoadOnDemand = false;
            var config = endpoint.Element("config") ?? new XElement("config");
            Fill(item, config);
            // Its Ethernet ports, firewall filters and power sources also when it holds none: their editors fill them from the _gui, _defaultCallPanels and _dip profiles.
            config = new XElement(config);
            foreach (var list in new[] { "os_ip", "os_ip/eth_switch", "os_ip/firewall", "power_sources" }.Where(l => config.XPathSelectElement(l) == null))
            {
                var steps = list.Split('/');
                (steps.Length > 1 ? config.Element(steps[0]) : config).Add(new XElement(steps.Last()));
            }
            AddChildren(item, config, item.XPath);
            // A controller (ESC1) shows its own settings too: /config on the domain controller, __config#B's config on controller B.
            var own = item.DeviceType != "ESC1" ? null : item.AbSystem == "B" ? EndpointPath("__config#B") + "/config" : "/config";
            var ownConfig = own == null ? null : Root.XPathSelectElement(ToXPath(own));
            if (ownConfig != null)
            {
                AddChildren(item, ownConfig, own);
            }
            return item;
        }

        /// <summary>
        /// Adds the endpoint (an &lt;endpoint&gt; element) to the database and returns it built as
        /// GetEndpoint does.
        /// </summary>
        public object AddEndpointData(string xmlData, object parent, string username)
        {
            EditData("/config_endpoints/endpoints", ZapOperation.AddSiblingInto, xmlData);
            return GetEndpoint(parent, username);
        }

        /// <summary>
        /// A node of the path whose DeviceProperties hold the node's leaves; with inherit, the
        /// leaves it lacks come from the same node of the endpoint it inherits from (ab_inherit).
        /// </summary>
        public object GetNodeItem(string path, string header, bool inherit = true)
        {
            var item = NodeItem.CreateNodeItem(null, header, path);
            var element = Root.XPathSelectElement(ToXPath(path));
            if (element != null)
            {
                Fill(item, element);
            }
            var owner = Regex.Match(path, @"endpoint\[username='([^']+)'\]");
            var from = owner.Success ? (string)Endpoints().FirstOrDefault(e => (string)e.Element("username") == owner.Groups[1].Value)?.Element("ab_inherit") : null;
            var inherited = inherit && !string.IsNullOrEmpty(from) ? Root.XPathSelectElement(ToXPath(path.Replace(owner.Value, $"endpoint[username='{from}']"))) : null;
            if (inherited != null)
            {
                var properties = (IDictionary<string, object>)item.DeviceProperties;
                foreach (var leaf in inherited.Elements().Where(e => !e.HasElements && !properties.ContainsKey(e.Name.LocalName)))
                {
                    properties[leaf.Name.LocalName] = LeafValue(leaf);
                }
            }
            return item;
        }

        /// <summary>
        /// The input action stored at the path (a press/release/on/off action, an event rule's rpc, or the node holding
        /// one), read as InputAction.FromConfig reads it, with the event a keyed action runs on and a stored timeout as used;
        /// name, user comment and sequence number come from the comment ("name;comment;sequence") kept for it.
        /// </summary>
        public object GetInputAction(string path)
        {
            var element = Root.XPathSelectElement(ToXPath(path));
            if (element != null && !ActionHeaders.ContainsKey(element.Name.LocalName) && element.Name != "rpc")
            {
                var holder = element.Elements().FirstOrDefault(e => ActionHeaders.ContainsKey(e.Name.LocalName) && e.HasElements);
                if (holder != null)
                {
                    path = PathOf(holder);
                }
                element = holder;
            }
            var setup = element?.Elements().FirstOrDefault(e => e.Name != "kid" && e.Name != "on_event"); // a keyed action names its event
            if (setup == null)
            {
                return null;
            }
            var action = InputAction.FromConfig(setup);
            action.OnCallEvent = (string)element.Element("on_event");
            action.UseTimeout = action.Timeout != null; // a stored timeout is one in use
            action.UseDeleteTimeout = action.DeleteTimeout != null;
            var comment = Comment(path)?.Split(';');
            action.Name = comment?[0] ?? setup.Name.LocalName;
            action.UserComment = comment?.Length > 1 ? comment[1] : null;
            action.SequenceNumber = comment?.Length > 2 && uint.TryParse(comment[2], out var sequence) ? sequence : 0;
            action.SetDescription();
            return action;
        }

        /// <summary>
        /// The groups with their directory display, settings (enabled unless stored otherwise) and their member lines (Endpoints): the
        /// groups the directory lists as zones (feature group, program sequences aside), and with includeSequences or
        /// showInBackground the system's other groups too (sequences, allGroups ...).
        /// </summary>
        public object LoadGroups(bool includeSequences = false, bool showInBackground = false)
        {
            var zones = new ZoneList();
            foreach (var group in Root.XPathSelectElements("./domain/config/groups/group"))
            {
                var username = (string)group.Element("username");
                var dir = DirEntries().FirstOrDefault(d => (string)d.Element("username") == username);
                if (!includeSequences && !showInBackground && (dir == null || Feature(dir) != "group" || username.StartsWith("sequence_")))
                {
                    continue;
                }
                var zone = new Zone(username, (string)dir?.Element("display") ?? (string)group.Element("display") ?? username)
                {
                    Enabled = !bool.TryParse((string)group.Element("enabled"), out var enabled) || enabled,
                    IsBasicZone = bool.TryParse((string)group.Element("is_basic_zone"), out var basic) && basic
                };
                // The zone editor keeps the rest in the group's comment: "description:…;vol_override_on_audio_pri:N;override_pb_delay:B;".
                foreach (var field in (Comment($"/domain/config/groups/group[username='{username}']") ?? "").Split(';').Select(f => f.Split(new[] { ':' }, 2)).Where(f => f.Length == 2))
                {
                    if (field[0] == "description") zone.Description = field[1];
                    else if (field[0] == "vol_override_on_audio_pri" && int.TryParse(field[1], out var priority)) { zone.VolOverridePriority = priority; zone.EnableVolOverridePriority = priority > 0; }
                    else if (field[0] == "override_pb_delay") zone.DisablePlaybackDelay = bool.TryParse(field[1], out var off) && off;
                }
                foreach (var line in group.Elements("line"))
                {
                    zone.Endpoints.Add(new Endpoint(line.Value) { DisplayName = Display(line.Value) ?? line.Value });
                }
                zones.Add(zone);
            }
            return zones;
        }

        /// <summary>
        /// The alarm signal of the directory: display, sequence, repeats and amplitude
        /// (alarm_params).
        /// </summary>
        public object GetAlarm(string username)
        {
            var dir = DirEntries().FirstOrDefault(d => (string)d.Element("username") == username && Feature(d) == "alarmsignal");
            if (dir == null)
            {
                return null;
            }
            var parameters = dir.Element("alarm_params");
            var alarm = new PaAlarm { AlarmId = username, Name = (string)dir.Element("display"), Feature = Feature(dir) };
            alarm.Sequence = (string)parameters?.Element("sequence") ?? alarm.Sequence;
            alarm.Repeats = (int?)parameters?.Element("repeats") ?? alarm.Repeats;
            alarm.Amplitude = (int?)parameters?.Element("amplitude") ?? alarm.Amplitude;
            return alarm;
        }

        /// <summary>
        /// The audio program of the directory: display, directory number (Feature) and the
        /// endpoint that plays it.
        /// </summary>
        public object GetProgram(string username)
        {
            var dir = DirEntries().FirstOrDefault(d => (string)d.Element("username") == username && Feature(d) == "audio_program");
            return dir == null ? null : new AudioProgram { Name = (string)dir.Element("display"), Feature = username, Endpoint = (string)dir.Element("endpoint"), DirectoryData = ToXmlNode(dir) };
        }

        /// <summary>
        /// The audio message (message, chime or tick tone) of the directory.
        /// </summary>
        public object GetMessage(string username)
        {
            var dir = DirEntries().FirstOrDefault(d => (string)d.Element("username") == username && (Feature(d) == "audio_message" || Feature(d) == "chime" || Feature(d) == "tick_tone"));
            return dir == null ? null : new Message { Name = (string)dir.Element("display"), DirectoryData = ToXmlNode(dir) };
        }

        /// <summary>
        /// The audio programs that the path names (directory entries, or leaves holding program
        /// numbers such as a sequence's lines); null when it names none.
        /// </summary>
        public object[] FindAudioProgram(string xpath)
        {
            var programs = Root.XPathSelectElements(ToXPath(xpath))
                .Select(e => GetProgram(e.Name == "dir" ? (string)e.Element("username") : e.Value)).Where(p => p != null).ToArray();
            return programs.Length > 0 ? programs : null;
        }

        private static System.Xml.XmlNode ToXmlNode(XElement dir)
        {
            var document = new System.Xml.XmlDocument();
            document.LoadXml(new XElement("directorydata", dir).ToString(SaveOptions.DisableFormatting));
            return document.DocumentElement;
        }

        private EndpointItem NewEndpointItem(NodeItem parent, XElement endpoint)
        {
            var username = (string)endpoint.Element("username");
            var config = endpoint.Element("config");
            var from = (string)endpoint.Element("ab_inherit");
            var item = new EndpointItem(parent, Display(username) ?? username, EndpointPath(username) + "/config", null)
            {
                DeviceType = (string)config?.Element("model") ?? (string)endpoint.Element("device_type"),
                EndpointType = (string)endpoint.Element("endpoint_type"),
                IsBackupAmplifier = config?.Element("backup_amplifier") != null,
                InheritFrom = string.IsNullOrEmpty(from) ? null : Display(from) ?? from,
                IsPaired = !string.IsNullOrEmpty(from) || Endpoints().Any(e => (string)e.Element("ab_inherit") == username)
            };
            item.AbSystem = (string)config?.Element("ab_system");
            return item;
        }

        /// <summary>
        /// A node for each container child of element (path is element's path).
        /// </summary>
        private void AddChildren(NodeItem parent, XElement element, string path)
        {
            foreach (var child in element.Elements().Where(e => e.HasElements || KeptEmpty.Contains(e.Name.LocalName)))
            {
                var name = child.Name.LocalName;
                var key = ListKeys.Select(k => child.Element(k)).FirstOrDefault(k => k != null && !k.HasElements);
                var childPath = key == null ? $"{path}/{name}" : name == "action" && key.Name == "kid" && key.Value.All(char.IsDigit) ? $"{path}/action[kid={key.Value}]" // as the editors name an action
                    : name == "action" && key.Name == "id" ? $"{path}/action[id='{key.Value}']/rpc" // an event rule's action, held in its rpc
                    : $"{path}/{name}[{key.Name.LocalName}='{key.Value}']";
                string header;
                if (name == "gpo_function")
                {
                    var output = OutputAction.FromConfig(child);
                    var comment = Comment($"{path}/{name}")?.Split(';'); // where the output's receiver keeps it (childPath is keyed by its path)
                    output.Name = comment?[0];
                    output.UserComment = comment?.Length > 1 ? comment[1] : null;
                    output.SetDescription();
                    parent.OutputActions.Add(output);
                    continue;
                }
                if (ActionHeaders.TryGetValue(name, out header))
                {
                    var actionNode = NodeItem.CreateNodeItem(parent, key?.Value == "2" ? "Off Action" : header, childPath);
                    if (GetInputAction(childPath) is InputAction action)
                    {
                        actionNode.InputActions.Add(action);
                    }
                    parent.Items.Add(actionNode);
                    continue;
                }
                header = SectionHeaders.TryGetValue(name, out header) ? header
                    : key != null ? (string)child.Element("display") ?? key.Value
                    : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(name.Replace('_', ' '));
                NodeItem node;
                switch (name)
                {
                    case var _ when child.Element("pin_code") != null: // the PIN codes' container, known by its entries
                        node = new PinCodeItem(parent, header, childPath + "/pin_code");
                        break;
                    case "gpo":
                        node = new GpoItem(parent, header, childPath)
                        {
                            Kid = key?.Value,
                            GpoDelay = (uint?)child.Element("delay") ?? 0,
                            IdleMode = (string)child.Element("idle_mode"),
                            FailMode = (string)child.Element("fail_mode")
                        };
                        break;
                    case "gpi":
                        node = new GpiItem(parent, header, childPath);
                        break;
                    case "line":
                        // ln_in and mic stay plain nodes: the editor knows them by their path.
                        node = key?.Value == "ln1" || key?.Value == "ln2" ? new LineInItem(parent, header, childPath)
                            : InputLineIds.Contains(key?.Value) ? NodeItem.CreateNodeItem(parent, header, childPath) : new LineItem(parent, header, childPath);
                        break;
                    case "snmp_settings":
                        // Read as the SNMP editor writes it (GetSnmpSettings); a device on the global settings keeps no access level and no traps.
                        var access = child.Element("access_control");
                        var trapSettings = child.Element("trap_settings");
                        var snmp = new SnmpAcItem(parent, header, childPath)
                        {
                            Community = (string)access?.Element("community"), NmsIp = (string)access?.Element("nms_ip"), Port = (ushort?)(int?)access?.Element("snmp_port"),
                            AccessLevel = (string)access?.Element("access") == "rw" ? SnmpAccessLevel.SnmpWrite : (string)access?.Element("access") == "ro" ? SnmpAccessLevel.Read : SnmpAccessLevel.Disabled,
                            SnmpV1 = Flag(child.Element("version_control"), "version_1"), SnmpV2c = Flag(child.Element("version_control"), "version_2c"),
                            SnmpTrapReceiver = (string)trapSettings?.Element("trap_address"), SnmpInformReceiver = (string)trapSettings?.Element("inform_address"),
                            UseGlobalSettings = access?.Element("access") == null && trapSettings?.Element("traps") == null
                        };
                        foreach (var trap in child.Descendants("trap"))
                        {
                            snmp.SetTrap((string)trap.Element("name"), Flag(trap, "enabled"), null);
                        }
                        node = snmp;
                        break;
                    case "gui":
                        node = new GuiItem(parent, header, childPath);
                        break;
                    case "recorder":
                        node = new RecorderItem(parent, header, childPath);
                        break;
                    case "voice_activity_detection":
                        var reactivation = (int?)child.Element("min_reactivation_time") ?? -1;
                        node = new VadItem(parent)
                        {
                            Header = header, XPath = childPath, VadEnabled = bool.TryParse((string)child.Element("vad_enabled"), out var enabled) && enabled,
                            MinAmplitude = (int?)child.Element("min_amplitude") ?? 0, MinDuration = (uint?)child.Element("min_audio_duration") ?? 350,
                            MinReactivationTimeEnabled = reactivation != -1, MinReactivationTime = reactivation, ReportOffTime = (uint?)child.Element("report_off_time") ?? 200
                        };
                        break;
                    case "priority_map":
                        node = new PriorityMapItem(parent, header, childPath);
                        break;
                    case "lines":
                        node = new AudioLinesItem(parent) { Header = header, XPath = childPath };
                        break;
                    // Settings read as their editor writes them (GetConfigString, or the edits of its messages).
                    case "leds":
                        node = new LedItem(parent)
                        {
                            Header = header, XPath = childPath, Mode = (string)child.Element("mode"), Brightness = (uint?)child.Element("brightness"),
                            MinBrightness = (uint?)child.Element("min_brigthness"), FaultType = (string)child.Element("fault_type")
                        };
                        break;
                    case "agc":
                        var tlv = child.Element("params_TLV320AIC");
                        node = new AgcItem(parent)
                        {
                            Header = header, XPath = childPath, Mode = (string)child.Element("mode"), AttackTime = (uint?)tlv?.Element("attack_time") ?? 0,
                            DecayTime = (uint?)tlv?.Element("decay_time") ?? 0, Hysteresis = (uint?)tlv?.Element("hysteresis") ?? 0,
                            GainHysteresis = (uint?)tlv?.Element("gain_hysteresis") ?? 0, MaxPga = (uint?)tlv?.Element("max_pga") ?? 0,
                            NoiseDebounce = (uint?)tlv?.Element("noise_debounce") ?? 0, SignalDebounce = (uint?)tlv?.Element("signal_debounce") ?? 0,
                            NoiseThreshold = (uint?)tlv?.Element("noise_threshold") ?? 0, TargetLevel = (uint?)tlv?.Element("target_level") ?? 0
                        };
                        break;
                    case "ntp":
                        node = new NtpItem(parent) { Header = header, XPath = childPath, Enabled = Flag(child, "enabled"), Region = (string)child.Element("region"), Zone = (string)child.Element("zone") };
                        if (child.Element("server") != null) // its servers, edited by hostname (the view opens on the first)
                        {
                            node.Items.Add(new NtpServerItem(node) { Header = "Server", XPath = childPath + "/server" });
                        }
                        break;
                    case "mib_2_settings":
                        node = new Mib2Item(parent)
                        {
                            Header = header, XPath = childPath, SysName = (string)child.Element("sys_name") ?? "",
                            SysLocation = (string)child.Element("sys_location") ?? "", SysContact = (string)child.Element("sys_contact") ?? ""
                        };
                        break;
                    case "monitoring_options":
                        var slm = child.Element("enabled_slm_report_options");
                        var manual = child.Element("manual_monitoring_options");
                        var options = new MonitoringOptionsItem(parent)
                        {
                            Header = header, XPath = childPath, Mode = (string)child.Element("monitor_mode") ?? "off",
                            EnableLetMonitoring = Flag(child, "enable_let_monitoring"), EnableSlmMonitoring = Flag(child, "enable_slm_monitoring"),
                            EnableDetailedLineFaultReport = Flag(slm, "enable_detailed_line_fault_reporting"), EnableLoadChange = Flag(slm, "enable_load_change"),
                            EnableGroundFault = slm == null || Flag(slm, "enable_ground_fault"), SuspendMonitoring = Flag(child, "suspend_monitoring"),
                            SuspendMonitoringPriorityLevel = (int?)child.Element("suspend_monitoring_priority_level") ?? 20,
                            EnableRemoveSlmFaults = Flag(manual, "enable_remove_slm_faults"), EnableRemoveLetFaults = Flag(manual, "enable_remove_let_faults"),
                            ReportFaultsAsWarning = (string)child.Element("severity") == "warning"
                        };
                        options.UseSystemSetting = child.Element("severity") == null && (options.EnableLetMonitoring || options.EnableSlmMonitoring);
                        node = options;
                        break;
                    case "slm_thresholds":
                        node = new SlmThresholdsItem(parent)
                        {
                            Header = header, XPath = childPath, FaultMin = Level(child, "ground_fault", "level_min"), FaultMax = Level(child, "ground_fault", "level_max"),
                            CurrentMin = Level(child, "pilot_current", "level_min"), CurrentMax = Level(child, "pilot_current", "level_max"),
                            PhaseMin = Level(child, "pilot_phase", "level_min"), PhaseMax = Level(child, "pilot_phase", "level_max"),
                            VoltageMin = Level(child, "pilot_voltage", "level_min"), VoltageMax = Level(child, "pilot_voltage", "level_max")
                        };
                        break;
                    case "os_ip" when path == "/config" || path.Contains("__config#"): // a controller's own os_ip: the Domain Address editor's node, its interfaces below it
                        var network = child.Element("audio_network_settings");
                        node = new DomainAddressItem(parent) { Header = "Domain Address", XPath = childPath, MultiCastBaseAddress = (string)network?.Element("mcast_base_address"), MultiCastRule = (string)network?.Element("mcast_rule") };
                        break;
                    // A list that its editor reads and edits entry by entry: one node at the entries' path.
                    case "interfaces":
                        node = new IfaceItem(parent) { Header = header, XPath = childPath + "/iface" };
                        break;
                    case "eth_switch":
                        node = new EthPortItem(parent, header, childPath + "/port");
                        break;
                    case "firewall":
                        node = new FirewallFilterItem(parent) { Header = header, XPath = childPath + "/filter" };
                        break;
                    case "lets":
                        node = new LetItem(parent) { Header = header, XPath = childPath + "/let" };
                        break;
                    case "power_sources":
                        node = new PowerSourceItem(parent, header, childPath + "/power_source");
                        break;
                    default:
                        node = NodeItem.CreateNodeItem(parent, header, childPath);
                        break;
                }
                Fill(node, child);
                node.UserComment = Comment(childPath);
                if (node.XPath == childPath && !WholeSettings.Contains(name))
                {
                    AddChildren(node, child, childPath);
                }
                // A key or GPI offers its actions also before it holds them, at the paths the action editor writes them to.
                foreach (var action in (node.IsDAK ? new[] { "press_action", "release_action" } : node.IsCI ? new[] { "on_action", "off_action" } : new string[0]).Where(a => child.Element(a)?.HasElements != true))
                {
                    node.Items.Add(NodeItem.CreateNodeItem(node, ActionHeaders[action], $"{childPath}/{action}"));
                }
                parent.Items.Add(node);
            }
        }

        private static bool Flag(XElement element, string leaf) => bool.TryParse((string)element?.Element(leaf), out var value) && value;

        /// <summary>A level of a monitored signal (monitor_signal by its kid); 0 when not stored.</summary>
        private static short Level(XElement thresholds, string kid, string leaf) =>
            (short)((int?)thresholds.Elements("monitor_signal").FirstOrDefault(s => (string)s.Element("kid") == kid)?.Element(leaf) ?? 0);

        /// <summary>The node's leaves into its DeviceProperties.</summary>
        private static void Fill(NodeItem item, XElement element)
        {
            var properties = (IDictionary<string, object>)item.DeviceProperties;
            foreach (var leaf in element.Elements().Where(e => !e.HasElements))
            {
                properties[leaf.Name.LocalName] = LeafValue(leaf);
            }
        }

        /// <summary>A leaf as bool, int, double or text (int, as the editors read a number into an int?).</summary>
        private static object LeafValue(XElement leaf)
        {
            var text = leaf.Value;
            if (text == "true" || text == "false")
            {
                return text == "true";
            }
            if (!TextLeaves.Contains(leaf.Name.LocalName) && !ListKeys.Contains(leaf.Name.LocalName) && Regex.IsMatch(text, @"^-?(0|[1-9]\d{0,8})$"))
            {
                return int.Parse(text, CultureInfo.InvariantCulture);
            }
            if (Regex.IsMatch(text, @"^-?\d+\.\d+$"))
            {
                return double.Parse(text, CultureInfo.InvariantCulture);
            }
            return text;
        }

        /// <summary>
        /// The comment text kept for a path: below its endpoint (path relative to the endpoint,
        /// quotes as double quotes) or in /comments.
        /// </summary>
        private string Comment(string path)
        {
            var owner = Regex.Match(path, @"^/config_endpoints/endpoints/endpoint\[username='\d{6,}'\]");
            var relative = path.Substring(owner.Length).Replace('\'', '"');
            var comments = owner.Success ? Root.XPathSelectElement(ToXPath(owner.Value + "/comments")) : Root.Element("comments");
            return (string)comments?.Elements("comment").FirstOrDefault(c => (string)c.Element("path") == relative)?.Element("text");
        }

        private static string EndpointPath(string username) => $"/config_endpoints/endpoints/endpoint[username='{username}']";
    }
}
