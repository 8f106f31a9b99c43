/*
 * Holds one endpoint's backup-amplifier settings for a property editor that reads the Display and
 * Browsable attributes. There are two kinds of setting: which amplifier each of control outputs 4
 * to 6 covers and at what priority, and which amplifiers this endpoint backs up at priorities 1 to
 * 7 and on which control output. Each setter stores its field, pushes the change into the model
 * through _endpointItem.UpdateActiveAmp or UpdateActiveAmpLC, re-filters the matching selection
 * lists and raises OnPropertyChanged. The priority entries form a chain: clearing PRIn first
 * clears PRIn+1 through its own setter and then clears its control-output string. Control-output
 * strings are split by getEndpointFromCtrlOutputStr and getCOFromCtrlOutputStr, and only "CO1" to
 * "CO3" are mapped to "gpo1" to "gpo3".
 */
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using PAConfigModel.Models;
using System.Windows;
using Telerik.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;

namespace PAConfig.ViewModel
{
    public partial class EndpointItemViewModel: ViewModelBase
    {

        #region CO4
        /// <summary>
        /// Order 159 puts this entry just before the CO5 and CO6 entries (160-163) and the
        /// priority-chain entries (164-177). GroupName keeps it in one section with the control
        /// output 4 amplifier.
        /// </summary>
        [Display(
        Name = "Priority",
        Description = "Determines priority of which amplifier to take over in the event of multiple failures.\nRange 1-6, lower values have higher priority",
        Order = 159,
        GroupName = "Backup Amplifier Configuration for Control Output 4")]
        public int CO4Priority
        {
            get { return co4Priority; }
            set
            {
                // Equal values return before any model call. Because of this, the reset to 6 in
                // the CO5 and CO6 setters makes no extra UpdateActiveAmp call when the priority is
                // already 6.
                if (co4Priority == value)
                    return;

                // The field is written before the model call, so CO4Priority already returns the
                // new value while UpdateActiveAmp runs.
                co4Priority = value;
                // The currently selected CO4 amplifier goes in with the new priority, so the model
                // gets the amplifier and priority for gpo4 as one pair.
                _endpointItem.UpdateActiveAmp("gpo4", CO4, value);

            }
        }
        #endregion



        #region CO5
        [Display(
         Name = "Amplifier",
         Description = "Amplifier backed up by Control Output 5. Backup amplifier will trigger this control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
         Order = 160,
         GroupName = "Backup Amplifier Configuration for Control Output 5")]
        public AmplifierEndpoint CO5
        {
            get { return co5; }
            set
            {
                // The previous amplifier is kept so the setter can tell a first assignment
                // (previous null) from a replacement or a removal.
                var backup = co5;
                co5 = value;

                //if amplifier has been added, the CO might currently be in use -> notify about changes
                if (backup == null)
                {
                    // When control output 5 had no amplifier, BackupCoNotifyUser runs on an
                    // unawaited thread-pool task with the output name, the new amplifier and the
                    // previous null. On this path the setter itself calls neither UpdateActiveAmp,
                    // the filter refresh nor OnPropertyChanged.
                    Task.Run(() =>
                    {
                        BackupCoNotifyUser("CO5", value, backup);
                    });
                    // Returning here also means the setter finishes before the task has
                    // necessarily started or ended.
                    return;
                }

                // This branch is a removal (previous non-null, new null), and the priority falls
                // back to 6, the lowest of the 1-6 range. Example: at priority 3, the CO5Priority
                // setter stores 6 and calls UpdateActiveAmp("gpo5", null, 6); at priority 6 it
                // returns early, and only the call below reaches the model.
                if (co5 == null)
                {
                    CO5Priority = 6;
                    // CO5Priority's setter raises no notification itself, so it is raised here for
                    // the editor to show the reset value.
                    OnPropertyChanged(nameof(CO5Priority));
                }

                // This runs for both a replacement and a removal, and value may be null. There is
                // no equality check in this setter, so assigning the same amplifier again repeats
                // this call, the refresh and the notification.
                _endpointItem.UpdateActiveAmp("gpo5", value, CO5Priority);
                // The name of this output's list is passed so that
                // TriggerFiltersOnAmplifierListsByCO can re-filter the amplifier lists after the
                // selection changed.
                TriggerFiltersOnAmplifierListsByCO(nameof(AmplifierListCO5));
                // The change is raised only after the model and the lists are updated.
                OnPropertyChanged(nameof(CO5));
            }
        }

        [Display(
         Name = "Priority",
         Description = "Determines priority of which amplifier to take over in the event of multiple failures.\nRange 1-6, lower values have higher priority",
         Order = 161,
         GroupName = "Backup Amplifier Configuration for Control Output 5")]
        public int CO5Priority
        {
            get { return co5Priority; }
            set
            {
                // Skipping equal values keeps UpdateActiveAmp from being called for an unchanged
                // pair.
                if (co5Priority == value)
                    return;

                co5Priority = value;
                // Sends the current CO5 amplifier, which can be null right after a removal,
                // together with the new priority for gpo5.
                _endpointItem.UpdateActiveAmp("gpo5", CO5, value);

            }
        }
        #endregion

