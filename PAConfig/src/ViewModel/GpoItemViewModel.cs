/*
 * Edits a GpoItem in place for a settings view, offers fixed lists of idle and fail modes for
 * selection, and tracks changes against a snapshot taken from Clone. The Finish command's
 * can-execute check recomputes PendingChanges by comparing the item with that snapshot. Finish
 * then renews the snapshot and sends a clone on the "saveGpoSettings" token, while Cancel writes
 * the snapshot back through the property setters. Both commands stay disabled while the item has
 * any output actions. Cleanup runs Cancel so that unsaved edits do not stay on the shared item.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Gurock.SmartInspect;
using PAConfigModel.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PAConfig.ViewModel
{
    public class GpoItemViewModel : ViewModelBase
    {
        private GpoItem gpoItem;
        private GpoItem originalValues;
        private List<GpoIdleState> idleModes;

        private List<GpoIdleState> failModes;

        private bool pendingChanges;

        public GpoItemViewModel(GpoItem gpoItem)
        {
            this.gpoItem = gpoItem;
            // The snapshot is taken before the idle-mode default below is applied, so it keeps an
            // empty IdleMode while the edited item gets "normal_open".
            originalValues = (GpoItem)this.gpoItem.Clone();
            idleModes = GetIdleModes();
            // GetFailModes reads the item's XPath, so it must run after gpoItem has been assigned.
            failModes = GetFailModes();
            if (string.IsNullOrEmpty(this.gpoItem.IdleMode))
            {
                gpoItem.IdleMode = "normal_open";
            }
        }

        public override void Cleanup()
        {
            // Reverting goes through CancelCommand's checks, so nothing is reverted when no
            // changes are pending or the item has output actions.
            ExecuteCancelCommand();
            base.Cleanup();
        }

        public uint GpoDelay
        {
            get
            {
                return gpoItem.GpoDelay;
            }
            set
            {
                if (value == gpoItem.GpoDelay) return;
                gpoItem.GpoDelay = value;
                RaisePropertyChanged("GpoDelay");
            }
        }

        public List<GpoIdleState> IdleModes
        {
            get
            {
                return idleModes;
            }
            set
            {
                idleModes = value;
            }
        }

        public string SelectedIdleMode
        {
            get
            {
                return gpoItem.IdleMode;
            }
            set
            {
                if (gpoItem.IdleMode == value) return;
                gpoItem.IdleMode = value;
                RaisePropertyChanged("SelectedIdleMode");
            }
        }

        public List<GpoIdleState> FailModes
        {
            get
            {
                return failModes;
            }
            set
            {
                failModes = value;
            }
        }

        public string SelectedFailMode
        {
            get
            {
                return gpoItem.FailMode;
            }
            set
            {
                if (gpoItem.FailMode == value) return;
                gpoItem.FailMode = value;
                RaisePropertyChanged("SelectedFailMode");
            }
        }

        public double? LimitHigh
        {
            get
            {
                return gpoItem.LimitHigh;
            }
            set
            {
                // Non-null values are rounded to two decimals before comparing, e.g. 1.004 is
                // stored as 1.0, so setting it when the limit is already 1.0 does nothing. A null
                // value clears the limit and is compared unrounded.
                if (value.HasValue)
                {
                    if (Math.Round(value.Value, 2) == gpoItem.LimitHigh)
                        return;
                    gpoItem.LimitHigh = Math.Round(value.Value, 2);
                }
                else
                {
                    if (value == gpoItem.LimitHigh)
                        return;
                    gpoItem.LimitHigh = value;
                }

                RaisePropertyChanged("LimitHigh");
            }
        }

        public double? LimitLow
        {
            get
            {
                return gpoItem.LimitLow;
            }
            set
            {
                if (value.HasValue)
                {
                    if (Math.Round(value.Value, 2) == gpoItem.LimitLow)
                        return;
                    gpoItem.LimitLow = Math.Round(value.Value, 2);
                }
                else
                {
                    if (value == gpoItem.LimitLow)
                        return;
                    gpoItem.LimitLow = value;
                }
                RaisePropertyChanged("LimitLow");
            }
        }

        public bool IsAdvancedVisible
        {
            get
            {
                // A null limit counts as not set, so the advanced section shows only when at least
                // one limit has a value.
                return LimitLow.HasValue || LimitHigh.HasValue;
            }
        }

        public string RootHeader
        {
            get
            {
                return gpoItem.RootHeader + "/" + gpoItem.Header;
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
            if (!FinishCommand.CanExecute(null))
                return;

            originalValues = (GpoItem)gpoItem.Clone();
            SiAuto.Main.LogObject(Level.Debug, "Saving GPO settings", gpoItem);
            Messenger.Default.Send((GpoItem)gpoItem.Clone(), "saveGpoSettings");
        }

        private bool CanExecuteFinishCommand()
        {
            if (gpoItem == null) return false;
            // This side effect keeps PendingChanges current for CanExecuteCancelCommand, which
            // only reads the flag.
            PendingChanges = !gpoItem.Equals(originalValues);

            // A pending change cannot be saved while OutputActions has entries; Count is read
            // without a null check, so the list must exist.
            return (PendingChanges && gpoItem.OutputActions.Count == 0);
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


            // Each field is restored through its setter so it raises its own notification; setters
            // skip fields already equal to the snapshot, and the limits take the snapshot's stored
            // values.
            GpoDelay = originalValues.GpoDelay;
            SelectedIdleMode = originalValues.IdleMode;
            SelectedFailMode = originalValues.FailMode;
            LimitHigh = originalValues.LimitHigh;
            LimitLow = originalValues.LimitLow;
        }

        private bool CanExecuteCancelCommand()
        {
            return (PendingChanges && gpoItem.OutputActions.Count == 0);
        }

        /// <summary>
        /// Static because the idle modes do not depend on the item; the display text comes first
        /// and the stored value second.
        /// </summary>
        private static List<GpoIdleState> GetIdleModes()
        {
            return new List<GpoIdleState>()
            {
                new GpoIdleState("Normally Open", "normal_open"),
                new GpoIdleState("Normally Closed", "normal_closed")
            };
        }

        /// <summary>
        /// The first two entries are the same for every output, and "Idle State" stores an empty
        /// string. An XPath containing "gpio" gets High/Low labels and any other gets Open/Closed,
        /// but both pairs store "open" and "closed".
        /// </summary>
        private List<GpoIdleState> GetFailModes()
        {
            List<GpoIdleState> default_fail_modes = new List<GpoIdleState>();
            default_fail_modes.Add(new GpoIdleState("Idle State", ""));
            default_fail_modes.Add(new GpoIdleState("No Change", "current"));
            if (gpoItem.XPath.Contains("gpio"))
            {
                default_fail_modes.Add(new GpoIdleState("High", "open"));
                default_fail_modes.Add(new GpoIdleState("Low", "closed"));
            } else
            {
                default_fail_modes.Add(new GpoIdleState("Open", "open"));
                default_fail_modes.Add(new GpoIdleState("Closed", "closed"));
            }
            return default_fail_modes;
        }
    }

}
