/*
 * Exposes one line-input node's device settings to a property editor by reading and writing
 * entries of the node's dynamic DeviceProperties, so edits land directly on the shared NodeItem.
 * Each optional setting is first looked up by key and shows as null when the device lacks it, and
 * null writes are ignored. Phantom mic and its monitor are coupled: turning phantom mic off also
 * clears the monitor and refreshes its read-only state. Impedance is shown as an entry from a
 * fixed list, and audio programs are edited in place through the node's own collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight.CommandWpf;

using PAConfigModel.Models;
using PAConfigData.Enums;
using Telerik.Windows.Controls;

// ReSharper disable ExplicitCallerInfoArgument

namespace PAConfig.ViewModel
{
    public class LineInViewModel : ViewModelBase
    {
        #region Private Members
        /// <summary>
        /// Backing store for every property here; the view model holds no copies of its own, so
        /// other holders of this NodeItem see changes at once.
        /// </summary>
        private readonly NodeItem _nodeItem;
        private List<Impedance> _impedanceList;
        private RelayCommand _deleteAudioProgram;
        #endregion

        public LineInViewModel(NodeItem nodeItem)
        {
            _nodeItem = nodeItem;
            // The list is built per instance and is the set that LineImpedance maps stored values
            // onto.
            _impedanceList = GetImpedanceValues();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Public Display Properties

        #region Device Properties

        [Display(Name = "Directory Number",
            Description = "The unique identifier (Directory Number) of the Line",
            AutoGenerateField = false)]
        public string Username
        {
            get { return _nodeItem.DeviceProperties.username; }
        }

        [Display(Name = "StInd",
            Description = "Line StInd",
            AutoGenerateField = false)]
        public string StInd
        {
            get
            {
                // The key is checked before the dynamic member is read, so a device without st_ind
                // shows an empty string instead of failing.
                return ((IDictionary<string, Object>) _nodeItem.DeviceProperties).ContainsKey("st_ind")
                    ? _nodeItem.DeviceProperties.st_ind
                    : "";
            }
        }

        /// <summary>
        /// The 0 to 47 range is only declared as metadata; the setter stores any non-null value as
        /// given.
        /// </summary>
        [Display(Name = "Gain", AutoGenerateField = false)]
        [Range(0, 47)]
        public int? Gain
        {
            get
            {
                return ((IDictionary<string, Object>) _nodeItem.DeviceProperties).ContainsKey("gain")
                    ? _nodeItem.DeviceProperties.gain
                    : (int?) null;
            }
            set
            {
                // A null write is ignored, so an absent setting stays absent and a present one
                // cannot be cleared from here.
                if (value != null)
                {
                    _nodeItem.DeviceProperties.gain = value;
                }
            }
        }

        [Display(Name = "Pilot Tone Sensing",
            Description = "True if pilot tone enabled",
            AutoGenerateField = false)]
        public bool? PilotToneSensing
        {
            get
            {
                return (((IDictionary<string, object>) _nodeItem.DeviceProperties)).ContainsKey("pilot_tone_sensing_enable")
                    ? _nodeItem.DeviceProperties.pilot_tone_sensing_enable
                    : (bool?) null;
            }
            set
            {
                if (value != null)
                {
                    _nodeItem.DeviceProperties.pilot_tone_sensing_enable = value;
                }
            }
        }

        [Display(Name = "Phantom Mic", AutoGenerateField = false)]
        public bool? PhantomMicEnable
        {
            get
            {
                return ((IDictionary<string, Object>) _nodeItem.DeviceProperties).ContainsKey("ph_mic_enable")
                    ? _nodeItem.DeviceProperties.ph_mic_enable
                    : (bool?) null;
            }
            set
            {
                if (value != null)
                {
                    // The new value is stored before the dependent notifications so that
                    // IsPhantomMicMonitorReadOnly reads the updated state.
                    _nodeItem.DeviceProperties.ph_mic_enable = value;

                    // If Phantom Mic becomes disabled, the Monitor is automatically disabled as well
                    if (value == false && PhantomMicMonitorEnable != null)
                    {
                        PhantomMicMonitorEnable = false;
                        OnPropertyChanged("PhantomMicMonitorEnable");
                    }

                    OnPropertyChanged("IsPhantomMicMonitorReadOnly");
                }
            }
        }

        [Display(Name = "Phantom Mic Monitoring", AutoGenerateField = false)]
        public bool? PhantomMicMonitorEnable
        {
            get
            {
                return ((IDictionary<string, Object>) _nodeItem.DeviceProperties).ContainsKey("ph_mic_monitor_enable")
                    ? _nodeItem.DeviceProperties.ph_mic_monitor_enable
                    : (bool?) null;
            }
            set
            {
                if (value != null)
                {
                    _nodeItem.DeviceProperties.ph_mic_monitor_enable = value;
                }
            }
        }

        /// <summary>
        /// True when the node is not editable, the device has no monitor setting, or phantom mic is
        /// not exactly true; for example, phantom mic false or null makes the monitor read-only
        /// even on an editable node.
        /// </summary>
        [Browsable(false)]
        public bool IsPhantomMicMonitorReadOnly => !IsEditable || PhantomMicMonitorEnable == null ||
                                                   PhantomMicEnable != true;

        [Display(Name = "Mic Monitoring", AutoGenerateField = false)]
        public bool? MicMonitorEnable
        {
            get
            {
                return ((IDictionary<string, Object>) _nodeItem.DeviceProperties).ContainsKey("mic_monitor_enable")
                    ? _nodeItem.DeviceProperties.mic_monitor_enable
                    : (bool?) null;
            }
            set
            {
                if (value != null)
                {
                    _nodeItem.DeviceProperties.mic_monitor_enable = value;
                }
            }
        }

        [Display(Name = "Accessory Device", AutoGenerateField = false)]
        public AccessoryType? Accessory
        {
            get
            {
                // The stored value is turned into a string and parsed as an AccessoryType name, so
                // a value that is not a member name makes Enum.Parse throw an ArgumentException.
                return ((IDictionary<string, Object>) _nodeItem.DeviceProperties).ContainsKey("accessory")
                    ? (AccessoryType?) Enum.Parse(typeof(AccessoryType), _nodeItem.DeviceProperties.accessory.ToString())
                    : null;
            }
            set
            {
                if (value != null)
                {
                    // Written back as the enum member name, which is the form the getter parses.
                    _nodeItem.DeviceProperties.accessory = value.ToString();
                }
            }
        }

        [Browsable(false)]
        public List<Impedance> ImpedanceList => _impedanceList;

        [Display(Name = "Impedance", AutoGenerateField = false)]
        public Impedance LineImpedance
        {
            get
            {
                // The stored raw value is mapped back to the matching ImpedanceList entry by
                // Value; a value such as "600ohm" yields the "600 ohm" entry, and an unknown value
                // yields null.
                return ((IDictionary<string, object>) _nodeItem.DeviceProperties).ContainsKey("impedance")
                    ? _impedanceList.Find(x => x.Value.Equals(_nodeItem.DeviceProperties.impedance))
                    : null;
            }
            set
            {
                if (value != null)
                {
                    // Only the entry's Value is stored, not its display text.
                    _nodeItem.DeviceProperties.impedance = value.Value;
                }
            }
        }
        #endregion

        #region Audio Programs

        [Display(Name = "Audio Programs", AutoGenerateField = false)]
        public ObservableCollection<PaProgram> AudioPrograms => _nodeItem.AudioPrograms;

        [Browsable(false)]
        public PaProgram SelectedAudioProgram { get; set; }
        #endregion

        [Browsable(false)]
        public bool IsEditable => _nodeItem.IsEditable;

        [Browsable(false)]
        public string RootHeader =>
            _nodeItem == null
                ? string.Empty
                : _nodeItem.ConfigurationViewHeader;
        #endregion

        #region Commands
        /// <summary>
        /// Created once on first access and reused; no can-execute check is given, so the command
        /// is always enabled and the null check happens inside the handler.
        /// </summary>
        public RelayCommand DeleteAudioProgram => _deleteAudioProgram ?? (_deleteAudioProgram = new RelayCommand(ExecuteDeleteAudioProgram));

        private void ExecuteDeleteAudioProgram()
        {
            if (SelectedAudioProgram != null)
            {
                // Removes the selection from the node's collection when one exists; with nothing
                // selected the command does nothing.
                _nodeItem.AudioPrograms.Remove(SelectedAudioProgram);
            }
        }
        #endregion

        #region Private Methods and Utilities
        /// <summary>
        /// Each Impedance pairs a display text with the raw value stored in the device's impedance
        /// entry.
        /// </summary>
        private static List<Impedance> GetImpedanceValues()
        {
            return new List<Impedance>()
            {
                new Impedance("High Impedance", "high_imp"),
                new Impedance("600 ohm", "600ohm")
            };
        }
        #endregion
    }
}