        #region CO6
        [Display(
         Name = "Amplifier",
         Description = "Amplifier backed up by Control Output 6. Backup amplifier will trigger this control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
         Order = 162,
         GroupName = "Backup Amplifier Configuration for Control Output 6")]
        public AmplifierEndpoint CO6
        {
            get { return co6; }
            set
            {
                // Same pattern as control output 5: the previous value decides between the
                // notification path and the model update path.
                var backup = co6;
                co6 = value;

                //if amplifier has been added, the CO might currently be in use -> notify about changes
                if (backup == null)
                {
                    // First assignment on control output 6: the notification runs on an unawaited
                    // task with "CO6", and the setter returns without updating the model or
                    // raising a change.
                    Task.Run(() =>
                    {
                        BackupCoNotifyUser("CO6", value, backup);
                    });
                    return;
                }

                // On removal, the CO6Priority setter resets the priority to 6. It reaches the
                // model only if the priority was not already 6.
                if (co6 == null)
                {
                    CO6Priority = 6;
                    // Raised here because the CO6Priority setter stores and forwards but does not
                    // notify.
                    OnPropertyChanged(nameof(CO6Priority));
                }

                // Registers the new amplifier, or null, on gpo6 with whatever priority is now
                // current, including the 6 set just above.
                _endpointItem.UpdateActiveAmp("gpo6", value, CO6Priority);
                // Re-filters the amplifier lists, identified by the name of control output 6's
                // list.
                TriggerFiltersOnAmplifierListsByCO(nameof(AmplifierListCO6));
                OnPropertyChanged(nameof(CO6));
            }
        }

        [Display(
         Name = "Priority",
         Description = "Determines priority of which amplifier to take over in the event of multiple failures.\nRange 1-6, lower values have higher priority",
         Order = 163,
         GroupName = "Backup Amplifier Configuration for Control Output 6")]
        public int CO6Priority
        {
            get { return co6Priority; }
            set
            {
                // An unchanged priority makes no model call.
                if (co6Priority == value)
                    return;

                co6Priority = value;
                // Pairs the new priority with the amplifier currently on CO6 for gpo6.
                _endpointItem.UpdateActiveAmp("gpo6", CO6, value);

            }
        }
        #endregion


        /// <summary>
        /// Browsable(false) keeps the list out of the editor. Every read runs SetAmplifierFilterCO1
        /// before returning the view source, so the filter is applied again each time a binding
        /// fetches it. The setter only swaps the reference and applies no filter.
        /// </summary>
        [Browsable(false)]
        public CollectionViewSource AmplifierListCO1
        {
            // The filter is applied before the field is returned, so the caller gets a view
            // filtered for the current state.
            get { SetAmplifierFilterCO1(); return amplifierListCO1; }
            set { amplifierListCO1 = value; }
        }

        /// <summary>
        /// Like the CO1 list, the filter is set again on each read and is not set on assignment.
        /// </summary>
        [Browsable(false)]
        public CollectionViewSource AmplifierListCO2
        {
            get { SetAmplifierFilterCO2(); return amplifierListCO2; }
            set { amplifierListCO2 = value; }
        }

        /// <summary>
        /// Reading the property is what re-applies the control output 3 filter.
        /// </summary>
        [Browsable(false)]
        public CollectionViewSource AmplifierListCO3
        {
            get { SetAmplifierFilterCO3(); return amplifierListCO3; }
            set { amplifierListCO3 = value; }
        }

        /// <summary>
        /// Each get calls SetAmplifierFilterCO4 first.
        /// </summary>
        [Browsable(false)]
        public CollectionViewSource AmplifierListCO4   
        {
            get { SetAmplifierFilterCO4(); return amplifierListCO4; }
            set { amplifierListCO4 = value; }
        }

        /// <summary>
        /// This is the list whose name the CO5 setter passes to TriggerFiltersOnAmplifierListsByCO.
        /// </summary>
        [Browsable(false)]
        public CollectionViewSource AmplifierListCO5
        {
            get { SetAmplifierFilterCO5(); return amplifierListCO5; }
            set { amplifierListCO5 = value; }
        }

