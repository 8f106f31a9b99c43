using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using PAConfigData.Properties;

namespace PAConfigData.Actions
{
    /// <summary>
    /// An action that an input (key, control input, VAD, event) starts. SetupAction is the action's
    /// configuration key, for example "lamp_test"; in the configuration the action is an element of
    /// that name holding the action's settings (activation, priority, sources, zones ...), placed
    /// in the input's press/release/on/off action (GetConfigString). A setting that is null is
    /// not written; in the component library a setting that is present (even empty) is one the
    /// editor offers for the action, with its default. The library also gives the group the
    /// action is listed under and the editor's options (FromConfig reads both).
    /// </summary>
    public class InputAction : Action
    {
        /// <summary>
        /// The action's settings with their configuration names, in the order they are written.
        /// </summary>
        private static readonly string[][] ConfigElements =
        {
            new[] { "activation", nameof(Activation) }, new[] { "feature", nameof(Feature) },
            new[] { "call_type", nameof(CallType) }, new[] { "codec", nameof(Codec) },
            new[] { "priority", nameof(Priority) }, new[] { "replace", nameof(Replace) },
            new[] { "volume_offset", nameof(VolumeOffset) }, new[] { "use_ptt", nameof(UsePtt) },
            new[] { "use_ptt_record", nameof(UsePttRecord) }, new[] { "chime", nameof(Chime) },
            new[] { "audio_feedback", nameof(AudioFeedback) }, new[] { "timeout", nameof(Timeout) },
            new[] { "delete_timeout", nameof(DeleteTimeout) }, new[] { "modify_timeout", nameof(ModifyTimeout) },
            new[] { "release_delay", nameof(ReleaseDelay) }, new[] { "repetitions", nameof(Repetitions) },
            new[] { "alarm", nameof(AlarmId) }, new[] { "message", nameof(MessageId) },
            new[] { "program", nameof(ProgramId) }, new[] { "mute", nameof(MuteID) },
            new[] { "line", nameof(LineId) }, new[] { "sources", nameof(Sources) },
            new[] { "sources", nameof(SequenceSources) }, new[] { "zones", nameof(Zones) },
            new[] { "also_include", nameof(AlsoIncludeZones) }, new[] { "always_include", nameof(AlwaysIncludeZones) },
            new[] { "modify_id", nameof(ModifyId) }, new[] { "dynamic_destination", nameof(DynamicDestination) },
            new[] { "single_zone", nameof(SingleZone) }, new[] { "auto_select", nameof(AutoSelect) },
            new[] { "clear_selection", nameof(ClearSelection) }, new[] { "clear_other_zones", nameof(ClearOtherZones) },
            new[] { "on_busy", nameof(OnBusy) }, new[] { "on_interrupt", nameof(OnInterrupt) },
            new[] { "on_alarm", nameof(OnAlarm) },
            new[] { "is_alarm", nameof(IsAlarm) }, new[] { "one_time_escalation", nameof(OneTimeEscalation) },
            new[] { "override_priority", nameof(OverridePriority) }, new[] { "override_chime", nameof(OverrideChime) },
            new[] { "override_use_ptt", nameof(OverrideUsePtt) }, new[] { "override_volume_offset", nameof(OverrideVolumeOffset) },
            new[] { "override_dynamic_destination", nameof(OverrideDynamicDestination) }, new[] { "override_on_busy", nameof(OverrideOnBusy) },
            new[] { "override_on_interrupt", nameof(OverrideOnInterrupt) }, new[] { "override_release_delay", nameof(OverrideReleaseDelay) },
            new[] { "domain", nameof(Domain) }, new[] { "device_id", nameof(DeviceId) },
            new[] { "endpoint", nameof(Endpoint) }, new[] { "username", nameof(Username) },
            new[] { "fault_description", nameof(FaultDescription) }, new[] { "priority_level", nameof(PriorityLevel) },
            new[] { "low_priority", nameof(LowPriority) }, new[] { "high_priority", nameof(HighPriority) },
            new[] { "tick_a", nameof(TickA) }, new[] { "tick_b", nameof(TickB) },
            new[] { "tick_offset_b", nameof(TickOffsetB) }, new[] { "tick_repeat", nameof(TickRepeat) },
            new[] { "step_direction", nameof(StepDirection) }, new[] { "step_size", nameof(StepSize) },
            new[] { "min_step_volume", nameof(MinStepVolume) }, new[] { "disable_step_rollover", nameof(DisableStepRollover) },
            new[] { "leaf_name", nameof(LeafName) }
        };

