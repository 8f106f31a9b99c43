/*
 * Lets the user choose how a dropped PA device is added: as one device on a chosen controller, or
 * as a pair of devices, with sync-zone, wired-input and backup-amplifier flags. The constructor
 * clones the device and picks a starting option from its type id and backup flag.
 * SetInitialOptions then seeds the flags, and any later change to DeviceOption resets them through
 * SetOptions. When FinishCommand runs, the dialog closes and the clone is filled with the chosen
 * settings. It is then sent over the default Messenger, as one clone for a single device or two
 * clones for a pair.
 */
using System.Windows.Controls;

using GalaSoft.MvvmLight;
using ViewModelBase = GalaSoft.MvvmLight.ViewModelBase;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;

using PAConfigData.Component;
using PAConfigData.Devices;

using Telerik.Windows.Controls;

namespace PAConfig.ViewModel
{
    public class DeviceSelectorViewModel : ViewModelBase
    {
        public enum DeviceOptions
        {
            OneDevice,
            TwoDevices,
            WiredDevices,
            SyncedDevices
        }

        /// <summary>
        /// Works only on the object returned by data.Clone(), so the settings written later go to
        /// that object and not to data. Type id "2" with BackupAmplifier true starts as OneDevice
        /// on controller "A" with the backup flag on. Any other "2", and every "3", starts as
        /// TwoDevices with no controller selected. Every other type id starts as OneDevice on "A".
        /// </summary>
        public DeviceSelectorViewModel(PaDevice data)
        {
            _droppedDevice = (PaDevice)data.Clone();

            switch (_droppedDevice.DeviceTypeId)
            {
                case "2" when _droppedDevice?.BackupAmplifier == true:
                    _deviceOption = DeviceOptions.OneDevice;
                    _selectedController = "A";
                    _backupAmplifier = true;
                    break;
                case "2":
                case "3":
                    _deviceOption = DeviceOptions.TwoDevices;
                    break;
                default:
                    _deviceOption = DeviceOptions.OneDevice;
                    _selectedController = "A";
                    break;
            }

            // Seeds the flag fields directly. No PropertyChanged events are raised here, since
            // nothing can be listening yet during construction.
            SetInitialOptions();
        }

        public override void Cleanup()
        {
            _droppedDevice = null;
            base.Cleanup();
        }

        private PaDevice _droppedDevice;

        /// <summary>
        /// Set by the first run of OnFinishCmd and never cleared, so Finish can act at most once
        /// per instance.
        /// </summary>
        private bool executingFinish;

        #region Properties

        public const string DeviceOptionPropertyName = "DeviceOption";

        private DeviceOptions _deviceOption;
        public DeviceOptions DeviceOption
        {
            get
            {
                return _deviceOption;
            }

            set
            {
                if (_deviceOption == value)
                    return;

                _deviceOption = value;
                // Resets the dependent flags before DeviceOption's own change is announced, so
                // listeners see the new option together with its reset flags.
                SetOptions();

                RaisePropertyChanged(DeviceOptionPropertyName);
            }
        }

        private string _selectedController;

        public string SelectedController
        {
            get
            {
                return _selectedController;
            }

            set
            {
                // Unlike the other setters there is no equality check, so assigning the same value
                // still raises PropertyChanged.
                _selectedController = value;
                RaisePropertyChanged(nameof(SelectedController));
            }
        }

        public string DeviceType
        {
            get
            {
                return _droppedDevice.DeviceTypeId;
            }
        }

        public const string WiredControlInputsPropertyName = "WiredControlInputs";

        private bool _wiredControlInputs;
        public bool WiredControlInputs
        {
            get
            {
                return _wiredControlInputs;
            }

            set
            {
                if (_wiredControlInputs == value)
                    return;

                _wiredControlInputs = value;
                RaisePropertyChanged(WiredControlInputsPropertyName);
            }
        }

        public const string WiredControlInputsEnabledPropertyName = "WiredControlInputsEnabled";

        private bool _wiredControlInputsEnabled;
        public bool WiredControlInputsEnabled
        {
            get
            {
                return _wiredControlInputsEnabled;
            }

            set
            {
                if (_wiredControlInputsEnabled == value)
                    return;

                _wiredControlInputsEnabled = value;
                RaisePropertyChanged(WiredControlInputsEnabledPropertyName);
            }
        }