        /// <summary>
        /// This is the list whose name the CO6 setter passes to TriggerFiltersOnAmplifierListsByCO.
        /// </summary>
        [Browsable(false)]
        public CollectionViewSource AmplifierListCO6 
        {
            get { SetAmplifierFilterCO6(); return amplifierListCO6; }
            set { amplifierListCO6 = value; }
        }
        /// <summary>
        /// First link of the priority chain. PRI1 to PRI7 each hold an amplifier this endpoint
        /// backs up, and PRInCO names the control output used for it.
        /// </summary>
        [Display(
         Name = "Amplifier",
         Description = "Amplifier to be backed up with priority 1. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
         Order = 164,
         GroupName = "Backed up Amplifier Priority 1")]
        public AmplifierEndpoint PRI1
        {
            get { return pri1; }
            set
            {
                // The previous amplifier tells a first assignment apart from a replacement, which
                // keeps the existing PRI1CO.
                AmplifierEndpoint backup = pri1;
                pri1 = value;


                // Only a change from null to an amplifier picks a control output automatically. If
                // PRI1 is set to null while already null, the switch and the clear-down below
                // still run.
                if (backup == null && value != null) //new priority backup added
                {
                    // Assigning through the property runs PRI1CO's setter, which unregisters any
                    // old output and registers the new amplifier on the chosen one. A null result
                    // is stored without any model call.
                    PRI1CO = getFirstAvailableBackupAmpCO(1);
                }

                
                //rewire selections everywhere
                switch (getCOFromCtrlOutputStr(PRI1CO))
                {
                    // Registers the amplifier, or null on removal, for _endpointItem at priority 1
                    // on the gpo output that matches the CO part of PRI1CO. On a first assignment
                    // this follows the PRI1CO setter's call, which used the endpoint taken from
                    // the string.
                    case "CO1":

                        _endpointItem.UpdateActiveAmpLC("pri1", value, 1, _endpointItem, "gpo1");
                        break;
                    case "CO2":

                        _endpointItem.UpdateActiveAmpLC("pri1", value, 1, _endpointItem, "gpo2");
                        break;
                    case "CO3":

                        _endpointItem.UpdateActiveAmpLC("pri1", value, 1, _endpointItem, "gpo3");
                        break;

                }

                // On removal, the switch above has already used the old PRI1CO. The string is
                // cleared only afterwards because clearing it first would leave the switch with no
                // case to match, and null would never be passed for that output.
                if (value == null)
                {
                    // A lower priority cannot outlive a higher one. PRI2 = null runs its setter,
                    // which unregisters priority 2 and then clears PRI3, and so on down the chain,
                    // so removing PRI1 empties every later entry.
                    if (pri2 != null)
                        PRI2 = null;

                    // With null, PRI1CO's setter skips its wiring block, stores null and raises
                    // the change. The control-output lists are not re-filtered on this path.
                    PRI1CO = null;
                }
                else
                {
                    // Amplifier lists are re-filtered only when an amplifier is set, passing the
                    // name of the priority 1 list.
                    TriggerFiltersOnAmplifierListsByPriority(nameof(AmplifierListPRI1));
                }
                // Raised last, after any cascade and any automatic control-output choice have
                // finished.
                OnPropertyChanged(nameof(PRI1));
            }
        }
        [Display(
         Name = "Control Output",
         Description = "Control Output of the backup amplifier used for backing up that is backed up with priority 1. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
         Order = 165,
         GroupName = "Backed up Amplifier Priority 1")]
        public string PRI1CO
        {
            get { return pri1CO; }
            set
            {
                // Wiring runs only for a real change to a non-null string. The same string, or
                // null, goes straight to storing the field.
                if (pri1CO != value && value != null)
                {
                    // If an output was already chosen, priority 1 is first unregistered there by
                    // passing null. PRI1CO still returns the old string here because pri1CO is
                    // assigned only at the end.
                    if (pri1CO != null)
                    {
                        // The endpoint and the CO number both come from the old control-output
                        // string, so the unregister targets the old endpoint as well as its old
                        // output.
                        var backupEndpoint = getEndpointFromCtrlOutputStr(PRI1CO);
                        {
                            switch (getCOFromCtrlOutputStr(PRI1CO))
                            {
                                case "CO1":
                                    _endpointItem.UpdateActiveAmpLC("pri1", null, 1, backupEndpoint, "gpo1");
                                    break;
                                case "CO2":
                                    _endpointItem.UpdateActiveAmpLC("pri1", null, 1, backupEndpoint, "gpo2");
                                    break;
                                case "CO3":
                                    _endpointItem.UpdateActiveAmpLC("pri1", null, 1, backupEndpoint, "gpo3");
                                    break;
                            }
                        }
                    

                    }

                    // Registers the current PRI1 amplifier on the new output. Example: moving from
                    // a string with CO part "CO1" to one with "CO3" calls
                    // UpdateActiveAmpLC("pri1", null, 1, oldEndpoint, "gpo1") and then
                    // UpdateActiveAmpLC("pri1", PRI1, 1, newEndpoint, "gpo3").
                    var endpoint = getEndpointFromCtrlOutputStr(value);
                    var co = getCOFromCtrlOutputStr(value);
                    // A CO part outside CO1-CO3 matches no case, so nothing is registered, yet the
                    // string is still stored below.
                    switch (co)
                    {
                        case "CO1":
                            _endpointItem.UpdateActiveAmpLC("pri1", PRI1, 1, endpoint, "gpo1");
                            break;
                        case "CO2":
                            _endpointItem.UpdateActiveAmpLC("pri1", PRI1, 1, endpoint, "gpo2");
                            break;
                        case "CO3":
                            _endpointItem.UpdateActiveAmpLC("pri1", PRI1, 1, endpoint, "gpo3");
                            break;
                    }
                }

                // Stored after the model calls so the unregister step could read the previous
                // value through the property.
                pri1CO = value;
                // The control-output lists are re-filtered only for a non-null selection.
                if (value != null)
                    TriggerFiltersOnCtrlOutputLists(nameof(CtrlOutputListPRI1));
                // Raised even when the value did not change, because the notification sits outside
                // the change check.
                OnPropertyChanged(nameof(PRI1CO));
            }
        }
        /// <summary>
        /// Second link of the chain. PRI1's removal clears this entry, and clearing this entry
        /// clears PRI3.
        /// </summary>
        [Display(
         Name = "Amplifier",
         Description = "Amplifier that is backed up with priority 2. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
         Order = 166,
         GroupName = "Backed up Amplifier Priority 2")]
        public AmplifierEndpoint PRI2
        {
            get { return pri2; }
            set
            {
                // The previous value is used only to detect a first assignment, which triggers the
                // automatic output choice.
                AmplifierEndpoint backup = pri2;
                pri2 = value;

                // Priorities 1 to 3 take their first output from getFirstAvailableBackupAmpCO with
                // their own priority number.
                if (backup == null && value != null) //new priority backup added
                {
                    PRI2CO = getFirstAvailableBackupAmpCO(2);

                }

                //rewire selections everywhere
                switch (getCOFromCtrlOutputStr(PRI2CO))
                {
                    case "CO1":
                        // Example: removing PRI2 while the CO part of PRI2CO is "CO2" calls
                        // UpdateActiveAmpLC("pri2", null, 2, _endpointItem, "gpo2"), then sets
                        // PRI3 to null if it is set, then clears PRI2CO.
                        _endpointItem.UpdateActiveAmpLC("pri2", value, 2, _endpointItem, "gpo1");
                        break;
                    case "CO2":
                        _endpointItem.UpdateActiveAmpLC("pri2", value, 2, _endpointItem, "gpo2");
                        break;
                    case "CO3":
                        _endpointItem.UpdateActiveAmpLC("pri2", value, 2, _endpointItem, "gpo3");
                        break;

                }


                // The order matters here too: the old output has already been used above, and only
                // now are the lower priority and the string cleared.
                if (value == null)
                {
                    // Clearing PRI3 through its setter carries the cascade on to PRI4 and beyond.
                    if (pri3 != null)
                        PRI3 = null;

                    // A null string skips the wiring in PRI2CO's setter and only stores and
                    // notifies.
                    PRI2CO = null;
                }
                else
                {
                    // Re-filters using the name of the priority 2 amplifier list, and only for a
                    // non-null amplifier.
                    TriggerFiltersOnAmplifierListsByPriority(nameof(AmplifierListPRI2));
                }
                OnPropertyChanged(nameof(PRI2));
               
                
            }
        }
        [Display(
         Name = "Control Output",
         Description = "Control Output of the amplifier that is backed up with priority 2. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
         Order = 167,
         GroupName = "Backed up Amplifier Priority 2")]
        public string PRI2CO
        {
            get { return pri2CO; }
            set
            {
                // Nothing reaches the model unless the string changes to a non-null value.
                if (pri2CO != value && value != null)
                {
                    // Priority 2 is unregistered from the old endpoint and output before it is
                    // registered on the new one.
                    if (pri2CO != null)
                    {
                        // The old string is read through the property, which still returns it
                        // because pri2CO is assigned at the end.
                        var backupEndpoint = getEndpointFromCtrlOutputStr(PRI2CO);
                        {
                            switch (getCOFromCtrlOutputStr(PRI2CO))
                            {
                                case "CO1":
                                    _endpointItem.UpdateActiveAmpLC("pri2", null, 2, backupEndpoint, "gpo1");
                                    break;

                                case "CO2":
                                    _endpointItem.UpdateActiveAmpLC("pri2", null, 2, backupEndpoint, "gpo2");
                                    break;
                                case "CO3":
                                    _endpointItem.UpdateActiveAmpLC("pri2", null, 2, backupEndpoint, "gpo3");
                                    break;
                            }
                        }


                    }

                    // Registers PRI2, which may be null if only the output is being chosen, on the
                    // endpoint and gpo that the new string names.
                    var endpoint = getEndpointFromCtrlOutputStr(value);
                    var co = getCOFromCtrlOutputStr(value);
                    switch (co)
                    {
                        case "CO1":
                            _endpointItem.UpdateActiveAmpLC("pri2", PRI2, 2, endpoint, "gpo1");
                            break;
                        case "CO2":
                            _endpointItem.UpdateActiveAmpLC("pri2", PRI2, 2, endpoint, "gpo2");
                            break;
                        case "CO3":
                            _endpointItem.UpdateActiveAmpLC("pri2", PRI2, 2, endpoint, "gpo3");
                            break;
                    }
                }

                // Assigned last so the unregister block above could see the previous selection.
                pri2CO = value;
                // The priority 2 control-output list is re-filtered only when a non-null string is
                // stored.
                if (value != null)
                    TriggerFiltersOnCtrlOutputLists(nameof(CtrlOutputListPRI2));
                OnPropertyChanged(nameof(PRI2CO));
            }
        }
        [Display(
         Name = "Amplifier",
         Description = "Amplifier that is backed up with priority 3. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
         Order = 168,
         GroupName = "Backed up Amplifier Priority 3")]
        public AmplifierEndpoint PRI3
        {
            get { return pri3; }
            set
            {
                // The previous amplifier is kept only to see whether this is a first assignment.
                AmplifierEndpoint backup = pri3;
                pri3 = value;


                // Only a null-to-amplifier transition chooses an output, through
                // getFirstAvailableBackupAmpCO(3) and PRI3CO's setter.
                if (backup == null && value != null) //new priority backup added
                {
                    PRI3CO = getFirstAvailableBackupAmpCO(3);
                }

                //rewire selections everywhere
                switch (getCOFromCtrlOutputStr(PRI3CO))
                {
                    // Like priorities 1 and 2, priority 3 is registered for _endpointItem rather
                    // than for the endpoint taken from the PRI3CO string.
                    case "CO1":
                        _endpointItem.UpdateActiveAmpLC("pri3", value, 3, _endpointItem, "gpo1");
                        break;

                    case "CO2":
                        _endpointItem.UpdateActiveAmpLC("pri3", value, 3, _endpointItem, "gpo2");
                        break;
                    case "CO3":
                        _endpointItem.UpdateActiveAmpLC("pri3", value, 3, _endpointItem, "gpo3");
                        break;

                }
                // On removal the switch has already passed null for the old output, so clearing
                // the string now loses nothing.
                if (value == null)
                {
                    // The cascade continues to PRI4, whose setter clears PRI5, and so on.
                    if (pri4 != null)
                        PRI4 = null;

                    // Stores null without any model call and raises the change.
                    PRI3CO = null;
                }
                else
                {
                    // The amplifier lists are re-filtered using the priority 3 list name.
                    TriggerFiltersOnAmplifierListsByPriority(nameof(AmplifierListPRI3));
                }
                OnPropertyChanged(nameof(PRI3));
            }
        }

