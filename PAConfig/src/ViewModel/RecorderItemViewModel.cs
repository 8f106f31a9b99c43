/*
 * Edits the gain of one RecorderItem in place and compares it against a clone taken at
 * construction. The dirty flag is recomputed each time Finish's CanExecute runs, by comparing the
 * item with that clone. Cancel's availability reads the flag. Finish takes a new baseline and
 * sends a clone under "saveRecorderSettings", while Cancel and Cleanup write the baseline gain
 * back.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Gurock.SmartInspect;
using PAConfig.Properties;
using PAConfigModel.Models;
using PACommon;
using System;

namespace PAConfig.ViewModel
{
    public class RecorderItemViewModel : ViewModelBase
    {
        private RecorderItem recorderItem;

        /// <summary>
        /// Baseline used for the comparison and for Cancel; it is replaced on each Finish.
        /// </summary>
        private RecorderItem originalValues;
        private bool pendingChanges;

        public RecorderItemViewModel(RecorderItem recorderItem)
        {
            this.recorderItem = recorderItem;
            originalValues = (RecorderItem)recorderItem.Clone();
        }

        public override void Cleanup()
        {
            // Reverts unsaved gain changes on cleanup. It does nothing unless PendingChanges is
            // currently set.
            ExecuteCancelCommand();
            base.Cleanup();
        }

        #region Properties
        public short Gain
        {
            get { return recorderItem.Gain; }
            set
            {
                // There is no equality check, so every assignment notifies, even one that writes
                // the same value.
                recorderItem.Gain = value;
                RaisePropertyChanged(nameof(Gain));
            }
        }

        /// <summary>
        /// Uses the line-in label only for the two named device types, and only when the item is a
        /// line-in audio line. Every other case gets the plain gain label.
        /// </summary>
        public string GainLabelText => 
            (recorderItem.EndpointDeviceType.Equals("TKIE-1") ||
            recorderItem.EndpointDeviceType.Equals("TKIE-2")) &&
            recorderItem.IsLineInAudioLine ? Strings.RecorderItemView_LineInGain : Strings.RecorderItemView_Gain;

        public string RootHeader => $"{recorderItem.RootHeader}/{recorderItem.Header}";

        public bool PendingChanges
        {
            get { return pendingChanges; }
            set
            {
                if (pendingChanges == value)
                {
                    return;
                }

                bool oldValue = pendingChanges;
                pendingChanges = value;

                RaisePropertyChanged("PendingChanges", oldValue, pendingChanges, false);
            }
        }
        #endregion Properties

        #region Commands
        #region FinishCommand
        private RelayCommand _finishCommand;

        public RelayCommand FinishCommand
        {
            get
            {
                return _finishCommand
                    ?? (_finishCommand = new RelayCommand(ExecuteFinishCommand,
                    CanExecuteFinishCommand));
            }
        }

        private void ExecuteFinishCommand()
        {
            // Calling CanExecute also refreshes PendingChanges, so Finish runs only when the item
            // differs from the baseline.
            if (!FinishCommand.CanExecute(null))
            {
                return;
            }

            // Once the new baseline is taken, the next CanExecute finds no difference and clears
            // PendingChanges.
            originalValues = (RecorderItem)recorderItem.Clone();
            SiAuto.Main.LogObject(Level.Debug, "Saving Recorder settings", recorderItem);
            Messenger.Default.Send((RecorderItem)recorderItem.Clone(), "saveRecorderSettings");
        }

        private bool CanExecuteFinishCommand()
        {
            if (recorderItem == null)
            {
                return false;
            }

            // This is the only place PendingChanges is assigned, as a side effect of the Finish
            // availability check.
            PendingChanges = !recorderItem.Equals(originalValues);

            return PendingChanges;
        }
        #endregion FinishCommand

        #region Cancel Command
        private RelayCommand _cancelCommand;

        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand
                    ?? (_cancelCommand = new RelayCommand(ExecuteCancelCommand,
                    CanExecuteCancelCommand));
            }
        }

        private void ExecuteCancelCommand()
        {
            if (!CancelCommand.CanExecute(null))
            {
                return;
            }

            // Only Gain is restored, as it is the one property this view model edits. The setter
            // notifies, and the next Finish check clears the flag.
            Gain = originalValues.Gain;
        }

        private bool CanExecuteCancelCommand()
        {
            return PendingChanges;
        }
        #endregion Cancel Command
        #endregion Commands
    }
}
