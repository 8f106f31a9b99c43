using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// An audio input line of a device: which input it is (kid ln1, ln2, mic, ln_in), its directory
    /// number, gain, impedance, phantom microphone power and monitoring, and pilot tone sensing.
    /// Null means the device has no such setting. The values start from the node's stored
    /// leaves; the editor writes them back through DeviceProperties.
    /// </summary>
    public class LineInItem : LeafSettingsItem
    {
        private string _lineInKid;
        private string _directoryNumber;
        private int _gain;
        private string _impedance;
        private bool? _phantomMic;
        private bool? _phantomMicMonitoring;
        private bool? _pilotToneSensing;
        private PaProgram _selectedAudioProgram;

        public LineInItem(NodeItem parent) : base(parent) { }

        public LineInItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }

        public string LineInKid
        {
            get { Load(); return _lineInKid; }
            set { Load(); _lineInKid = value; RaisePropertyChanged("LineInKid"); }
        }

        public string DirectoryNumber
        {
            get { Load(); return _directoryNumber; }
            set { Load(); _directoryNumber = value; RaisePropertyChanged("DirectoryNumber"); }
        }

        public int Gain
        {
            get { Load(); return _gain; }
            set { Load(); _gain = value; RaisePropertyChanged("Gain"); }
        }

        public string Impedance
        {
            get { Load(); return _impedance; }
            set { Load(); _impedance = value; RaisePropertyChanged("Impedance"); }
        }

        public bool? PhantomMic
        {
            get { Load(); return _phantomMic; }
            set { Load(); _phantomMic = value; RaisePropertyChanged("PhantomMic"); }
        }

        public bool? PhantomMicMonitoring
        {
            get { Load(); return _phantomMicMonitoring; }
            set { Load(); _phantomMicMonitoring = value; RaisePropertyChanged("PhantomMicMonitoring"); }
        }

        public bool? PilotToneSensing
        {
            get { Load(); return _pilotToneSensing; }
            set { Load(); _pilotToneSensing = value; RaisePropertyChanged("PilotToneSensing"); }
        }

        /// <summary>
        /// The audio program selected in the editor's program list.
        /// </summary>
        public PaProgram SelectedAudioProgram
        {
            get { return _selectedAudioProgram; }
            set { _selectedAudioProgram = value; RaisePropertyChanged("SelectedAudioProgram"); }
        }

        protected override void LoadValues()
        {
            _lineInKid = DeviceProperty("kid") as string;
            _directoryNumber = DeviceProperty("username")?.ToString();
            _gain = Convert.ToInt32(DeviceProperty("gain") ?? 0);
            _impedance = DeviceProperty("impedance") as string;
            _phantomMic = DeviceProperty("ph_mic_enable") as bool?;
            _phantomMicMonitoring = DeviceProperty("ph_mic_monitor_enable") as bool?;
            _pilotToneSensing = DeviceProperty("pilot_tone_sensing_enable") as bool?;
        }
    }
}