        [Display(
         Name = "Control Output",
         Description = "Control Output of the amplifier that is backed up with priority 3. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
         Order = 169,
         GroupName = "Backed up Amplifier Priority 3")]
        public string PRI3CO
        {
            get { return pri3CO; }
            set
            {
                // An unchanged or null string skips all UpdateActiveAmpLC calls.
                if (pri3CO != value && value != null)
                {
                    if (pri3CO != null)
                    {
                        // The endpoint comes from the old string so that the unregister goes to
                        // the endpoint that was used before.
                        var backupEndpoint = getEndpointFromCtrlOutputStr(PRI3CO);
                        {
                            switch (getCOFromCtrlOutputStr(PRI3CO))
                            {
                                case "CO1":
                                    _endpointItem.UpdateActiveAmpLC("pri3", null, 3, backupEndpoint, "gpo1");
                                    break;

                                case "CO2":
                                    _endpointItem.UpdateActiveAmpLC("pri3", null, 3, backupEndpoint, "gpo2");
                                    break;
                                case "CO3":
                                    _endpointItem.UpdateActiveAmpLC("pri3", null, 3, backupEndpoint, "gpo3");
                                    break;
                            }
                        }


                    }

                    // Registers PRI3 on the new output. An unknown CO part leaves the model
                    // untouched.
                    var endpoint = getEndpointFromCtrlOutputStr(value);
                    var co = getCOFromCtrlOutputStr(value);
                    switch (co)
                    {
                        case "CO1":
                            _endpointItem.UpdateActiveAmpLC("pri3", PRI3, 3, endpoint, "gpo1");
                            break;
                        case "CO2":
                            _endpointItem.UpdateActiveAmpLC("pri3", PRI3, 3, endpoint, "gpo2");
                            break;
                        case "CO3":
                            _endpointItem.UpdateActiveAmpLC("pri3", PRI3, 3, endpoint, "gpo3");
                            break;
                    }
                }

                

                // pri3CO changes only after both model steps, keeping the property's old value
                // visible to them.
                pri3CO = value;
                if (value != null)
                    TriggerFiltersOnCtrlOutputLists(nameof(CtrlOutputListPRI3));
                OnPropertyChanged(nameof(PRI3CO));
            }
        }

