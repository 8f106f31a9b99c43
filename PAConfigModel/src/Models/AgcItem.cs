/*
 * Holds automatic gain control settings for a tree node, notifies property changes for binding,
 * compares and copies them, and renders them as an XML fragment for device configuration. Equals
 * looks only at the ten settings, so two items with matching values under different parents count
 * as equal. GetConfigString writes the mode whenever one is set, and the nine numeric parameters
 * only when the mode is exactly "manual".
 */
using System.Text;

namespace PAConfigModel.Models
{
    public class AgcItem : NodeItem, System.ICloneable
    {
        #region Constant Fields

        /// <summary>
        /// Public name passed to RaisePropertyChanged by the Mode setter, so outside code can
        /// compare a change notification against it.
        /// </summary>
        public const string ModePropertyName = "Mode";

        #endregion Constant Fields

        #region Private Fields

        private string mode;
        private uint attackTime;
        private uint decayTime;
        private uint hysteresis;
        private uint gainHysteresis;
        private uint maxPga;
        private uint noiseDebounce;
        private uint signalDebounce;
        private uint noiseThreshold;
        private uint targetLevel;

        #endregion Private Fields

        #region Public Constructors

        public AgcItem(NodeItem parent) : base(parent) { }

        #endregion Public Constructors

        #region Public Properties

        public string Mode
        {
            get { return mode; }
            set
            {
                // Returns early when the value is unchanged, so no notification fires; the numeric
                // setters below have no such check and notify on every assignment.
                if (mode == value)
                    return;

                mode = value;
                RaisePropertyChanged(ModePropertyName);
            }
        }

        /// <summary>
        /// Each numeric setter stores the value and raises PropertyChanged with its own name, with
        /// no range check.
        /// </summary>
        public uint AttackTime
        {
            get { return attackTime; }
            set
            {
                attackTime = value;
                RaisePropertyChanged("AttackTime");
            }
        }

        public uint DecayTime
        {
            get { return decayTime; }
            set
            {
                decayTime = value;
                RaisePropertyChanged("DecayTime");
            }
        }

        public uint Hysteresis
        {
            get { return hysteresis; }
            set
            {
                hysteresis = value;
                RaisePropertyChanged("Hysteresis");
            }
        }

        public uint GainHysteresis
        {
            get { return gainHysteresis; }
            set
            {
                gainHysteresis = value;
                RaisePropertyChanged("GainHysteresis");
            }
        }

        public uint MaxPga
        {
            get { return maxPga; }
            set
            {
                maxPga = value;
                RaisePropertyChanged("MaxPga");
            }
        }

        public uint NoiseDebounce
        {
            get { return noiseDebounce; }
            set
            {
                noiseDebounce = value;
                RaisePropertyChanged("NoiseDebounce");
            }
        }

        public uint SignalDebounce
        {
            get { return signalDebounce; }
            set
            {
                signalDebounce = value;
                RaisePropertyChanged("SignalDebounce");
            }
        }

        public uint NoiseThreshold
        {
            get { return noiseThreshold; }
            set
            {
                noiseThreshold = value;
                RaisePropertyChanged("NoiseThreshold");
            }
        }

        public uint TargetLevel
        {
            get { return targetLevel; }
            set
            {
                targetLevel = value;
                RaisePropertyChanged("TargetLevel");
            }
        }

        #endregion Public Properties

        #region Public Methods

        public override bool Equals(NodeItem otherItem)
        {
            var result = false;

            // A null argument or any other NodeItem subtype fails this type test, so the result
            // stays false.
            if (otherItem is AgcItem)
            {
                var agc = otherItem as AgcItem;

                // Mode is compared by string value, so two null modes match; evaluation stops at
                // the first differing setting.
                result = Mode == agc.Mode &&
                    AttackTime == agc.AttackTime &&
                    DecayTime == agc.DecayTime &&
                    Hysteresis == agc.Hysteresis &&
                    GainHysteresis == agc.GainHysteresis &&
                    MaxPga == agc.MaxPga &&
                    NoiseDebounce == agc.NoiseDebounce &&
                    SignalDebounce == agc.SignalDebounce &&
                    NoiseThreshold == agc.NoiseThreshold &&
                    TargetLevel == agc.TargetLevel;
            }

            return result;
        }

        public object Clone()
        {
            // MemberwiseClone makes a shallow copy, so any reference-typed fields, inherited ones
            // included, point to the same objects as in the original.
            return this.MemberwiseClone();
        }

        public string GetConfigString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<agc>");

            // A null or empty Mode yields just "<agc></agc>"; for example, Mode "auto" yields
            // "<agc><mode>auto</mode></agc>".
            if (!string.IsNullOrEmpty(Mode))
            {
                sb.Append(string.Format("<mode>{0}</mode>", Mode));

                // Case-sensitive match: "Manual" still writes the mode tag but skips the parameter
                // block.
                if (Mode.Equals("manual"))
                {
                    sb.Append(this.ConstructManualModeSettings());
                }
            }

            sb.Append("</agc>");

            return sb.ToString();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds the parameter block inside a params_TLV320AIC element in fixed order, each uint
        /// written in decimal, e.g. AttackTime 5 gives "&lt;attack_time&gt;5&lt;/attack_time&gt;".
        /// </summary>
        private string ConstructManualModeSettings()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<params_TLV320AIC>");
            sb.Append(string.Format("<attack_time>{0}</attack_time>", AttackTime));
            sb.Append(string.Format("<decay_time>{0}</decay_time>", DecayTime));
            sb.Append(string.Format("<hysteresis>{0}</hysteresis>", Hysteresis));
            sb.Append(string.Format("<gain_hysteresis>{0}</gain_hysteresis>", GainHysteresis));
            sb.Append(string.Format("<max_pga>{0}</max_pga>", MaxPga));
            sb.Append(string.Format("<noise_debounce>{0}</noise_debounce>", NoiseDebounce));
            sb.Append(string.Format("<signal_debounce>{0}</signal_debounce>", SignalDebounce));
            sb.Append(string.Format("<noise_threshold>{0}</noise_threshold>", NoiseThreshold));
            sb.Append(string.Format("<target_level>{0}</target_level>", TargetLevel));
            sb.Append("</params_TLV320AIC>");

            return sb.ToString();
        }

        #endregion Private Methods
    }
}
