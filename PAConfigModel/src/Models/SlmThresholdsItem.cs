/*
 * Holds eight pilot tone threshold levels as a node in the configuration tree: a minimum and a
 * maximum for each of ground fault, current, phase and voltage. Each setter ignores an unchanged
 * value, checks the new one against its Range attribute through the data annotations Validator,
 * stores it, and passes it to SendPropertyValue. That method wraps the value in a small
 * monitor_signal XML fragment, pairs it with the node's XPath, and sends it through the MVVM Light
 * default messenger under ReportId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using PAConfigModel.Helpers;

namespace PAConfigModel.Models
{
    /// <summary>
    /// The Display attributes give each level a label, a description and a GroupName, so each
    /// minimum and maximum pair shares one group.
    /// </summary>
    public class SlmThresholdsItem : NodeItem
    {
        /// <summary>
        /// Only the parent is passed to NodeItem; the eight levels start at zero, below the range
        /// floor of 100, until a setter assigns them.
        /// </summary>
        public SlmThresholdsItem(NodeItem parent) : base(parent)
        {
        }

        /// <summary>
        /// Written only after validation succeeds, so it always holds the last accepted value.
        /// </summary>
        private short faultMin;
        [Range(100, 1023)]
        [Display(Name = "Minimum level", Description = "Pilot tone ground fault minimum level\nMinimum=100, Maximum=1023", GroupName = "Pilot tone ground fault")]
        public short FaultMin
        {
            get => faultMin;
            set
            {
                // Reassigning the same value, say 500 over 500, skips both validation and the
                // outgoing message.
                if (faultMin == value) return;
                try
                {
                    // MemberName must match the property's name so the Validator finds its Range
                    // attribute; 99 or 1024 throws ValidationException here, while 100 and 1023
                    // pass.
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "FaultMin" });
                    // The field is stored before the send, so the message carries the value just
                    // accepted.
                    faultMin = value;
                    // For example, FaultMin = 250 sends
                    // <monitor_signal><kid>ground_fault</kid><level_min>250</level_min></monitor_signal>.
                    SendPropertyValue("level_min", faultMin, "ground_fault");
                }
                catch (ValidationException ex)
                {
                    // A rejected value is logged and never rethrown; the property keeps its
                    // previous value, and the change is raised so a bound editor shows it again.
                    Gurock.SmartInspect.SiAuto.Main.LogError(ex.Message);
                    RaisePropertyChanged(nameof(FaultMin));
                }
            }
        }

        private short faultMax;
        [Range(100, 1023)]
        [Display(Name = "Maximum level", Description = "Pilot tone ground fault maximum level\nMinimum=100, Maximum=1023", GroupName = "Pilot tone ground fault")]
        public short FaultMax
        {
            get => faultMax;
            set
            {
                if (faultMax == value) return;
                try
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "FaultMax" });
                    faultMax = value;
                    // Same kid as FaultMin, but with the level_max element.
                    SendPropertyValue("level_max", faultMax, "ground_fault");
                }
                catch (ValidationException ex)
                {
                    Gurock.SmartInspect.SiAuto.Main.LogError(ex.Message);
                    // The old value is raised again, as in FaultMin's handler.
                    RaisePropertyChanged(nameof(FaultMax));
                }
            }
        }

        private short currentMin;
        [Range(100, 1023)]
        [Display(Name = "Minimum level", Description = "Pilot tone current minimum level\nMinimum=100, Maximum=1023", GroupName = "Pilot tone current")]
        public short CurrentMin
        {
            get => currentMin;
            set
            {
                if (currentMin == value) return;
                try
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "CurrentMin" });
                    currentMin = value;
                    // The kid pilot_current links this minimum with CurrentMax.
                    SendPropertyValue("level_min", currentMin, "pilot_current");
                }
                catch (ValidationException ex)
                {
                    Gurock.SmartInspect.SiAuto.Main.LogError(ex.Message);
                    RaisePropertyChanged(nameof(CurrentMin));
                }
            }
        }

        private short currentMax;
        [Range(100, 1023)]
        [Display(Name = "Maximum level", Description = "Pilot tone current maximum level\nMinimum=100, Maximum=1023", GroupName = "Pilot tone current")]
        public short CurrentMax
        {
            get => currentMax;
            set
            {
                if (currentMax == value) return;
                try
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "CurrentMax" });
                    currentMax = value;
                    // Pairs with CurrentMin under the kid pilot_current.
                    SendPropertyValue("level_max", currentMax, "pilot_current");
                }
                catch (ValidationException ex)
                {
                    Gurock.SmartInspect.SiAuto.Main.LogError(ex.Message);
                    RaisePropertyChanged(nameof(CurrentMax));
                }
            }
        }

        private short phaseMin;
        [Range(100, 1023)]
        [Display(Name = "Minimum level", Description = "Pilot tone phase minimum level\nMinimum=100, Maximum=1023", GroupName = "Pilot tone phase")]
        public short PhaseMin
        {
            get => phaseMin;
            set
            {
                if (phaseMin == value) return;
                try
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "PhaseMin" });
                    phaseMin = value;
                    // The kid pilot_phase links this minimum with PhaseMax.
                    SendPropertyValue("level_min", phaseMin, "pilot_phase");
                }
                catch (ValidationException ex)
                {
                    Gurock.SmartInspect.SiAuto.Main.LogError(ex.Message);
                    RaisePropertyChanged(nameof(PhaseMin));
                }
            }
        }

        private short phaseMax;
        [Range(100, 1023)]
        [Display(Name = "Maximum level", Description = "Pilot tone phase maximum level\nMinimum=100, Maximum=1023", GroupName = "Pilot tone phase")]
        public short PhaseMax
        {
            get => phaseMax;
            set
            {
                if (phaseMax == value) return;
                try
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "PhaseMax" });
                    phaseMax = value;
                    // Pairs with PhaseMin under the kid pilot_phase.
                    SendPropertyValue("level_max", phaseMax, "pilot_phase");
                }
                catch (ValidationException ex)
                {
                    Gurock.SmartInspect.SiAuto.Main.LogError(ex.Message);
                    RaisePropertyChanged(nameof(PhaseMax));
                }
            }
        }

        private short voltageMin;
        [Range(100, 1023)]
        [Display(Name = "Minimum level", Description = "Pilot tone voltage minimum level\nMinimum=100, Maximum=1023", GroupName = "Pilot tone voltage")]
        public short VoltageMin
        {
            get => voltageMin;
            set
            {
                if (voltageMin == value) return;
                try
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "VoltageMin" });
                    voltageMin = value;
                    // The kid pilot_voltage links this minimum with VoltageMax.
                    SendPropertyValue("level_min", voltageMin, "pilot_voltage");
                }
                catch (ValidationException ex)
                {

                    Gurock.SmartInspect.SiAuto.Main.LogError(ex.Message);
                    RaisePropertyChanged(nameof(VoltageMin));
                }
            }
        }

        private short voltageMax;
        [Range(100, 1023)]
        [Display(Name = "Maximum level", Description = "Pilot tone voltage maximum level\nMinimum=100, Maximum=1023", GroupName = "Pilot tone voltage")]
        public short VoltageMax
        {
            get => voltageMax;
            set
            {
                if (voltageMax == value) return;
                try
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "VoltageMax" });
                    voltageMax = value;
                    // Pairs with VoltageMin under the kid pilot_voltage.
                    SendPropertyValue("level_max", voltageMax, "pilot_voltage");
                }
                catch (ValidationException ex)
                {

                    Gurock.SmartInspect.SiAuto.Main.LogError(ex.Message);
                    RaisePropertyChanged(nameof(VoltageMax));
                }
            }
        }

        /// <summary>
        /// The kid and propertyName arguments come from string literals in this class, so they can
        /// go into the XML as element text and tag names without escaping; the short value is
        /// written as a plain decimal number.
        /// </summary>
        private void SendPropertyValue(string propertyName, short propertyValue, string kid)
        {
            // The key is this node's XPath and the value is the XML fragment; the second
            // constructor argument is passed as null.
            var message = new PropertyChangeMessage(new KeyValuePair<string, object>(XPath, $"<monitor_signal><kid>{kid}</kid><" + propertyName +
                $">{propertyValue}</" + propertyName + "></monitor_signal>"), null);
            // ReportId is passed as the messenger token, so the message reaches only recipients
            // registered with that same token.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(message, ReportId);
        }
    }
}