        [Display(
         Name = "Amplifier",
         Description = "Amplifier that is backed up with priority 4. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
         Order = 170,
         GroupName = "Backed up Amplifier Priority 4")]
        public AmplifierEndpoint PRI4
        {
            get { return pri4; }
            set
            {
                // The previous amplifier is compared only against null.
                AmplifierEndpoint backup = pri4;
                pri4 = value;


                if (backup == null && value != null) //new priority backup added
                {
                    // From priority 4 on, the first output comes from
                    // getFirstAvailableCOByPriority(4) instead of getFirstAvailableBackupAmpCO.
                    PRI4CO = getFirstAvailableCOByPriority(4);
                }

                // Priorities 4 to 7 resolve the endpoint from their control-output string and pass
                // it on, as their CO setters do. Priorities 1 to 3 pass _endpointItem instead.
                EndpointItem endpoint = getEndpointFromCtrlOutputStr(PRI4CO);
                //rewire selections everywhere
                switch (getCOFromCtrlOutputStr(PRI4CO))
                {
                    case "CO1":
                        // Registers the amplifier, or null on removal, at priority 4 on the
                        // resolved endpoint's gpo output.
                        _endpointItem.UpdateActiveAmpLC("pri4", value, 4, endpoint, "gpo1");
                        break;

                    case "CO2":
                        _endpointItem.UpdateActiveAmpLC("pri4", value, 4, endpoint, "gpo2");
                        break;
                    case "CO3":
                        _endpointItem.UpdateActiveAmpLC("pri4", value, 4, endpoint, "gpo3");
                        break;

                }

                // The string is cleared only after the switch above has sent null for the old
                // endpoint and output.
                if (value == null)
                {
                    // Hands the cascade on to PRI5, so no lower priority stays set once priority 4
                    // is removed.
                    if (pri5 != null)
                        PRI5 = null;

                    // The PRI4CO setter with null stores and notifies only.
                    PRI4CO = null;
                }
                else
                {
                    // The priority 4 amplifier list name is passed for re-filtering.
                    TriggerFiltersOnAmplifierListsByPriority(nameof(AmplifierListPRI4));
                }
                OnPropertyChanged(nameof(PRI4));
            }
        }
        [Display(
         Name = "Control Output",
         Description = "Control Output of the amplifier that is backed up with priority 4. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
         Order = 171,
         GroupName = "Backed up Amplifier Priority 4")]
        public string PRI4CO
        {
            get { return pri4CO; }
            set
            {
                // The wiring block is skipped for an unchanged or null string.
                if (pri4CO != value && value != null)
                {
                    if (pri4CO != null)
                    {
                        // Unregisters priority 4 from the endpoint and output named by the string
                        // that is about to be replaced.
                        var backupEndpoint = getEndpointFromCtrlOutputStr(PRI4CO);
                        {
                            switch (getCOFromCtrlOutputStr(PRI4CO))
                            {
                                case "CO1":
                                    _endpointItem.UpdateActiveAmpLC("pri4", null, 4, backupEndpoint, "gpo1");
                                    break;

                                case "CO2":
                                    _endpointItem.UpdateActiveAmpLC("pri4", null, 4, backupEndpoint, "gpo2");
                                    break;
                                case "CO3":
                                    _endpointItem.UpdateActiveAmpLC("pri4", null, 4, backupEndpoint, "gpo3");
                                    break;
                            }
                        }


                    }

                    // Registers PRI4 on the newly named endpoint and output. Example: a new string
                    // with CO part "CO2" calls UpdateActiveAmpLC("pri4", PRI4, 4, endpoint,
                    // "gpo2").
                    var endpoint = getEndpointFromCtrlOutputStr(value);
                    var co = getCOFromCtrlOutputStr(value);
                    switch (co)
                    {
                        case "CO1":
                            _endpointItem.UpdateActiveAmpLC("pri4", PRI4, 4, endpoint, "gpo1");
                            break;
                        case "CO2":
                            _endpointItem.UpdateActiveAmpLC("pri4", PRI4, 4, endpoint, "gpo2");
                            break;
                        case "CO3":
                            _endpointItem.UpdateActiveAmpLC("pri4", PRI4, 4, endpoint, "gpo3");
                            break;
                    }
                }

                // Stored last so the old string was still readable during unregistering.
                pri4CO = value;
                // Only a non-null selection re-filters the priority 4 control-output list.
                if (value != null)
                    TriggerFiltersOnCtrlOutputLists(nameof(CtrlOutputListPRI4));
                OnPropertyChanged(nameof(PRI4CO));
            }
        }
        [Display(
         Name = "Amplifier",
         Description = "Amplifier that is backed up with priority 5. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
         Order = 172,
         GroupName = "Backed up Amplifier Priority 5")]
        public AmplifierEndpoint PRI5
        {
            get { return pri5; }
            set
            {
                // Marks whether PRI5 was empty before this assignment.
                AmplifierEndpoint backup = pri5;
                pri5 = value;


                if (backup == null && value != null) //new priority backup added
                {
                    // An automatic output is chosen through getFirstAvailableCOByPriority(5) only
                    // when PRI5 goes from null to an amplifier.
                    PRI5CO = getFirstAvailableCOByPriority(5);
                }

                // The endpoint is taken from PRI5CO after any automatic choice, so a first
                // assignment uses the newly chosen string.
                EndpointItem endpoint = getEndpointFromCtrlOutputStr(PRI5CO);
                //rewire selections everywhere
                switch (getCOFromCtrlOutputStr(PRI5CO))
                {
                    case "CO1":
                        // Priority 5 is registered, or unregistered with null, on the gpo matching
                        // the CO part of PRI5CO.
                        _endpointItem.UpdateActiveAmpLC("pri5", value, 5, endpoint, "gpo1");
                        break;

                    case "CO2":
                        _endpointItem.UpdateActiveAmpLC("pri5", value, 5, endpoint, "gpo2");
                        break;
                    case "CO3":
                        _endpointItem.UpdateActiveAmpLC("pri5", value, 5, endpoint, "gpo3");
                        break;

                }

                // Removal clears the lower priority and then the string, after the model has seen
                // null for the old output.
                if (value == null)
                {
                    // PRI6's setter goes on to clear PRI7.
                    if (pri6 != null)
                        PRI6 = null;

                    // No model call happens here; the switch above has already handled the old
                    // output.
                    PRI5CO = null;
                }
                else
                {
                    // Re-filters the amplifier lists, using the priority 5 list name.
                    TriggerFiltersOnAmplifierListsByPriority(nameof(AmplifierListPRI5));
                }
                OnPropertyChanged(nameof(PRI5));
            }
        }

