/*
 * Shared compile-time constants and enums for the rest of the program, with no executable logic.
 * String constants come in a few forms: action names, lowercase snake_case identifiers for setup
 * actions and call types, time zone area names, and device model names. Many settings come as
 * Label/Value pairs, where the label is readable text and the value is a short lowercase string.
 * The enums cover transfer options, license feature keys, messenger tokens, controller targets, a
 * bit mask of SNMP traps, view-model messages, system type and session type. Because C# inlines
 * const values into every assembly that reads them, changing a string here needs those assemblies
 * rebuilt to see it.
 */
using System;

namespace PACommon
{
    /// <summary>
    /// Holds only const strings, so nothing here is created or changed at run time, and every
    /// member can be used in switch cases and attribute arguments.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Action names are spaced, capitalised words. Some constant names differ from their text:
        /// MessageControlActionName is just "Message" and ProgramControlActionName is just
        /// "Program".
        /// </summary>
        public const string ActivityIndicatorActionName = "Activity Indicator";
        public const string AlarmActionName = "Alarm";
        public const string CallEscallationActionName = "Call Escalation";
        public const string ClearAllActionName = "Clear All";
        public const string ExternalFaultActionName = "External Fault";
        public const string LineMeasurementActionName = "Line Measurement";
        public const string LiveSpeechActionName = "Live Speech";
        public const string LocalMuteActionName = "Local Mute";
        public const string MessageControlActionName = "Message";
        public const string MicrophoneTestActionName = "Microphone Test";
        public const string PanelLampTestActionName = "Panel Lamp Test";
        public const string PlayRecordedMessageActionName = "Play Recorded Message";
        public const string ProgramControlActionName = "Program";
        public const string RecordMessageActionName = "Record Message";
        public const string SystemStatusActionName = "System Status";
        public const string TickToneActionName = "Tick Tone";
        public const string ZoneSelectionActionName = "Zone Selection";
        public const string BackupRequestActionName = "Backup Request";
        public const string AdvancedProgramControlActionName = "Advanced Program Control";
        public const string VolumeControlActionName = "Volume Control";
        public const string DisableAvcActionName = "Disable AVC";
        public const string AudioActivityActionName = "Audio Activity";
        public const string FaultIndicationActionName = "Fault Indication";
        public const string FaultIndicationAdvancedActionName = "Fault Indication Advanced";
        public const string FollowAnyAlarmToneActionName = "Follow Any Alarm Tone";
        public const string FollowOneAlarmToneActionName = "Follow One Alarm Tone";
        /// <summary>
        /// Holds the same text as LocalMuteActionName, so any string comparison against "Local
        /// Mute" matches both constants; they can only be told apart by which constant the calling
        /// code names.
        /// </summary>
        public const string LocalMuteOutputActionName = "Local Mute";
        public const string VolumeOverrideActionName = "Volume Override";
        public const string BackupTakeoverActionName = "Backup Takeover";

        // Control setup action types
        public const string LampTestSetupAction = "lamp_test";
        /// <summary>
        /// Setup action identifiers are lowercase snake_case, unlike the spaced action names above.
        /// </summary>
        public const string DomainStatusSetupAction = "domain_status";
        public const string GroupCancelSetupAction = "group_cancel";
        public const string GroupModifySetupAction = "group_modify";
        public const string ZoneSelectSetupAction = "zone_select";
        public const string RecordMessageSetupAction = "record_message";
        public const string CustomFaultSetupAction = "custom_fault";
        public const string GroupSetupSetupAction = "group_setup";
        public const string BackupRequestSetupAction = "backup_request";
        public const string SourceStepSetupAction = "source_step";
        public const string VolumeStepSetupAction = "volume_step";
        /// <summary>
        /// The word order is reversed from the constant name: DisableAvcSetupAction holds
        /// "avc_disable", not "disable_avc".
        /// </summary>
        public const string DisableAvcSetupAction = "avc_disable";

