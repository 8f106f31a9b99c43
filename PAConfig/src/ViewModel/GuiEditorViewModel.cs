using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Gurock.SmartInspect;
using PAConfigModel.Models;
using System.Linq;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// Editor for the display date format and timeout. Any plain property change marks pending
    /// changes.
    /// </summary>
    public class GuiEditorViewModel : ViewModelBase
    {
        private bool _timeoutEnabled;
        private bool _pendingChanges;
        private bool executingFinish = false;

        private GuiItem guiItem;
        private GuiItem untouchedValues;

        public GuiEditorViewModel(GuiItem gui_item)
        {
            guiItem = gui_item;
            untouchedValues = (GuiItem)guiItem.Clone();
            // A timeout below 10 is taken to mean the timeout is off.
            if (guiItem.Timeout < 10)
            {
                _timeoutEnabled = false;
            }
            else
            {
                _timeoutEnabled = true;
            }
        }

        /// <summary>
        /// Every plain notification sets PendingChanges, including the ones raised during cancel.
        /// </summary>
        public override void RaisePropertyChanged(string propertyName = null)
        {
            this.PendingChanges = true;
            base.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// The four-argument overload skips the pending flag, otherwise raising PendingChanges
        /// would set the flag true again.
        /// </summary>
        public override void RaisePropertyChanged<T>(string propertyName, T oldValue, T newValue, bool broadcast)
        {
            base.RaisePropertyChanged(propertyName);
        }

        public string DateFormat
        {
            get
            {
                return guiItem.DateFormat;
            }
            set
            {
                guiItem.DateFormat = value;
                RaisePropertyChanged("DateFormat");
            }
        }

        public int Timeout
        {
            get
            {
                return guiItem.Timeout;
            }
            set
            {
                // Values below 10 switch the timeout off, and that setter forces the stored value
                // to 0, for example 5 becomes 0.
                TimeoutEnabled = (value >= 10);
                if (TimeoutEnabled) guiItem.Timeout = value;
                RaisePropertyChanged("Timeout");
            }
        }

        public bool TimeoutEnabled
        {
            get
            {
                return _timeoutEnabled;
            }
            set
            {
                bool oldValue = _timeoutEnabled;
                _timeoutEnabled = value;
                if (_timeoutEnabled == false)
                {
                    guiItem.Timeout = 0;
                }
                // Switching on from off starts at 60. Setting true while already on keeps the
                // current value.
                if (_timeoutEnabled == true && oldValue == false)
                {
                    guiItem.Timeout = 60;
                }
                RaisePropertyChanged("Timeout");
                RaisePropertyChanged("TimeoutEnabled");
            }
        }


        public bool PendingChanges
        {
            get
            {
                return _pendingChanges;
            }
            set
            {
                if (_pendingChanges == value)
                    return;
                bool oldValue = _pendingChanges;
                _pendingChanges = value;
                if (_pendingChanges == false)
                {
                    // Signal that executeFinishCmd has completed and we are ready to handle new changes
                    executingFinish = false;
                }
                RaisePropertyChanged("PendingChanges", oldValue, _pendingChanges, broadcast: false);
            }
        }

        public string RootHeader
        {
            get
            {
                return $"{guiItem.RootHeader}/{guiItem.Header}";
            }
        }

        private RelayCommand _finishCommand;

        public RelayCommand FinishCommand
        {
            get
            {
                return _finishCommand
                    ?? (_finishCommand = new RelayCommand(OnFinishCmd, CanFinish));
            }
        }

        private bool CanFinish()
        {
            // Don't even look at changes if we're in the middle of finishing
            if (executingFinish)
            {
                return false;
            }
            return PendingChanges;
        }

        private void OnFinishCmd()
        {
            // Don't do finish if we already are finishing, clicking too fast
            if (executingFinish)
            {
                return;
            }
            // We are executing this command, block new queuing until we're done
            executingFinish = true;
            // Resets the baseline before sending so that cancel afterwards returns to the saved
            // values.
            untouchedValues = (GuiItem)guiItem.Clone();
            SiAuto.Main.LogObject(Level.Debug, "Saving GUI settings", guiItem);
            Messenger.Default.Send((GuiItem)guiItem.Clone(), "saveGuiSettings");
            // Set PendingChanges so the UI is remotely aware of it being complete, and can go back to saying no pending changes
            // (Allows us to queue up more changes)
            PendingChanges = false;
        }

        private RelayCommand _cancelCommand;

        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand
                    ?? (_cancelCommand = new RelayCommand(OnCancelCmd, CanCancel));
            }
        }

        private bool CanCancel()
        {
            // Don't even look at changes if we're in the middle of finishing
            if (executingFinish)
            {
                return false;
            }
            return PendingChanges;
        }


        private void OnCancelCmd()
        {
            // Return untouched values, and plug into the fields from the model
            // guard for the time being for runtimes where untouchedValues has not
            // yet been established.
            if (untouchedValues != null)
            {
                this.DateFormat = untouchedValues.DateFormat;
                // Restoring the timeout through its setter also updates TimeoutEnabled to match.
                this.Timeout = untouchedValues.Timeout;
            }

            // No pending changes anymore
            PendingChanges = false;
        }
    }
}
