/*
 * Restores and filters the amplifier and control-output choices shown for an endpoint's backup
 * setup, across sixteen priority slots and six CO slots. SetLCBackupSelection walks the endpoint's
 * active amp entries, finds each entry's amplifier in the matching priority list's filtered view,
 * and builds a label such as "CO2 of X" for the entry's backup output. The SetAmplifierFilterCO
 * methods give each CO list one of four predicates, chosen from the endpoint's system and device
 * model. Those predicates are layered: a base check drops backup amplifiers, one subtype and
 * amplifiers already picked in the other CO slots, and the other variants add a subtype match, a
 * system match or both. The Trigger methods raise change notifications for sibling list properties
 * so that their bindings read them again after a selection changes. Lookups run over the filtered
 * views, so the filters must be in place before selections are restored, and an amplifier hidden
 * at that moment cannot be restored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Windows.Data;
using PAConfigModel.Models;
using Telerik.Windows.Controls;
using IEnumerable = System.Collections.IEnumerable;

namespace PAConfig.ViewModel
{
    public partial class EndpointItemViewModel : ViewModelBase
    {
        #region LC Backup Selections

        /// <summary>
        /// Copies the stored active-amp entries of _endpointItem back into the per-priority
        /// selection fields pri1 to pri16 and their CO label fields pri1CO to pri16CO. Each entry
        /// is routed by its Priority, and an entry whose Priority is outside 1 to 16 matches no
        /// case and is skipped. When two entries share a priority, the later one in the list
        /// overwrites what the earlier one set wherever its own lookup or label succeeds. Nothing
        /// is cleared beforehand, so a slot with no matching entry keeps whatever value it already
        /// held.
        /// </summary>
        private void SetLCBackupSelection()
        {
            var activeAmpList = _endpointItem.ActiveAmpsList;
           
            // The list is walked in its stored order, and that order decides which entry wins when
            // two entries carry the same priority.
            foreach (ActiveAmp ampEndpoint in activeAmpList)
            {
                // Entries without a Priority are not placed in any slot.
                if (ampEndpoint.Priority != null)
                {
                    switch (ampEndpoint.Priority)
                    {
                        // Priorities 1 to 3 build the CO label from this endpoint's own Header and
                        // test only BackupAmpGpo. Priorities 4 to 16 instead name the endpoint
                        // that owns the backup output.
                        case 1:
                            // Looks up the entry's Username in the filtered view of the priority-1
                            // list. A null result, from an empty username, no match, or an
                            // amplifier hidden by the current filter, leaves pri1 unchanged.
                            var pri1Selection = FindAmplifierInList(ampEndpoint.Username, amplifierListPRI1);
                            if (pri1Selection != null)
                            {
                                pri1 = pri1Selection;
                            }
                            // Maps the stored output id to a label: "gpo1" gives CO1, "gpo2" gives
                            // CO2 and "gpo3" gives CO3, each followed by " of " and the endpoint
                            // Header. With BackupAmpGpo "gpo2" and Header "Hall A" the result is
                            // "CO2 of Hall A". Any other value, null included, matches no branch
                            // and leaves pri1CO as it was. The string == comparison is ordinal and
                            // case sensitive, so "GPO1" matches nothing.
                            if (ampEndpoint.BackupAmpGpo == "gpo1")
                            {
                                pri1CO = "CO1" + " of " + _endpointItem.Header;
                            }
                            else if (ampEndpoint.BackupAmpGpo == "gpo2")
                            {
                                pri1CO = "CO2" + " of " + _endpointItem.Header;
                            }
                            else if (ampEndpoint.BackupAmpGpo == "gpo3")
                            {
                                pri1CO = "CO3" + " of " + _endpointItem.Header;
                            }
                            break;
                        // Same steps as priority 1, reading amplifierListPRI2 and writing pri2 and
                        // pri2CO.
                        case 2:
                            var pri2Selection = FindAmplifierInList(ampEndpoint.Username, amplifierListPRI2);
                            if (pri2Selection != null)
                            {
                                pri2 = pri2Selection;
                            }
                            // The same three-way mapping as priority 1; an unknown or null output
                            // id leaves pri2CO untouched.
                            if (ampEndpoint.BackupAmpGpo == "gpo1")
                            {
                                pri2CO = "CO1" + " of " + _endpointItem.Header;
                            }
                            else if (ampEndpoint.BackupAmpGpo == "gpo2")
                            {
                                pri2CO = "CO2" + " of " + _endpointItem.Header;
                            }
                            else if (ampEndpoint.BackupAmpGpo == "gpo3")
                            {
                                pri2CO = "CO3" + " of " + _endpointItem.Header;
                            }
                            break;
                        // Same steps as priority 1 for amplifierListPRI3, pri3 and pri3CO. This is
                        // the last slot whose label names this endpoint through its Header.
                        case 3:
                            var pri3Selection = FindAmplifierInList(ampEndpoint.Username, amplifierListPRI3);
                            if (pri3Selection != null)
                            {
                                pri3 = pri3Selection;
                            }
                            if (ampEndpoint.BackupAmpGpo == "gpo1")
                            {
                                pri3CO = "CO1" + " of " + _endpointItem.Header;
                            }
                            else if (ampEndpoint.BackupAmpGpo == "gpo2")
                            {
                                pri3CO = "CO2" + " of " + _endpointItem.Header;
                            }
                            else if (ampEndpoint.BackupAmpGpo == "gpo3")
                            {
                                pri3CO = "CO3" + " of " + _endpointItem.Header;
                            }
                            break;
                        // From priority 4 onward the label names the endpoint that owns the backup
                        // output. That name comes from getEndpointDisplayNameFromUsername applied
                        // to BackupAmpUsername, not from this endpoint's Header.
                        case 4:
                            var pri4Selection = FindAmplifierInList(ampEndpoint.Username, amplifierListPRI4);
                            if (pri4Selection != null)
                            {
                                pri4 = pri4Selection;
                            }
                            // The three checks are separate ifs rather than else-ifs, but at most
                            // one can match because BackupAmpGpo holds a single value. Both
                            // BackupAmpUsername and BackupAmpGpo must be non-null, so an entry
                            // with an output id but no backup username leaves pri4CO unchanged.
                            // The null test on BackupAmpGpo runs before Equals, so a missing id
                            // does not throw. For example, BackupAmpGpo "gpo3" with a backup
                            // username whose display name is "Amp 7" gives "CO3 of Amp 7".
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo1"))
                            {
                                pri4CO = "CO1" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo2"))
                            {
                                pri4CO = "CO2" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo3"))
                            {
                                pri4CO = "CO3" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            break;
                        // Priority 5 follows the same rules as priority 4, reading
                        // amplifierListPRI5 and writing pri5 and pri5CO.
                        case 5:
                            var pri5Selection = FindAmplifierInList(ampEndpoint.Username, amplifierListPRI5);
                            if (pri5Selection != null)
                            {
                                pri5 = pri5Selection;
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo1"))
                            {
                                pri5CO = "CO1" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo2"))
                            {
                                pri5CO = "CO2" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo3"))
                            {
                                pri5CO = "CO3" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            break;
                        // Priority 6 follows the priority-4 rules with amplifierListPRI6, pri6 and
                        // pri6CO.
                        case 6:
                            var pri6Selection = FindAmplifierInList(ampEndpoint.Username, amplifierListPRI6);
                            if (pri6Selection != null)
                            {
                                pri6 = pri6Selection;
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo1"))
                            {
                                pri6CO = "CO1" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo2"))
                            {
                                pri6CO = "CO2" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo3"))
                            {
                                pri6CO = "CO3" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            break;
                        // Priority 7 follows the priority-4 rules with amplifierListPRI7, pri7 and
                        // pri7CO.
                        case 7:
                            var pri7Selection = FindAmplifierInList(ampEndpoint.Username, amplifierListPRI7);
                            if (pri7Selection != null)
                            {
                                pri7 = pri7Selection;
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo1"))
                            {
                                pri7CO = "CO1" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo2"))
                            {
                                pri7CO = "CO2" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo3"))
                            {
                                pri7CO = "CO3" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            break;
                        // Priority 8 follows the priority-4 rules with amplifierListPRI8, pri8 and
                        // pri8CO.
                        case 8:
                            var pri8Selection = FindAmplifierInList(ampEndpoint.Username, amplifierListPRI8);
                            if (pri8Selection != null)
                            {
                                pri8 = pri8Selection;
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo1"))
                            {
                                pri8CO = "CO1" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo2"))
                            {
                                pri8CO = "CO2" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo3"))
                            {
                                pri8CO = "CO3" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            break;
                        // Priority 9 follows the priority-4 rules with amplifierListPRI9, pri9 and
                        // pri9CO.
                        case 9:
                            var pri9Selection = FindAmplifierInList(ampEndpoint.Username, amplifierListPRI9);
                            if (pri9Selection != null)
                            {
                                pri9 = pri9Selection;
                            }

                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo1"))
                            {
                                pri9CO = "CO1" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo2"))
                            {
                                pri9CO = "CO2" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo3"))
                            {
                                pri9CO = "CO3" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            break;
                        // Priority 10 follows the priority-4 rules with amplifierListPRI10, pri10
                        // and pri10CO.
                        case 10:
                            var pri10Selection = FindAmplifierInList(ampEndpoint.Username, amplifierListPRI10);
                            if (pri10Selection != null)
                            {
                                pri10 = pri10Selection;
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo1"))
                            {
                                pri10CO = "CO1" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo2"))
                            {
                                pri10CO = "CO2" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo3"))
                            {
                                pri10CO = "CO3" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            break;
                        // Priority 11 follows the priority-4 rules with amplifierListPRI11, pri11
                        // and pri11CO.
                        case 11:
                            var pri11Selection = FindAmplifierInList(ampEndpoint.Username, amplifierListPRI11);
                            if (pri11Selection != null)
                            {
                                pri11 = pri11Selection;
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo1"))
                            {
                                pri11CO = "CO1" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo2"))
                            {
                                pri11CO = "CO2" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo3"))
                            {
                                pri11CO = "CO3" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            break;
                        // Priority 12 follows the priority-4 rules with amplifierListPRI12, pri12
                        // and pri12CO.
                        case 12:
                            var pri12Selection = FindAmplifierInList(ampEndpoint.Username, amplifierListPRI12);
                            if (pri12Selection != null)
                            {
                                pri12 = pri12Selection;
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo1"))
                            {
                                pri12CO = "CO1" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo2"))
                            {
                                pri12CO = "CO2" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo3"))
                            {
                                pri12CO = "CO3" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            break;
                        // Priority 13 follows the priority-4 rules with amplifierListPRI13, pri13
                        // and pri13CO.
                        case 13:
                            var pri13Selection = FindAmplifierInList(ampEndpoint.Username, amplifierListPRI13);
                            if (pri13Selection != null)
                            {
                                pri13 = pri13Selection;
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo1"))
                            {
                                pri13CO = "CO1" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo2"))
                            {
                                pri13CO = "CO2" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo3"))
                            {
                                pri13CO = "CO3" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            break;
                        // Priority 14 follows the priority-4 rules with amplifierListPRI14, pri14
                        // and pri14CO.
                        case 14:
                            var pri14Selection = FindAmplifierInList(ampEndpoint.Username, amplifierListPRI14);
                            if (pri14Selection != null)
                            {
                                pri14 = pri14Selection;
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo1"))
                            {
                                pri14CO = "CO1" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo2"))
                            {
                                pri14CO = "CO2" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo3"))
                            {
                                pri14CO = "CO3" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            break;
                        // Priority 15 follows the priority-4 rules with amplifierListPRI15, pri15
                        // and pri15CO.
                        case 15:
                            var pri15Selection = FindAmplifierInList(ampEndpoint.Username, amplifierListPRI15);
                            if (pri15Selection != null)
                            {
                                pri15 = pri15Selection;
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo1"))
                            {
                                pri15CO = "CO1" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo2"))
                            {
                                pri15CO = "CO2" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo3"))
                            {
                                pri15CO = "CO3" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            break;
                        // Priority 16 is the highest slot handled; any larger priority value falls
                        // through the switch without effect.
                        case 16:
                            var pri16Selection = FindAmplifierInList(ampEndpoint.Username, amplifierListPRI16);
                            if (pri16Selection != null)
                            {
                                pri16 = pri16Selection;
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo1"))
                            {
                                pri16CO = "CO1" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo2"))
                            {
                                pri16CO = "CO2" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            if (ampEndpoint.BackupAmpUsername != null && ampEndpoint.BackupAmpGpo != null && ampEndpoint.BackupAmpGpo.Equals("gpo3"))
                            {
                                pri16CO = "CO3" + " of " + getEndpointDisplayNameFromUsername(ampEndpoint.BackupAmpUsername);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first amplifier in the view whose Username equals username, or null if there
        /// is none. It enumerates source.View, the filtered view, not the underlying collection, so
        /// an amplifier excluded by the current filter is never returned. The foreach casts each
        /// item to AmplifierEndpoint, so the source must hold only that type.
        /// </summary>
        private static AmplifierEndpoint FindAmplifierInList(string username, CollectionViewSource source)
        {
            // A null or empty username returns null at once, so an entry without a username never
            // matches an amplifier whose Username is also empty.
            if (string.IsNullOrEmpty(username))
                return null;

            foreach (AmplifierEndpoint sourceItem in source.View)
            {
                // Equals is called on the argument rather than on the item, so an item with a null
                // Username is simply a non-match. The comparison is ordinal and case sensitive.
                if (username.Equals(sourceItem.Username))
                {
                    return sourceItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Raises a change notification for each of the six CO amplifier list properties except the
        /// one named, so that the other lists' bindings read them again after a CO selection
        /// changes. For example, excludeList "AmplifierListCO2" notifies CO1, CO3, CO4, CO5 and
        /// CO6.
        /// </summary>
        private void TriggerFiltersOnAmplifierListsByCO(string excludeList)
        {
            // A new list is built on every call, so removing the excluded name never affects later
            // calls.
            var listIds = new List<string>
                {"AmplifierListCO1",
                "AmplifierListCO2",
                "AmplifierListCO3",
                "AmplifierListCO4",
                "AmplifierListCO5",
                "AmplifierListCO6"};
            // Remove drops only the first matching name and does nothing when excludeList is
            // absent or null; in that case all six properties are notified.
            listIds.Remove(excludeList);
            foreach (string id in listIds)
            {
                // Notification is by string, so these names must match the bound property names
                // exactly.
                OnPropertyChanged(id);
            }
        }

        /// <summary>
        /// Uses the same pattern for the sixteen priority amplifier list properties. Passing
        /// "AmplifierListPRI16" notifies PRI1 to PRI15, and an unknown name notifies all sixteen.
        /// </summary>
        private void TriggerFiltersOnAmplifierListsByPriority(string excludeList)
        {
            var listIds = new List<string>
                {"AmplifierListPRI1",
                "AmplifierListPRI2",
                "AmplifierListPRI3",
                "AmplifierListPRI4",
                "AmplifierListPRI5",
                "AmplifierListPRI6",
                "AmplifierListPRI7",
                "AmplifierListPRI8",
                "AmplifierListPRI9",
                "AmplifierListPRI10",
                "AmplifierListPRI11",
                "AmplifierListPRI12",
                "AmplifierListPRI13",
                "AmplifierListPRI14",
                "AmplifierListPRI15",
                "AmplifierListPRI16"};
            // Only the first occurrence of excludeList is removed; the names in the list are
            // distinct, so at most one property is skipped.
            listIds.Remove(excludeList);
            foreach (string id in listIds)
            {
                OnPropertyChanged(id);
            }
        }

        /// <summary>
        /// Trigger filtering on CtrlOutput lists, that is used for updating the list when selection has changed on another source.
        /// </summary>
        /// <param name="excludeList">exclude this item as this already is selected. (it has already filtered the list)</param>
        private void TriggerFiltersOnCtrlOutputLists(string excludeList)
        {
            // Builds a fresh list of the sixteen control-output list property names each call, so
            // the removal below never carries over to later calls.
            var listIds = new List<string>
                {"CtrlOutputListPRI1",
                "CtrlOutputListPRI2",
                "CtrlOutputListPRI3",
                "CtrlOutputListPRI4",
                "CtrlOutputListPRI5",
                "CtrlOutputListPRI6",
                "CtrlOutputListPRI7",
                "CtrlOutputListPRI8",
                "CtrlOutputListPRI9",
                "CtrlOutputListPRI10",
                "CtrlOutputListPRI11",
                "CtrlOutputListPRI12",
                "CtrlOutputListPRI13",
                "CtrlOutputListPRI14",
                "CtrlOutputListPRI15",
                "CtrlOutputListPRI16"};
            // An excludeList that is not one of these names removes nothing, and all sixteen lists
            // are notified.
            listIds.Remove(excludeList);
            foreach (string id in listIds)
            {
                OnPropertyChanged(id);
            }
        }

        // CO
        private void SetAmplifierFilterCO1()
        {
            // Chooses the predicate for the CO1 amplifier list from two facts: whether the
            // endpoint has a system (AbSystem non-empty) and whether its DeviceModel equals one
            // specific model string. With no system, a matching model gives filterByModelCO1 and
            // any other model gives filterBackupAmpsCO1; with a system, the two AndSystem variants
            // are used. The choice is fixed when this runs, so after AbSystem or DeviceModel
            // changes the method has to run again for the list to follow.
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                // The literal is on the left of Equals, so a null DeviceModel compares as false
                // and selects the non-model filter.
                if ("ENA2200".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListCO1.View.Filter = filterByModelCO1;
                }
                else
                {
                    amplifierListCO1.View.Filter = filterBackupAmpsCO1;
                }
            }
            else
            {
                // The system variants call AbSystem.Equals, so they depend on AbSystem staying
                // non-null while assigned; the check above ensures this at the moment of
                // assignment.
                if ("ENA2200".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListCO1.View.Filter = filterByModelAndSystemCO1;
                }
                else
                {
                    amplifierListCO1.View.Filter = filterBackupAmpsAndSystemCO1;
                }
            }
        }
        /// <summary>
        /// Makes the same four-way choice as SetAmplifierFilterCO1, applied to amplifierListCO2
        /// with the CO2 predicates.
        /// </summary>
        private void SetAmplifierFilterCO2()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListCO2.View.Filter = filterByModelCO2;
                }
                else
                {
                    amplifierListCO2.View.Filter = filterBackupAmpsCO2;
                }
            }
            else
            {
                if ("ENA2200".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListCO2.View.Filter = filterByModelAndSystemCO2;
                }
                else
                {
                    amplifierListCO2.View.Filter = filterBackupAmpsAndSystemCO2;
                }
            }
        }
        /// <summary>
        /// Makes the same four-way choice, applied to amplifierListCO3 with the CO3 predicates.
        /// </summary>
        private void SetAmplifierFilterCO3()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListCO3.View.Filter = filterByModelCO3;
                }
                else
                {
                    amplifierListCO3.View.Filter = filterBackupAmpsCO3;
                }
            }
            else
            {
                if ("ENA2200".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListCO3.View.Filter = filterByModelAndSystemCO3;
                }
                else
                {
                    amplifierListCO3.View.Filter = filterBackupAmpsAndSystemCO3;
                }
            }
        }

        /// <summary>
        /// Makes the same four-way choice, applied to amplifierListCO4 with the CO4 predicates.
        /// </summary>
        private void SetAmplifierFilterCO4()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListCO4.View.Filter = filterByModelCO4;
                }
                else
                {
                    amplifierListCO4.View.Filter = filterBackupAmpsCO4;
                }
            }
            else
            {
                if ("ENA2200".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListCO4.View.Filter = filterByModelAndSystemCO4;
                }
                else
                {
                    amplifierListCO4.View.Filter = filterBackupAmpsAndSystemCO4;
                }
            }
        }

        /// <summary>
        /// Makes the same four-way choice, applied to amplifierListCO5 with the CO5 predicates.
        /// </summary>
        private void SetAmplifierFilterCO5()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListCO5.View.Filter = filterByModelCO5;
                }
                else
                {
                    amplifierListCO5.View.Filter = filterBackupAmpsCO5;
                }
            }
            else
            {
                if ("ENA2200".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListCO5.View.Filter = filterByModelAndSystemCO5;
                }
                else
                {
                    amplifierListCO5.View.Filter = filterBackupAmpsAndSystemCO5;
                }
            }
        }

        /// <summary>
        /// Makes the same four-way choice, applied to amplifierListCO6 with the CO6 predicates.
        /// </summary>
        private void SetAmplifierFilterCO6()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListCO6.View.Filter = filterByModelCO6;
                }
                else
                {
                    amplifierListCO6.View.Filter = filterBackupAmpsCO6;
                }
            }
            else
            {
                if ("ENA2200".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListCO6.View.Filter = filterByModelAndSystemCO6;
                }
                else
                {
                    amplifierListCO6.View.Filter = filterBackupAmpsAndSystemCO6;
                }
            }
        }
        /// <summary>
        /// Keeps an amplifier only if the base CO1 filter accepts it and its AmpSubtype equals the
        /// endpoint's DeviceModel. The base check runs first and &amp;&amp; short-circuits, so
        /// AmpSubtype is read only for amplifiers the base accepts, and it must be non-null for
        /// those. For example, with DeviceModel "M", an amp with AmpSubtype "M" that is not
        /// selected in any other CO slot stays in the list.
        /// </summary>
        private bool filterByModelCO1(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            return filterBackupAmpsCO1(obj) && ampEndpoint.AmpSubtype.Equals(_endpointItem.DeviceModel);
        }
        /// <summary>
        /// Model filter for CO2: the base CO2 filter, then an AmpSubtype match against DeviceModel.
        /// </summary>
        private bool filterByModelCO2(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            return filterBackupAmpsCO2(obj) && ampEndpoint.AmpSubtype.Equals(_endpointItem.DeviceModel);
        }
        /// <summary>
        /// Model filter for CO3: the base CO3 filter, then an AmpSubtype match against DeviceModel.
        /// </summary>
        private bool filterByModelCO3(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            return filterBackupAmpsCO3(obj) && ampEndpoint.AmpSubtype.Equals(_endpointItem.DeviceModel);
        }
        /// <summary>
        /// Model filter for CO4: the base CO4 filter, then an AmpSubtype match against DeviceModel.
        /// </summary>
        private bool filterByModelCO4(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            return filterBackupAmpsCO4(obj) && ampEndpoint.AmpSubtype.Equals(_endpointItem.DeviceModel);
        }
        /// <summary>
        /// Model filter for CO5: the base CO5 filter, then an AmpSubtype match against DeviceModel.
        /// </summary>
        private bool filterByModelCO5(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            return filterBackupAmpsCO5(obj) && ampEndpoint.AmpSubtype.Equals(_endpointItem.DeviceModel);
        }
        /// <summary>
        /// Model filter for CO6: the base CO6 filter, then an AmpSubtype match against DeviceModel.
        /// </summary>
        private bool filterByModelCO6(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            return filterBackupAmpsCO6(obj) && ampEndpoint.AmpSubtype.Equals(_endpointItem.DeviceModel);
        }
        /// <summary>
        /// Needs all three checks to pass: the base CO1 filter, AmpSubtype equal to DeviceModel,
        /// and RegistrationSystem equal to AbSystem. Equals is called on AbSystem, so an amplifier
        /// with a null RegistrationSystem is simply rejected.
        /// </summary>
        private bool filterByModelAndSystemCO1(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            return filterByModelCO1(obj) && _endpointItem.AbSystem.Equals(ampEndpoint.RegistrationSystem);
        }
        /// <summary>
        /// Model-and-system filter for CO2, built the same way on filterByModelCO2.
        /// </summary>
        private bool filterByModelAndSystemCO2(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            return filterByModelCO2(obj) && _endpointItem.AbSystem.Equals(ampEndpoint.RegistrationSystem);
        }
        /// <summary>
        /// Model-and-system filter for CO3, built the same way on filterByModelCO3.
        /// </summary>
        private bool filterByModelAndSystemCO3(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            return filterByModelCO3(obj) && _endpointItem.AbSystem.Equals(ampEndpoint.RegistrationSystem);
        }
        /// <summary>
        /// Model-and-system filter for CO4, built the same way on filterByModelCO4.
        /// </summary>
        private bool filterByModelAndSystemCO4(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            return filterByModelCO4(obj) && _endpointItem.AbSystem.Equals(ampEndpoint.RegistrationSystem);
        }
        /// <summary>
        /// Model-and-system filter for CO5, built the same way on filterByModelCO5.
        /// </summary>
        private bool filterByModelAndSystemCO5(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            return filterByModelCO5(obj) && _endpointItem.AbSystem.Equals(ampEndpoint.RegistrationSystem);
        }
        /// <summary>
        /// Model-and-system filter for CO6, built the same way on filterByModelCO6.
        /// </summary>
        private bool filterByModelAndSystemCO6(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            return filterByModelCO6(obj) && _endpointItem.AbSystem.Equals(ampEndpoint.RegistrationSystem);
        }
        /// <summary>
        /// Base predicate for the CO1 list, and the first step of every other CO1 predicate. It
        /// rejects backup amplifiers and one specific subtype outright, then rejects any amplifier
        /// currently chosen in CO2 to CO6, so one amplifier is not offered for two CO slots. CO1's
        /// own selection is not compared, so it stays visible in its own list. For example, if CO3
        /// holds amp A, the CO1 list hides A once its view filters again.
        /// </summary>
        private bool filterBackupAmpsCO1(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            // The result of the as cast is used without a null check, so every item reaching this
            // predicate must be an AmplifierEndpoint.
            if (ampEndpoint.IsBackupAmplifier || ampEndpoint.AmpSubtype == "ENA2100AC")
            {
                return false;
            }
            // Each other slot's selection is compared through AmplifierEndpoint's Equals, so what
            // counts as the same amplifier follows that method.
            return !ampEndpoint.Equals(CO2) && !ampEndpoint.Equals(CO3)
                && !ampEndpoint.Equals(CO4) && !ampEndpoint.Equals(CO5)
                && !ampEndpoint.Equals(CO6);
        }

        /// <summary>
        /// Base filter for CO2: the same exclusions as CO1, but it hides the selections of CO1 and
        /// CO3 to CO6.
        /// </summary>
        private bool filterBackupAmpsCO2(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            if (ampEndpoint.IsBackupAmplifier || ampEndpoint.AmpSubtype == "ENA2100AC")
            {
                return false;
            }
            return !ampEndpoint.Equals(CO1) && !ampEndpoint.Equals(CO3)
                && !ampEndpoint.Equals(CO4) && !ampEndpoint.Equals(CO5)
                && !ampEndpoint.Equals(CO6);
        }
        /// <summary>
        /// Base filter for CO3: it hides the selections of CO1, CO2 and CO4 to CO6.
        /// </summary>
        private bool filterBackupAmpsCO3(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            if (ampEndpoint.IsBackupAmplifier || ampEndpoint.AmpSubtype == "ENA2100AC")
            {
                return false;
            }
            return !ampEndpoint.Equals(CO1) && !ampEndpoint.Equals(CO2)
                && !ampEndpoint.Equals(CO4) && !ampEndpoint.Equals(CO5)
                && !ampEndpoint.Equals(CO6);
        }
        /// <summary>
        /// Base filter for CO4: it hides the selections of CO1 to CO3, CO5 and CO6.
        /// </summary>
        private bool filterBackupAmpsCO4(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            if (ampEndpoint.IsBackupAmplifier || ampEndpoint.AmpSubtype == "ENA2100AC")
            {
                return false;
            }
            return !ampEndpoint.Equals(CO1) && !ampEndpoint.Equals(CO2)
                && !ampEndpoint.Equals(CO3) && !ampEndpoint.Equals(CO5)
                && !ampEndpoint.Equals(CO6);
        }
        /// <summary>
        /// Base filter for CO5: it hides the selections of CO1 to CO4 and CO6.
        /// </summary>
        private bool filterBackupAmpsCO5(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            if (ampEndpoint.IsBackupAmplifier || ampEndpoint.AmpSubtype == "ENA2100AC")
            {
                return false;
            }
            return !ampEndpoint.Equals(CO1) && !ampEndpoint.Equals(CO2)
                && !ampEndpoint.Equals(CO3) && !ampEndpoint.Equals(CO4)
                && !ampEndpoint.Equals(CO6);
        }
        /// <summary>
        /// Base filter for CO6: it hides the selections of CO1 to CO5.
        /// </summary>
        private bool filterBackupAmpsCO6(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            if (ampEndpoint.IsBackupAmplifier || ampEndpoint.AmpSubtype == "ENA2100AC")
            {
                return false;
            }
            return !ampEndpoint.Equals(CO1) && !ampEndpoint.Equals(CO2)
                && !ampEndpoint.Equals(CO3) && !ampEndpoint.Equals(CO4)
                && !ampEndpoint.Equals(CO5);
        }
        /// <summary>
        /// Used when the endpoint has a system but not the special model: the base CO1 filter plus
        /// RegistrationSystem equal to AbSystem, with no subtype restriction.
        /// </summary>
        private bool filterBackupAmpsAndSystemCO1(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            return filterBackupAmpsCO1(obj) && _endpointItem.AbSystem.Equals(ampEndpoint.RegistrationSystem);
        }
        /// <summary>
        /// The base CO2 filter plus the system match.
        /// </summary>
        private bool filterBackupAmpsAndSystemCO2(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            return filterBackupAmpsCO2(obj) && _endpointItem.AbSystem.Equals(ampEndpoint.RegistrationSystem);
        }
        /// <summary>
        /// The base CO3 filter plus the system match.
        /// </summary>
        private bool filterBackupAmpsAndSystemCO3(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            return filterBackupAmpsCO3(obj) && _endpointItem.AbSystem.Equals(ampEndpoint.RegistrationSystem);
        }
        /// <summary>
        /// The base CO4 filter plus the system match.
        /// </summary>
        private bool filterBackupAmpsAndSystemCO4(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            return filterBackupAmpsCO4(obj) && _endpointItem.AbSystem.Equals(ampEndpoint.RegistrationSystem);
        }
        /// <summary>
        /// The base CO5 filter plus the system match.
        /// </summary>
        private bool filterBackupAmpsAndSystemCO5(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            return filterBackupAmpsCO5(obj) && _endpointItem.AbSystem.Equals(ampEndpoint.RegistrationSystem);
        }
        /// <summary>
        /// The base CO6 filter plus the system match.
        /// </summary>
        private bool filterBackupAmpsAndSystemCO6(object obj)
        {
            AmplifierEndpoint ampEndpoint = obj as AmplifierEndpoint;
            return filterBackupAmpsCO6(obj) && _endpointItem.AbSystem.Equals(ampEndpoint.RegistrationSystem);
        }

        // PRI
        private void SetCtrlOutputFilterPRI1()
        {
            // Chooses the predicate for the priority-1 control-output list with the same
            // two-by-two test as the CO setters. Here the model test uses a different model
            // string. With no system, a matching model gives filterCOByModelPRI1 and any other
            // gives filterCOsPRI1; with a system, filterCOByModelAndSystemPRI1 or
            // filterCOBySystemPRI1. As with the CO lists, the choice holds until this method runs
            // again.
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                // With the literal first, a null DeviceModel compares as false and falls to
                // filterCOsPRI1.
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    ctrlOutputListPRI1.View.Filter = filterCOByModelPRI1;
                }
                else
                {
                    ctrlOutputListPRI1.View.Filter = filterCOsPRI1;
                }
            }
            else
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    ctrlOutputListPRI1.View.Filter = filterCOByModelAndSystemPRI1;
                }
                else
                {
                    ctrlOutputListPRI1.View.Filter = filterCOBySystemPRI1;
                }
            }
        }
        /// <summary>
        /// Makes the same four-way choice for ctrlOutputListPRI2, using the PRI2 predicates.
        /// </summary>
        private void SetCtrlOutputFilterPRI2()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    ctrlOutputListPRI2.View.Filter = filterCOByModelPRI2;
                }
                else
                {
                    ctrlOutputListPRI2.View.Filter = filterCOsPRI2;
                }
            }
            else
            {
                // A non-empty AbSystem together with the matching model selects the combined
                // model-and-system predicate for PRI2.
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    ctrlOutputListPRI2.View.Filter = filterCOByModelAndSystemPRI2;
                }
                else
                {
                    ctrlOutputListPRI2.View.Filter = filterCOBySystemPRI2;
                }
            }
        }
        #endregion
    }
}