        public const string WiredAudioInputsPropertyName = "WiredAudioInputs";

        private bool _wiredAudioInputs;
        public bool WiredAudioInputs
        {
            get
            {
                return _wiredAudioInputs;
            }

            set
            {
                if (_wiredAudioInputs == value)
                    return;

                _wiredAudioInputs = value;
                RaisePropertyChanged(WiredAudioInputsPropertyName);
            }
        }

        public const string WiredAudioInputsEnabledPropertyName = "WiredAudioInputsEnabled";

        private bool _wiredAudioInputsEnabled;
        public bool WiredAudioInputsEnabled
        {
            get
            {
                return _wiredAudioInputsEnabled;
            }

            set
            {
                if (_wiredAudioInputsEnabled == value)
                    return;

                _wiredAudioInputsEnabled = value;
                RaisePropertyChanged(WiredAudioInputsEnabledPropertyName);
            }
        }

        public const string SyncZonesPropertyName = "SyncZones";

        private bool _syncZones;
        public bool SyncZones
        {
            get
            {
                return _syncZones;
            }

            set
            {
                if (_syncZones == value)
                    return;

                _syncZones = value;
                RaisePropertyChanged(SyncZonesPropertyName);
            }
        }

        public const string BackupAmplifierPropertyName = "BackupAmplifier";

        private bool _backupAmplifier;
        public bool BackupAmplifier
        {
            get
            {
                return _backupAmplifier;
            }

            set
            {
                if (_backupAmplifier == value)
                    return;

                _backupAmplifier = value;
                RaisePropertyChanged(BackupAmplifierPropertyName);
            }
        }

        public bool IsDeviceAmplifier
        {
            get
            {
                // A null AllowedAsBackupAmp counts as allowed, so a type "2" device with no value
                // set reports true.
                return _droppedDevice.DeviceTypeId.Equals("2") &&
                       (_droppedDevice.AllowedAsBackupAmp ?? true);
            }
        }

        #endregion

        #region Commands

        private RelayCommand<UserControl> _finishCommand;
        public RelayCommand<UserControl> FinishCommand
        {
            get
            {
                // Created on first access and cached, so every binding shares one command and its
                // CanFinish predicate.
                return _finishCommand
                    ?? (_finishCommand = new RelayCommand<UserControl>(OnFinishCmd, CanFinish));
            }
        }

        private RelayCommand<UserControl> _cancelCommand;
        public RelayCommand<UserControl> CancelCommand
        {
            get
            {
                return _cancelCommand
                    ?? (_cancelCommand = new RelayCommand<UserControl>(OnCancelCmd));
            }
        }

        #endregion // Commands

        #region Methods
        /// <summary>
        /// Field-level twin of SetOptions for use from the constructor. The OneDevice branch leaves
        /// _backupAmplifier as the constructor set it. Every other option turns sync zones on and
        /// backup off, and turns the wired inputs on unless the device's name is "IP Speaker".
        /// </summary>
        private void SetInitialOptions()
        {
            if (_deviceOption == DeviceOptions.OneDevice)
            {
                _syncZones = false;
                _wiredControlInputs = false;
                _wiredControlInputsEnabled = false;
                _wiredAudioInputs = false;
                _wiredAudioInputsEnabled = false;
            }
            else
            {
                _syncZones = true;

                if ("IP Speaker".Equals(((PaComponent)_droppedDevice).Name))
                {
                    _wiredControlInputs = false;
                    _wiredControlInputsEnabled = false;
                    _wiredAudioInputs = false;
                    _wiredAudioInputsEnabled = false;
                }
                else
                {
                    _wiredControlInputs = true;
                    _wiredControlInputsEnabled = true;
                    _wiredAudioInputs = true;
                    _wiredAudioInputsEnabled = true;
                }

                _backupAmplifier = false;
            }
        }

        /// <summary>
        /// Same choices as SetInitialOptions, but applied through the properties so each changed
        /// flag raises its own notification. Switching to OneDevice leaves BackupAmplifier
        /// unchanged; any other option forces it off.
        /// </summary>
        private void SetOptions()
        {
            if (_deviceOption == DeviceOptions.OneDevice)
            {
                SyncZones = false;
                ConfigureDefaultWiredInputs(false);
            }
            else
            {
                SyncZones = true;

                if ("IP Speaker".Equals(((PaComponent)_droppedDevice).Name))
                    ConfigureDefaultWiredInputs(false);
                else
                    ConfigureDefaultWiredInputs(true);

                BackupAmplifier = false;
            }
        }

