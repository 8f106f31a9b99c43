/*
 * Shows two device names and a checkbox, and writes the checkbox state into a ValueWrapper passed
 * in by the caller, so the caller can read the choice through that wrapper after the control is
 * used.
 */
using GalaSoft.MvvmLight.CommandWpf;
using PAConfig.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PAConfig.Controls
{
    /// <summary>
    /// Interaction logic for ZoneSyncSelector.xaml
    /// </summary>
    public partial class ZoneSyncSelector : UserControl
    {
        ValueWrapper<bool> _keepSync;


        public ZoneSyncSelector(string selectedDevice, string syncedDevice, ValueWrapper<bool> keepSync)
        {
            // Stored before InitializeComponent so the wrapper is set before any binding can fire
            // the command.
            _keepSync = keepSync;

            // Named elements such as SelectedDevice exist only after this call, so the Text
            // assignments must follow it.
            this.InitializeComponent();

            this.SelectedDevice.Text = selectedDevice;
            this.SyncedDevice.Text = syncedDevice;

        }

        public bool KeepSync {
            get {
                return _keepSync.Value;
            }
        }

        private ICommand isCheckedCommand;
        public ICommand IsCheckedCommand
        {
            get
            {
                // Created once on first access and then reused.
                return isCheckedCommand
                    ?? (isCheckedCommand = new RelayCommand<bool>(ExecuteIsCheckedCommand));
            }
        }

        private void ExecuteIsCheckedCommand(bool isChecked) {
            // Reads the checkbox directly and ignores the command argument.
            _keepSync.Value = KeepSyncSelector.IsChecked.Value;
        }
    }
}
