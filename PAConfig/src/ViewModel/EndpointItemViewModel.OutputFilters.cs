/*
 * Supplies the per-slot predicates that decide which items each of the sixteen PRI slots may
 * offer, each taking its item as object and returning true to keep it. Amplifier predicates drop
 * backup units and one named subtype, then drop any amplifier already held by another slot. The
 * AndSystem variants also require the candidate's RegistrationSystem to match the endpoint item's
 * AbSystem. The CO-name predicates gate each slot on earlier ones: slots 1 to 3 match on the
 * endpoint item's Header, and slot 4 onward opens only once the preceding amplifier slot is
 * filled, offering names that end in an already chosen amplifier's DisplayName. The predicates
 * read the shared PRI1 to PRI16 and PRI..CO properties and _endpointItem, so their results change
 * whenever those selections change.
 */
using PAConfigModel.Models;
using System;
using System.Windows;

namespace PAConfig.ViewModel
{
    public partial class EndpointItemViewModel : Telerik.Windows.Controls.ViewModelBase
    {
        #region Util

        /// <summary>
        /// Accepts an amplifier for slot 13 only when it is neither a backup nor of the excluded
        /// subtype, and is not the value held by any of slots 1 to 12 or 14 to 16. Slot 13's own
        /// value is left out of the comparison, so the amplifier already chosen there still passes
        /// and stays in its own list. Example: if PRI2 holds amplifier A, A is rejected here; if
        /// only PRI13 holds A, A is accepted.
        /// </summary>
        private bool filterBackupAmpsPRI13(object obj)
        {
            // The item must be an AmplifierEndpoint: the as-cast gives null for any other object,
            // and the property reads that follow depend on a non-null value.
            var ampEndpoint = obj as AmplifierEndpoint;

            // Either condition alone rejects the item, so an amplifier with subtype ENA2100AC is
            // excluded even when IsBackupAmplifier is false. These checks run before the slot
            // comparisons and skip them entirely.
            if (ampEndpoint.IsBackupAmplifier || ampEndpoint.AmpSubtype == "ENA2100AC")
            {
                return false; // filter out backup amplifiers
            }

            //don't add equals
            return !ampEndpoint.Equals(PRI1)
                    && !ampEndpoint.Equals(PRI2)
                    && !ampEndpoint.Equals(PRI3)
                    && !ampEndpoint.Equals(PRI4)
                    && !ampEndpoint.Equals(PRI5)
                    && !ampEndpoint.Equals(PRI6)
                    && !ampEndpoint.Equals(PRI7)
                    && !ampEndpoint.Equals(PRI8)
                    && !ampEndpoint.Equals(PRI9)
                    && !ampEndpoint.Equals(PRI10)
                    && !ampEndpoint.Equals(PRI11)
                    && !ampEndpoint.Equals(PRI12)
                    && !ampEndpoint.Equals(PRI14)
                    && !ampEndpoint.Equals(PRI15)
                    && !ampEndpoint.Equals(PRI16);
        }

        /// <summary>
        /// Same rule as the slot 13 predicate, shifted to slot 14: the comparison list includes
        /// PRI13 and omits PRI14, so only slot 14's own current choice escapes the duplicate check.
        /// Each of these lists names every other slot and omits exactly its own; keep that shape
        /// when editing a slot.
        /// </summary>
        private bool filterBackupAmpsPRI14(object obj)
        {
            var ampEndpoint = obj as AmplifierEndpoint;

            // Backup and subtype rejection comes first, so such amplifiers never appear for slot
            // 14 even when no other slot holds them.
            if (ampEndpoint.IsBackupAmplifier || ampEndpoint.AmpSubtype == "ENA2100AC")
            {
                return false; // filter out backup amplifiers
            }

            //don't add equals
            return !ampEndpoint.Equals(PRI1)
                    && !ampEndpoint.Equals(PRI2)
                    && !ampEndpoint.Equals(PRI3)
                    && !ampEndpoint.Equals(PRI4)
                    && !ampEndpoint.Equals(PRI5)
                    && !ampEndpoint.Equals(PRI6)
                    && !ampEndpoint.Equals(PRI7)
                    && !ampEndpoint.Equals(PRI8)
                    && !ampEndpoint.Equals(PRI9)
                    && !ampEndpoint.Equals(PRI10)
                    && !ampEndpoint.Equals(PRI11)
                    && !ampEndpoint.Equals(PRI12)
                    && !ampEndpoint.Equals(PRI13)
                    && !ampEndpoint.Equals(PRI15)
                    && !ampEndpoint.Equals(PRI16);
        }