        // Audio source CallTypes
        public const string NormalCallType = "call";
        /// <summary>
        /// Call types use the same lowercase snake_case style, and some values are shortened, e.g.
        /// ExternalAudioCallType is "ext_audio".
        /// </summary>
        public const string MessageCallType = "message";
        public const string LiveSpeechCallType = "live_speech";
        public const string RecallCallType = "recall";
        public const string AlarmCallType = "alarm";
        public const string ProgramCallType = "program";
        public const string ExternalAudioCallType = "ext_audio";
        public const string LocalAudioCallType = "local_audio";
        public const string CallEventCallType = "call_event";
        public const string LineTestCallType = "line_test";

        // Timezone regions
        public const string RegionEurope = "Europe";
        /// <summary>
        /// The values match area names of the IANA tz database, such as the first segment of
        /// "Europe/Paris"; Etc and Universal are also names used there.
        /// </summary>
        public const string RegionUS = "US";
        public const string RegionEtc = "Etc";
        public const string RegionAsia = "Asia";
        public const string RegionArctic = "Arctic";
        public const string RegionCanada = "Canada";
        public const string RegionBrazil = "Brazil";
        public const string RegionAmerica = "America";
        public const string RegionUniversal = "Universal";
        public const string RegionAntarctica = "Antarctica";
        public const string RegionAustralia = "Australia";
        public const string RegionPacific = "Pacific";
        public const string RegionChile = "Chile";
        public const string RegionIndian = "Indian";
        public const string RegionMexico = "Mexico";
        public const string RegionAtlantic = "Atlantic";
        public const string RegionAfrica = "Africa";

        /// <summary>
        /// Each nameof constant holds its own identifier, so renaming the constant also changes the
        /// string value, e.g. renaming ENA2 would change the text "ENA2".
        /// </summary>
        public const string ECP_INCA = nameof(ECP_INCA);
        public const string ENA2 = nameof(ENA2);
        public const string ENA2_AC2 = nameof(ENA2_AC2);
        /// <summary>
        /// Because of nameof, the value keeps the leading underscore: it is "_ESC1_SSC".
        /// </summary>
        public const string _ESC1_SSC = nameof(_ESC1_SSC);
        public const string ExigoTurbineExtendedDuplex = nameof(ExigoTurbineExtendedDuplex);
        public const string ExigoTurbineCompactKit = nameof(ExigoTurbineCompactKit);
        public const string ExigoTurbineExtendedKit = nameof(ExigoTurbineExtendedKit);
        public const string ExigoTurbine = nameof(ExigoTurbine);
        public const string SipTrunk = nameof(SipTrunk);
        /// <summary>
        /// Unlike its neighbours this is a literal with a space, so it does not follow the constant
        /// name.
        /// </summary>
        public const string AlphaComFeature = "AlphaCom Feature";

        // Escalate labels
        public const string EscalateDestination = "Destination";
        public const string EscalatePriority = "Priority";
        public const string EscalateChime = "Chime";
        public const string EscalatePTT = "Wait for PTT";
        public const string EscalateVolume = "Volume";
        public const string EscalatePreSelectedZones = "Override pre-selected Zones";
        public const string EscalateOnBusy = "On Busy";
        public const string EscalateOnInterrupt = "On Interrupt";
        public const string EscalateReleaseDelay = "Release Delay";
        public const string EscalateTimeout = "Timeout";

        // device names
        public const string ESC1 = nameof(ESC1);
        public const string ENA2100AC = nameof(ENA2100AC);
        public const string ENA2200 = nameof(ENA2200);
        public const string ENA2400 = nameof(ENA2400);
        public const string ENA2400AC = nameof(ENA2400AC);
        /// <summary>
        /// Model names that contain a hyphen cannot be identifiers, so they are literals:
        /// ENA2200AC2 holds "ENA2200-AC2", which differs from ENA2_AC2's "ENA2_AC2".
        /// </summary>
        public const string ENA2200AC2 = "ENA2200-AC2";
        public const string ENA2400AC2 = "ENA2400-AC2";

