/*
 * Edits the four priority lower limits of one PriorityMapItem in place and keeps them in strictly
 * ascending order: Emergency, then Urgent, then Normal, then NonUrgent. A clone of the item, taken
 * at construction and again after each Finish, is the baseline that Cancel writes back. Every
 * property notification except PendingChanges marks the editor dirty through the
 * RaisePropertyChanged override. Both commands are enabled only while the editor is dirty and no
 * Finish is running. Finish sends the item's XPath and config string over the default messenger
 * under the "setSipPriorities" token, then clears the dirty flag.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using PAConfigModel.Models;
using GalaSoft.MvvmLight.Messaging;

namespace PAConfig.ViewModel
{
    public class PriorityMapEditorViewModel : ViewModelBase
    {
        private PriorityMapItem _priorityMapItem;
        /// <summary>
        /// Baseline for Cancel, cloned from the edited item. It is replaced after every Finish, so
        /// Cancel never goes back past the last values that were sent.
        /// </summary>
        private PriorityMapItem _untouchedValues;
        /// <summary>
        /// True only inside ExecuteFinishCommand. It is set there and cleared when PendingChanges
        /// turns false at the end. While it is set, both commands report that they cannot execute.
        /// </summary>
        private bool executingFinish = false;

        public const string PendingChangesPropertyName = "PendingChanges";
        private bool _pendingChanges = false;

        public const string EmergencyLimitPropertyName = "EmergencyLimit";
        public const string UrgentLimitPropertyName = "UrgentLimit";
        public const string NormalLimitPropertyName = "NormalLimit";
        public const string NonUrgentLimitPropertyName = "NonUrgentLimit";

        public PriorityMapEditorViewModel(PriorityMapItem priorityMapItem)
        {
            _priorityMapItem = priorityMapItem;
            _untouchedValues = (PriorityMapItem)priorityMapItem.Clone();
            _pendingChanges = false;
        }

        #region Cleanup
        public override void Cleanup()
        {
            base.Cleanup();
        }
        #endregion Cleanup

        #region Raise Property Changed
        /// <summary>
        /// Any notification for another property sets PendingChanges, including the ones Cancel
        /// raises. The PendingChanges name is excluded so that the flag's own notification cannot
        /// set it back to true.
        /// </summary>
        public override void RaisePropertyChanged(string propertyName = null)
        {
            if (propertyName != PendingChangesPropertyName)
            {
                PendingChanges = true;
            }

            base.RaisePropertyChanged(propertyName);
        }
        #endregion Raise Property Changed

        #region Properties
        public bool PendingChanges
        {
            get { return _pendingChanges; }

            set
            {
                if (_pendingChanges == value)
                {
                    return;
                }

                bool oldValue = _pendingChanges;
                _pendingChanges = value;

                // Clearing the dirty flag also ends a running Finish, so the two flags go back to
                // false together.
                if (!_pendingChanges)
                {
                    executingFinish = false;
                }

                RaisePropertyChanged(PendingChangesPropertyName, oldValue, _pendingChanges, false);
            }
        }

        public Int32 EmergencyLimit
        {
            get { return _priorityMapItem.EmergencyLowLimit; }

            set
            {
                if (_priorityMapItem.EmergencyLowLimit == value)
                {
                    return;
                }

                // A new emergency limit must stay below the urgent limit and has no lower bound. A
                // rejected value is dropped without any notification, so nothing is marked dirty.
                if (value >= _priorityMapItem.UrgentLowLimit)
                {
                    return;
                }

                _priorityMapItem.EmergencyLowLimit = value;
                RaisePropertyChanged(EmergencyLimitPropertyName);
            }
        }

        public Int32 UrgentLimit
        {
            get { return _priorityMapItem.UrgentLowLimit; }

            set
            {
                if (_priorityMapItem.UrgentLowLimit == value)
                {
                    return;
                }

                // The urgent limit must lie strictly between its neighbours. With limits 10, 20,
                // 30, 40, setting 10 or 30 is ignored and 25 is accepted.
                if (value <= _priorityMapItem.EmergencyLowLimit || value >= _priorityMapItem.NormalLowLimit)
                {
                    return;
                }

                _priorityMapItem.UrgentLowLimit = value;
                RaisePropertyChanged(UrgentLimitPropertyName);
            }
        }

        public Int32 NormalLimit
        {
            get { return _priorityMapItem.NormalLowLimit; }

            set
            {
                if (_priorityMapItem.NormalLowLimit == value)
                {
                    return;
                }

                // The normal limit follows the same strict rule: it must stay above the urgent
                // limit and below the non-urgent limit.
                if (value <= _priorityMapItem.UrgentLowLimit || value >= _priorityMapItem.NonUrgentLowLimit)
                {
                    return;
                }

                _priorityMapItem.NormalLowLimit = value;
                RaisePropertyChanged(NormalLimitPropertyName);
            }
        }

        public Int32 NonUrgentLimit
        {
            get { return _priorityMapItem.NonUrgentLowLimit; }

            set
            {
                if (_priorityMapItem.NonUrgentLowLimit == value)
                {
                    return;
                }

                // The top limit has only a lower bound: it must stay above the normal limit.
                if (value <= _priorityMapItem.NormalLowLimit)
                {
                    return;
                }

                _priorityMapItem.NonUrgentLowLimit = value;
                RaisePropertyChanged(NonUrgentLimitPropertyName);
            }
        }

        public string RootHeader
        {
            get { return _priorityMapItem.ConfigurationViewHeader; }
        }
        #endregion Properties

        #region Commands
        #region Finish Command
        private RelayCommand _finishCommand;
        public RelayCommand FinishCommand
        {
            get
            {
                return _finishCommand
                    ?? (_finishCommand = new RelayCommand(ExecuteFinishCommand, CanExecuteFinishCommand));
            }
        }

        private bool CanExecuteFinishCommand()
        {
            // Both commands are disabled while Finish runs. Otherwise they are enabled only when
            // there are unsent edits.
            if (executingFinish)
            {
                return false;
            }

            return PendingChanges;
        }

        private void ExecuteFinishCommand()
        {
            if (executingFinish)
            {
                return;
            }

            // The order matters here. The message is built from the current values, then the
            // baseline is refreshed. Clearing PendingChanges comes last because it also resets
            // executingFinish.
            executingFinish = true;
            SendPriorityMapConfig();
            _untouchedValues = (PriorityMapItem)_priorityMapItem.Clone();
            PendingChanges = false;
        }
        #endregion Finish Command

        #region Cancel Command
        private RelayCommand _cancelCommand;
        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand
                    ?? (_cancelCommand = new RelayCommand(ExecuteCancelCommand, CaneExecuteCancelCommand));
            }
        }

        private bool CaneExecuteCancelCommand()
        {
            if (executingFinish)
            {
                return false;
            }

            return PendingChanges;
        }

        /// <summary>
        /// The saved values are written to the item directly, so the ordering check in the setters
        /// cannot reject one against a neighbour that has not been restored yet. The saved set
        /// was already in order, so the restored limits are too.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            _priorityMapItem.EmergencyLowLimit = _untouchedValues.EmergencyLowLimit;
            _priorityMapItem.UrgentLowLimit = _untouchedValues.UrgentLowLimit;
            _priorityMapItem.NormalLowLimit = _untouchedValues.NormalLowLimit;
            _priorityMapItem.NonUrgentLowLimit = _untouchedValues.NonUrgentLowLimit;
            // Each of these notifications sets PendingChanges through the override, so clearing
            // the flag must come after all four.
            RaisePropertyChanged(EmergencyLimitPropertyName);
            RaisePropertyChanged(UrgentLimitPropertyName);
            RaisePropertyChanged(NormalLimitPropertyName);
            RaisePropertyChanged(NonUrgentLimitPropertyName);
            PendingChanges = false;
        }
        #endregion Cancel Command
        #endregion Commands

        #region Private Methods

        private void SendPriorityMapConfig()
        {
            // The message payload pairs the item's XPath with its config string.
            KeyValuePair<string, string> priorityMap = new KeyValuePair<string, string>(_priorityMapItem.XPath, _priorityMapItem.GetConfigString());
            Messenger.Default.Send(priorityMap, "setSipPriorities");
        }

        #endregion Private Methods
    }
}
