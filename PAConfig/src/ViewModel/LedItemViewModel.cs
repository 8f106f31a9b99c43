/*
 * Edits the LED settings of one item: brightness mode, brightness limits and fault type. The
 * constructor clones the item as a baseline, builds fixed option lists for mode and fault, and
 * maps the item's stored strings onto those options. Setters write straight into the item;
 * FinishCommand compares the item with the baseline and, when they differ, takes a new baseline
 * and sends a clone under "saveLedSettings". CancelCommand restores the item from the baseline,
 * and Cleanup runs it so unsaved edits are reverted.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.CommandWpf;
using Gurock.SmartInspect;
using PAConfigData.Enums;
using PAConfigModel.Models;
using System.Windows;
using PAConfigData.Interfaces;
using PACommon;
using System.Runtime.CompilerServices;


namespace PAConfig.ViewModel
{
    /// <summary>
    /// This class contains properties and commands that the view can data bind to.
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class LedItemViewModel : ViewModelBase
    {
        /// <summary>
        /// The item being edited; every setter writes into it directly.
        /// </summary>
        private LedItem ledItem;
        /// <summary>
        /// Baseline for change detection and cancel; replaced after each save.
        /// </summary>
        private LedItem originalValues;

        /// <summary>
        /// Its Source is the list built by GetModes, which SelectMode casts back to a collection to
        /// search.
        /// </summary>
        CollectionViewSource modes;
        private LedBrightnessMode selectedLedMode;
        /// <summary>
        /// Item1 is the display text and Item2 the value written to FaultType.
        /// </summary>
        private Tuple<string, string> selectedFault;
        CollectionViewSource faults;

        private bool pendingChanges;

        /// <summary>
        /// ViewModelconstructor for LedItemViewModel.
        /// </summary>
        public LedItemViewModel(LedItem ledItem)
        {
            this.ledItem = ledItem;

            // store initial values to revert changes if necessary
            this.originalValues = (LedItem)ledItem.Clone();

            modes = new CollectionViewSource
            {
                Source = GetModes()
            };

            faults = new CollectionViewSource
            {
                Source = GetFaults()
            };

            // Fields are set directly so the item is not written and no change notice is raised;
            // an empty or unknown stored string gives a null selection.
            selectedLedMode = SelectMode(this.ledItem.Mode);
            selectedFault = SelectFault(this.ledItem.FaultType);
        }

        #region Cleanup

        /// <summary>
        /// Performs common disposal routines 
        /// </summary>
        public override void Cleanup()
        {
            // Reverts unsaved edits; does nothing when PendingChanges is false, since Cancel
            // cannot execute then.
            ExecuteCancelCommand();
            base.Cleanup();
        }
        #endregion

        public CollectionViewSource Modes
        {
            get
            {
                return modes;
            }
        }

        public LedBrightnessMode SelectedLedMode
        {
            get
            {
                return this.selectedLedMode;
            }

            set
            {
                this.selectedLedMode = value;
                // Stores the enum name, e.g. LedMode.master becomes "master".
                this.ledItem.Mode = this.selectedLedMode.Mode.ToString();
                RaisePropertyChanged("SelectedLedMode");
            }
        }

        public uint? Brightness
        {
            get
            {
                return this.ledItem.Brightness;
            }
            set
            {
                this.ledItem.Brightness = value;
                RaisePropertyChanged("Brightness");
            }
        }

        public uint? MinBrightness
        {
            get
            {
                return this.ledItem.MinBrightness;
            }
            set
            {
                this.ledItem.MinBrightness = value;
                RaisePropertyChanged("MinBrightness");
            }
        }

        public Tuple<string, string> SelectedFault
        {
            get
            {
                return this.selectedFault;
            }
            set
            {
                this.selectedFault = value;
                // A null selection clears FaultType.
                this.ledItem.FaultType = this.selectedFault?.Item2;
                RaisePropertyChanged("SelectedFault");
            }
        }


        public CollectionViewSource Faults
        {
            get
            {
                return this.faults;
            }
        }

        public string RootHeader
        {
            // E.g. root header "Dev1" and header "LED" give "Dev1/LED".
            get { return this.ledItem.RootHeader + "/" + this.ledItem.Header; }
        }

        public bool PendingChanges
        {
            get { return this.pendingChanges; }
            set
            {
                if (this.pendingChanges == value)
                {
                    return;
                }
                bool oldValue = this.pendingChanges;
                this.pendingChanges = value;
                // Uses the MVVM Light overload carrying old and new values; false means the change
                // is not broadcast through the messenger.
                RaisePropertyChanged(nameof(PendingChanges), oldValue, this.pendingChanges, false);
            }
        }

        public bool IsEditable
        {
            get { return this.ledItem.IsEditable; }
        }

        #region Get LED values

        private static List<LedBrightnessMode> GetModes()
        {
            // List order is the order the options appear in the view.
            return new List<LedBrightnessMode>
            {
                new LedBrightnessMode { Name = "Local Controlled Brightness", Mode = LedMode.local },
                new LedBrightnessMode { Name = "Master Controlled Brightness", Mode = LedMode.master },
                new LedBrightnessMode { Name = "Local Ambient light sensor Controlled Brightness", Mode = LedMode.sensor }
            };

        }

        private static List<Tuple<string, string>> GetFaults()
        {
            return new List<Tuple<string, string>>
            {
                new Tuple<string, string>("Global faults", "global"),
                new Tuple<string, string>("Local faults", "local")
            };
        }

        private LedBrightnessMode SelectMode(string mode)
        {
            // Compares the enum name with ordinal equality, so "sensor" matches but "Sensor" gives
            // null.
            if (!string.IsNullOrEmpty(mode))
            {
                foreach (var item in modes.Source as ICollection<LedBrightnessMode>)
                {
                    if (item.Mode.ToString().Equals(mode))
                        return item;
                }
            }
            return null;
        }

        private Tuple<string, string> SelectFault(string fault)
        {
            if (!string.IsNullOrEmpty(fault))
            {
                foreach (var item in faults.Source as ICollection<Tuple<string, string>>)
                {
                    // Matches the stored value in Item2, e.g. "global", not the display text.
                    if (item.Item2.Equals(fault))
                        return item;
                }
            }
            return null;
        }

        #endregion

        #region Command handling

        #region Finish

        RelayCommand _finishCommand;

        /// <summary>
        /// Gets the Finish command.
        /// </summary>
        public RelayCommand FinishCommand
        {
            get
            {
                return _finishCommand
                    ?? (_finishCommand = new RelayCommand(ExecuteFinishCommand, CanExecuteFinishCommand));
            }
        }

        void ExecuteFinishCommand()
        {
            // Checks again so a direct call with no changes sends nothing; the check also
            // refreshes PendingChanges.
            if (!this.FinishCommand.CanExecute(null))
                return;

            // Re-baselining before the send means the next CanExecute query finds no difference
            // and clears PendingChanges.
            this.originalValues = (LedItem)this.ledItem.Clone();

            SiAuto.Main.LogObject(Level.Debug, "Saving LED settings", this.ledItem);
            // Sends a clone rather than the item that stays bound to the view.
            Messenger.Default.Send((LedItem)this.ledItem.Clone(), "saveLedSettings");
        }

        bool CanExecuteFinishCommand()
        {
            if (this.ledItem == null)
                return false;
            // Each CanExecute query recomputes PendingChanges by comparing the item with the
            // baseline, so the flag follows command queries rather than the setters.
            this.PendingChanges = !this.ledItem.Equals(this.originalValues);
            return this.PendingChanges;
        }
        #endregion
        #region Cancel

        RelayCommand _cancelCommand;

        /// <summary>
        /// Gets the Cancel command.
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand
                    ?? (_cancelCommand = new RelayCommand(ExecuteCancelCommand, CanExecuteCancelCommand));
            }
        }

        void ExecuteCancelCommand()
        {
            // Depends on PendingChanges, which only FinishCommand's CanExecute keeps up to date.
            if (!this.CancelCommand.CanExecute(null))
                return;

            // Reverts the mode directly and the rest through the public setters so the view and
            // the item are updated together.
            this.selectedLedMode = this.SelectMode(this.originalValues.Mode);
            // Copies the stored string from the baseline instead of using the option, so a mode
            // with no matching option is still restored.
            this.ledItem.Mode = this.originalValues.Mode;
            RaisePropertyChanged("SelectedLedMode");
            // These go through the public setters, which write the item and raise change notices.
            this.Brightness = this.originalValues.Brightness;
            this.MinBrightness = this.originalValues.MinBrightness;
            this.SelectedFault = this.SelectFault(this.originalValues.FaultType);
        }

        bool CanExecuteCancelCommand()
        {
            // No comparison of its own; it relies on the last value computed by
            // CanExecuteFinishCommand.
            return this.PendingChanges;
        }
        #endregion
        #endregion
    }
}
