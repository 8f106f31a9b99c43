/*
 * Holds an algorithm's tuning values (adjust mode, two thresholds, attack and decay rates,
 * hysteresis and lockout time) and writes them as an XML fragment through GetConfigString. The
 * constructor fills the two adjust-type choices, selects the first, and loads defaults straight
 * into the fields. Threshold and UpperThreshold keep the lower threshold below the upper one:
 * raising Threshold pushes the upper bound up, and an UpperThreshold at or below Threshold is
 * refused. Apart from that refusal, each setter raises PropertyChanged even when the value is
 * unchanged.
 */
using PAConfigData.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace PAConfigModel.Models
{
    public class AvcAlgorithm : INotifyPropertyChanged, ICloneable
    {
        KeyValuePair<string, AvcAdjustType> _selectedAdjustType;
        Int32 _threshold;
        Int32 _upperThreshold;
        UInt32 _attackRate;
        UInt32 _decayRate;
        UInt32 _hysteresis;
        UInt32 _farEndLockoutTime;

        public AvcAlgorithm()
        { 
            // AdjustTypes must be filled first because the selection is taken from its first
            // entry, Positive.
            AdjustTypes = GetAdjustTypes();
            SelectedAdjustType = AdjustTypes[0];
            // Writes the fields directly, so construction raises no PropertyChanged and bypasses
            // the threshold checks in the setters.
            SetDefaultValues();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Object Clone()
        {
            return this.MemberwiseClone();
        }

        public List<KeyValuePair<String, AvcAdjustType>> AdjustTypes { get; }

        public KeyValuePair<String, AvcAdjustType> SelectedAdjustType 
        {
            get { return _selectedAdjustType; }
            set 
            { 
                // Not checked against AdjustTypes, so any pair is accepted and its enum part is
                // what GetConfigString writes.
                _selectedAdjustType = value;
                OnPropertyChanged("SelectedAdjustType");
            }
        }

        public Int32 Threshold
        {
            get { return _threshold; }
            set
            {
                // The field is written before the check so that UpperThreshold's guard sees the
                // new value and accepts value + 1. For example, with the defaults -4500 and -2000,
                // setting -1500 moves UpperThreshold to -1499 and raises that event before this
                // one.
                _threshold = value;
                if (_threshold >= _upperThreshold)
                {
                    UpperThreshold = _threshold + 1;
                }
                OnPropertyChanged("Threshold");
            }
        }

        public Int32 UpperThreshold
        {
            get { return _upperThreshold; }
            set 
            {
                // Values at or below Threshold are dropped with no event: with Threshold -4500,
                // setting -5000 leaves UpperThreshold as it was.
                if (value <= _threshold)
                    return;

                _upperThreshold = value;
                OnPropertyChanged("UpperThreshold");
            }
        }

        public UInt32 AttackRate
        {
            get { return _attackRate; }
            set 
            { 
                _attackRate = value;
                OnPropertyChanged("AttackRate");
            }
        }

        public UInt32 DecayRate
        {
            get { return _decayRate; }
            set 
            {                 
                _decayRate = value;
                OnPropertyChanged("DecayRate");
            }
        }

        public UInt32 Hysteresis
        {   
            get { return _hysteresis; }
            set 
            {
                _hysteresis = value; 
                OnPropertyChanged("Hysteresis");
            }
        }

        public UInt32 FarEndLockoutTime
        {
            get { return _farEndLockoutTime; }
            set 
            { 
                _farEndLockoutTime = value; 
                OnPropertyChanged("FarEndLockoutTime");
            }
        }

        public String GetConfigString()
        {
            StringBuilder configString = new StringBuilder();

            configString.Append("<algorithm>");
            // Every value is a number or an enum, so nothing needs XML escaping. The enum prints
            // as its member name, for example positive.
            configString.Append(String.Format("<adjust_mode>{0}</adjust_mode>", SelectedAdjustType.Value));
            configString.Append(String.Format("<threshold>{0}</threshold>", Threshold));
            configString.Append(String.Format("<upper_threshold>{0}</upper_threshold>", UpperThreshold));
            configString.Append(String.Format("<attack_rate>{0}</attack_rate>", AttackRate));
            configString.Append(String.Format("<decay_rate>{0}</decay_rate>", DecayRate));
            configString.Append(String.Format("<hysteresis>{0}</hysteresis>", Hysteresis));
            configString.Append(String.Format("<far_end_lockout_time>{0}</far_end_lockout_time>", FarEndLockoutTime));
            configString.Append("</algorithm>");

            // The elements are joined with no whitespace; with defaults the result starts
            // <algorithm><adjust_mode>positive</adjust_mode><threshold>-4500</threshold>.
            return configString.ToString();
        }

        private void SetDefaultValues()
        {
            // The defaults keep Threshold below UpperThreshold, the rule the setters enforce from
            // then on.
            _threshold = -4500;
            _upperThreshold = -2000;

            _attackRate = 100;
            _decayRate = 100;
            _hysteresis = 300;
            _farEndLockoutTime = 1;
        }

        private static List<KeyValuePair<String, AvcAdjustType>> GetAdjustTypes()
        {
            return new List<KeyValuePair<String, AvcAdjustType>>()
            {
                new KeyValuePair<string, AvcAdjustType>("Positive", AvcAdjustType.positive),
                new KeyValuePair<string, AvcAdjustType>("Negative", AvcAdjustType.negative)
            };
        }
    }
}