        /// <summary>
        /// Hyphenated model names are stored as literals, with the hyphens written as underscores
        /// in the constant names.
        /// </summary>
        public const string CRM_V = "CRM-V";
        public const string CRM_V_48 = "CRM-V-48";
        public const string CRM_V_96 = "CRM-V-96";

        public const string EAPFX_1 = "EAPFX-1";
        public const string EAPFX_6 = "EAPFX-6";
        public const string EAPFX_1_V2 = "EAPFX-1-V2";
        public const string EAPFX_6_V2 = "EAPFX-6-V2";
        public const string EAPII_1 = "EAPII-1";
        public const string EAPII_6 = "EAPII-6";
        public const string EAPIR_8 = "EAPIR-8";

        public const string ECPIR_3P = "ECPIR-3P";
        public const string ECPIR_P = "ECPIR-P";
        public const string IP_SPEAKER = "IP-SPEAKER";
        public const string TKIE_1 = "TKIE-1";
        public const string TKIE_2 = "TKIE-2";
        public const string TKIS_2 = "TKIS-2";
        /// <summary>
        /// "AVC-NODE" is the same text as AvcMicrophoneTypeAnalogValue, and TCIS_1 below equals
        /// AvcMicrophoneTypeDigitalValue, so a stored microphone type reads the same as these
        /// device names.
        /// </summary>
        public const string AVC_NODE = "AVC-NODE";
        public const string TCIS_1 = "TCIS-1";

        public const string LCM_A = "LCM-A";

        /// <summary>
        /// The value puts "1670-Analog-Amplifier_" in front of the TKIS-2 model name, so an exact
        /// comparison with TKIS_2 does not match it.
        /// </summary>
        public const string TKIS_1670 = "1670-Analog-Amplifier_TKIS-2";

        // Other, outdated names
        public const string AMC = "AlphaCom";
        /// <summary>
        /// "SIP Trunk" has a space and is a different string from SipTrunk's "SipTrunk", so the two
        /// do not compare equal.
        /// </summary>
        public const string SIP_TRUNK = "SIP Trunk";
        public const string SIP_DEVICE = "SIP Device";
        public const string AGA_BOARD = "AGA Board";

        // Eol values
        public const string voltage70 = "70 Volt";
        /// <summary>
        /// From here on, most settings come in pairs: the plain constant is the label, and the
        /// ...value or ...Value constant is the lowercase string, e.g. "70 Volt" goes with
        /// "70voltage".
        /// </summary>
        public const string voltage70value = "70voltage";
        public const string voltage100 = "100 Volt";
        public const string voltage100value = "100voltage";

        // ClearSelectionSetting values
        public const string clearSelectionDisabled = "Never";
        /// <summary>
        /// The label "Never" goes with the value "disabled", so the label and value words differ
        /// here.
        /// </summary>
        public const string clearSelectionDisabledValue = "disabled";
        public const string clearSelectionAlways = "Always";
        public const string clearSelectionAlwaysValue = "always";
        public const string clearSelectionOnActivityStart = "On Activity Start";
        public const string clearSelectionOnActivityStartValue = "on_activity_start";
        public const string clearSelectionOnActivityStop = "On Activity Stop";
        public const string clearSelectionOnActivityStopValue = "on_activity_stop";

        // Custom volume override settings
        public const string InPrimaryLabel = "In Primary";
        /// <summary>
        /// Volume override values are lowercase snake_case forms of their labels, e.g. "In Both"
        /// goes with "in_both".
        /// </summary>
        public const string InPrimaryValue = "in_primary";
        public const string InBothLabel = "In Both";
        public const string InBothValue = "in_both";
        public const string NoneLabel = "None";
        public const string NoneValue = "none";

        // Custom AVC settings
        public const string MicInputLabel = "Microphone Input";
        /// <summary>
        /// Microphone Input has two values: "ln1", and "mic" for the Kit variant. Line Input
        /// likewise has "ln2" and "ln_in", while each keeps the same label.
        /// </summary>
        public const string MicInputValue = "ln1";
        public const string KitMicInputValue = "mic";
        public const string LineInputLabel = "Line Input";
        public const string LineInputValue = "ln2";
        public const string KitLineInputValue = "ln_in";
        public const string HighImpedanceLabel = "High Impedance";
        public const string HighImpedanceValue = "high_imp";
        public const string Impedance600Label = "600 ohm";
        public const string Impedance600Value = "600ohm";