        private void ConfigureDefaultWiredInputs(bool enable)
        {
            WiredControlInputs = enable;
            WiredControlInputsEnabled = enable;
            WiredAudioInputs = enable;
            WiredAudioInputsEnabled = enable;
        }

        /// <summary>
        /// Blocked once a finish has started. OneDevice also needs a non-empty controller, while
        /// the other options need none. For example, a type "3" device starts as TwoDevices with a
        /// null controller and can still finish.
        /// </summary>
        private bool CanFinish(UserControl arg)
        {
            if (executingFinish)
                return false;

            return DeviceOption != DeviceOptions.OneDevice || !string.IsNullOrEmpty(SelectedController);
        }

        private void OnFinishCmd(UserControl control)
        {
            if (executingFinish)
                return;

            // The flag is set before the window closes and the messages go out, so a second
            // invocation during or after that work returns at once.
            executingFinish = true;
            CloseWindow(control);

            // Only OneDevice and TwoDevices have a send path here.
            switch (DeviceOption)
            {
                case DeviceOptions.OneDevice:
                    SendOneDeviceConfig();
                    break;
                case DeviceOptions.TwoDevices:
                    SendTwoDevicesConfig();
                    break;
            }
        }

        private void SendOneDeviceConfig()
        {
            _droppedDevice.Controller = SelectedController;
            // A single device inherits nothing and carries no wired-input values. Only its
            // controller, sync and backup flags come from the dialog.
            _droppedDevice.Inherit = string.Empty;

            _droppedDevice.WiredControlInputs = null;
            _droppedDevice.WiredAudioInputs = null;
            _droppedDevice.SyncZones = SyncZones;
            _droppedDevice.BackupAmplifier = BackupAmplifier;

            // Sends a fresh clone under the "newEndpoint" token, so receivers get an object
            // separate from the one this view model keeps.
            Messenger.Default.Send<object>(_droppedDevice.Clone(), "newEndpoint");
        }

        private void SendTwoDevicesConfig()
        {
            // Both endpoints come from the same _droppedDevice, mutated in turn. Each is cloned
            // right after it is configured, so endpoints[0] keeps controller "A" even after
            // ConfigureDeviceB rewrites the object for "B".
            var endpoints = new object[2];

            ConfigureDeviceA();
            endpoints[0] = _droppedDevice.Clone();

            // ConfigureDeviceB does not set BackupAmplifier, so device B carries the value
            // ConfigureDeviceA just wrote.
            ConfigureDeviceB();
            endpoints[1] = _droppedDevice.Clone();

            Messenger.Default.Send(endpoints, "newPairedEndpoints");
        }

        private void ConfigureDeviceA()
        {
            _droppedDevice.Controller = "A";
            _droppedDevice.Inherit = string.Empty;
            _droppedDevice.BackupAmplifier = BackupAmplifier;

            SetWiredInputs();

            // Device A always has sync zones off; only device B takes the dialog's SyncZones
            // value.
            _droppedDevice.SyncZones = false;
        }

        private void ConfigureDeviceB()
        {
            _droppedDevice.Controller = "B";
            // Device B points at controller "A" through Inherit.
            _droppedDevice.Inherit = "A";

            SetWiredInputs();

            _droppedDevice.SyncZones = SyncZones;
        }

        private void SetWiredInputs()
        {
            // An "IP Speaker" gets null wired-input values instead of the dialog's flags, matching
            // the disabled checkboxes SetOptions produces for that name.
            if ("IP Speaker".Equals(((PaComponent)_droppedDevice).Name))
            {
                _droppedDevice.WiredControlInputs = null;
                _droppedDevice.WiredAudioInputs = null;
            }
            else
            {
                _droppedDevice.WiredControlInputs = WiredControlInputs;
                _droppedDevice.WiredAudioInputs = WiredAudioInputs;
            }
        }

        private static void OnCancelCmd(UserControl control)
        {
            CloseWindow(control);
        }

        private static void CloseWindow(UserControl control)
        {
            // Does nothing unless the control's direct parent is a RadWindow.
            if(control.Parent is RadWindow window)
                window.Close();
        }
        #endregion // Methods
    }

}