        /// <summary>
        /// The editor's options that the component library gives; they are not written to the
        /// configuration.
        /// </summary>
        private static readonly string[][] LibraryElements =
        {
            new[] { "input_action_group", nameof(InputActionGroup) }, new[] { "polarity", nameof(Polarity) },
            new[] { "trigger_action", nameof(TriggerAction) }, new[] { "destination", nameof(Destination) },
            new[] { "affected", nameof(Affected) }, new[] { "advanced_options", nameof(AdvancedOptions) },
            new[] { "use_default_parameters", nameof(UseDefaultParameters) }, new[] { "use_timeout", nameof(UseTimeout) },
            new[] { "use_delete_timeout", nameof(UseDeleteTimeout) }, new[] { "sequence_number", nameof(SequenceNumber) }
        };

        public InputAction()
        {
            UserComment = "";
            Sources = new List<string>();
            Zones = new List<string>();
            AlsoIncludeZones = new List<string>();
            AlwaysIncludeZones = new List<string>();
            ModifyId = new List<string>();
        }

        public string SetupAction { get; set; }

        public string UserComment { get; set; }

        /// <summary>
        /// "start", "stop" or "toggle" for actions that are switched on and off; null for the
        /// others.
        /// </summary>
        public string Activation { get; set; }

        /// <summary>The group the component library lists the action under.</summary>
        public string InputActionGroup { get; set; }

        public string Feature { get; set; }
        public string CallType { get; set; }
        public string Codec { get; set; }
        public int? Priority { get; set; }
        public bool? Replace { get; set; }
        public int? VolumeOffset { get; set; }
        public bool? UsePtt { get; set; }
        public bool? UsePttRecord { get; set; }
        public string Chime { get; set; }
        public string AudioFeedback { get; set; }
        public long? Timeout { get; set; }
        public long? DeleteTimeout { get; set; }
        public uint? ModifyTimeout { get; set; }
        public uint? ReleaseDelay { get; set; }
        public uint? Repetitions { get; set; }

        /// <summary>
        /// The source the editor selected; it is stored as the alarm, message, program or mute id
        /// that its directory number names (96, 94, 95, 97), any other source as the line id.
        /// </summary>
        public string SourceId
        {
            get { return _sourceId; }
            set
            {
                _sourceId = value;
                var prefix = value?.Length > 2 ? value.Substring(0, 2) : null;
                if (prefix == "96") AlarmId = value;
                else if (prefix == "94") MessageId = value;
                else if (prefix == "95") ProgramId = value;
                else if (prefix == "97") MuteID = value;
                else if (value != null) LineId = value;
            }
        }
        private string _sourceId;
        public string AlarmId { get; set; }
        public string MessageId { get; set; }
        public string ProgramId { get; set; }
        public string MuteID { get; set; }
        public string LineId { get; set; }

        public List<string> Sources { get; set; }
        public List<string> SequenceSources { get; set; }
        public uint SequenceNumber { get; set; }
        public List<string> Zones { get; set; }
        public List<string> AlsoIncludeZones { get; set; }
        public List<string> AlwaysIncludeZones { get; set; }
        public List<string> ModifyId { get; set; }
        public bool? DynamicDestination { get; set; }
        public bool? SingleZone { get; set; }
        public bool? AutoSelect { get; set; }
        public string ClearSelection { get; set; }
        public bool? ClearOtherZones { get; set; }
        public string OnBusy { get; set; }
        public string OnInterrupt { get; set; }
        public string OnAlarm { get; set; }