        /// <summary>
        /// These busy handling values, and the interrupt values below, have no matching label
        /// constants here.
        /// </summary>
        public const string OnBusyGoPartial = "go_partial";
        public const string OnBusyReject = "reject";
        public const string OnBusyQueue = "queue";

        public const string OnInterruptMute = "mute";
        public const string OnInterruptMuteAll = "mute_all";
        public const string OnInterruptCancel = "cancel";

        // Audio codec
        public const string VoiceLabel = "Voice";
        /// <summary>
        /// For Voice the label and value are the same string. For HD Audio they differ by a space
        /// versus a hyphen: "HD Audio" against "HD-Audio".
        /// </summary>
        public const string VoiceValue = "Voice";
        public const string HdAudioLabel = "HD Audio";
        public const string HdAudioValue = "HD-Audio";

        // Log level
        public const string MinimumLogLabel = "Minimum";
        /// <summary>
        /// Log levels follow the same pattern: a capitalised label and a lowercase value.
        /// </summary>
        public const string MinimumLogValue = "minimum";
        public const string DetailedLogLabel = "Detailed";
        public const string DetailedLogValue = "detailed";

        // AVC microphone types
        public const string AvcMicrophoneTypeAnalogLabel = "Analog Microphone (TKIS)";
        /// <summary>
        /// The stored value is a device model name, not a microphone word: the analog type is
        /// "AVC-NODE" and the digital type is "TCIS-1".
        /// </summary>
        public const string AvcMicrophoneTypeAnalogValue = "AVC-NODE";
        public const string AvcMicrophoneTypeDigitalLabel = "Digital Electret Microphone (TCIS)";
        public const string AvcMicrophoneTypeDigitalValue = "TCIS-1";

        // SIP settings
        public const string DefaultCodecLabel = "Default";
        /// <summary>
        /// Codec values are the labels lowercased with the dot removed, e.g. "G.711u" goes with
        /// "g711u", and "Default" goes with "default".
        /// </summary>
        public const string DefaultCodecValue = "default";
        public const string G711uLabel = "G.711u";
        public const string G711uValue = "g711u";
        public const string G711aLabel = "G.711a";
        public const string G711aValue = "g711a";
        public const string G722Label = "G.722";
        public const string G722Value = "g722";

