/*
 * Parses, resolves and hands out control-output assignments for an amplifier endpoint, all written
 * as "COn of <amplifier name>" strings. The string helpers split that form on " of ", and the
 * lookup helpers walk the endpoint's node tree to turn a name or user name into a sibling
 * endpoint. Availability rests on the pri1CO through pri16CO assignment fields: isCOAvailable
 * compares a candidate string against them, and getFirstAvailableCOByPriority calls it over the
 * amplifiers pri1 to pri15 in order. Backup endpoints get their outputs from
 * getFirstAvailableBackupAmpCO, which looks only at pri1CO and pri2CO.
 */
using PAConfigModel.Models;
using System;
using Telerik.Windows.Controls;

namespace PAConfig.ViewModel {
    public partial class EndpointItemViewModel : ViewModelBase {

        /// <summary>
        /// Predicate over candidate CO strings: it returns true only for a string that no PRI4CO to
        /// PRI15CO slot holds, while PRI15 is set, and that ends with the display name of one of
        /// PRI1 to PRI15.
        /// </summary>
        private bool filterCOsPRI16(object obj) {
            string displayName = obj as string;
            // Exact, case-sensitive equality against the slots already assigned, so an output
            // taken at priority 4 to 15 is not offered again.
            if (displayName.Equals(this.PRI4CO) ||
                displayName.Equals(this.PRI5CO) ||
                displayName.Equals(this.PRI6CO) ||
                displayName.Equals(this.PRI7CO) ||
                displayName.Equals(this.PRI8CO) ||
                displayName.Equals(this.PRI9CO) ||
                displayName.Equals(this.PRI10CO) ||
                displayName.Equals(this.PRI11CO) ||
                displayName.Equals(this.PRI12CO) ||
                displayName.Equals(this.PRI13CO) ||
                displayName.Equals(this.PRI14CO) ||
                displayName.Equals(this.PRI15CO)) {
                return false;
            }
            // Check if there is a PRI15
            if (this.PRI15 == null) {
                // With PRI15 unset nothing passes, even a string naming PRI1 to PRI14.
                return false;
            }
            // ends with means its connected
            if (displayName.EndsWith(PRI1.DisplayName) ||
                displayName.EndsWith(PRI2.DisplayName) ||
                displayName.EndsWith(PRI3.DisplayName) ||
                displayName.EndsWith(PRI4.DisplayName) ||
                displayName.EndsWith(PRI5.DisplayName) ||
                displayName.EndsWith(PRI6.DisplayName) ||
                displayName.EndsWith(PRI7.DisplayName) ||
                displayName.EndsWith(PRI8.DisplayName) ||
                displayName.EndsWith(PRI9.DisplayName) ||
                displayName.EndsWith(PRI10.DisplayName) ||
                displayName.EndsWith(PRI11.DisplayName) ||
                displayName.EndsWith(PRI12.DisplayName) ||
                displayName.EndsWith(PRI13.DisplayName) ||
                displayName.EndsWith(PRI14.DisplayName) ||
                displayName.EndsWith(PRI15.DisplayName)) {
                // A string such as "CO2 of X" passes when X is the display name of one of the
                // fifteen amplifiers.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns a "COn of &lt;name&gt;" string into the endpoint node whose Header equals
        /// &lt;name&gt;, or returns null when the string is malformed or no node matches.
        /// </summary>
        private EndpointItem getEndpointFromCtrlOutputStr(string ctrlOutputStr) {
            var split = ctrlOutputStr.Split(new[] { " of " }, StringSplitOptions.RemoveEmptyEntries);
            // Empty parts are dropped, so "CO2 of Amp A" gives two parts. A name that itself
            // contains " of " gives three, and a string without it gives one; both return null.
            if (split.Length != 2) {
                return null;
            }

            string endpointDisplayName = split[1];
            // A backup amplifier refers to primary amplifiers, so its search moves from its own
            // folder to a sibling folder under the grandparent.
            if (this._endpointItem.Parent.Header == "Backup Amplifiers") {
                NodeItem backupAmplifierFolder = null;
                // Only the first child whose Header is "Amplifiers" is used. If there is none, the
                // method falls through to null.
                foreach (NodeItem node in this._endpointItem.Parent.Parent.Items) {
                    if (node.Header == "Amplifiers") {
                        backupAmplifierFolder = node;
                        break;
                    }
                }
                if (backupAmplifierFolder != null) {
                    foreach (NodeItem anode in backupAmplifierFolder.Items) {
                        if (anode is EndpointItem) {
                            EndpointItem endpointItem = (EndpointItem)anode;
                            if (endpointItem.Header == endpointDisplayName) {
                                return endpointItem;
                            }
                        }
                    }
                }
            }
            else {
                // Otherwise only endpoint siblings in the same parent folder are searched.
                // Non-endpoint nodes are skipped, and the first Header match wins.
                foreach (NodeItem node in this._endpointItem.Parent.Items) {
                    if (node is EndpointItem) {
                        EndpointItem endpointItem = (EndpointItem)node;
                        if (endpointItem.Header == endpointDisplayName) {
                            return endpointItem;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same two-way tree search as getEndpointFromCtrlOutputStr, but matches on
        /// UserName and returns the matching endpoint's Header.
        /// </summary>
        private string getEndpointDisplayNameFromUsername(string username) {
            if (this._endpointItem.Parent.Header == "Backup Amplifiers") {
                NodeItem backupAmplifierFolder = null;
                foreach (NodeItem node in this._endpointItem.Parent.Parent.Items) {
                    if (node.Header == "Amplifiers") {
                        backupAmplifierFolder = node;
                        break;
                    }
                }
                if (backupAmplifierFolder != null) {
                    foreach (NodeItem anode in backupAmplifierFolder.Items) {
                        if (anode is EndpointItem) {
                            EndpointItem endpointItem = (EndpointItem)anode;
                            if (endpointItem.UserName == username) {
                                return endpointItem.Header;
                            }

                        }
                    }
                }
            }
            else {
                foreach (NodeItem node in this._endpointItem.Parent.Items) {
                    if (node is EndpointItem) {
                        EndpointItem endpointItem = (EndpointItem)node;
                        if (endpointItem.UserName == username) {
                            return endpointItem.Header;
                        }
                    }
                }
            }

            // No match gives an empty string, not null, so callers can compare or concatenate
            // without a null check.
            return "";

        }

        /// <summary>
        /// Returns the amplifier-name half of "COn of &lt;name&gt;", for example "Amp A" from "CO1
        /// of Amp A", and "" unless the split gives exactly two parts.
        /// </summary>
        private string getBackedUpAmpNameFromCtrlOutputStr(string ctrlOutputStr) {
            var split = ctrlOutputStr.Split(new[] { " of " }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length != 2) {
                return "";
            }
            return split[1];
        }

        /// <summary>
        /// Returns the output half, for example "CO1" from "CO1 of Amp A", under the same two-part
        /// rule as getBackedUpAmpNameFromCtrlOutputStr.
        /// </summary>
        private string getCOFromCtrlOutputStr(string ctrlOutputStr) {
            var split = ctrlOutputStr.Split(new[] { " of " }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length != 2) {
                return "";
            }
            return split[0];
        }

        /// <summary>
        /// Picks an output on this endpoint, the backup, for priorities 1 to 3 by avoiding the
        /// outputs that pri1CO and pri2CO already use. Any other priority returns "".
        /// </summary>
        private string getFirstAvailableBackupAmpCO(int priority) {
            string CO1_target = $"CO1 of {this._endpointItem.Header}";
            string CO2_target = $"CO2 of {this._endpointItem.Header}";
            string CO3_target = $"CO3 of {this._endpointItem.Header}";

            if (priority == 1) {
                return CO1_target;
            }
            if (priority == 2) {
                // Priority 2 takes CO2 only when priority 1 holds CO1. Otherwise it takes CO1,
                // even if pri1CO is empty.
                if (this.pri1CO.StartsWith("CO1")) {
                    return CO2_target;
                }
                else {
                    return CO1_target;
                }
                
            }
            if (priority == 3) {
                // Priority 3 takes whichever of CO1 to CO3 the first two priorities left free. For
                // example, pri1CO "CO3 of B" and pri2CO "CO1 of B" give "CO2 of B". If both share
                // an output or one is empty, no branch matches and "" is returned.
                if (this.pri1CO.StartsWith("CO1") && this.pri2CO.StartsWith("CO2")
                    || this.pri2CO.StartsWith("CO1") && this.pri1CO.StartsWith("CO2")) {
                    return CO3_target;
                }
                if (this.pri1CO.StartsWith("CO1") && this.pri2CO.StartsWith("CO3")
                    || this.pri2CO.StartsWith("CO1") && this.pri1CO.StartsWith("CO3")) {
                    return CO2_target;
                }
                if (this.pri1CO.StartsWith("CO2") && this.pri2CO.StartsWith("CO3")
                    || this.pri2CO.StartsWith("CO2") && this.pri1CO.StartsWith("CO3")) {
                    return CO1_target;
                }
            }
            // Reached for priorities other than 1 to 3, and for a priority 3 whose first two slots
            // do not hold two different outputs.
            return "";
        }

        /// <summary>
        /// Get the first available CO that can accomodate this endpoint's priority limit.
        /// For example, if the next priority is 5, return CO1,CO2,CO3 of PRI4 (if exist), 
        /// and return CO1,CO2,CO3 of PRI3 (if exist).
        /// </summary>
        private string getFirstAvailableCOByPriority(int priority) {
            // The thresholds add up. A priority above 3 scans pri1 to pri3, and each higher
            // priority adds one more amplifier. For priority 5 the scan runs over pri1, pri2, pri3
            // and then pri4, trying CO1, CO2 and CO3 on each, so the earliest amplifier and the
            // lowest output win. Priority 3 or below scans nothing.
            if (priority > 3) {
                if (isCOAvailable("CO1", this.pri1)) {
                    return $"CO1 of {this.pri1.DisplayName}";
                }
                if (isCOAvailable("CO2", this.pri1)) {
                    return $"CO2 of {this.pri1.DisplayName}";
                }
                if (isCOAvailable("CO3", this.pri1)) {
                    return $"CO3 of {this.pri1.DisplayName}";
                }

                if (isCOAvailable("CO1", this.pri2)) {
                    return $"CO1 of {this.pri2.DisplayName}";
                }
                if (isCOAvailable("CO2", this.pri2)) {
                    return $"CO2 of {this.pri2.DisplayName}";
                }
                if (isCOAvailable("CO3", this.pri2)) {
                    return $"CO3 of {this.pri2.DisplayName}";
                }

                if (isCOAvailable("CO1", this.pri3)) {
                    return $"CO1 of {this.pri3.DisplayName}";
                }
                if (isCOAvailable("CO2", this.pri3)) {
                    return $"CO2 of {this.pri3.DisplayName}";
                }
                if (isCOAvailable("CO3", this.pri3)) {
                    return $"CO3 of {this.pri3.DisplayName}";
                }
            }
            // Every if falls through, so pri4 is tried only after pri1 to pri3 have no free
            // output.
            if (priority > 4) {
                if (isCOAvailable("CO1", this.pri4)) {
                    return $"CO1 of {this.pri4.DisplayName}";
                }
                if (isCOAvailable("CO2", this.pri4)) {
                    return $"CO2 of {this.pri4.DisplayName}";
                }
                if (isCOAvailable("CO3", this.pri4)) {
                    return $"CO3 of {this.pri4.DisplayName}";
                }
            }
            if (priority > 5) {
                if (isCOAvailable("CO1", this.pri5)) {
                    return $"CO1 of {this.pri5.DisplayName}";
                }
                if (isCOAvailable("CO2", this.pri5)) {
                    return $"CO2 of {this.pri5.DisplayName}";
                }
                if (isCOAvailable("CO3", this.pri5)) {
                    return $"CO3 of {this.pri5.DisplayName}";
                }
            }
            if (priority > 6) {
                if (isCOAvailable("CO1", this.pri6)) {
                    return $"CO1 of {this.pri6.DisplayName}";
                }
                if (isCOAvailable("CO2", this.pri6)) {
                    return $"CO2 of {this.pri6.DisplayName}";
                }
                if (isCOAvailable("CO3", this.pri6)) {
                    return $"CO3 of {this.pri6.DisplayName}";
                }
            }
            if (priority > 7) {
                if (isCOAvailable("CO1", this.pri7)) {
                    return $"CO1 of {this.pri7.DisplayName}";
                }
                if (isCOAvailable("CO2", this.pri7)) {
                    return $"CO2 of {this.pri7.DisplayName}";
                }
                if (isCOAvailable("CO3", this.pri7)) {
                    return $"CO3 of {this.pri7.DisplayName}";
                }
            }
            if (priority > 8) {
                if (isCOAvailable("CO1", this.pri8)) {
                    return $"CO1 of {this.pri8.DisplayName}";
                }
                if (isCOAvailable("CO2", this.pri8)) {
                    return $"CO2 of {this.pri8.DisplayName}";
                }
                if (isCOAvailable("CO3", this.pri8)) {
                    return $"CO3 of {this.pri8.DisplayName}";
                }
            }
            if (priority > 9) {
                if (isCOAvailable("CO1", this.pri9)) {
                    return $"CO1 of {this.pri9.DisplayName}";
                }
                if (isCOAvailable("CO2", this.pri9)) {
                    return $"CO2 of {this.pri9.DisplayName}";
                }
                if (isCOAvailable("CO3", this.pri9)) {
                    return $"CO3 of {this.pri9.DisplayName}";
                }
            }
            if (priority > 10) {
                if (isCOAvailable("CO1", this.pri10)) {
                    return $"CO1 of {this.pri10.DisplayName}";
                }
                if (isCOAvailable("CO2", this.pri10)) {
                    return $"CO2 of {this.pri10.DisplayName}";
                }
                if (isCOAvailable("CO3", this.pri10)) {
                    return $"CO3 of {this.pri10.DisplayName}";
                }
            }
            if (priority > 11) {
                if (isCOAvailable("CO1", this.pri11)) {
                    return $"CO1 of {this.pri11.DisplayName}";
                }
                if (isCOAvailable("CO2", this.pri11)) {
                    return $"CO2 of {this.pri11.DisplayName}";
                }
                if (isCOAvailable("CO3", this.pri11)) {
                    return $"CO3 of {this.pri11.DisplayName}";
                }
            }
            if (priority > 12) {
                if (isCOAvailable("CO1", this.pri12)) {
                    return $"CO1 of {this.pri12.DisplayName}";
                }
                if (isCOAvailable("CO2", this.pri12)) {
                    return $"CO2 of {this.pri12.DisplayName}";
                }
                if (isCOAvailable("CO3", this.pri12)) {
                    return $"CO3 of {this.pri12.DisplayName}";
                }
            }
            if (priority > 13) {
                if (isCOAvailable("CO1", this.pri13)) {
                    return $"CO1 of {this.pri13.DisplayName}";
                }
                if (isCOAvailable("CO2", this.pri13)) {
                    return $"CO2 of {this.pri13.DisplayName}";
                }
                if (isCOAvailable("CO3", this.pri13)) {
                    return $"CO3 of {this.pri13.DisplayName}";
                }
            }
            if (priority > 14) {
                if (isCOAvailable("CO1", this.pri14)) {
                    return $"CO1 of {this.pri14.DisplayName}";
                }
                if (isCOAvailable("CO2", this.pri14)) {
                    return $"CO2 of {this.pri14.DisplayName}";
                }
                if (isCOAvailable("CO3", this.pri14)) {
                    return $"CO3 of {this.pri14.DisplayName}";
                }
            }
            if (priority > 15) {
                if (isCOAvailable("CO1", this.pri15)) {
                    return $"CO1 of {this.pri15.DisplayName}";
                }
                if (isCOAvailable("CO2", this.pri15)) {
                    return $"CO2 of {this.pri15.DisplayName}";
                }
                if (isCOAvailable("CO3", this.pri15)) {
                    return $"CO3 of {this.pri15.DisplayName}";
                }
            }

            // No free output in the scanned range, or a priority of 3 or below, gives "".
            return "";
        }

        /// <summary>
        /// An output counts as free when its full "co of &lt;DisplayName&gt;" string equals none of
        /// pri1CO to pri16CO. The match is exact, so "CO1 of Amp" does not clash with "CO1 of Amp
        /// 2".
        /// </summary>
        private bool isCOAvailable(string co, AmplifierEndpoint backupAmp) {
            if (this.pri1CO == $"{co} of {backupAmp.DisplayName}") { return false; }
            if (this.pri2CO == $"{co} of {backupAmp.DisplayName}") { return false; }
            if (this.pri3CO == $"{co} of {backupAmp.DisplayName}") { return false; }
            if (this.pri4CO == $"{co} of {backupAmp.DisplayName}") { return false; }
            if (this.pri5CO == $"{co} of {backupAmp.DisplayName}") { return false; }
            if (this.pri6CO == $"{co} of {backupAmp.DisplayName}") { return false; }
            if (this.pri7CO == $"{co} of {backupAmp.DisplayName}") { return false; }
            if (this.pri8CO == $"{co} of {backupAmp.DisplayName}") { return false; }
            if (this.pri9CO == $"{co} of {backupAmp.DisplayName}") { return false; }
            if (this.pri10CO == $"{co} of {backupAmp.DisplayName}") { return false; }
            if (this.pri11CO == $"{co} of {backupAmp.DisplayName}") { return false; }
            if (this.pri12CO == $"{co} of {backupAmp.DisplayName}") { return false; }
            if (this.pri13CO == $"{co} of {backupAmp.DisplayName}") { return false; }
            if (this.pri14CO == $"{co} of {backupAmp.DisplayName}") { return false; }
            if (this.pri15CO == $"{co} of {backupAmp.DisplayName}") { return false; }
            // The sixteenth slot is checked here, although the selection above scans amplifiers
            // only up to pri15.
            if (this.pri16CO == $"{co} of {backupAmp.DisplayName}") { return false; }
            return true;
        }
    }
}