        [Display(
         Name = "Control Output",
         Description = "Control Output of the amplifier that is backed up with priority 5. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
         Order = 173,
         GroupName = "Backed up Amplifier Priority 5")]
        public string PRI5CO
        {
            get { return pri5CO; }
            set
            {
                // Only a changed, non-null string reaches the model calls.
                if (pri5CO != value && value != null)
                {
                    if (pri5CO != null)
                    {
                        // The previous string's endpoint and output receive null at priority 5
                        // before the switch to the new one.
                        var backupEndpoint = getEndpointFromCtrlOutputStr(PRI5CO);
                        {
                            switch (getCOFromCtrlOutputStr(PRI5CO))
                            {
                                case "CO1":
                                    _endpointItem.UpdateActiveAmpLC("pri5", null, 5, backupEndpoint, "gpo1");
                                    break;

                                case "CO2":
                                    _endpointItem.UpdateActiveAmpLC("pri5", null, 5, backupEndpoint, "gpo2");
                                    break;
                                case "CO3":
                                    _endpointItem.UpdateActiveAmpLC("pri5", null, 5, backupEndpoint, "gpo3");
                                    break;
                            }
                        }


                    }

                    // Registers the current PRI5 amplifier on the new string's endpoint and
                    // output.
                    var endpoint = getEndpointFromCtrlOutputStr(value);
                    var co = getCOFromCtrlOutputStr(value);
                    switch (co)
                    {
                        case "CO1":
                            _endpointItem.UpdateActiveAmpLC("pri5", PRI5, 5, endpoint, "gpo1");
                            break;
                        case "CO2":
                            _endpointItem.UpdateActiveAmpLC("pri5", PRI5, 5, endpoint, "gpo2");
                            break;
                        case "CO3":
                            _endpointItem.UpdateActiveAmpLC("pri5", PRI5, 5, endpoint, "gpo3");
                            break;
                    }
                }

                // Assigned after the model calls, and notified whether or not anything changed.
                pri5CO = value;
                if (value != null)
                    TriggerFiltersOnCtrlOutputLists(nameof(CtrlOutputListPRI5));
                OnPropertyChanged(nameof(PRI5CO));
            }
        }
        [Display(
         Name = "Amplifier",
         Description = "Amplifier that is backed up with priority 6. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
         Order = 174,
         GroupName = "Backed up Amplifier Priority 6")]
        public AmplifierEndpoint PRI6
        {
            get { return pri6; }
            set
            {
                // The previous value is checked only against null to detect a first assignment.
                AmplifierEndpoint backup = pri6;
                pri6 = value;


                if (backup == null && value != null) //new priority backup added
                {
                    // A first assignment picks its output through getFirstAvailableCOByPriority(6)
                    // and wires it in PRI6CO's setter.
                    PRI6CO = getFirstAvailableCOByPriority(6);
                }

                // Resolves the endpoint from PRI6CO, which may have just been set above.
                EndpointItem endpoint = getEndpointFromCtrlOutputStr(PRI6CO);
                //rewire selections everywhere
                switch (getCOFromCtrlOutputStr(PRI6CO))
                {
                    case "CO1":
                        // Registers priority 6 for that endpoint on gpo1 to gpo3, or passes null
                        // when PRI6 is being removed.
                        _endpointItem.UpdateActiveAmpLC("pri6", value, 6, endpoint, "gpo1");
                        break;

                    case "CO2":
                        _endpointItem.UpdateActiveAmpLC("pri6", value, 6, endpoint, "gpo2");
                        break;
                    case "CO3":
                        _endpointItem.UpdateActiveAmpLC("pri6", value, 6, endpoint, "gpo3");
                        break;

                }

                // The lower priority and the string are cleared only after the old output has been
                // told about the removal.
                if (value == null)
                {
                    // Clearing PRI7 continues the cascade to PRI8.
                    if (pri7 != null)
                        PRI7 = null;

                    // Stores a null string. PRI6CO's setter makes no model call for null.
                    PRI6CO = null;
                }
                else
                {
                    // Re-filters the amplifier lists, using the priority 6 list name.
                    TriggerFiltersOnAmplifierListsByPriority(nameof(AmplifierListPRI6));
                }
                OnPropertyChanged(nameof(PRI6));
            }
        }
        [Display(
         Name = "Control Output",
         Description = "Control Output of the amplifier that is backed up with priority 6. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
         Order = 175,
         GroupName = "Backed up Amplifier Priority 6")]
        public string PRI6CO
        {
            get { return pri6CO; }
            set
            {
                // The change check lets through only a new, non-null string.
                if (pri6CO != value && value != null)
                {
                    if (pri6CO != null)
                    {
                        // Unregisters priority 6 from the old string's endpoint and output, which
                        // are still readable through PRI6CO.
                        var backupEndpoint = getEndpointFromCtrlOutputStr(PRI6CO);
                        {
                            switch (getCOFromCtrlOutputStr(PRI6CO))
                            {
                                case "CO1":
                                    _endpointItem.UpdateActiveAmpLC("pri6", null, 6, backupEndpoint, "gpo1");
                                    break;

                                case "CO2":
                                    _endpointItem.UpdateActiveAmpLC("pri6", null, 6, backupEndpoint, "gpo2");
                                    break;
                                case "CO3":
                                    _endpointItem.UpdateActiveAmpLC("pri6", null, 6, backupEndpoint, "gpo3");
                                    break;
                            }
                        }


                    }

                    // Registers PRI6 on the endpoint and output named by the new string.
                    var endpoint = getEndpointFromCtrlOutputStr(value);
                    var co = getCOFromCtrlOutputStr(value);
                    switch (co)
                    {
                        case "CO1":
                            _endpointItem.UpdateActiveAmpLC("pri6", PRI6, 6, endpoint, "gpo1");
                            break;
                        case "CO2":
                            _endpointItem.UpdateActiveAmpLC("pri6", PRI6, 6, endpoint, "gpo2");
                            break;
                        case "CO3":
                            _endpointItem.UpdateActiveAmpLC("pri6", PRI6, 6, endpoint, "gpo3");
                            break;
                    }
                }

                // Written after the model calls, and followed by a list re-filter only when
                // non-null.
                pri6CO = value;
                if (value != null)
                    TriggerFiltersOnCtrlOutputLists(nameof(CtrlOutputListPRI6));
                OnPropertyChanged(nameof(PRI6CO));
            }
        }
        [Display(
         Name = "Amplifier",
         Description = "Amplifier that is backed up with priority 7. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
         Order = 176,
         GroupName = "Backed up Amplifier Priority 7")]
        public AmplifierEndpoint PRI7
        {
            get { return pri7; }
            set
            {
                // The previous value shows whether PRI7 was empty before.
                AmplifierEndpoint backup = pri7;
                pri7 = value;


                if (backup == null && value != null) //new priority backup added
                {
                    // The output for a new priority 7 entry comes from
                    // getFirstAvailableCOByPriority(7).
                    PRI7CO = getFirstAvailableCOByPriority(7);
                }

                // The endpoint is resolved from the PRI7CO string, as for priorities 4 to 6.
                EndpointItem endpoint = getEndpointFromCtrlOutputStr(PRI7CO);
                //rewire selections everywhere
                switch (getCOFromCtrlOutputStr(PRI7CO))
                {
                    case "CO1":
                        // Registers priority 7, or null on removal, on the endpoint's gpo output
                        // that matches the CO part.
                        _endpointItem.UpdateActiveAmpLC("pri7", value, 7, endpoint, "gpo1");
                        break;

                    case "CO2":
                        _endpointItem.UpdateActiveAmpLC("pri7", value, 7, endpoint, "gpo2");
                        break;
                    case "CO3":
                        _endpointItem.UpdateActiveAmpLC("pri7", value, 7, endpoint, "gpo3");
                        break;

                }

                // Removal clears PRI8 and then PRI7CO, after the switch has already used the old
                // output.
                if (value == null)
                {
                    // PRI8 follows in the chain, so clearing PRI7 carries the cascade on to it.
                    if (pri8 != null)
                        PRI8 = null;

                    // Null skips the wiring in PRI7CO's setter, so this only stores and notifies.
                    PRI7CO = null;
                }
                else
                {
                    // Re-filters the amplifier lists, using the priority 7 list name, for a
                    // non-null amplifier only.
                    TriggerFiltersOnAmplifierListsByPriority(nameof(AmplifierListPRI7));
                }
                OnPropertyChanged(nameof(PRI7));
            }
        }
        [Display(
         Name = "Control Output",
         Description = "Control Output of the amplifier that is backed up with priority 7. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
         Order = 177,
         GroupName = "Backed up Amplifier Priority 7")]
        public string PRI7CO
        {
            get { return pri7CO; }
            set
            {
                // An unchanged or null string leaves the model alone.
                if (pri7CO != value && value != null)
                {
                    if (pri7CO != null)
                    {
                        // Priority 7 is removed from the previous endpoint and output first, read
                        // while pri7CO still holds the old string.
                        var backupEndpoint = getEndpointFromCtrlOutputStr(PRI7CO);
                        {
                            switch (getCOFromCtrlOutputStr(PRI7CO))
                            {
                                case "CO1":
                                    _endpointItem.UpdateActiveAmpLC("pri7", null, 7, backupEndpoint, "gpo1");
                                    break;

                                case "CO2":
                                    _endpointItem.UpdateActiveAmpLC("pri7", null, 7, backupEndpoint, "gpo2");
                                    break;
                                case "CO3":
                                    _endpointItem.UpdateActiveAmpLC("pri7", null, 7, backupEndpoint, "gpo3");
                                    break;
                            }
                        }


                    }

                    // Registers PRI7 on the new endpoint and output. A CO part outside CO1-CO3
                    // registers nothing.
                    var endpoint = getEndpointFromCtrlOutputStr(value);
                    var co = getCOFromCtrlOutputStr(value);
                    switch (co)
                    {
                        case "CO1":
                            _endpointItem.UpdateActiveAmpLC("pri7", PRI7, 7, endpoint, "gpo1");
                            break;
                        case "CO2":
                            _endpointItem.UpdateActiveAmpLC("pri7", PRI7, 7, endpoint, "gpo2");
                            break;
                        case "CO3":
                            _endpointItem.UpdateActiveAmpLC("pri7", PRI7, 7, endpoint, "gpo3");
                            break;
                    }
                }

                // Stored after both model steps so that the unregister could read the previous
                // string.
                pri7CO = value;
                if (value != null)
                    TriggerFiltersOnCtrlOutputLists(nameof(CtrlOutputListPRI7));
                // Always raised, including when the value was null or unchanged.
                OnPropertyChanged(nameof(PRI7CO));
            }
        }
    }
}