        /// <summary>
        /// Slot 15 variant, rejecting anything held in PRI1 to PRI14 or PRI16. The comparisons are
        /// chained with &amp;&amp;, so evaluation stops at the first slot that holds the same
        /// amplifier and the result is false from there.
        /// </summary>
        private bool filterBackupAmpsPRI15(object obj)
        {
            var ampEndpoint = obj as AmplifierEndpoint;

            if (ampEndpoint.IsBackupAmplifier || ampEndpoint.AmpSubtype == "ENA2100AC")
            {
                return false; // filter out backup amplifiers
            }

            //don't add equals
            return !ampEndpoint.Equals(PRI1)
                    && !ampEndpoint.Equals(PRI2)
                    && !ampEndpoint.Equals(PRI3)
                    && !ampEndpoint.Equals(PRI4)
                    && !ampEndpoint.Equals(PRI5)
                    && !ampEndpoint.Equals(PRI6)
                    && !ampEndpoint.Equals(PRI7)
                    && !ampEndpoint.Equals(PRI8)
                    && !ampEndpoint.Equals(PRI9)
                    && !ampEndpoint.Equals(PRI10)
                    && !ampEndpoint.Equals(PRI11)
                    && !ampEndpoint.Equals(PRI12)
                    && !ampEndpoint.Equals(PRI13)
                    && !ampEndpoint.Equals(PRI14)
                    && !ampEndpoint.Equals(PRI16);
        }

        /// <summary>
        /// Slot 16 variant, comparing against PRI1 to PRI15. What counts as already taken is
        /// decided by the Equals of AmplifierEndpoint, so any identity rule that method defines
        /// applies to every slot comparison here.
        /// </summary>
        private bool filterBackupAmpsPRI16(object obj)
        {
            var ampEndpoint = obj as AmplifierEndpoint;

            if (ampEndpoint.IsBackupAmplifier || ampEndpoint.AmpSubtype == "ENA2100AC")
            {
                return false; // filter out backup amplifiers
            }

            //don't add equals
            return !ampEndpoint.Equals(PRI1)
                    && !ampEndpoint.Equals(PRI2)
                    && !ampEndpoint.Equals(PRI3)
                    && !ampEndpoint.Equals(PRI4)
                    && !ampEndpoint.Equals(PRI5)
                    && !ampEndpoint.Equals(PRI6)
                    && !ampEndpoint.Equals(PRI7)
                    && !ampEndpoint.Equals(PRI8)
                    && !ampEndpoint.Equals(PRI9)
                    && !ampEndpoint.Equals(PRI10)
                    && !ampEndpoint.Equals(PRI11)
                    && !ampEndpoint.Equals(PRI12)
                    && !ampEndpoint.Equals(PRI13)
                    && !ampEndpoint.Equals(PRI14)
                    && !ampEndpoint.Equals(PRI15);
        }