        // MulticastRule
        public const string mcastRuleUnicast = "Multiplied unicast";
        /// <summary>
        /// The label "Multiplied unicast" goes with the snake_case value "multiplied_unicast".
        /// </summary>
        public const string mcastRuleUnicastValue = "multiplied_unicast";
        public const string mcastRuleMulticast = "Multicast";
        public const string mcastRuleMulticastValue = "multicast";
    }

    /// <summary>
    /// None is the first member, so it has the value 0 and is also what an uninitialised field of
    /// this type holds.
    /// </summary>
    public enum AutomaticTransferOption
    {
        None,
        Send,
        Get,
        NewFile,
        ExistingFile
    }

    /// <summary>
    /// The member names are lowercase, so ToString gives exactly these texts, e.g. "sip_trunk". The
    /// values are implicit (alphanet = 0 up to icxcore_x64 = 17), so inserting a member renumbers
    /// every member after it.
    /// </summary>
    public enum LicenseFeatureKeys
    {
        alphanet,
        sip_trunk,
        stations,
        sip_stations,
        opc,
        billing,
        crm5,
        voice,
        recall,
        softclients,
        recording,
        ipario,
        hq_audio,
        ena,
        avc,
        emt_monitoring,
        if_enabled,
        icxcore_x64
    }

    /// <summary>
    /// No values are given, so each token's number is its position. Inserting a member shifts the
    /// numbers of every token after it.
    /// </summary>
    public enum MessengerTokens
    {
        // Program tokens
        RemoveProgramFromLines,
        UnselectNodeItem,
        UnselectInZoneViewModel,
        AudioSourcesWithOutputLines,
        SetRenameInProgress,

        NewAmplifierDropped,
        AmplifierList,
        UpdateActiveAmp,
        DeleteOutputAction,

        //Firewall tokens
        FlowireSourceList,
        DeleteFlowire,
        DomainIpList,

        DeleteSequence,
        SipTrunkList,
        ProjectMessage,
        CtrlOutputList,
        /// <summary>
        /// The Obsolete attribute makes the compiler warn wherever this member is referenced, but
        /// the member still holds its place in the numbering.
        /// </summary>
        [Obsolete]
        ConfigViewModel_UpdateDeviceInfoViewModel,
        DataPropertySelectedEndpointUsername,
        DatabaseActionToken,
        Verifier
    }

    /// <summary>
    /// Both is 0, so it is the default. Each Send... alias shares its value with a plain name, e.g.
    /// SendToA == ControllerA == 1, and the two compare equal.
    /// </summary>
    public enum SendToOption
    {
        Both,
        ControllerA,
        ControllerB,
        SendToAB = Both,
        SendToA = ControllerA,
        SendToB = ControllerB
    }

    /// <summary>
    /// The SNMP Traps.
    /// Notice that each trap option has 1 bit, e.g. a value of 1, 2, 4, 8, etc.
    /// This is because this list of trap options is an "option mask", i.e. every
    /// trap option fits in any value exactly once, and their union "sums" the masks
    /// up. Example:
    /// None = 0
    /// Trap1 = 1 = 0x1 = 0b1 << 0
    /// Trap2 = 2 = 0x2 = 0b1 << 1
    /// Trap3 = 4 = 0x4 = 0b1 << 2
    /// Trap1+Trap2 = 3 = 0x3 = 0b1 << 0 + 0b1 << 1
    /// Trap2+Trap3 = 6 = 0x6 = 0b1 << 1 + 0b1 << 2
    /// Trap1+Trap3 = 5 = 0x5 = 0b1 << 0 + 0b1 << 2
    /// Trap1+Trap2+Trap3 = 7 = 0x7 = 0b1 << 0 + 0b1 << 1 +0b1 << 2
    /// </summary>
    [Flags]
    public enum SnmpTraps
    {
        /// <summary>
        /// Because None is 0, it is the empty mask. Combining traps sets their bits, e.g.
        /// MissingAmplifierModule | FuseBroken = 1 + 64 = 65.
        /// </summary>
        None = 0x0,
        MissingAmplifierModule = 0b1 << 0,
        PSUVoltageFault = 0b1 << 1,
        AmplifierShutdown = 0b1 << 2,
        SpeakerLineMonitoringFault = 0b1 << 3,
        Overtemperature = 0b1 << 4,
        AmplifierDisabled = 0b1 << 5,
        FuseBroken = 0b1 << 6,
        RCOFault = 0b1 << 7,
        RCIFault = 0b1 << 8,
        LineInFault = 0b1 << 9,
        SelectedLineVoltageFault = 0b1 << 10,
        CoolingFanFault = 0b1 << 11,
        LETFault = 0b1 << 12,
        ACPowerFault = 0b1 << 13,
        DCPowerFault = 0b1 << 14,
        MicrophoneError = 0b1 << 15,
        MissingEMBDRModule = 0b1 << 16,
        SoftwareFault = 0b1 << 17,
        ETHPortDisconnected = 0b1 << 18,
        CustomFault = 0b1 << 19,
        MissingDevice = 0b1 << 20,
        /// <summary>
        /// (1 &lt;&lt; 21) - 1 = 0x1FFFFF sets bits 0 to 20, which are exactly the 21 traps from
        /// MissingAmplifierModule to MissingDevice. A new trap at bit 21 would be left out of All
        /// unless this becomes (1 &lt;&lt; 22) - 1.
        /// </summary>
        All = (0b1 << 21) - 1
    }

    /// <summary>
    /// The values are implicit and None is 0, the default. Inserting a member anywhere but the end
    /// renumbers every message after it.
    /// </summary>
    public enum ViewModelMessage
    {
        None,
        ResetDockingLayout,
        IsBusy,
        IsNotBusy,
        NoActiveProject,
        SendDataToServer,
        GetDataFromServer,
        Transferring,
        TransferCompleted,
        TransferFailed,
        GetErrorFromServer,
        Connecting,
        ConnectionEstablished,
        Disconnected,
        ReloadDatabase,
        ProjectChanged,
        GetZoneList,
        HasUnsavedChanges,
        HasNoUnsavedChanges,
        GetGpoList,
        GetAudioSourceList,
        GetAudioOutputSourceList,
        GetAudioSourceListWithAudioOutput,
        GetTickToneSourceList,
        GetEndpoints,
        GetExternalEndpoints,
        GetFlowires,
        GetAllEndpoints,
        GetSystemMessageTypes,
        ReloadZoneList,
        UnableToConnect,
        TransferOutput,
        GetProjectInfo,
        GetMessageSources,
        ProjectLoaded,
        DeleteProject,
        GetGlobalMib2Setting,
        RestoreBackupProject,
        GetSystemConfiguration,
        GetAmplifiers,
        GetCtrlOutputs,
        GetDomainIp,
        FireWallUpdated,
        SendDataToServerA,
        SendDataToServerB,
        ABProjectLoaded,
        SingleProjectLoaded,
        GetExternalSources,
        GetProjectSystemType,

        GetProgramSequences,
        ProgramSequenceUpdated,
        GetDirnoRangeIndex,
        GetSystemIdIndex,
        GetSipTrunks,
        ReadIPAddressesFailed,

        // Volume Override priorities
        GetProjectVolOverridePriority,
        GetProjectDelayMissingReport,
        ActivateDashboard,
        GetIpFromDiscoveredDevice,
        MonitoringStarted,
        MonitoringStopped,
        NewProjectFormClose,
        SendMessageToMainView,
        ApplicationBusy,
        ApplicationNotBusy,
        AutoPollingStart,
        AutoPollingStop,
        BackupConfig,
        BackupConfig2File,
        BusyIndicatorHide,
        BusyIndicatorMessageUpdate,
        BusyIndicatorShow,
        Cancelled,
        ClearData,
        CloseExportImportWindow,
        ConfigSaved,
        ConnectedToController,
        CreateBackupBeforeImport,
        DataExchanged,
        DisablePreviewRelated,
        DisconnectedFromController,
        DisplayConnectionSetup,
        DisplaySwitchNetworkSetup,
        EnableMainWindow,
        EnablePreviewRelated,
        EndpointLoaded,
        HideBusyIndicator,
        InformationalMessage,
        IsAbSystemConfig,
        LoadProjectStep,
        Log,
        NewProject,
        PastingActionsFinished,
        PastingActionsStarted,
        PinCodeItemChange,
        ReconnectToZapServerRequest,
        RequestConfigEndpoints,
        RequestDirectoryTable,
        RequestMemoryDebugData,
        ResetLoggingEvents,
        SelectRootNode,
        SetApplicationBusy,
        SetApplicationIdle,
        ShowBusyIndicator,
        ShowWaitCursor,
        SpinnerUp,
        SubscribeAlarmFilters,
        TransferTo,
        UpdateTreeView,
        Verify
    }

    /// <summary>
    /// The values are set explicitly, so reordering the members does not change their numbers.
    /// </summary>
    public enum SystemType
    {
        None = 0,
        StandAlone = 1,
        ABSystem = 2
    }

    /// <summary>
    /// The last three members are aliases: STANDARD_SESSION equals None (0), Configuration equals
    /// Config (1) and Operations equals Operation (3).
    /// </summary>
    public enum ZapSessionType
    {
        None = 0,
        Config = 1,
        Dashboard = 2,
        Operation = 3,
        STANDARD_SESSION = None,
        Configuration = Config,
        Operations = Operation
    }

}
