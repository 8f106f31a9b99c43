/*
 * Holds the SNMP settings of a device or of the system profile as one editable object with a
 * cancellable edit. The scalar settings share one struct, and the per-trap flags live in a
 * dictionary keyed by the TrapNames strings. BeginEdit snapshots both; CancelEdit swaps the
 * snapshots back in and tells listeners that everything changed; EndEdit drops the edit state and
 * raises a single notification. While an edit is open, the snapshot also lets PortNumberChanged
 * compare the port with its value from before the edit.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    /// <summary>
    /// The SNMP settings of a device, or of the system profile (_snmpAC): community, access level,
    /// the manager (NMS) address and port, the SNMP versions, the trap and inform receivers and
    /// the traps that are sent. UseGlobalSettings leaves a device on the system profile's access
    /// and traps. EndEdit reports "SnmpAcItem" so the editor stores the settings.
    /// </summary>
    public class SnmpAcItem : NodeItem, IEditableObject
    {
        /// <summary>The trap names, as the configuration lists them.</summary>
        public static readonly string[] TrapNames = { "Missing Amplifier Module", "PSU Voltage Fault", "Amplifier Shutdown", "Speaker Line Monitoring Fault", "Overtemperature", "Amplifier Disabled", "Fuse Broken", "RCO Fault", "RCI Fault", "Line In Fault", "Selected Line Voltage Fault", "Cooling Fan Fault", "LET Fault", "AC Power Fault", "DC Power Fault", "Microphone Error", "Missing EMBDR Module", "Software Fault", "ETH Port Disconnected", "Custom Fault", "Missing Device" };

        /// <summary>
        /// Grouping the scalar settings in a value type lets one assignment back them up or restore
        /// them all. The traps are kept outside it: a dictionary is a reference, so a struct copy
        /// would share it, and BeginEdit copies the dictionary separately.
        /// </summary>
        private struct SnmpData
        {
            internal string community;
            internal SnmpAccessLevel accessLevel;
            internal string nmsIp;
            internal ushort? port;
            internal bool snmpV1;
            internal bool snmpV2c;
            internal string trapReceiver;
            internal string informReceiver;
            internal bool useGlobalSettings;
        }
        /// <summary>
        /// The live values that the properties read and write.
        /// </summary>
        private SnmpData snmpData;
        /// <summary>
        /// The snapshot taken by BeginEdit; it is not cleared after EndEdit and is overwritten by
        /// the next BeginEdit.
        /// </summary>
        private SnmpData backupData;
        /// <summary>
        /// Starts with one entry for each trap name, each set to false, so a new item sends no
        /// traps. ToDictionary would throw if TrapNames held a duplicate name.
        /// </summary>
        private Dictionary<string, bool> traps = TrapNames.ToDictionary(t => t, t => false);
        /// <summary>
        /// Null until the first BeginEdit.
        /// </summary>
        private Dictionary<string, bool> backupTraps;
        /// <summary>
        /// Guards the edit methods, so a nested BeginEdit keeps the first snapshot, and CancelEdit
        /// or EndEdit without an open edit does nothing.
        /// </summary>
        private bool inTxn;

        public SnmpAcItem(NodeItem parent) : base(parent) { }

        public SnmpAcItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }

        [Display(Name = "Community")]
        public string Community { get => snmpData.community; set { snmpData.community = value; RaisePropertyChanged(nameof(Community)); } }

        /// <summary>
        /// Only Read and SnmpWrite map to a level string in AcLevelString; any other value is
        /// written as an empty level.
        /// </summary>
        [Display(Name = "Access Level")]
        public SnmpAccessLevel AccessLevel { get => snmpData.accessLevel; set { snmpData.accessLevel = value; RaisePropertyChanged(nameof(AccessLevel)); } }

        /// <summary>
        /// The access level as the configuration writes it: ro for read, rw for write, empty when
        /// access is disabled.
        /// </summary>
        [Browsable(false)]
        public string AcLevelString => AccessLevel == SnmpAccessLevel.Read ? "ro" : AccessLevel == SnmpAccessLevel.SnmpWrite ? "rw" : string.Empty;

        [Display(Name = "NMS IP Address")]
        public string NmsIp { get => snmpData.nmsIp; set { snmpData.nmsIp = value; RaisePropertyChanged(nameof(NmsIp)); } }

        /// <summary>
        /// Nullable. PortNumberChanged compares it with the snapshot, so a change from null to a
        /// number, or back to null, also counts as a change.
        /// </summary>
        [Display(Name = "Port")]
        public ushort? Port { get => snmpData.port; set { snmpData.port = value; RaisePropertyChanged(nameof(Port)); } }

        /// <summary>
        /// True while an edit has changed the port (the device then has to restart its agent).
        /// </summary>
        [Browsable(false)]
        public bool PortNumberChanged => inTxn && snmpData.port != backupData.port;

        [Display(Name = "SNMP v1")]
        public bool SnmpV1 { get => snmpData.snmpV1; set { snmpData.snmpV1 = value; RaisePropertyChanged(nameof(SnmpV1)); } }

        [Display(Name = "SNMP v2c")]
        public bool SnmpV2c { get => snmpData.snmpV2c; set { snmpData.snmpV2c = value; RaisePropertyChanged(nameof(SnmpV2c)); } }

        [Display(Name = "Trap Receiver")]
        public string SnmpTrapReceiver { get => snmpData.trapReceiver; set { snmpData.trapReceiver = value; RaisePropertyChanged(nameof(SnmpTrapReceiver)); } }

        [Display(Name = "Inform Receiver")]
        public string SnmpInformReceiver { get => snmpData.informReceiver; set { snmpData.informReceiver = value; RaisePropertyChanged(nameof(SnmpInformReceiver)); } }

        /// <summary>
        /// Part of the struct, so CancelEdit rolls it back with the other settings; the trap flags
        /// stay stored on the item whatever its value.
        /// </summary>
        [Display(Name = "Use Global Settings")]
        public bool UseGlobalSettings { get => snmpData.useGlobalSettings; set { snmpData.useGlobalSettings = value; RaisePropertyChanged(nameof(UseGlobalSettings)); } }

        /// <summary>
        /// Each trap property reads and writes its dictionary entry under the same text as its
        /// display name. All 21 of these names appear in TrapNames, so their lookups always find a
        /// key.
        /// </summary>
        [Display(Name = "Missing Amplifier Module")]
        public bool SnmpTrapMissingAmplifierModule { get => Trap("Missing Amplifier Module"); set => SetTrap("Missing Amplifier Module", value, nameof(SnmpTrapMissingAmplifierModule)); }

        [Display(Name = "PSU Voltage Fault")]
        public bool SnmpTrapPSUVoltageFault { get => Trap("PSU Voltage Fault"); set => SetTrap("PSU Voltage Fault", value, nameof(SnmpTrapPSUVoltageFault)); }

        [Display(Name = "Amplifier Shutdown")]
        public bool SnmpTrapAmplifierShutdown { get => Trap("Amplifier Shutdown"); set => SetTrap("Amplifier Shutdown", value, nameof(SnmpTrapAmplifierShutdown)); }

        [Display(Name = "Speaker Line Monitoring Fault")]
        public bool SnmpTrapSpeakerLineMonitoringFault { get => Trap("Speaker Line Monitoring Fault"); set => SetTrap("Speaker Line Monitoring Fault", value, nameof(SnmpTrapSpeakerLineMonitoringFault)); }

        [Display(Name = "Overtemperature")]
        public bool SnmpTrapOvertemperature { get => Trap("Overtemperature"); set => SetTrap("Overtemperature", value, nameof(SnmpTrapOvertemperature)); }

        [Display(Name = "Amplifier Disabled")]
        public bool SnmpTrapAmplifierDisabled { get => Trap("Amplifier Disabled"); set => SetTrap("Amplifier Disabled", value, nameof(SnmpTrapAmplifierDisabled)); }

        [Display(Name = "Fuse Broken")]
        public bool SnmpTrapFuseBroken { get => Trap("Fuse Broken"); set => SetTrap("Fuse Broken", value, nameof(SnmpTrapFuseBroken)); }

        [Display(Name = "RCO Fault")]
        public bool SnmpTrapRCOFault { get => Trap("RCO Fault"); set => SetTrap("RCO Fault", value, nameof(SnmpTrapRCOFault)); }

        [Display(Name = "RCI Fault")]
        public bool SnmpTrapRCIFault { get => Trap("RCI Fault"); set => SetTrap("RCI Fault", value, nameof(SnmpTrapRCIFault)); }

        [Display(Name = "Line In Fault")]
        public bool SnmpTrapLineInFault { get => Trap("Line In Fault"); set => SetTrap("Line In Fault", value, nameof(SnmpTrapLineInFault)); }

        [Display(Name = "Selected Line Voltage Fault")]
        public bool SnmpTrapSelectedLineVoltageFault { get => Trap("Selected Line Voltage Fault"); set => SetTrap("Selected Line Voltage Fault", value, nameof(SnmpTrapSelectedLineVoltageFault)); }

        [Display(Name = "Cooling Fan Fault")]
        public bool SnmpTrapCoolingFanFault { get => Trap("Cooling Fan Fault"); set => SetTrap("Cooling Fan Fault", value, nameof(SnmpTrapCoolingFanFault)); }

        [Display(Name = "LET Fault")]
        public bool SnmpTrapLETFault { get => Trap("LET Fault"); set => SetTrap("LET Fault", value, nameof(SnmpTrapLETFault)); }

        [Display(Name = "AC Power Fault")]
        public bool SnmpTrapACPowerFault { get => Trap("AC Power Fault"); set => SetTrap("AC Power Fault", value, nameof(SnmpTrapACPowerFault)); }

        [Display(Name = "DC Power Fault")]
        public bool SnmpTrapDCPowerFault { get => Trap("DC Power Fault"); set => SetTrap("DC Power Fault", value, nameof(SnmpTrapDCPowerFault)); }

        [Display(Name = "Microphone Error")]
        public bool SnmpTrapMicrophoneError { get => Trap("Microphone Error"); set => SetTrap("Microphone Error", value, nameof(SnmpTrapMicrophoneError)); }

        [Display(Name = "Missing EMBDR Module")]
        public bool SnmpTrapMissingEMBDRModule { get => Trap("Missing EMBDR Module"); set => SetTrap("Missing EMBDR Module", value, nameof(SnmpTrapMissingEMBDRModule)); }

        [Display(Name = "Software Fault")]
        public bool SnmpTrapSoftwareFault { get => Trap("Software Fault"); set => SetTrap("Software Fault", value, nameof(SnmpTrapSoftwareFault)); }

        [Display(Name = "ETH Port Disconnected")]
        public bool SnmpTrapETHPortDisconnected { get => Trap("ETH Port Disconnected"); set => SetTrap("ETH Port Disconnected", value, nameof(SnmpTrapETHPortDisconnected)); }

        [Display(Name = "Custom Fault")]
        public bool SnmpTrapCustomFault { get => Trap("Custom Fault"); set => SetTrap("Custom Fault", value, nameof(SnmpTrapCustomFault)); }

        [Display(Name = "Missing Device")]
        public bool SnmpTrapMissingDevice { get => Trap("Missing Device"); set => SetTrap("Missing Device", value, nameof(SnmpTrapMissingDevice)); }

        /// <summary>
        /// Every trap with whether it is sent.
        /// </summary>
        public Dictionary<string, bool> GetAllTraps()
        {
            // Returns a copy, so a caller that changes it alters neither the live flags nor the
            // snapshot.
            return new Dictionary<string, bool>(traps);
        }

        private bool Trap(string name)
        {
            // The indexer throws KeyNotFoundException for a name that is not in TrapNames.
            return traps[name];
        }

        internal void SetTrap(string name, bool value, string propertyName)
        {
            // The indexer setter adds an entry for a name that is not yet a key, and that entry
            // then also appears in GetAllTraps.
            traps[name] = value;
            RaisePropertyChanged(propertyName);
        }

        public void BeginEdit()
        {
            if (!inTxn)
            {
                // A struct assignment, so the snapshot holds copies of the values, and later
                // setters do not touch it.
                backupData = snmpData;
                // A separate dictionary, so SetTrap calls during the edit change only the live
                // flags.
                backupTraps = new Dictionary<string, bool>(traps);
                inTxn = true;
            }
        }

        public void CancelEdit()
        {
            if (inTxn)
            {
                // Restores every scalar setting, the port included, in one step.
                snmpData = backupData;
                // Takes the snapshot dictionary itself instead of copying it; the next BeginEdit
                // builds a fresh copy, so the live flags and the snapshot never share one
                // dictionary once an edit is open.
                traps = backupTraps;
                inTxn = false;
                // Under the INotifyPropertyChanged convention, an empty property name signals that
                // every property may have changed, so bound views reread all values at once.
                RaisePropertyChanged(string.Empty);
            }
        }

        public void EndEdit()
        {
            if (inTxn)
            {
                // The snapshots are kept, but PortNumberChanged reads false from here on because
                // it also checks that an edit is open.
                inTxn = false;
                // Raised only when an edit was open, so a repeated EndEdit triggers no second
                // store.
                RaisePropertyChanged(nameof(SnmpAcItem));
            }
        }
    }
}
