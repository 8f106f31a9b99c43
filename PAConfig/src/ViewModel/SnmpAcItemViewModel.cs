/*
 * Presents one SnmpAcItem to a view, with per-trap visibility flags, profile or device flags and a
 * pending-changes flag. It listens to the item's PropertyChanged event. A change named
 * "SnmpAcItem" logs the item and sends it on the "SetSnmpAcItemData" token. "IsExpanded" is
 * ignored, and any other name is raised again here and marks pending changes. EditEndedCommand
 * clears the flag, and Dispose detaches the handler before calling the item's Cleanup.
 */
using System.ComponentModel;
using GalaSoft.MvvmLight.CommandWpf;
using Gurock.SmartInspect;
using PAConfig.Helpers;
using PAConfigModel.Models;
using Telerik.Windows.Controls;

namespace PAConfig.ViewModel
{
    public class SnmpAcItemViewModel : ViewModelBase
    {
        private readonly SnmpAcItem _snmpAcItem;
        private bool _pendingChanges;

        /// <summary>
        /// Initializes a new instance of the SnmpAcItemViewModel class.
        /// </summary>
        public SnmpAcItemViewModel(SnmpAcItem item)
        {
            _snmpAcItem = item;
            _snmpAcItem.UseGlobalSettings = _snmpAcItem.UseGlobalSettings;

            // This subscription is the only path by which item edits reach this view model;
            // Dispose removes it.
            _snmpAcItem.PropertyChanged += HandleSnmpAcItemPropertyChanged;
        }

        protected override void Dispose(bool disposing)
        {
            // The handler is detached before the item's Cleanup runs, so events raised from then
            // on no longer reach this view model.
            _snmpAcItem.PropertyChanged -= HandleSnmpAcItemPropertyChanged;

            _snmpAcItem.Cleanup();

            base.Dispose(disposing);
        }

        public SnmpAcItem AcItem => _snmpAcItem;

        /// <summary>
        /// An XPath containing "_snmpAC" marks a profile rather than a single device's
        /// configuration.
        /// </summary>
        public bool IsProfile => _snmpAcItem.XPath.Contains("_snmpAC");

        public bool IsDeviceConfig => !IsProfile;

        #region Supported SNMP traps

        /// <summary>
        /// Every trap flag in this region follows the same rule: profiles show all traps. Devices
        /// look up the trap name in SnmpModelTraps.ModelTraps for their EndpointDeviceType.
        /// </summary>
        public bool SnmpTrapMissingAmplifierModuleVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["Missing Amplifier Module"];

        public bool SnmpTrapPSUVoltageFaultVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["PSU Voltage Fault"];

        public bool SnmpTrapAmplifierShutdownVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["Amplifier Shutdown"];

        public bool SnmpTrapSpeakerLineMonitoringFaultVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["Speaker Line Monitoring Fault"];

        public bool SnmpTrapOvertemperatureVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["Overtemperature"];

        public bool SnmpTrapAmplifierDisabledVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["Amplifier Disabled"];

        public bool SnmpTrapFuseBrokenVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["Fuse Broken"];

        public bool SnmpTrapRCOFaultVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["RCO Fault"];

        public bool SnmpTrapRCIFaultVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["RCI Fault"];

        public bool SnmpTrapLineInFaultVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["Line In Fault"];

        public bool SnmpTrapSelectedLineVoltageFaultVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["Selected Line Voltage Fault"];

        public bool SnmpTrapCoolingFanFaultVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["Cooling Fan Fault"];

        public bool SnmpTrapLETFaultVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["LET Fault"];

        public bool SnmpTrapACPowerFaultVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["AC Power Fault"];

        public bool SnmpTrapDCPowerFaultVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["DC Power Fault"];

        public bool SnmpTrapMicrophoneErrorVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["Microphone Error"];

        public bool SnmpTrapMissingEMBDRModuleVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["Missing EMBDR Module"];

        public bool SnmpTrapSoftwareFaultVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["Software Fault"];

        public bool SnmpTrapETHPortDisconnectedVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["ETH Port Disconnected"];

        public bool SnmpTrapCustomFaultVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["Custom Fault"];

        public bool SnmpTrapMissingDeviceVisibility =>
            _snmpAcItem.XPath.Contains("_snmpAC") || SnmpModelTraps.ModelTraps[_snmpAcItem.EndpointDeviceType]["Missing Device"];

        #endregion

        [Browsable(false)]
        public bool PendingChanges
        {
            get { return _pendingChanges; }
            set
            {
                // Raises a notification only on a real change.
                if (_pendingChanges == value)
                    return;
                _pendingChanges = value;
                OnPropertyChanged(nameof(PendingChanges));
            }
        }

        [Browsable(false)]
        public string RootHeader => _snmpAcItem == null ? string.Empty : _snmpAcItem.ConfigurationViewHeader;

        private RelayCommand _editEndedCommand;
        public RelayCommand EditEndedCommand => _editEndedCommand ?? (_editEndedCommand = new RelayCommand(ExecuteEditEndedCommand));

        private void ExecuteEditEndedCommand()
        {
            // Ending an edit in the view treats the current values as accepted and clears pending
            // changes.
            PendingChanges = false;
        }

        private void HandleSnmpAcItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // nameof(SnmpAcItem) is "SnmpAcItem". This case logs the item at Debug level and
                // publishes it, but does not mark pending changes.
                case nameof(SnmpAcItem):
                    SiAuto.Main.LogObject(Level.Debug, "SnmpAcItem", _snmpAcItem);
                    SendSnmpAcData();
                    break;
                case "IsExpanded":
                    // Expanding or collapsing the node is not a configuration edit, so it is
                    // neither raised again nor counted as pending.
                    return;
                default:
                    // Raised again under the same name so bindings on this view model refresh;
                    // every such change also marks unsaved edits.
                    OnPropertyChanged(e.PropertyName);
                    PendingChanges = true;
                    break;
            }
        }

        private void SendSnmpAcData()
        {
            // Publishes the whole item on the "SetSnmpAcItemData" token to whichever recipients
            // registered for it.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(AcItem, "SetSnmpAcItemData");
        }
    }
}
