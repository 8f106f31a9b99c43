/*
 * Edits a GpiItem in place for a settings view and decides when its changes can be saved or
 * reverted by comparing it with a snapshot taken from Clone. The Finish command's can-execute
 * check recomputes PendingChanges, and the Cancel command's can-execute check only reads that
 * flag, so both depend on WPF requerying Finish. Finish renews the snapshot and sends a clone on
 * the "saveGpiSettings" token. Cancel, which Cleanup also runs, writes the snapshot's values back
 * through the property setters.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Gurock.SmartInspect;
using PAConfigModel.Models;
using System;
using System.Windows;

namespace PAConfig.ViewModel
{
    public class GpiItemViewModel : ViewModelBase
    {
        private GpiItem gpiItem;
        private GpiItem originalValues;

        private bool pendingChanges;

        public GpiItemViewModel(GpiItem gpiItem)
        {
            this.gpiItem = gpiItem;
            originalValues = (GpiItem)this.gpiItem.Clone();
        }

        public override void Cleanup()
        {
            // Reverts unsaved edits on the shared GpiItem before the view model is released;
            // nothing happens when no changes are pending.
            ExecuteCancelCommand();
            base.Cleanup();
        }

        public Visibility HasMonitor
        {
            get
            {
                if (!gpiItem.HasMonitor)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

        public bool Monitored
        {
            get
            {
                return gpiItem.Monitored;
            }
            set
            {
                if (value == gpiItem.Monitored) return;

                gpiItem.Monitored = value;
                // Runs after the flag is stored, so switching monitoring on clamps LowOpen into
                // its range at once.
                LowOpenValidValue();
                RaisePropertyChanged("Monitored");
            }
        }

        public double LowClosed
        {
            get
            {
                return gpiItem.LowClosed;
            }
            set
            {
                // Rounded to two decimals before comparing and storing, so 0.754 equals a stored
                // 0.75 and raises no notification.
                if (Math.Round(value, 2) == gpiItem.LowClosed)
                    return;

                gpiItem.LowClosed = Math.Round(value, 2);
                RaisePropertyChanged("LowClosed");
            }
        }

        public double LowOpen
        {
            get
            {
                return gpiItem.LowOpen;
            }
            set
            {
                if (Math.Round(value, 2) == gpiItem.LowOpen)
                    return;

                gpiItem.LowOpen = Math.Round(value, 2);
                RaisePropertyChanged("LowOpen");
            }
        }

        public double LowNotConnected
        {
            get
            {
                return gpiItem.LowNotConnected;
            }
            set
            {
                if (Math.Round(value, 2) == gpiItem.LowNotConnected)
                    return;
                gpiItem.LowNotConnected = Math.Round(value, 2);
                RaisePropertyChanged("LowNotConnected");
            }
        }

        public string RootHeader
        {
            get
            {
                return $"{gpiItem.RootHeader}/{gpiItem.Header}";
            }
        }

        public bool PendingChanges
        {
            get
            {
                return pendingChanges;
            }
            set
            {
                if (pendingChanges == value)
                    return;
                bool oldValue = pendingChanges;
                pendingChanges = value;
                RaisePropertyChanged("PendingChanges", oldValue, pendingChanges, false);
            }
        }

        public bool IsEditable
        {
            get
            {
                return gpiItem.IsEditable;
            }
        }

        private RelayCommand _finishCommand;

        public RelayCommand FinishCommand
        {
            get
            {
                return _finishCommand
                    ?? (_finishCommand = new RelayCommand(ExecuteFinishCommand, CanExecuteFinishCommand));
            }
        }

        private void ExecuteFinishCommand()
        {
            // The CanExecute call also refreshes PendingChanges, and it blocks a save while
            // monitored low values fail AreLowValuesValid.
            if (!FinishCommand.CanExecute(null))
                return;

            originalValues = (GpiItem)gpiItem.Clone();
            SiAuto.Main.LogObject(Level.Debug, "Saving GPI settings", gpiItem);
            Messenger.Default.Send((GpiItem)gpiItem.Clone(), "saveGpiSettings");
        }

        private bool CanExecuteFinishCommand()
        {
            if (gpiItem == null) return false;
            // This side effect keeps PendingChanges current each time WPF requeries the command.
            PendingChanges = !gpiItem.Equals(originalValues);
            if (Monitored && !gpiItem.AreLowValuesValid())
                return false;
            return PendingChanges;
        }

        private RelayCommand _cancelCommand;

        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand
                    ?? (_cancelCommand = new RelayCommand(ExecuteCancelCommand, CanExecuteCancelCommand));
            }
        }

        private void ExecuteCancelCommand()
        {
            if (!CancelCommand.CanExecute(null))
                return;


            // Monitored goes first because its setter may clamp LowOpen; LowOpen is then restored
            // from the snapshot, so the clamp does not remain.
            Monitored = originalValues.Monitored;
            LowClosed = originalValues.LowClosed;
            LowOpen = originalValues.LowOpen;
            LowNotConnected = originalValues.LowNotConnected;
        }

        private bool CanExecuteCancelCommand()
        {
            return PendingChanges;
        }

        private void LowOpenValidValue()
        {
            if (!Monitored)
                return;
            // Applies only while monitored: 1.3 becomes 1.19, 0.2 becomes 0.5, and values from 0.5
            // to 1.19 stay unchanged.
            if (LowOpen > 1.19)
                LowOpen = 1.19;
            else if (LowOpen < 0.5)
                LowOpen = 0.5;
        }
    }
}