        /// <summary>
        /// Pairs the slot's model predicate with a system match: a candidate passes only if
        /// filterByModelPRI1 accepts it and the endpoint item's AbSystem equals the candidate's
        /// RegistrationSystem. The &amp;&amp; short-circuits, so the direct cast and system
        /// comparison run only for items the model predicate has already passed. Slots 2 to 16
        /// repeat this shape, each pairing with its own slot's model predicate.
        /// </summary>
        private bool filterByModelAndSystemPRI1(object obj) => filterByModelPRI1(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterByModelAndSystemPRI2(object obj) => filterByModelPRI2(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterByModelAndSystemPRI3(object obj) => filterByModelPRI3(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterByModelAndSystemPRI4(object obj) => filterByModelPRI4(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterByModelAndSystemPRI5(object obj) => filterByModelPRI5(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterByModelAndSystemPRI6(object obj) => filterByModelPRI6(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterByModelAndSystemPRI7(object obj) => filterByModelPRI7(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterByModelAndSystemPRI8(object obj) => filterByModelPRI8(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterByModelAndSystemPRI9(object obj) => filterByModelPRI9(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterByModelAndSystemPRI10(object obj) => filterByModelPRI10(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterByModelAndSystemPRI11(object obj) => filterByModelPRI11(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterByModelAndSystemPRI12(object obj) => filterByModelPRI12(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterByModelAndSystemPRI13(object obj) => filterByModelPRI13(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterByModelAndSystemPRI14(object obj) => filterByModelPRI14(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterByModelAndSystemPRI15(object obj) => filterByModelPRI15(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterByModelAndSystemPRI16(object obj) => filterByModelPRI16(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);

        /// <summary>
        /// Layers the same AbSystem-to-RegistrationSystem match onto the backup predicate of the
        /// same slot, so an item must survive the backup, subtype and duplicate checks and also
        /// belong to the endpoint item's system. Slots 2 to 16 follow the identical shape; keep
        /// each one paired with its own slot number.
        /// </summary>
        private bool filterBackupAmpsAndSystemPRI1(object obj) => filterBackupAmpsPRI1(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterBackupAmpsAndSystemPRI2(object obj) => filterBackupAmpsPRI2(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterBackupAmpsAndSystemPRI3(object obj) => filterBackupAmpsPRI3(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterBackupAmpsAndSystemPRI4(object obj) => filterBackupAmpsPRI4(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterBackupAmpsAndSystemPRI5(object obj) => filterBackupAmpsPRI5(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterBackupAmpsAndSystemPRI6(object obj) => filterBackupAmpsPRI6(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterBackupAmpsAndSystemPRI7(object obj) => filterBackupAmpsPRI7(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterBackupAmpsAndSystemPRI8(object obj) => filterBackupAmpsPRI8(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterBackupAmpsAndSystemPRI9(object obj) => filterBackupAmpsPRI9(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterBackupAmpsAndSystemPRI10(object obj) => filterBackupAmpsPRI10(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterBackupAmpsAndSystemPRI11(object obj) => filterBackupAmpsPRI11(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterBackupAmpsAndSystemPRI12(object obj) => filterBackupAmpsPRI12(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        /// <summary>
        /// Here the inner predicate is filterBackupAmpsPRI13, so a candidate is rejected as a
        /// backup, as the excluded subtype, as another slot's value, or as an amplifier registered
        /// to a different system.
        /// </summary>
        private bool filterBackupAmpsAndSystemPRI13(object obj) => filterBackupAmpsPRI13(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterBackupAmpsAndSystemPRI14(object obj) => filterBackupAmpsPRI14(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterBackupAmpsAndSystemPRI15(object obj) => filterBackupAmpsPRI15(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);
        private bool filterBackupAmpsAndSystemPRI16(object obj) => filterBackupAmpsPRI16(obj) && _endpointItem.AbSystem.Equals(((AmplifierEndpoint)obj).RegistrationSystem);

        /// <summary>
        /// For slots 1 to 3 the model, model-and-system and system variants all forward to the same
        /// filterCOs predicate, so they return identical results and apply no model or system test
        /// of their own; changing filterCOsPRI1 changes all three.
        /// </summary>
        private bool filterCOByModelPRI1(object obj) => filterCOsPRI1(obj);
        /// <summary>
        /// Accepts a CO name for slot 1 when it differs from PRI2CO and PRI3CO and ends with the
        /// endpoint item's Header, using the default culture-sensitive EndsWith. PRI1CO is not
        /// excluded, so slot 1's current choice stays available. Example: with Header "H1" and
        /// PRI2CO "B-H1", "A-H1" passes, "B-H1" fails as taken, and "A-H2" fails the suffix test.
        /// </summary>
        private bool filterCOsPRI1(object obj)
            => !((string)obj).Equals(PRI2CO)
                && !((string)obj).Equals(PRI3CO)
                && ((string)obj).EndsWith(_endpointItem.Header);

        /// <summary>
        /// Reaches filterCOsPRI1 through filterCOByModelPRI1, so slot 1 has one rule whichever
        /// variant is used.
        /// </summary>
        private bool filterCOByModelAndSystemPRI1(object obj) => filterCOByModelPRI1(obj);
        private bool filterCOBySystemPRI1(object obj) => filterCOsPRI1(obj);
        private bool filterCOByModelPRI2(object obj) => filterCOsPRI2(obj);
        /// <summary>
        /// Slot 2 counterpart: excludes the names in PRI1CO and PRI3CO, keeps its own PRI2CO, and
        /// requires the Header suffix. With the slot 1 and slot 3 predicates, this keeps the first
        /// three slots from sharing one CO name.
        /// </summary>
        private bool filterCOsPRI2(object obj)
            => !((string)obj).Equals(PRI1CO)
                && !((string)obj).Equals(PRI3CO)
                && ((string)obj).EndsWith(_endpointItem.Header);

        /// <summary>
        /// Slot 2's model-and-system and system variants resolve to filterCOsPRI2 as well.
        /// </summary>
        private bool filterCOByModelAndSystemPRI2(object obj) => filterCOByModelPRI2(obj);
        private bool filterCOBySystemPRI2(object obj) => filterCOsPRI2(obj);
        private bool filterCOByModelPRI3(object obj) => filterCOsPRI3(obj);
        /// <summary>
        /// Slot 3 counterpart, excluding PRI1CO and PRI2CO. Slots 1 to 3 do not wait on any
        /// amplifier slot being filled; they only need the Header suffix.
        /// </summary>
        private bool filterCOsPRI3(object obj)
            => !((string)obj).Equals(PRI1CO)
                && !((string)obj).Equals(PRI2CO)
                && ((string)obj).EndsWith(_endpointItem.Header);

        private bool filterCOByModelAndSystemPRI3(object obj) => filterCOByModelPRI3(obj);
        private bool filterCOBySystemPRI3(object obj) => filterCOsPRI3(obj);

        /// <summary>
        /// Slot 4 is the first CO slot tied to the amplifier selections: it offers nothing until
        /// PRI1, PRI2 and PRI3 all hold amplifiers, then accepts any name ending with one of their
        /// DisplayName values. It has no already-selected check, so names in other CO slots are not
        /// blocked here. Example: with DisplayName values "A", "B" and "C", "x-B" passes and "x-D"
        /// does not.
        /// </summary>
        private bool filterCOsPRI4(object obj)
        {
            // The item must be a string name; the as-cast gives null for anything else.
            var co_name = obj as string;

            // disable if prior selected pris are null
            if (PRI1 == null || PRI2 == null || PRI3 == null)
            {
                return false;
            }

            // The suffix test is an OR over the three earlier amplifiers, so matching any one is
            // enough and evaluation stops at the first match.
            return co_name.EndsWith(PRI1.DisplayName)
                || co_name.EndsWith(PRI2.DisplayName)
                || co_name.EndsWith(PRI3.DisplayName);
        }

        /// <summary>
        /// Slot 5 offers a name only if it is not already PRI4CO, PRI4 holds an amplifier, and the
        /// name ends with the DisplayName of one of PRI1 to PRI4. Only PRI4 is null-checked here;
        /// the DisplayName reads of PRI1 to PRI3 expect those slots to be set as well.
        /// </summary>
        private bool filterCOsPRI5(object obj)
        {
            var co_name = obj as string;
            // disable name if already selected
            if (co_name.Equals(PRI4CO))
            {
                return false;
            }

            // disable if prior selected pris are null
            if (PRI4 == null)
            {
                return false;
            }

            // Example: with PRI4.DisplayName "D", "x-D" passes unless it equals PRI4CO, while
            // "x-E" fails unless another earlier DisplayName ends it.
            return co_name.EndsWith(PRI1.DisplayName)
                || co_name.EndsWith(PRI2.DisplayName)
                || co_name.EndsWith(PRI3.DisplayName)
                || co_name.EndsWith(PRI4.DisplayName);
        }

        /// <summary>
        /// Slot 6 extends the slot 5 pattern by one slot: it rejects PRI4CO and PRI5CO, waits for
        /// PRI5, and matches suffixes from PRI1 to PRI5. Each later predicate grows the same way,
        /// so slot n checks PRI4CO to PRI(n-1)CO, null-checks PRI(n-1), and matches DisplayName
        /// suffixes from PRI1 to PRI(n-1).
        /// </summary>
        private bool filterCOsPRI6(object obj)
        {
            var co_name = obj as string;
            // disable name if already selected
            if (co_name.Equals(PRI4CO) || co_name.Equals(PRI5CO))
            {
                return false;
            }

            // disable if prior selected pris are null
            if (PRI5 == null)
            {
                return false;
            }

            return co_name.EndsWith(PRI1.DisplayName)
                || co_name.EndsWith(PRI2.DisplayName)
                || co_name.EndsWith(PRI3.DisplayName)
                || co_name.EndsWith(PRI4.DisplayName)
                || co_name.EndsWith(PRI5.DisplayName);
        }

        /// <summary>
        /// Slot 7 rejects PRI4CO to PRI6CO, waits for PRI6, and matches suffixes from PRI1 to PRI6.
        /// The taken-name check runs before the null check; both return false, so their order does
        /// not change the result.
        /// </summary>
        private bool filterCOsPRI7(object obj)
        {
            var co_name = obj as string;
            // disable name if already selected
            if (co_name.Equals(PRI4CO) || co_name.Equals(PRI5CO) || co_name.Equals(PRI6CO))
            {
                return false;
            }

            // disable if prior selected pris are null
            if (PRI6 == null)
            {
                return false;
            }

            return co_name.EndsWith(PRI1.DisplayName)
                || co_name.EndsWith(PRI2.DisplayName)
                || co_name.EndsWith(PRI3.DisplayName)
                || co_name.EndsWith(PRI4.DisplayName)
                || co_name.EndsWith(PRI5.DisplayName)
                || co_name.EndsWith(PRI6.DisplayName);
        }

        /// <summary>
        /// Slot 8 tests only PRI7 for null, so clearing PRI7 empties this slot's list even if PRI8
        /// and later still hold amplifiers.
        /// </summary>
        private bool filterCOsPRI8(object obj)
        {
            var co_name = obj as string;
            // disable name if already selected
            if (co_name.Equals(PRI4CO) || co_name.Equals(PRI5CO) || co_name.Equals(PRI6CO) || co_name.Equals(PRI7CO))
            {
                return false;
            }

            // disable if prior selected pris are null
            if (PRI7 == null)
            {
                return false;
            }

            return co_name.EndsWith(PRI1.DisplayName)
                || co_name.EndsWith(PRI2.DisplayName)
                || co_name.EndsWith(PRI3.DisplayName)
                || co_name.EndsWith(PRI4.DisplayName)
                || co_name.EndsWith(PRI5.DisplayName)
                || co_name.EndsWith(PRI6.DisplayName)
                || co_name.EndsWith(PRI7.DisplayName);
        }

        /// <summary>
        /// Slot 9, same three steps. Example: if PRI5CO is "x-A", then "x-A" is unavailable here
        /// even though it still ends with PRI1's DisplayName "A", because the taken-name check
        /// rejects it first.
        /// </summary>
        private bool filterCOsPRI9(object obj)
        {
            var co_name = obj as string;
            // disable name if already selected
            if (co_name.Equals(PRI4CO)
                || co_name.Equals(PRI5CO) || co_name.Equals(PRI6CO)
                || co_name.Equals(PRI7CO) || co_name.Equals(PRI8CO))
            {
                return false;
            }

            // disable if prior selected pris are null
            if (PRI8 == null)
            {
                return false;
            }

            return co_name.EndsWith(PRI1.DisplayName)
                || co_name.EndsWith(PRI2.DisplayName)
                || co_name.EndsWith(PRI3.DisplayName)
                || co_name.EndsWith(PRI4.DisplayName)
                || co_name.EndsWith(PRI5.DisplayName)
                || co_name.EndsWith(PRI6.DisplayName)
                || co_name.EndsWith(PRI7.DisplayName)
                || co_name.EndsWith(PRI8.DisplayName);
        }

        /// <summary>
        /// Slot 10: its taken-name list starts at PRI4CO, as in every slot from 5 on, so only names
        /// held in slots 4 to 9 are blocked; then PRI9 must be set and suffixes from PRI1 to PRI9
        /// are matched.
        /// </summary>
        private bool filterCOsPRI10(object obj)
        {
            var co_name = obj as string;
            // disable name if already selected
            if (co_name.Equals(PRI4CO)
                || co_name.Equals(PRI5CO) || co_name.Equals(PRI6CO)
                || co_name.Equals(PRI7CO) || co_name.Equals(PRI8CO)
                || co_name.Equals(PRI9CO))
            {
                return false;
            }

            // disable if prior selected pris are null
            if (PRI9 == null)
            {
                return false;
            }

            return co_name.EndsWith(PRI1.DisplayName)
                || co_name.EndsWith(PRI2.DisplayName)
                || co_name.EndsWith(PRI3.DisplayName)
                || co_name.EndsWith(PRI4.DisplayName)
                || co_name.EndsWith(PRI5.DisplayName)
                || co_name.EndsWith(PRI6.DisplayName)
                || co_name.EndsWith(PRI7.DisplayName)
                || co_name.EndsWith(PRI8.DisplayName)
                || co_name.EndsWith(PRI9.DisplayName);
        }

        /// <summary>
        /// Slot 11: blocks PRI4CO to PRI10CO, requires PRI10, and matches suffixes from PRI1 to
        /// PRI10. The longer suffix list lets each added amplifier widen the set of names on offer.
        /// </summary>
        private bool filterCOsPRI11(object obj)
        {
            var co_name = obj as string;
            // disable name if already selected
            if (co_name.Equals(PRI4CO)
                || co_name.Equals(PRI5CO) || co_name.Equals(PRI6CO)
                || co_name.Equals(PRI7CO) || co_name.Equals(PRI8CO)
                || co_name.Equals(PRI9CO) || co_name.Equals(PRI10CO))
            {
                return false;
            }

            // disable if prior selected pris are null
            if (PRI10 == null)
            {
                return false;
            }

            return co_name.EndsWith(PRI1.DisplayName)
                || co_name.EndsWith(PRI2.DisplayName)
                || co_name.EndsWith(PRI3.DisplayName)
                || co_name.EndsWith(PRI4.DisplayName)
                || co_name.EndsWith(PRI5.DisplayName)
                || co_name.EndsWith(PRI6.DisplayName)
                || co_name.EndsWith(PRI7.DisplayName)
                || co_name.EndsWith(PRI8.DisplayName)
                || co_name.EndsWith(PRI9.DisplayName)
                || co_name.EndsWith(PRI10.DisplayName);
        }

        /// <summary>
        /// Slot 12: blocks PRI4CO to PRI11CO, requires PRI11, and matches suffixes from PRI1 to
        /// PRI11.
        /// </summary>
        private bool filterCOsPRI12(object obj)
        {
            var co_name = obj as string;
            // disable name if already selected
            if (co_name.Equals(PRI4CO)
                || co_name.Equals(PRI5CO) || co_name.Equals(PRI6CO)
                || co_name.Equals(PRI7CO) || co_name.Equals(PRI8CO)
                || co_name.Equals(PRI9CO) || co_name.Equals(PRI10CO)
                || co_name.Equals(PRI11CO))
            {
                return false;
            }

            // disable if prior selected pris are null
            if (PRI11 == null)
            {
                return false;
            }

            return co_name.EndsWith(PRI1.DisplayName)
                || co_name.EndsWith(PRI2.DisplayName)
                || co_name.EndsWith(PRI3.DisplayName)
                || co_name.EndsWith(PRI4.DisplayName)
                || co_name.EndsWith(PRI5.DisplayName)
                || co_name.EndsWith(PRI6.DisplayName)
                || co_name.EndsWith(PRI7.DisplayName)
                || co_name.EndsWith(PRI8.DisplayName)
                || co_name.EndsWith(PRI9.DisplayName)
                || co_name.EndsWith(PRI10.DisplayName)
                || co_name.EndsWith(PRI11.DisplayName);
        }

        /// <summary>
        /// Slot 13: blocks PRI4CO to PRI12CO, requires PRI12, and matches suffixes from PRI1 to
        /// PRI12.
        /// </summary>
        private bool filterCOsPRI13(object obj)
        {
            var co_name = obj as string;
            // disable name if already selected
            if (co_name.Equals(PRI4CO)
                || co_name.Equals(PRI5CO) || co_name.Equals(PRI6CO)
                || co_name.Equals(PRI7CO) || co_name.Equals(PRI8CO)
                || co_name.Equals(PRI9CO) || co_name.Equals(PRI10CO)
                || co_name.Equals(PRI11CO) || co_name.Equals(PRI12CO))
            {
                return false;
            }

            // disable if prior selected pris are null
            if (PRI12 == null)
            {
                return false;
            }

            return co_name.EndsWith(PRI1.DisplayName)
                || co_name.EndsWith(PRI2.DisplayName)
                || co_name.EndsWith(PRI3.DisplayName)
                || co_name.EndsWith(PRI4.DisplayName)
                || co_name.EndsWith(PRI5.DisplayName)
                || co_name.EndsWith(PRI6.DisplayName)
                || co_name.EndsWith(PRI7.DisplayName)
                || co_name.EndsWith(PRI8.DisplayName)
                || co_name.EndsWith(PRI9.DisplayName)
                || co_name.EndsWith(PRI10.DisplayName)
                || co_name.EndsWith(PRI11.DisplayName)
                || co_name.EndsWith(PRI12.DisplayName);
        }

        /// <summary>
        /// Slot 14: blocks PRI4CO to PRI13CO, requires PRI13, and matches suffixes from PRI1 to
        /// PRI13.
        /// </summary>
        private bool filterCOsPRI14(object obj)
        {
            var co_name = obj as string;
            // disable name if already selected
            if (co_name.Equals(PRI4CO)
                || co_name.Equals(PRI5CO) || co_name.Equals(PRI6CO)
                || co_name.Equals(PRI7CO) || co_name.Equals(PRI8CO)
                || co_name.Equals(PRI9CO) || co_name.Equals(PRI10CO)
                || co_name.Equals(PRI11CO) || co_name.Equals(PRI12CO)
                || co_name.Equals(PRI13CO))
            {
                return false;
            }

            // disable if prior selected pris are null
            if (PRI13 == null)
            {
                return false;
            }

            return co_name.EndsWith(PRI1.DisplayName)
                || co_name.EndsWith(PRI2.DisplayName)
                || co_name.EndsWith(PRI3.DisplayName)
                || co_name.EndsWith(PRI4.DisplayName)
                || co_name.EndsWith(PRI5.DisplayName)
                || co_name.EndsWith(PRI6.DisplayName)
                || co_name.EndsWith(PRI7.DisplayName)
                || co_name.EndsWith(PRI8.DisplayName)
                || co_name.EndsWith(PRI9.DisplayName)
                || co_name.EndsWith(PRI10.DisplayName)
                || co_name.EndsWith(PRI11.DisplayName)
                || co_name.EndsWith(PRI12.DisplayName)
                || co_name.EndsWith(PRI13.DisplayName);
        }

        /// <summary>
        /// Slot 15 is the highest CO predicate here: it blocks PRI4CO to PRI14CO, requires PRI14,
        /// and accepts names ending with any DisplayName from PRI1 to PRI14. A further slot would
        /// copy this shape with the next slot appended to each of the three parts.
        /// </summary>
        private bool filterCOsPRI15(object obj)
        {
            var co_name = obj as string;
            // disable name if already selected
            if (co_name.Equals(PRI4CO)
                || co_name.Equals(PRI5CO) || co_name.Equals(PRI6CO)
                || co_name.Equals(PRI7CO) || co_name.Equals(PRI8CO)
                || co_name.Equals(PRI9CO) || co_name.Equals(PRI10CO)
                || co_name.Equals(PRI11CO) || co_name.Equals(PRI12CO)
                || co_name.Equals(PRI13CO) || co_name.Equals(PRI14CO))
            {
                return false;
            }

            // disable if prior selected pris are null
            if (PRI14 == null)
            {
                return false;
            }

            return co_name.EndsWith(PRI1.DisplayName)
                || co_name.EndsWith(PRI2.DisplayName)
                || co_name.EndsWith(PRI3.DisplayName)
                || co_name.EndsWith(PRI4.DisplayName)
                || co_name.EndsWith(PRI5.DisplayName)
                || co_name.EndsWith(PRI6.DisplayName)
                || co_name.EndsWith(PRI7.DisplayName)
                || co_name.EndsWith(PRI8.DisplayName)
                || co_name.EndsWith(PRI9.DisplayName)
                || co_name.EndsWith(PRI10.DisplayName)
                || co_name.EndsWith(PRI11.DisplayName)
                || co_name.EndsWith(PRI12.DisplayName)
                || co_name.EndsWith(PRI13.DisplayName)
                || co_name.EndsWith(PRI14.DisplayName);
        }

        #endregion Util
    }
}
