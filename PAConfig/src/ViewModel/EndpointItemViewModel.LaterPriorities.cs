/*
 * Holds the backup-amplifier settings for priorities 8 through 16 as pairs of properties: an
 * amplifier, and the control output that goes with it. Setting either one passes the pairing to
 * _endpointItem through UpdateActiveAmpLC, which maps the token CO1, CO2 or CO3 to gpo1, gpo2 or
 * gpo3. The setter then re-filters the matching choice list and raises change notification. Giving
 * an empty level its first amplifier picks a control output for it automatically. Clearing an
 * amplifier releases its output, clears the next level's amplifier when one is set, and then
 * empties its own control output, so a clear can walk down the chain of later levels.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows;
using PAConfigModel.Models;
using Telerik.Windows.Controls;

namespace PAConfig.ViewModel
{
    public partial class EndpointItemViewModel : ViewModelBase
    {
        #region Amplifier and Control Output Priority Selection

        /// <summary>
        /// Display metadata for the priority 8 amplifier. The Order values in this region run from
        /// 178 to 194, alternating between amplifier and control output. Each priority's pair also
        /// shares one GroupName, so the two sit together.
        /// </summary>
        [Display(Name = "Amplifier",
            Description =
                "Amplifier that is backed up with priority 8. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
            Order = 178, GroupName = "Backed up Amplifier Priority 8")]
        public AmplifierEndpoint PRI8
        {
            get { return pri8; }
            set
            {
                // old is kept only to detect the change from no amplifier to an amplifier.
                // Replacing amplifier A with amplifier B leaves PRI8CO as it was and does not pick
                // a new output.
                var old = pri8;
                // The field is written before PRI8CO is assigned below, because the PRI8CO setter
                // reads PRI8 when it claims an output. If this ran afterwards, the claim would
                // carry the previous amplifier, which is null on a first selection.
                pri8 = value;
                // A control output is chosen automatically only on a first selection (old null,
                // value not null). getFirstAvailableCOByPriority(8) supplies it, and assigning it
                // runs the PRI8CO setter, which claims that output for the new amplifier.
                if (old == null && value != null)
                    PRI8CO = getFirstAvailableCOByPriority(8);
                // tmpEp comes from whatever PRI8CO holds at this point. On a first selection that
                // is the output just picked. On a swap it is the existing output, and when
                // clearing it is still the old output.
                var tmpEp = getEndpointFromCtrlOutputStr(PRI8CO);
                // Only the tokens CO1, CO2 and CO3 lead to a call. Any other result from
                // getCOFromCtrlOutputStr leaves _endpointItem untouched. Each call passes the key
                // "pri8", the amplifier, the number 8, the endpoint and the matching gpo name.
                switch (getCOFromCtrlOutputStr(PRI8CO))
                {
                    case "CO1":
                        // On a first selection this can repeat the claim the PRI8CO setter just
                        // made with the same arguments. On a swap it moves the existing output to
                        // the new amplifier. When clearing, it passes null for the output that is
                        // still set, which releases it.
                        _endpointItem.UpdateActiveAmpLC("pri8", value, 8, tmpEp, "gpo1");
                        break;
                    case "CO2":
                        _endpointItem.UpdateActiveAmpLC("pri8", value, 8, tmpEp, "gpo2");
                        break;
                    case "CO3":
                        _endpointItem.UpdateActiveAmpLC("pri8", value, 8, tmpEp, "gpo3");
                        break;
                }

                // This runs after the switch above, so the release used the output that was still
                // set. Only after that is PRI8CO emptied.
                if (value == null)
                {
                    // Clearing cascades down the chain. PRI9 is cleared only if it holds an
                    // amplifier, and its setter then does the same for PRI10, and so on. Example:
                    // with PRI9 and PRI10 both set, clearing PRI8 clears both. With PRI9 empty but
                    // PRI10 set, the chain stops at PRI9 and PRI10 keeps its amplifier.
                    if (pri9 != null) PRI9 = null;
                    // Assigning null skips the PRI8CO setter's release-and-claim block, because
                    // that block needs a value that is not null. The setter then only empties the
                    // field and notifies; the release has already happened in the switch above.
                    PRI8CO = null;
                }
                else
                {
                    // With an amplifier chosen, the amplifier choice lists are re-filtered,
                    // passing this level's list name, AmplifierListPRI8.
                    TriggerFiltersOnAmplifierListsByPriority(nameof(AmplifierListPRI8));
                }

                // Raised last. By now any later levels and PRI8CO have settled, and each of their
                // setters has already raised its own notification.
                OnPropertyChanged(nameof(PRI8));
            }
        }

        /// <summary>
        /// Display metadata for the control-output half of the priority 8 pair. Order 179 puts it
        /// directly after the amplifier.
        /// </summary>
        [Display(Name = "Control Output",
            Description =
                "Control Output of the amplifier that is backed up with priority 8. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
            Order = 179, GroupName = "Backed up Amplifier Priority 8")]
        public string PRI8CO
        {
            get { return pri8CO; }
            set
            {
                // The release-and-claim work runs only for a real change to a value that is not
                // null. Re-assigning the same string still stores it, re-filters and notifies, but
                // makes no call on _endpointItem. Assigning null only empties the field.
                if (pri8CO != value && value != null)
                {
                    // A previous output is given up first by registering a null amplifier on it.
                    // Without this step, switching from CO1 to CO2 would leave CO1 registered for
                    // priority 8 as well.
                    if (pri8CO != null)
                    {
                        // pri8CO is written only at the end of the setter, so PRI8CO still returns
                        // the old string here. tmpOldEp and the switch token therefore describe
                        // the output being given up.
                        var tmpOldEp = getEndpointFromCtrlOutputStr(PRI8CO);
                        switch (getCOFromCtrlOutputStr(PRI8CO))
                        {
                            case "CO1":
                                _endpointItem.UpdateActiveAmpLC("pri8", null, 8, tmpOldEp, "gpo1");
                                break;
                            case "CO2":
                                _endpointItem.UpdateActiveAmpLC("pri8", null, 8, tmpOldEp, "gpo2");
                                break;
                            case "CO3":
                                _endpointItem.UpdateActiveAmpLC("pri8", null, 8, tmpOldEp, "gpo3");
                                break;
                        }
                    }

                    // The new string is split the same way into an endpoint part and a token,
                    // which is then compared with CO1 to CO3.
                    var tmpEp = getEndpointFromCtrlOutputStr(value);
                    var tmpCO = getCOFromCtrlOutputStr(value);
                    // The new output is claimed for the current PRI8. If no amplifier has been
                    // chosen yet, PRI8 is null and null is registered on the new output.
                    switch (tmpCO)
                    {
                        case "CO1":
                            _endpointItem.UpdateActiveAmpLC("pri8", PRI8, 8, tmpEp, "gpo1");
                            break;
                        case "CO2":
                            _endpointItem.UpdateActiveAmpLC("pri8", PRI8, 8, tmpEp, "gpo2");
                            break;
                        case "CO3":
                            _endpointItem.UpdateActiveAmpLC("pri8", PRI8, 8, tmpEp, "gpo3");
                            break;
                    }
                }

                // Stored only after both calls, so the release step could still read the old
                // value. When value is null, this is the only effect besides notification.
                pri8CO = value;
                // The control-output lists are re-filtered only for a value that is not null.
                // Clearing leaves them unchanged.
                if (value != null)
                    TriggerFiltersOnCtrlOutputLists(nameof(CtrlOutputListPRI8));
                OnPropertyChanged(nameof(PRI8CO));
            }
        }

        /// <summary>
        /// Priority 9 pair. It has the same shape as priority 8 but uses the key "pri9", the number
        /// 9, AmplifierListPRI9 and CtrlOutputListPRI9, with Order 180 and 181.
        /// </summary>
        [Display(Name = "Amplifier",
            Description =
                "Amplifier that is backed up with priority 9. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
            Order = 180, GroupName = "Backed up Amplifier Priority 9")]
        public AmplifierEndpoint PRI9
        {
            get { return pri9; }
            set
            {
                // Same first-selection test as priority 8. Only the change from null to an
                // amplifier calls getFirstAvailableCOByPriority(9).
                var old = pri9;
                // Written before PRI9CO is assigned, so that setter registers the new amplifier
                // and not the previous one.
                pri9 = value;
                if (old == null && value != null)
                    PRI9CO = getFirstAvailableCOByPriority(9);
                // When clearing, PRI9CO still holds the old output at this point, so the switch
                // below releases it by passing null as the amplifier.
                var tmpEp = getEndpointFromCtrlOutputStr(PRI9CO);
                // Tokens other than CO1, CO2 or CO3 produce no call.
                switch (getCOFromCtrlOutputStr(PRI9CO))
                {
                    case "CO1":
                        _endpointItem.UpdateActiveAmpLC("pri9", value, 9, tmpEp, "gpo1");
                        break;
                    case "CO2":
                        _endpointItem.UpdateActiveAmpLC("pri9", value, 9, tmpEp, "gpo2");
                        break;
                    case "CO3":
                        _endpointItem.UpdateActiveAmpLC("pri9", value, 9, tmpEp, "gpo3");
                        break;
                }

                // This branch also runs when the PRI8 setter cascades into PRI9. The clear then
                // carries on to PRI10 only if PRI10 holds an amplifier.
                if (value == null)
                {
                    // Next link of the chain: PRI10 is cleared only when it is not null, and its
                    // setter continues the same way to PRI11.
                    if (pri10 != null) PRI10 = null;
                    // Emptied after the switch, so the release above could still read the old
                    // output.
                    PRI9CO = null;
                }
                else
                {
                    // Re-filters the amplifier lists for this level when an amplifier is set.
                    TriggerFiltersOnAmplifierListsByPriority(nameof(AmplifierListPRI9));
                }

                OnPropertyChanged(nameof(PRI9));
            }
        }

        /// <summary>
        /// Control output for priority 9. Order 181 keeps it right after its amplifier.
        /// </summary>
        [Display(Name = "Control Output",
            Description =
                "Control Output of the amplifier that is backed up with priority 9. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
            Order = 181, GroupName = "Backed up Amplifier Priority 9")]
        public string PRI9CO
        {
            get { return pri9CO; }
            set
            {
                // Same guard as priority 8. Only a changed value that is not null releases and
                // claims outputs.
                if (pri9CO != value && value != null)
                {
                    // Releases the previous output, which is still in pri9CO, by registering null
                    // for priority 9.
                    if (pri9CO != null)
                    {
                        // Reads the old string, because the field has not been overwritten yet.
                        var tmpOldEp = getEndpointFromCtrlOutputStr(PRI9CO);
                        switch (getCOFromCtrlOutputStr(PRI9CO))
                        {
                            case "CO1":
                                _endpointItem.UpdateActiveAmpLC("pri9", null, 9, tmpOldEp, "gpo1");
                                break;
                            case "CO2":
                                _endpointItem.UpdateActiveAmpLC("pri9", null, 9, tmpOldEp, "gpo2");
                                break;
                            case "CO3":
                                _endpointItem.UpdateActiveAmpLC("pri9", null, 9, tmpOldEp, "gpo3");
                                break;
                        }
                    }

                    // Endpoint and token of the output being claimed.
                    var tmpEp = getEndpointFromCtrlOutputStr(value);
                    var tmpCO = getCOFromCtrlOutputStr(value);
                    // Claims the new output for PRI9, which is the already-stored amplifier when
                    // this setter was reached from the PRI9 setter's automatic pick.
                    switch (tmpCO)
                    {
                        case "CO1":
                            _endpointItem.UpdateActiveAmpLC("pri9", PRI9, 9, tmpEp, "gpo1");
                            break;
                        case "CO2":
                            _endpointItem.UpdateActiveAmpLC("pri9", PRI9, 9, tmpEp, "gpo2");
                            break;
                        case "CO3":
                            _endpointItem.UpdateActiveAmpLC("pri9", PRI9, 9, tmpEp, "gpo3");
                            break;
                    }
                }

                // Written after the release and the claim, so the old value stayed readable until
                // now.
                pri9CO = value;
                // Re-filters CtrlOutputListPRI9 only when a control output is set.
                if (value != null)
                    TriggerFiltersOnCtrlOutputLists(nameof(CtrlOutputListPRI9));
                OnPropertyChanged(nameof(PRI9CO));
            }
        }

        /// <summary>
        /// Priority 10 pair, with Order 182 and 183, the key "pri10" and the number 10.
        /// </summary>
        [Display(Name = "Amplifier",
            Description =
                "Amplifier that is backed up with priority 10. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
            Order = 182, GroupName = "Backed up Amplifier Priority 10")]
        public AmplifierEndpoint PRI10
        {
            get { return pri10; }
            set
            {
                // Detects a first selection. Swapping one amplifier for another keeps the current
                // PRI10CO.
                var old = pri10;
                // Stored ahead of the automatic pick so the PRI10CO setter sees the new amplifier.
                pri10 = value;
                if (old == null && value != null)
                    PRI10CO = getFirstAvailableCOByPriority(10);
                // Uses the output now in PRI10CO: just picked, kept from before, or still the old
                // one while clearing.
                var tmpEp = getEndpointFromCtrlOutputStr(PRI10CO);
                switch (getCOFromCtrlOutputStr(PRI10CO))
                {
                    case "CO1":
                        _endpointItem.UpdateActiveAmpLC("pri10", value, 10, tmpEp, "gpo1");
                        break;
                    case "CO2":
                        _endpointItem.UpdateActiveAmpLC("pri10", value, 10, tmpEp, "gpo2");
                        break;
                    case "CO3":
                        _endpointItem.UpdateActiveAmpLC("pri10", value, 10, tmpEp, "gpo3");
                        break;
                }

                // Clearing order: first the release via the switch above, then any set PRI11, then
                // this level's output.
                if (value == null)
                {
                    // Continues the chain to PRI11 only when it holds an amplifier.
                    if (pri11 != null) PRI11 = null;
                    // Null skips the control-output setter's release block, so this only empties
                    // the field and notifies.
                    PRI10CO = null;
                }
                else
                {
                    // Re-filters the amplifier lists by passing AmplifierListPRI10.
                    TriggerFiltersOnAmplifierListsByPriority(nameof(AmplifierListPRI10));
                }

                OnPropertyChanged(nameof(PRI10));
            }
        }

        /// <summary>
        /// Control output for priority 10, Order 183.
        /// </summary>
        [Display(Name = "Control Output",
            Description =
                "Control Output of the amplifier that is backed up with priority 10. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
            Order = 183, GroupName = "Backed up Amplifier Priority 10")]
        public string PRI10CO
        {
            get { return pri10CO; }
            set
            {
                // A repeated or null value skips the calls below and goes straight to storing.
                if (pri10CO != value && value != null)
                {
                    // With an earlier output present, it is released before the new one is
                    // claimed, so a switch never leaves both registered for this level.
                    if (pri10CO != null)
                    {
                        // The old endpoint is derived before pri10CO is overwritten.
                        var tmpOldEp = getEndpointFromCtrlOutputStr(PRI10CO);
                        switch (getCOFromCtrlOutputStr(PRI10CO))
                        {
                            case "CO1":
                                _endpointItem.UpdateActiveAmpLC("pri10", null, 10, tmpOldEp, "gpo1");
                                break;
                            case "CO2":
                                _endpointItem.UpdateActiveAmpLC("pri10", null, 10, tmpOldEp, "gpo2");
                                break;
                            case "CO3":
                                _endpointItem.UpdateActiveAmpLC("pri10", null, 10, tmpOldEp, "gpo3");
                                break;
                        }
                    }

                    // Splits the incoming string into endpoint and token.
                    var tmpEp = getEndpointFromCtrlOutputStr(value);
                    var tmpCO = getCOFromCtrlOutputStr(value);
                    // Registers the current PRI10 on the new output under the matching gpo name.
                    switch (tmpCO)
                    {
                        case "CO1":
                            _endpointItem.UpdateActiveAmpLC("pri10", PRI10, 10, tmpEp, "gpo1");
                            break;
                        case "CO2":
                            _endpointItem.UpdateActiveAmpLC("pri10", PRI10, 10, tmpEp, "gpo2");
                            break;
                        case "CO3":
                            _endpointItem.UpdateActiveAmpLC("pri10", PRI10, 10, tmpEp, "gpo3");
                            break;
                    }
                }

                // Committed after both calls.
                pri10CO = value;
                // List re-filtering is skipped for null.
                if (value != null)
                    TriggerFiltersOnCtrlOutputLists(nameof(CtrlOutputListPRI10));
                OnPropertyChanged(nameof(PRI10CO));
            }
        }

        /// <summary>
        /// Priority 11 pair, Order 184 and 185, key "pri11" and number 11.
        /// </summary>
        [Display(Name = "Amplifier",
            Description =
                "Amplifier that is backed up with priority 11. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
            Order = 184, GroupName = "Backed up Amplifier Priority 11")]
        public AmplifierEndpoint PRI11
        {
            get { return pri11; }
            set
            {
                // Holds the previous amplifier only to spot a first selection.
                var old = pri11;
                // Stored first, because the automatic pick below runs the PRI11CO setter, which
                // reads PRI11.
                pri11 = value;
                if (old == null && value != null)
                    PRI11CO = getFirstAvailableCOByPriority(11);
                // The output in effect at this point is the one the switch updates.
                var tmpEp = getEndpointFromCtrlOutputStr(PRI11CO);
                switch (getCOFromCtrlOutputStr(PRI11CO))
                {
                    case "CO1":
                        _endpointItem.UpdateActiveAmpLC("pri11", value, 11, tmpEp, "gpo1");
                        break;
                    case "CO2":
                        _endpointItem.UpdateActiveAmpLC("pri11", value, 11, tmpEp, "gpo2");
                        break;
                    case "CO3":
                        _endpointItem.UpdateActiveAmpLC("pri11", value, 11, tmpEp, "gpo3");
                        break;
                }

                // When cleared, later levels go before this level's output is emptied.
                if (value == null)
                {
                    // PRI12 is cleared only if set, and its setter carries the clear on to PRI13.
                    if (pri12 != null) PRI12 = null;
                    // Leaves only field clearing and notification, because the setter's release
                    // block needs a value that is not null.
                    PRI11CO = null;
                }
                else
                {
                    // Re-filters with AmplifierListPRI11.
                    TriggerFiltersOnAmplifierListsByPriority(nameof(AmplifierListPRI11));
                }

                OnPropertyChanged(nameof(PRI11));
            }
        }

        /// <summary>
        /// Control output for priority 11, Order 185.
        /// </summary>
        [Display(Name = "Control Output",
            Description =
                "Control Output of the amplifier that is backed up with priority 11. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
            Order = 185, GroupName = "Backed up Amplifier Priority 11")]
        public string PRI11CO
        {
            get { return pri11CO; }
            set
            {
                // The guard skips all calls for an unchanged value or for null.
                if (pri11CO != value && value != null)
                {
                    // Gives up the current output, if any, by passing null for priority 11.
                    if (pri11CO != null)
                    {
                        // PRI11CO is still the old value here.
                        var tmpOldEp = getEndpointFromCtrlOutputStr(PRI11CO);
                        switch (getCOFromCtrlOutputStr(PRI11CO))
                        {
                            case "CO1":
                                _endpointItem.UpdateActiveAmpLC("pri11", null, 11, tmpOldEp, "gpo1");
                                break;
                            case "CO2":
                                _endpointItem.UpdateActiveAmpLC("pri11", null, 11, tmpOldEp, "gpo2");
                                break;
                            case "CO3":
                                _endpointItem.UpdateActiveAmpLC("pri11", null, 11, tmpOldEp, "gpo3");
                                break;
                        }
                    }

                    // Endpoint and token of the new output.
                    var tmpEp = getEndpointFromCtrlOutputStr(value);
                    var tmpCO = getCOFromCtrlOutputStr(value);
                    // Claims it for the current PRI11 amplifier, which may be null.
                    switch (tmpCO)
                    {
                        case "CO1":
                            _endpointItem.UpdateActiveAmpLC("pri11", PRI11, 11, tmpEp, "gpo1");
                            break;
                        case "CO2":
                            _endpointItem.UpdateActiveAmpLC("pri11", PRI11, 11, tmpEp, "gpo2");
                            break;
                        case "CO3":
                            _endpointItem.UpdateActiveAmpLC("pri11", PRI11, 11, tmpEp, "gpo3");
                            break;
                    }
                }

                // Stored after the release and the claim.
                pri11CO = value;
                // Re-filters CtrlOutputListPRI11 when the value is not null.
                if (value != null)
                    TriggerFiltersOnCtrlOutputLists(nameof(CtrlOutputListPRI11));
                OnPropertyChanged(nameof(PRI11CO));
            }
        }

        /// <summary>
        /// Priority 12 pair, Order 186 and 187, key "pri12" and number 12.
        /// </summary>
        [Display(Name = "Amplifier",
            Description =
                "Amplifier that is backed up with priority 12. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
            Order = 186, GroupName = "Backed up Amplifier Priority 12")]
        public AmplifierEndpoint PRI12
        {
            get { return pri12; }
            set
            {
                // Example: PRI12 goes from null to amp A, so a control output is picked. Going
                // from amp A to amp B keeps PRI12CO.
                var old = pri12;
                // Written before the pick, so the claim made by PRI12CO carries amp A and not
                // null.
                pri12 = value;
                if (old == null && value != null)
                    PRI12CO = getFirstAvailableCOByPriority(12);
                // Endpoint of the output that is current after any automatic pick.
                var tmpEp = getEndpointFromCtrlOutputStr(PRI12CO);
                switch (getCOFromCtrlOutputStr(PRI12CO))
                {
                    case "CO1":
                        _endpointItem.UpdateActiveAmpLC("pri12", value, 12, tmpEp, "gpo1");
                        break;
                    case "CO2":
                        _endpointItem.UpdateActiveAmpLC("pri12", value, 12, tmpEp, "gpo2");
                        break;
                    case "CO3":
                        _endpointItem.UpdateActiveAmpLC("pri12", value, 12, tmpEp, "gpo3");
                        break;
                }

                // A null amplifier clears later levels, then this output. The release of that
                // output already happened in the switch.
                if (value == null)
                {
                    // PRI13 is cleared only when set, continuing the cascade.
                    if (pri13 != null) PRI13 = null;
                    // Only empties the field; no release call is made from this assignment.
                    PRI12CO = null;
                }
                else
                {
                    // Re-filters AmplifierListPRI12.
                    TriggerFiltersOnAmplifierListsByPriority(nameof(AmplifierListPRI12));
                }

                OnPropertyChanged(nameof(PRI12));
            }
        }

        /// <summary>
        /// Control output for priority 12, Order 187.
        /// </summary>
        [Display(Name = "Control Output",
            Description =
                "Control Output of the amplifier that is backed up with priority 12. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
            Order = 187, GroupName = "Backed up Amplifier Priority 12")]
        public string PRI12CO
        {
            get { return pri12CO; }
            set
            {
                // Example: changing from a CO1 string to a CO3 string on one endpoint releases
                // gpo1, then claims gpo3. Setting the same string again does neither.
                if (pri12CO != value && value != null)
                {
                    // Release step for the previous output, skipped when none was set.
                    if (pri12CO != null)
                    {
                        // Old value read before it is replaced.
                        var tmpOldEp = getEndpointFromCtrlOutputStr(PRI12CO);
                        switch (getCOFromCtrlOutputStr(PRI12CO))
                        {
                            case "CO1":
                                _endpointItem.UpdateActiveAmpLC("pri12", null, 12, tmpOldEp, "gpo1");
                                break;
                            case "CO2":
                                _endpointItem.UpdateActiveAmpLC("pri12", null, 12, tmpOldEp, "gpo2");
                                break;
                            case "CO3":
                                _endpointItem.UpdateActiveAmpLC("pri12", null, 12, tmpOldEp, "gpo3");
                                break;
                        }
                    }

                    // Parts of the new output string.
                    var tmpEp = getEndpointFromCtrlOutputStr(value);
                    var tmpCO = getCOFromCtrlOutputStr(value);
                    // Registers PRI12 on the new output.
                    switch (tmpCO)
                    {
                        case "CO1":
                            _endpointItem.UpdateActiveAmpLC("pri12", PRI12, 12, tmpEp, "gpo1");
                            break;
                        case "CO2":
                            _endpointItem.UpdateActiveAmpLC("pri12", PRI12, 12, tmpEp, "gpo2");
                            break;
                        case "CO3":
                            _endpointItem.UpdateActiveAmpLC("pri12", PRI12, 12, tmpEp, "gpo3");
                            break;
                    }
                }

                // Stored only after the calls that needed the old value.
                pri12CO = value;
                // Re-filters only for a value that is not null.
                if (value != null)
                    TriggerFiltersOnCtrlOutputLists(nameof(CtrlOutputListPRI12));
                OnPropertyChanged(nameof(PRI12CO));
            }
        }

        /// <summary>
        /// Priority 13 pair, Order 188 and 189, key "pri13" and number 13.
        /// </summary>
        [Display(Name = "Amplifier",
            Description =
                "Amplifier that is backed up with priority 13. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
            Order = 188, GroupName = "Backed up Amplifier Priority 13")]
        public AmplifierEndpoint PRI13
        {
            get { return pri13; }
            set
            {
                // Used only for the first-selection check.
                var old = pri13;
                // Set before PRI13CO so the claim carries this amplifier.
                pri13 = value;
                if (old == null && value != null)
                    PRI13CO = getFirstAvailableCOByPriority(13);
                // Reads the output currently held for this level.
                var tmpEp = getEndpointFromCtrlOutputStr(PRI13CO);
                switch (getCOFromCtrlOutputStr(PRI13CO))
                {
                    case "CO1":
                        _endpointItem.UpdateActiveAmpLC("pri13", value, 13, tmpEp, "gpo1");
                        break;
                    case "CO2":
                        _endpointItem.UpdateActiveAmpLC("pri13", value, 13, tmpEp, "gpo2");
                        break;
                    case "CO3":
                        _endpointItem.UpdateActiveAmpLC("pri13", value, 13, tmpEp, "gpo3");
                        break;
                }

                // Clears PRI14 if set, then this output, after the switch has released it.
                if (value == null)
                {
                    // The cascade continues only through levels that hold an amplifier.
                    if (pri14 != null) PRI14 = null;
                    // The null assignment is a plain clear in the control-output setter.
                    PRI13CO = null;
                }
                else
                {
                    // Re-filters AmplifierListPRI13.
                    TriggerFiltersOnAmplifierListsByPriority(nameof(AmplifierListPRI13));
                }

                OnPropertyChanged(nameof(PRI13));
            }
        }

        /// <summary>
        /// Control output for priority 13, Order 189.
        /// </summary>
        [Display(Name = "Control Output",
            Description =
                "Control Output of the amplifier that is backed up with priority 13. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
            Order = 189, GroupName = "Backed up Amplifier Priority 13")]
        public string PRI13CO
        {
            get { return pri13CO; }
            set
            {
                // Calls run only for a changed value that is not null.
                if (pri13CO != value && value != null)
                {
                    // Releases the earlier output first.
                    if (pri13CO != null)
                    {
                        // Still the old string at this point.
                        var tmpOldEp = getEndpointFromCtrlOutputStr(PRI13CO);
                        switch (getCOFromCtrlOutputStr(PRI13CO))
                        {
                            case "CO1":
                                _endpointItem.UpdateActiveAmpLC("pri13", null, 13, tmpOldEp, "gpo1");
                                break;
                            case "CO2":
                                _endpointItem.UpdateActiveAmpLC("pri13", null, 13, tmpOldEp, "gpo2");
                                break;
                            case "CO3":
                                _endpointItem.UpdateActiveAmpLC("pri13", null, 13, tmpOldEp, "gpo3");
                                break;
                        }
                    }

                    // Parts of the new string.
                    var tmpEp = getEndpointFromCtrlOutputStr(value);
                    var tmpCO = getCOFromCtrlOutputStr(value);
                    // Claims the new output for PRI13.
                    switch (tmpCO)
                    {
                        case "CO1":
                            _endpointItem.UpdateActiveAmpLC("pri13", PRI13, 13, tmpEp, "gpo1");
                            break;
                        case "CO2":
                            _endpointItem.UpdateActiveAmpLC("pri13", PRI13, 13, tmpEp, "gpo2");
                            break;
                        case "CO3":
                            _endpointItem.UpdateActiveAmpLC("pri13", PRI13, 13, tmpEp, "gpo3");
                            break;
                    }
                }

                // Committed last.
                pri13CO = value;
                // Skipped for null.
                if (value != null)
                    TriggerFiltersOnCtrlOutputLists(nameof(CtrlOutputListPRI13));
                OnPropertyChanged(nameof(PRI13CO));
            }
        }

        /// <summary>
        /// Priority 14 pair, Order 190 and 191, key "pri14" and number 14.
        /// </summary>
        [Display(Name = "Amplifier",
            Description =
                "Amplifier that is backed up with priority 14. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
            Order = 190, GroupName = "Backed up Amplifier Priority 14")]
        public AmplifierEndpoint PRI14
        {
            get { return pri14; }
            set
            {
                // First-selection detection only.
                var old = pri14;
                // Assigned ahead of PRI14CO so the claim uses the new amplifier.
                pri14 = value;
                if (old == null && value != null)
                    PRI14CO = getFirstAvailableCOByPriority(14);
                // Endpoint of the current output.
                var tmpEp = getEndpointFromCtrlOutputStr(PRI14CO);
                switch (getCOFromCtrlOutputStr(PRI14CO))
                {
                    case "CO1":
                        _endpointItem.UpdateActiveAmpLC("pri14", value, 14, tmpEp, "gpo1");
                        break;
                    case "CO2":
                        _endpointItem.UpdateActiveAmpLC("pri14", value, 14, tmpEp, "gpo2");
                        break;
                    case "CO3":
                        _endpointItem.UpdateActiveAmpLC("pri14", value, 14, tmpEp, "gpo3");
                        break;
                }

                // Clearing removes PRI15 if set, then this output.
                if (value == null)
                {
                    // Passes the cascade on to PRI15, whose setter reaches PRI16.
                    if (pri15 != null) PRI15 = null;
                    // A plain field clear; the release came from the switch.
                    PRI14CO = null;
                }
                else
                {
                    // Re-filters AmplifierListPRI14.
                    TriggerFiltersOnAmplifierListsByPriority(nameof(AmplifierListPRI14));
                }

                OnPropertyChanged(nameof(PRI14));
            }
        }

        /// <summary>
        /// Control output for priority 14, Order 191.
        /// </summary>
        [Display(Name = "Control Output",
            Description =
                "Control Output of the amplifier that is backed up with priority 14. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
            Order = 191, GroupName = "Backed up Amplifier Priority 14")]
        public string PRI14CO
        {
            get { return pri14CO; }
            set
            {
                // The guard skips the calls for a repeated value or for null.
                if (pri14CO != value && value != null)
                {
                    // Old output released with a null amplifier.
                    if (pri14CO != null)
                    {
                        // Old value still in the field here.
                        var tmpOldEp = getEndpointFromCtrlOutputStr(PRI14CO);
                        switch (getCOFromCtrlOutputStr(PRI14CO))
                        {
                            case "CO1":
                                _endpointItem.UpdateActiveAmpLC("pri14", null, 14, tmpOldEp, "gpo1");
                                break;
                            case "CO2":
                                _endpointItem.UpdateActiveAmpLC("pri14", null, 14, tmpOldEp, "gpo2");
                                break;
                            case "CO3":
                                _endpointItem.UpdateActiveAmpLC("pri14", null, 14, tmpOldEp, "gpo3");
                                break;
                        }
                    }

                    // Parts of the new output.
                    var tmpEp = getEndpointFromCtrlOutputStr(value);
                    var tmpCO = getCOFromCtrlOutputStr(value);
                    // Claims it for the current PRI14.
                    switch (tmpCO)
                    {
                        case "CO1":
                            _endpointItem.UpdateActiveAmpLC("pri14", PRI14, 14, tmpEp, "gpo1");
                            break;
                        case "CO2":
                            _endpointItem.UpdateActiveAmpLC("pri14", PRI14, 14, tmpEp, "gpo2");
                            break;
                        case "CO3":
                            _endpointItem.UpdateActiveAmpLC("pri14", PRI14, 14, tmpEp, "gpo3");
                            break;
                    }
                }

                // Stored after both calls.
                pri14CO = value;
                // Re-filters only when the value is not null.
                if (value != null)
                    TriggerFiltersOnCtrlOutputLists(nameof(CtrlOutputListPRI14));
                OnPropertyChanged(nameof(PRI14CO));
            }
        }

        /// <summary>
        /// Priority 15 pair, Order 192 and 193, key "pri15" and number 15.
        /// </summary>
        [Display(Name = "Amplifier",
            Description =
                "Amplifier that is backed up with priority 15. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
            Order = 192, GroupName = "Backed up Amplifier Priority 15")]
        public AmplifierEndpoint PRI15
        {
            get { return pri15; }
            set
            {
                // First-selection check.
                var old = pri15;
                // Set before the pick so PRI15CO registers this amplifier.
                pri15 = value;
                if (old == null && value != null)
                    PRI15CO = getFirstAvailableCOByPriority(15);
                // Uses the output in effect now.
                var tmpEp = getEndpointFromCtrlOutputStr(PRI15CO);
                switch (getCOFromCtrlOutputStr(PRI15CO))
                {
                    case "CO1":
                        _endpointItem.UpdateActiveAmpLC("pri15", value, 15, tmpEp, "gpo1");
                        break;
                    case "CO2":
                        _endpointItem.UpdateActiveAmpLC("pri15", value, 15, tmpEp, "gpo2");
                        break;
                    case "CO3":
                        _endpointItem.UpdateActiveAmpLC("pri15", value, 15, tmpEp, "gpo3");
                        break;
                }

                // Clears PRI16 when set, then this output.
                if (value == null)
                {
                    // Last link that cascades. PRI16 has no later level to clear.
                    if (pri16 != null) PRI16 = null;
                    // Only empties the field.
                    PRI15CO = null;
                }
                else
                {
                    // Re-filters AmplifierListPRI15.
                    TriggerFiltersOnAmplifierListsByPriority(nameof(AmplifierListPRI15));
                }

                // The literal "PRI15" is the same string nameof(PRI15) yields.
                OnPropertyChanged("PRI15");
            }
        }

        /// <summary>
        /// Control output for priority 15, Order 193.
        /// </summary>
        [Display(Name = "Control Output",
            Description =
                "Control Output of the amplifier that is backed up with priority 15. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
            Order = 193, GroupName = "Backed up Amplifier Priority 15")]
        public string PRI15CO
        {
            get { return pri15CO; }
            set
            {
                // No calls for an unchanged value or for null.
                if (pri15CO != value && value != null)
                {
                    // Releases the previous output.
                    if (pri15CO != null)
                    {
                        // Old string read before it is replaced.
                        var tmpOldEp = getEndpointFromCtrlOutputStr(PRI15CO);
                        switch (getCOFromCtrlOutputStr(PRI15CO))
                        {
                            case "CO1":
                                _endpointItem.UpdateActiveAmpLC("pri15", null, 15, tmpOldEp, "gpo1");
                                break;
                            case "CO2":
                                _endpointItem.UpdateActiveAmpLC("pri15", null, 15, tmpOldEp, "gpo2");
                                break;
                            case "CO3":
                                _endpointItem.UpdateActiveAmpLC("pri15", null, 15, tmpOldEp, "gpo3");
                                break;
                        }
                    }

                    // Parts of the new output.
                    var tmpEp = getEndpointFromCtrlOutputStr(value);
                    var tmpCO = getCOFromCtrlOutputStr(value);
                    // Registers PRI15 on the new output.
                    switch (tmpCO)
                    {
                        case "CO1":
                            _endpointItem.UpdateActiveAmpLC("pri15", PRI15, 15, tmpEp, "gpo1");
                            break;
                        case "CO2":
                            _endpointItem.UpdateActiveAmpLC("pri15", PRI15, 15, tmpEp, "gpo2");
                            break;
                        case "CO3":
                            _endpointItem.UpdateActiveAmpLC("pri15", PRI15, 15, tmpEp, "gpo3");
                            break;
                    }
                }
                // Committed after the release and the claim.
                pri15CO = value;
                // Re-filters CtrlOutputListPRI15 when the value is not null.
                if (value != null)
                    TriggerFiltersOnCtrlOutputLists(nameof(CtrlOutputListPRI15));
                OnPropertyChanged(nameof(PRI15CO));
            }
        }

        /// <summary>
        /// Priority 16, the last level: Order 194, key "pri16" and number 16. No PRI16CO property
        /// appears in this region, but the setter assigns and reads one.
        /// </summary>
        [Display(Name = "Amplifier",
            Description =
                "Amplifier that is backed up with priority 16. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.",
            Order = 194, GroupName = "Backed up Amplifier Priority 16")]
        public AmplifierEndpoint PRI16
        {
            get { return pri16; }
            set
            {
                // First-selection check, as at the other levels.
                var old = pri16;
                // Stored before PRI16CO is assigned, so the claim there carries this amplifier.
                pri16 = value;
                if (old == null && value != null)
                    PRI16CO = getFirstAvailableCOByPriority(16);
                // Endpoint of the output currently held by PRI16CO.
                var tmpEp = getEndpointFromCtrlOutputStr(PRI16CO);
                switch (getCOFromCtrlOutputStr(PRI16CO))
                {
                    case "CO1":
                        _endpointItem.UpdateActiveAmpLC("pri16", value, 16, tmpEp, "gpo1");
                        break;
                    case "CO2":
                        _endpointItem.UpdateActiveAmpLC("pri16", value, 16, tmpEp, "gpo2");
                        break;
                    case "CO3":
                        _endpointItem.UpdateActiveAmpLC("pri16", value, 16, tmpEp, "gpo3");
                        break;
                }

                // With no later level, clearing here only empties PRI16CO, after the switch has
                // released it with a null amplifier.
                if (value == null)
                {
                    PRI16CO = null;
                }
                else
                {
                    // Re-filters AmplifierListPRI16 when an amplifier is set.
                    TriggerFiltersOnAmplifierListsByPriority(nameof(AmplifierListPRI16));
                }

                // The literal "PRI16" matches nameof(PRI16); raised after the control output has
                // settled.
                OnPropertyChanged("PRI16");
            }
        }
        #endregion
    }
}