        /// <summary>The event a keyed action (voice activity detection, action call) runs on: its on_event.</summary>
        public string OnCallEvent { get; set; }
        public bool? IsAlarm { get; set; }
        public bool? OneTimeEscalation { get; set; }
        public bool OverridePriority { get; set; }
        public bool OverrideChime { get; set; }
        public bool OverrideUsePtt { get; set; }
        public bool OverrideVolumeOffset { get; set; }
        public bool OverrideDynamicDestination { get; set; }
        public bool OverrideOnBusy { get; set; }
        public bool OverrideOnInterrupt { get; set; }
        public bool OverrideReleaseDelay { get; set; }
        public string Domain { get; set; }
        public string DeviceId { get; set; }
        public string Endpoint { get; set; }
        public string Username { get; set; }
        public string FaultDescription { get; set; }
        public string PriorityLevel { get; set; }
        public int? LowPriority { get; set; }
        public int? HighPriority { get; set; }
        public string TickA { get; set; }
        public string TickB { get; set; }
        public uint? TickOffsetB { get; set; }
        public uint? TickRepeat { get; set; }
        public string StepDirection { get; set; }
        public uint? StepSize { get; set; }
        public int? MinStepVolume { get; set; }
        public bool DisableStepRollover { get; set; }
        public string LeafName { get; set; }

        public string Polarity { get; set; }
        public string TriggerAction { get; set; }
        public bool? Destination { get; set; }
        public bool? Affected { get; set; }
        public bool AdvancedOptions { get; set; }
        public bool UseDefaultParameters { get; set; }
        public bool UseTimeout { get; set; }
        public bool UseDeleteTimeout { get; set; }

        /// <summary>
        /// Only actions that take an activation can sit on keys and inputs, which start them on
        /// press and stop them on release.
        /// </summary>
        public bool ActionHasActivation()
        {
            return Activation != null;
        }

        /// <summary>
        /// Every stored action can be copied to another input.
        /// </summary>
        public bool CanActionBeCopied()
        {
            return !string.IsNullOrEmpty(SetupAction);
        }

        /// <summary>
        /// The description of the action kind, from the resources (InputAction_&lt;name&gt;Description,
        /// the name without spaces); the name itself when there is none.
        /// </summary>
        public void SetDescription()
        {
            var key = (Name ?? string.Empty).Replace(" ", string.Empty);
            Description = Strings.ResourceManager.GetString($"InputAction_{key}Description", Strings.Culture)
                ?? Strings.ResourceManager.GetString($"InputAction_{key}ControlDescription", Strings.Culture)
                ?? Name;
        }

        /// <summary>
        /// A copy whose lists are copies too, so editing one leaves the other alone.
        /// </summary>
        public object Clone()
        {
            var clone = (InputAction)MemberwiseClone();
            foreach (var property in ListProperties)
            {
                if (property.GetValue(this) is List<string> list)
                {
                    property.SetValue(clone, new List<string>(list));
                }
            }
            return clone;
        }

        /// <summary>
        /// The action element: &lt;setup_action&gt; with the settings that are set.
        /// </summary>
        public override string GetConfigString()
        {
            var element = new XElement(SetupAction);
            // A program step's sources are its sequence's programs.
            ActionElements.Write(element, ConfigElements.Where(p => p[1] != nameof(Sources) || SequenceSources == null), this);
            return element.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The action element wrapped in the input's action element, e.g. &lt;press_action&gt;.
        /// </summary>
        public string GetConfigString(string actionElement)
        {
            return $"<{actionElement}>{GetConfigString()}</{actionElement}>";
        }

        /// <summary>
        /// The action element wrapped in a keyed action element (&lt;action&gt;&lt;kid&gt;...), with the event it runs on.
        /// </summary>
        public string GetConfigString(string actionElement, string kid)
        {
            var onEvent = OnCallEvent == null ? string.Empty : $"<on_event>{OnCallEvent}</on_event>";
            return $"<{actionElement}><kid>{kid}</kid>{onEvent}{GetConfigString()}</{actionElement}>";
        }

        /// <summary>
        /// The action that an action element (its name the setup action) describes, with the
        /// settings and library options it holds.
        /// </summary>
        public static InputAction FromConfig(XElement setup)
        {
            var action = new InputAction { SetupAction = setup.Name.LocalName };
            ActionElements.Read(setup, ConfigElements.Concat(LibraryElements), action);
            return action;
        }

        private static readonly PropertyInfo[] ListProperties =
            typeof(InputAction).GetProperties().Where(p => p.PropertyType == typeof(List<string>)).ToArray();
    }
}
