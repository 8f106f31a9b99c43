/*
 * Node holding voice activity detection settings in one private struct. Each setting is exposed as
 * a property that raises PropertyChanged, and GetConfigString writes them out as a
 * voice_activity_detection XML fragment. Equality compares the whole struct. Clone is memberwise,
 * and because the struct is a value-type field, the clone gets its own copy of the settings.
 */
using System;
using System.Text;

namespace PAConfigModel.Models
{
    public class VadItem : NodeItem, ICloneable
    {
        /// <summary>
        /// Grouping the settings in one struct lets Equals compare every field in a single
        /// value-type Equals call.
        /// </summary>
        private struct vadData
        {
            internal bool enabled;
            internal int minAmplitude;
            internal uint minDuration;
            internal bool minReactivationTimeEnabled;
            internal int minReactivation;
            internal uint reportOffTime;
        }

        private vadData _vadData;

        public VadItem(NodeItem parent)
            : base(parent)
        {
            // Defaults leave detection and reactivation off. The -1 reactivation time is the same
            // value the MinReactivationTimeEnabled setter writes when the flag is turned off.
            _vadData = new vadData
            {
                enabled = false,
                minAmplitude = 0,
                minDuration = 350,
                minReactivationTimeEnabled = false,
                minReactivation = -1,
                reportOffTime = 200,
            };
        }

        /// <summary>
        /// Only another VadItem can match. This override compares the VAD settings alone and does
        /// not call the base comparison.
        /// </summary>
        public override bool Equals(NodeItem other)
        {
            var vadItem = other as VadItem;
            if (vadItem == null)
            {
                return false;
            }

            return _vadData.Equals(vadItem._vadData);
        }

        public bool VadEnabled
        {
            get { return _vadData.enabled; }
            set
            {
                _vadData.enabled = value;
                RaisePropertyChanged("VadEnabled");
            }
        }

        public int MinAmplitude
        {
            get { return _vadData.minAmplitude; }
            set
            {
                _vadData.minAmplitude = value;
                RaisePropertyChanged("MinAmplitude");
            }
        }

        public uint MinDuration
        {
            get { return _vadData.minDuration; }
            set
            {
                _vadData.minDuration = value;
                RaisePropertyChanged("MinDuration");
            }
        }

        public int MinReactivationTime
        {
            get { return _vadData.minReactivation; }
            set
            {
                _vadData.minReactivation = value;
                RaisePropertyChanged("MinReactivationTime");
            }
        }

        public bool MinReactivationTimeEnabled
        {
            get { return _vadData.minReactivationTimeEnabled; }
            set
            {
                // The early return keeps MinReactivationTime from being reset when the flag is
                // assigned its current value.
                if (value == _vadData.minReactivationTimeEnabled) return;
                _vadData.minReactivationTimeEnabled = value;

                // Writing through the property fires two notifications: MinReactivationTime, then
                // MinReactivationTimeEnabled. Enabling sets 2000 and disabling sets -1, discarding
                // any custom time.
                if (!_vadData.minReactivationTimeEnabled)
                {
                    MinReactivationTime = -1;
                }
                else
                {
                    MinReactivationTime = 2000;
                }

                RaisePropertyChanged("MinReactivationTimeEnabled");
            }
        }

        public uint ReportOffTime
        {
            get { return _vadData.reportOffTime; }
            set
            {
                _vadData.reportOffTime = value;
                RaisePropertyChanged("ReportOffTime");
            }
        }

        /// <summary>
        /// When VAD is off, this yields an empty voice_activity_detection element. When on with the
        /// other defaults, it writes vad_enabled True, min_amplitude 0, min_audio_duration 350,
        /// min_reactivation_time -1 and report_off_time 200, followed by two fixed actions.
        /// </summary>
        public string GetConfigString()
        {
            var strBuilder = new StringBuilder();
            strBuilder.Append("<voice_activity_detection>");
            if (VadEnabled)
            {
                // Formatting a bool gives "True", capitalised, not "true".
                strBuilder.Append(string.Format("<vad_enabled>{0}</vad_enabled>", VadEnabled));
                strBuilder.Append(string.Format("<min_amplitude>{0}</min_amplitude>", MinAmplitude));
                strBuilder.Append(string.Format("<min_audio_duration>{0}</min_audio_duration>", MinDuration));
                strBuilder.Append(string.Format("<min_reactivation_time>{0}</min_reactivation_time>", MinReactivationTime));
                strBuilder.Append(string.Format("<report_off_time>{0}</report_off_time>", ReportOffTime));
                // The action entries are constant: kid 1 on the on event and kid 2 on the off
                // event.
                strBuilder.Append("<action><kid>1</kid><on_event>on</on_event></action><action><kid>2</kid><on_event>off</on_event></action>");
            }
            strBuilder.Append("</voice_activity_detection>");

            return strBuilder.ToString();
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
