/*
 * Wraps a VadItem for editing and tracks whether it differs from a snapshot taken at construction.
 * Every property setter writes straight through to the item. The item's PropertyChanged is
 * re-raised here, and each raise recomputes PendingChanges by comparing the item with the snapshot
 * using Equals. FinishCommand sends a clone on "SetVadConfiguration" and retakes the snapshot.
 * CancelCommand copies the snapshot values back, and both commands are enabled only while
 * PendingChanges is true. Cleanup reverts unfinished edits before detaching.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using PAConfigModel.Models;
using PACommon;

namespace PAConfig.ViewModel
{
    public class VadItemViewModel : ViewModelBase
    {
        private readonly VadItem _vadItem;
        private VadItem _untouchedValues;

        public VadItemViewModel(VadItem vadItem)
        {
            _vadItem = vadItem;
            // This is the baseline that PendingChanges is measured against; it is replaced only in
            // ExecuteFinishCommand.
            _untouchedValues = (VadItem) vadItem.Clone();

            _vadItem.PropertyChanged += _vadItem_PropertyChanged;
        }

        public override void Cleanup()
        {
            // Reverting before detaching leaves the item holding its last finished values rather
            // than abandoned edits.
            if (PendingChanges)
            {
                ExecuteCancelCommand();
            }

            _vadItem.PropertyChanged -= _vadItem_PropertyChanged;
            _vadItem.Cleanup();

            base.Cleanup();
        }

        public override void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The flag is recomputed on every notification instead of being set by each setter, so
            // it always reflects the current comparison with the snapshot.
            PendingChanges = !_vadItem.Equals(_untouchedValues);
            base.RaisePropertyChanged(propertyName);
        }

        public bool IsEditable => _vadItem.IsEditable;

        public bool VadEnabled
        {
            get => _vadItem.VadEnabled;
            set => _vadItem.VadEnabled = value;
        }

        public int MinAmplitude
        {
            get => _vadItem.MinAmplitude;
            set => _vadItem.MinAmplitude = value;
        }

        public uint MinDuration
        {
            get { return _vadItem.MinDuration; }
            set { _vadItem.MinDuration = value; }
        }

        public int MinReactivationTime
        {
            get { return _vadItem.MinReactivationTime; }
            set { _vadItem.MinReactivationTime = value; }
        }

        public bool MinReactivationTimeEnabled
        {
            get { return _vadItem.MinReactivationTimeEnabled; }
            set { _vadItem.MinReactivationTimeEnabled = value; }
        }

        public uint ReportOffTime
        {
            get { return _vadItem.ReportOffTime; }
            set { _vadItem.ReportOffTime = value; }
        }

        private bool _pendingChanges;
        /// <summary>
        /// Any changes to the device specific data has been set
        /// </summary>
        public bool PendingChanges
        {
            get { return _pendingChanges; }
            set
            {
                if (value == _pendingChanges) return;

                var oldValue = _pendingChanges;
                _pendingChanges = value;
                RaisePropertyChanged(nameof(PendingChanges), oldValue, _pendingChanges);
            }
        }

        public string RootHeader => _vadItem?.ConfigurationViewHeader ?? string.Empty;
        #region FinishCommand

        private RelayCommand _finishCommand;

        /// <summary>
        /// Gets the FinishCommand.
        /// </summary>
        public RelayCommand FinishCommand
        {
            get
            {
                return _finishCommand
                    ?? (_finishCommand = new RelayCommand(
                    ExecuteFinishCommand,
                    CanExecuteFinishCommand));
            }
        }

        private void ExecuteFinishCommand()
        {
            // The clone is sent instead of the live item. The snapshot is then retaken, and
            // re-raising PendingChanges runs the override above, which recomputes the flag against
            // the new snapshot.
            Messenger.Default.Send((VadItem) _vadItem.Clone(), "SetVadConfiguration");
            _untouchedValues = (VadItem) _vadItem.Clone();
            RaisePropertyChanged(nameof(PendingChanges));
        }

        private bool CanExecuteFinishCommand()
        {
            return PendingChanges;
        }
        #endregion

        #region CancelCommand

        private RelayCommand _cancelCommand;

        /// <summary>
        /// Gets the CancelCommand.
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand
                    ?? (_cancelCommand = new RelayCommand(
                    ExecuteCancelCommand,
                    CanExecuteCancelCommand));
            }
        }

        private void ExecuteCancelCommand()
        {
            // Each assignment goes through the wrapper into the item. Any notifications the item
            // raises return via _vadItem_PropertyChanged and update PendingChanges.
            VadEnabled = _untouchedValues.VadEnabled;
            MinAmplitude = _untouchedValues.MinAmplitude;
            MinDuration = _untouchedValues.MinDuration;
            MinReactivationTimeEnabled = _untouchedValues.MinReactivationTimeEnabled;
            MinReactivationTime = _untouchedValues.MinReactivationTime;
            ReportOffTime = _untouchedValues.ReportOffTime;
        }

        private bool CanExecuteCancelCommand()
        {
            return PendingChanges;
        }
        #endregion

        /// <summary>
        /// Forwards item notifications under the same name so bindings on this wrapper refresh and
        /// PendingChanges is recomputed.
        /// </summary>
        private void _vadItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }
    }
}
