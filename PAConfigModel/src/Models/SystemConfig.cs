/*
 * Holds the system settings for an editor as one value-type record so that an edit can be undone.
 * Each property setter writes into the record and raises PropertyChanged. BeginEdit copies the
 * record aside, CancelEdit copies it back and raises a refresh-all notice, and EndEdit keeps the
 * current values and raises the "SystemConfig" notice. HasUnsavedChanges compares the record with
 * its copy, so only changes made between BeginEdit and EndEdit or CancelEdit count.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace PAConfigModel.Models
{
    /// <summary>
    /// The system-wide defaults the system editor shows: Ethernet and power monitoring of racks
    /// and panels, line voltage and line fault severity, missing-report times and modes, audio
    /// device mode, volume override priority and the no-cancel tone. A missing report time below
    /// zero means the report is off. EndEdit reports "SystemConfig" so the editor stores it.
    /// </summary>
    public class SystemConfig : INotifyPropertyChanged, IEditableObject
    {
        /// <summary>
        /// Kept as a struct so that one assignment copies every setting at once. The strings are
        /// shared by both copies, but a string cannot change in place, so the copy still holds the
        /// old text.
        /// </summary>
        struct SystemConfigData
        {
            internal bool rackEth1Monitoring;
            internal bool rackEth2Monitoring;
            internal bool rackACMonitoring;
            internal bool rackDCMonitoring;
            internal bool panelEth1Monitoring;
            internal bool panelEth2Monitoring;
            internal string lineVoltage;
            internal bool lineFaultsAsWarning;
            internal bool enableMissingReportTime;
            internal int missingReportTime;
            internal int missingDebounceTime;
            internal string rackMissingReporting;
            internal string panelsMissingReporting;
            internal string kitsMissingReporting;
            internal string audioDeviceMode;
            internal int volOverridePriority;
            internal bool delayMissingReport;
            internal bool noCancelTone;
        }
        /// <summary>
        /// The live values behind every property; backupData is the copy taken by BeginEdit and has
        /// meaning only while inTxn is true.
        /// </summary>
        private SystemConfigData data;
        private SystemConfigData backupData;
        private bool inTxn;

        public SystemConfig()
        {
            // Every other setting starts at its type default (false, 0 or null); missing-report
            // timing starts switched on with a debounce time of 20.
            data.enableMissingReportTime = true;
            data.missingDebounceTime = 20;
        }

        /// <summary>
        /// Each setter raises PropertyChanged on every assignment, even when the value is
        /// unchanged; the same holds for all the simple properties below.
        /// </summary>
        public bool RackEth1Monitoring { get => data.rackEth1Monitoring; set { data.rackEth1Monitoring = value; OnPropertyChanged(nameof(RackEth1Monitoring)); } }

        public bool RackEth2Monitoring { get => data.rackEth2Monitoring; set { data.rackEth2Monitoring = value; OnPropertyChanged(nameof(RackEth2Monitoring)); } }

        public bool RackACMonitoring { get => data.rackACMonitoring; set { data.rackACMonitoring = value; OnPropertyChanged(nameof(RackACMonitoring)); } }

        public bool RackDCMonitoring { get => data.rackDCMonitoring; set { data.rackDCMonitoring = value; OnPropertyChanged(nameof(RackDCMonitoring)); } }

        public bool PanelEth1Monitoring { get => data.panelEth1Monitoring; set { data.panelEth1Monitoring = value; OnPropertyChanged(nameof(PanelEth1Monitoring)); } }

        public bool PanelEth2Monitoring { get => data.panelEth2Monitoring; set { data.panelEth2Monitoring = value; OnPropertyChanged(nameof(PanelEth2Monitoring)); } }

        public string LineVoltage { get => data.lineVoltage; set { data.lineVoltage = value; OnPropertyChanged(nameof(LineVoltage)); } }

        public bool LineFaultsAsWarning { get => data.lineFaultsAsWarning; set { data.lineFaultsAsWarning = value; OnPropertyChanged(nameof(LineFaultsAsWarning)); } }

        public bool EnableMissingReportTime { get => data.enableMissingReportTime; set { data.enableMissingReportTime = value; OnPropertyChanged(nameof(EnableMissingReportTime)); } }

        /// <summary>
        /// Seconds; a value below zero (the stored "off") turns EnableMissingReportTime off and
        /// keeps the last time.
        /// </summary>
        [Range(0, int.MaxValue)]
        public int MissingReportTime
        {
            get => data.missingReportTime;
            set
            {
                // Example: with 30 stored, setting -1 leaves 30 in place and raises only the
                // EnableMissingReportTime notice. A later non-negative value is stored but does
                // not switch EnableMissingReportTime back on.
                if (value < 0)
                {
                    EnableMissingReportTime = false;
                    return;
                }
                data.missingReportTime = value;
                OnPropertyChanged(nameof(MissingReportTime));
            }
        }

        public int MissingDebounceTime { get => data.missingDebounceTime; set { data.missingDebounceTime = value; OnPropertyChanged(nameof(MissingDebounceTime)); } }

        public string RackMissingReporting { get => data.rackMissingReporting; set { data.rackMissingReporting = value; OnPropertyChanged(nameof(RackMissingReporting)); } }

        public string PanelsMissingReporting { get => data.panelsMissingReporting; set { data.panelsMissingReporting = value; OnPropertyChanged(nameof(PanelsMissingReporting)); } }

        public string KitsMissingReporting { get => data.kitsMissingReporting; set { data.kitsMissingReporting = value; OnPropertyChanged(nameof(KitsMissingReporting)); } }

        public string AudioDeviceMode { get => data.audioDeviceMode; set { data.audioDeviceMode = value; OnPropertyChanged(nameof(AudioDeviceMode)); } }

        public int VolOverridePriority { get => data.volOverridePriority; set { data.volOverridePriority = value; OnPropertyChanged(nameof(VolOverridePriority)); } }

        public bool DelayMissingReport { get => data.delayMissingReport; set { data.delayMissingReport = value; OnPropertyChanged(nameof(DelayMissingReport)); } }

        public bool NoCancelTone { get => data.noCancelTone; set { data.noCancelTone = value; OnPropertyChanged(nameof(NoCancelTone)); } }

        /// <summary>
        /// True while an edit holds values that differ from those at its start.
        /// </summary>
        [Browsable(false)]
        public bool HasUnsavedChanges => inTxn && !data.Equals(backupData);

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // The null check lets a setter run when no listener is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void BeginEdit()
        {
            // Only the first BeginEdit of an edit takes the snapshot, so a repeated call keeps the
            // values from the start of the edit.
            if (!inTxn)
            {
                // HasUnsavedChanges later uses struct equality to compare this copy with data,
                // field by field.
                backupData = data;
                inTxn = true;
            }
        }

        public void CancelEdit()
        {
            // Outside an edit there is no snapshot to restore, so the call does nothing.
            if (inTxn)
            {
                data = backupData;
                inTxn = false;
                // One notice with an empty name refreshes every bound value.
                OnPropertyChanged(string.Empty);
            }
        }

        public void EndEdit()
        {
            // After this, HasUnsavedChanges reads false whatever was changed; EndEdit without a
            // BeginEdit raises nothing.
            if (inTxn)
            {
                inTxn = false;
                OnPropertyChanged("SystemConfig");
            }
        }
    }
}
