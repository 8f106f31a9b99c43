using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using PAConfigData.Properties;

namespace PAConfigData.Actions
{
    /// <summary>
    /// An action that drives an output (GPO): its idle and fail states, switching delay and
    /// analogue limits, which go to the output itself, and the function that switches it, which
    /// goes to the output's gpo_function (GetConfigString): the calls (sources, zones, call types,
    /// call state, priority range) or the ZAP state (subscription path and filter script, ZAP
    /// destination) it follows, the alarm tone state and the repulse duration. A setting that is
    /// null is not written; in the component library a setting that is present is one the editor
    /// offers (FromConfig reads them).
    /// </summary>
    public class OutputAction : Action
    {
        private static readonly string[][] ConfigElements =
        {
            new[] { "sources", nameof(Sources) }, new[] { "zones", nameof(Zones) },
            new[] { "call_types", nameof(CallTypes) }, new[] { "call_state", nameof(CallState) },
            new[] { "low_priority", nameof(LowPriority) }, new[] { "high_priority", nameof(HighPriority) },
            new[] { "path", nameof(SubscriptionPath) }, new[] { "filter", nameof(FilterExpression) },
            new[] { "zap_destination", nameof(ZapDestination) }, new[] { "repulse_duration", nameof(RepulseDuration) }
        };

        public OutputAction()
        {
            UserComment = "";
            Sources = new List<string>();
            Zones = new List<string>();
        }

        public string Username { get; set; }

        public string UserComment { get; set; }

        public string IdleState { get; set; }

        public string FailMode { get; set; }

        public uint? GpoDelay { get; set; }

        public double? LimitHigh { get; set; }

        public double? LimitLow { get; set; }

        public List<string> Sources { get; set; }

        public List<string> Zones { get; set; }

        public List<string> CallTypes { get; set; }

        public string CallState { get; set; }

        public int? LowPriority { get; set; }

        public int? HighPriority { get; set; }

        /// <summary>Whether the editor offers a priority (range) for the action.</summary>
        public bool UsePriority { get; set; }

        /// <summary>The ZAP state path followed (faults or warnings).</summary>
        public string SubscriptionPath { get; set; }

        /// <summary>The Lua filter script over the followed state.</summary>
        public string FilterExpression { get; set; }

        public string ZapDestination { get; set; }

        /// <summary>Whether the output follows the alarm tone state (on, off).</summary>
        public bool? StateAlarmTone { get; set; }

        public double? RepulseDuration { get; set; }

        /// <summary>
        /// The source kind the sources are filtered by (a PaSource name); kept with the action's
        /// comment.
        /// </summary>
        public string SourceFilter { get; set; }

        public bool? SingleSource { get; set; }

        public bool? SingleZone { get; set; }

        /// <summary>
        /// Every output action but the backup takeover (which belongs to its amplifier) can be
        /// copied to another output.
        /// </summary>
        public bool CanActionBeCopied()
        {
            return !"Backup Takeover".Equals(Name);
        }

        /// <summary>
        /// The description of the action kind, from the resources (OutputAction_&lt;name&gt;Description,
        /// the name without spaces); the name itself when there is none.
        /// </summary>
        public void SetDescription()
        {
            var key = (Name ?? string.Empty).Replace(" ", string.Empty);
            Description = Strings.ResourceManager.GetString($"OutputAction_{key}Description", Strings.Culture) ?? Name;
        }

        /// <summary>
        /// A copy whose lists are copies too, so editing one leaves the other alone.
        /// </summary>
        public object Clone()
        {
            var clone = (OutputAction)MemberwiseClone();
            clone.Sources = Sources == null ? null : new List<string>(Sources);
            clone.Zones = Zones == null ? null : new List<string>(Zones);
            clone.CallTypes = CallTypes == null ? null : new List<string>(CallTypes);
            return clone;
        }

        /// <summary>
        /// The clipboard form: the function, the name and the user comment, separated by ';'.
        /// </summary>
        public string CopyToClipboardData()
        {
            return $"{GetConfigString()};{Name};{UserComment}";
        }

        /// <summary>
        /// The output's gpo_function element with the settings that are set.
        /// </summary>
        public override string GetConfigString()
        {
            var element = new XElement("gpo_function");
            ActionElements.Write(element, ConfigElements, this);
            if (StateAlarmTone.HasValue)
            {
                element.Add(new XElement("state_alarm_tone", StateAlarmTone.Value ? "on" : "off"));
            }
            return element.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The action that a gpo_function element (or a library entry of the same form) describes.
        /// </summary>
        public static OutputAction FromConfig(XElement function)
        {
            var action = new OutputAction();
            ActionElements.Read(function, ConfigElements, action);
            var tone = (string)function.Element("state_alarm_tone");
            action.StateAlarmTone = tone == null ? (bool?)null : tone == "on";
            // The library offers a priority by use_priority; a stored action uses one when it holds one.
            action.UsePriority = function.Element("use_priority") != null ? XmlConvert.ToBoolean((string)function.Element("use_priority")) : action.LowPriority != null;
            action.IdleState = (string)function.Element("idle_mode");
            action.FailMode = (string)function.Element("fail_mode");
            action.GpoDelay = (uint?)function.Element("delay");
            return action;
        }
    }
}
