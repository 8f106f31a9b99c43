/*
 * Chooses and supplies the filter predicates that decide which control outputs and which
 * amplifiers each of sixteen priority slots of the edited endpoint may offer in its list. Every
 * SetAmplifierFilterPRIn, and the control-output setter for slot 3, reads _endpointItem.AbSystem
 * and _endpointItem.DeviceModel once and installs one of four predicates on that slot's list view,
 * while the other control-output setters install one fixed predicate. The amplifier predicates
 * shown here reject backup amplifiers and one fixed subtype, then reject any amplifier already
 * held by another PRI slot, so a slot's list hides amplifiers taken elsewhere. The model variants
 * add a subtype match against the device model. Because the branch is chosen when a setter runs, a
 * setter must run again after AbSystem or DeviceModel changes.
 */
using System;
using System.Windows;
using Telerik.Windows.Data;
using Telerik.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using PAConfigModel.Models;

namespace PAConfig.ViewModel
{
    public partial class EndpointItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Picks one of four control-output predicates for slot 3 from two tests: whether AbSystem
        /// is null or empty, and whether DeviceModel equals the fixed model string. For example, an
        /// empty AbSystem with a matching DeviceModel installs filterCOByModelPRI3, while a
        /// non-empty AbSystem with any other model installs filterCOBySystemPRI3. Only the delegate
        /// is stored here; the predicate itself runs later, once per item, whenever the view
        /// evaluates its filter.
        /// </summary>
        private void SetCtrlOutputFilterPRI3()
        {
            // IsNullOrEmpty treats a null AbSystem and an empty one alike, so both take this
            // no-system branch.
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                // Calling Equals on the literal rather than on DeviceModel keeps the test from
                // throwing when DeviceModel is null, which simply gives false; the comparison is
                // ordinal and case-sensitive, so a model that differs only in letter case goes to
                // the else branch.
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    ctrlOutputListPRI3.View.Filter = new Predicate<object>(filterCOByModelPRI3);
                }
                else
                {
                    ctrlOutputListPRI3.View.Filter = new Predicate<object>(filterCOsPRI3);
                }
            }
            else
            {
                // Same model test as in the no-system branch; both copies must be kept identical,
                // or the same device would get a model filter in one branch and not in the other.
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    ctrlOutputListPRI3.View.Filter = new Predicate<object>(filterCOByModelAndSystemPRI3);
                }
                else
                {
                    ctrlOutputListPRI3.View.Filter = new Predicate<object>(filterCOBySystemPRI3);
                }
            }
        }

        /// <summary>
        /// Slots 4 to 16 of the control outputs get one fixed predicate each, with no dependence on
        /// AbSystem or DeviceModel, so unlike slot 3 they need no new call when those fields
        /// change.
        /// </summary>
        private void SetCtrlOutputFilterPRI4()
        {
            // The assignment dereferences View, so ctrlOutputListPRI4 and its View must both exist
            // before this setter is called; the same holds for each of the per-slot setters below.
            ctrlOutputListPRI4.View.Filter = new Predicate<object>(filterCOsPRI4);
        }
        private void SetCtrlOutputFilterPRI5()
        {
            ctrlOutputListPRI5.View.Filter = new Predicate<object>(filterCOsPRI5);
        }
        private void SetCtrlOutputFilterPRI6()
        {
            ctrlOutputListPRI6.View.Filter = new Predicate<object>(filterCOsPRI6);
        }
        private void SetCtrlOutputFilterPRI7()
        {
            ctrlOutputListPRI7.View.Filter = new Predicate<object>(filterCOsPRI7);
        }
        private void SetCtrlOutputFilterPRI8()
        {
            ctrlOutputListPRI8.View.Filter = new Predicate<object>(filterCOsPRI8);
        }
        /// <summary>
        /// Each of these setters touches only its own numbered list; a list whose setter is never
        /// called keeps whatever filter its view had before.
        /// </summary>
        private void SetCtrlOutputFilterPRI9()
        {
            ctrlOutputListPRI9.View.Filter = new Predicate<object>(filterCOsPRI9);
        }
        private void SetCtrlOutputFilterPRI10()
        {
            ctrlOutputListPRI10.View.Filter = new Predicate<object>(filterCOsPRI10);
        }
        private void SetCtrlOutputFilterPRI11()
        {
            ctrlOutputListPRI11.View.Filter = new Predicate<object>(filterCOsPRI11);
        }
        private void SetCtrlOutputFilterPRI12()
        {
            ctrlOutputListPRI12.View.Filter = new Predicate<object>(filterCOsPRI12);
        }
        private void SetCtrlOutputFilterPRI13()
        {
            ctrlOutputListPRI13.View.Filter = new Predicate<object>(filterCOsPRI13);
        }
        private void SetCtrlOutputFilterPRI14()
        {
            ctrlOutputListPRI14.View.Filter = new Predicate<object>(filterCOsPRI14);
        }
        private void SetCtrlOutputFilterPRI15()
        {
            ctrlOutputListPRI15.View.Filter = new Predicate<object>(filterCOsPRI15);
        }
        /// <summary>
        /// Last of the single-predicate control-output setters; it pairs ctrlOutputListPRI16 with
        /// filterCOsPRI16, and the number in the list and in the predicate must match.
        /// </summary>
        private void SetCtrlOutputFilterPRI16()
        {
            ctrlOutputListPRI16.View.Filter = new Predicate<object>(filterCOsPRI16);
        }
        /// <summary>
        /// Installs slot 1's amplifier predicate by the same two tests used for slot 3's control
        /// outputs. Traced: AbSystem null and DeviceModel matching gives filterByModelPRI1, which
        /// keeps only amplifiers that pass filterBackupAmpsPRI1 and whose AmpSubtype equals
        /// DeviceModel; AbSystem set and DeviceModel different gives filterBackupAmpsAndSystemPRI1.
        /// The view evaluates the chosen predicate per item, and the choice stays fixed until this
        /// setter runs again.
        /// </summary>
        private void SetAmplifierFilterPRI1()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    // filterByModelPRI1 calls filterBackupAmpsPRI1 first, so the backup, subtype
                    // and other-slot exclusions still apply when this branch is taken.
                    amplifierListPRI1.View.Filter = new Predicate<object>(filterByModelPRI1);
                }
                else
                {
                    // With no system and a non-matching model, slot 1's list is narrowed only by
                    // the backup, subtype and other-slot rules of filterBackupAmpsPRI1.
                    amplifierListPRI1.View.Filter = new Predicate<object>(filterBackupAmpsPRI1);
                }
            }
            else
            {
                // A non-empty AbSystem moves the choice to the predicates named for system
                // filtering, still split by the same model test.
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI1.View.Filter = new Predicate<object>(filterByModelAndSystemPRI1);
                }
                else
                {
                    amplifierListPRI1.View.Filter = new Predicate<object>(filterBackupAmpsAndSystemPRI1);
                }
            }
        }
        /// <summary>
        /// Same four-way choice as slot 1, applied to amplifierListPRI2 with the PRI2 predicates; a
        /// setter and its predicates must share the slot number, because each base predicate leaves
        /// out the comparison with its own slot's value.
        /// </summary>
        private void SetAmplifierFilterPRI2()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI2.View.Filter = new Predicate<object>(filterByModelPRI2);
                }
                else
                {
                    amplifierListPRI2.View.Filter = new Predicate<object>(filterBackupAmpsPRI2);
                }
            }
            else
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI2.View.Filter = new Predicate<object>(filterByModelAndSystemPRI2);
                }
                else
                {
                    amplifierListPRI2.View.Filter = new Predicate<object>(filterBackupAmpsAndSystemPRI2);
                }
            }
        }

        /// <summary>
        /// Slot 3's amplifier setter makes its choice independently of SetCtrlOutputFilterPRI3, so
        /// both must be called for slot 3's two lists to follow a changed AbSystem or DeviceModel.
        /// </summary>
        private void SetAmplifierFilterPRI3()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI3.View.Filter = new Predicate<object>(filterByModelPRI3);
                }
                else
                {
                    amplifierListPRI3.View.Filter = new Predicate<object>(filterBackupAmpsPRI3);
                }
            }
            else
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI3.View.Filter = new Predicate<object>(filterByModelAndSystemPRI3);
                }
                else
                {
                    amplifierListPRI3.View.Filter = new Predicate<object>(filterBackupAmpsAndSystemPRI3);
                }
            }
        }

        /// <summary>
        /// Slot 4 version of the four-way choice; the model and system tests are read afresh on
        /// every call.
        /// </summary>
        private void SetAmplifierFilterPRI4()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI4.View.Filter = new Predicate<object>(filterByModelPRI4);
                }
                else
                {
                    amplifierListPRI4.View.Filter = new Predicate<object>(filterBackupAmpsPRI4);
                }
            }
            else
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI4.View.Filter = new Predicate<object>(filterByModelAndSystemPRI4);
                }
                else
                {
                    amplifierListPRI4.View.Filter = new Predicate<object>(filterBackupAmpsAndSystemPRI4);
                }
            }
        }

        /// <summary>
        /// Slot 5 version; with AbSystem empty and DeviceModel equal to the fixed model string,
        /// amplifierListPRI5 gets filterByModelPRI5 and so shows only amplifiers whose subtype
        /// equals that model.
        /// </summary>
        private void SetAmplifierFilterPRI5()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI5.View.Filter = new Predicate<object>(filterByModelPRI5);
                }
                else
                {
                    amplifierListPRI5.View.Filter = new Predicate<object>(filterBackupAmpsPRI5);
                }
            }
            else
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI5.View.Filter = new Predicate<object>(filterByModelAndSystemPRI5);
                }
                else
                {
                    amplifierListPRI5.View.Filter = new Predicate<object>(filterBackupAmpsAndSystemPRI5);
                }
            }
        }

        /// <summary>
        /// Slot 6 version; calling all sixteen amplifier setters in turn leaves every amplifier
        /// list on the branch that matches the endpoint's current AbSystem and DeviceModel.
        /// </summary>
        private void SetAmplifierFilterPRI6()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI6.View.Filter = new Predicate<object>(filterByModelPRI6);
                }
                else
                {
                    amplifierListPRI6.View.Filter = new Predicate<object>(filterBackupAmpsPRI6);
                }
            }
            else
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI6.View.Filter = new Predicate<object>(filterByModelAndSystemPRI6);
                }
                else
                {
                    amplifierListPRI6.View.Filter = new Predicate<object>(filterBackupAmpsAndSystemPRI6);
                }
            }
        }

        /// <summary>
        /// Slot 7 version of the same choice.
        /// </summary>
        private void SetAmplifierFilterPRI7()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI7.View.Filter = new Predicate<object>(filterByModelPRI7);
                }
                else
                {
                    amplifierListPRI7.View.Filter = new Predicate<object>(filterBackupAmpsPRI7);
                }
            }
            else
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI7.View.Filter = new Predicate<object>(filterByModelAndSystemPRI7);
                }
                else
                {
                    amplifierListPRI7.View.Filter = new Predicate<object>(filterBackupAmpsAndSystemPRI7);
                }
            }
        }

        /// <summary>
        /// Slot 8 version; the two tests are ordered the same way in every setter, system first and
        /// model second, giving four outcomes per slot.
        /// </summary>
        private void SetAmplifierFilterPRI8()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI8.View.Filter = new Predicate<object>(filterByModelPRI8);
                }
                else
                {
                    amplifierListPRI8.View.Filter = new Predicate<object>(filterBackupAmpsPRI8);
                }
            }
            else
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI8.View.Filter = new Predicate<object>(filterByModelAndSystemPRI8);
                }
                else
                {
                    amplifierListPRI8.View.Filter = new Predicate<object>(filterBackupAmpsAndSystemPRI8);
                }
            }
        }

        /// <summary>
        /// Slot 9 version of the same choice.
        /// </summary>
        private void SetAmplifierFilterPRI9()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI9.View.Filter = new Predicate<object>(filterByModelPRI9);
                }
                else
                {
                    amplifierListPRI9.View.Filter = new Predicate<object>(filterBackupAmpsPRI9);
                }
            }
            else
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI9.View.Filter = new Predicate<object>(filterByModelAndSystemPRI9);
                }
                else
                {
                    amplifierListPRI9.View.Filter = new Predicate<object>(filterBackupAmpsAndSystemPRI9);
                }
            }
        }

        /// <summary>
        /// Slot 10 version; only the list field and the numbered predicates differ from the other
        /// slots.
        /// </summary>
        private void SetAmplifierFilterPRI10()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI10.View.Filter = new Predicate<object>(filterByModelPRI10);
                }
                else
                {
                    amplifierListPRI10.View.Filter = new Predicate<object>(filterBackupAmpsPRI10);
                }
            }
            else
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI10.View.Filter = new Predicate<object>(filterByModelAndSystemPRI10);
                }
                else
                {
                    amplifierListPRI10.View.Filter = new Predicate<object>(filterBackupAmpsAndSystemPRI10);
                }
            }
        }

        /// <summary>
        /// Slot 11 version of the same choice.
        /// </summary>
        private void SetAmplifierFilterPRI11()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI11.View.Filter = new Predicate<object>(filterByModelPRI11);
                }
                else
                {
                    amplifierListPRI11.View.Filter = new Predicate<object>(filterBackupAmpsPRI11);
                }
            }
            else
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI11.View.Filter = new Predicate<object>(filterByModelAndSystemPRI11);
                }
                else
                {
                    amplifierListPRI11.View.Filter = new Predicate<object>(filterBackupAmpsAndSystemPRI11);
                }
            }
        }

        /// <summary>
        /// Slot 12 version; with AbSystem empty and any other model, amplifierListPRI12 falls back
        /// to filterBackupAmpsPRI12.
        /// </summary>
        private void SetAmplifierFilterPRI12()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI12.View.Filter = new Predicate<object>(filterByModelPRI12);
                }
                else
                {
                    amplifierListPRI12.View.Filter = new Predicate<object>(filterBackupAmpsPRI12);
                }
            }
            else
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI12.View.Filter = new Predicate<object>(filterByModelAndSystemPRI12);
                }
                else
                {
                    amplifierListPRI12.View.Filter = new Predicate<object>(filterBackupAmpsAndSystemPRI12);
                }
            }
        }

        /// <summary>
        /// Slot 13 version of the same choice.
        /// </summary>
        private void SetAmplifierFilterPRI13()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI13.View.Filter = new Predicate<object>(filterByModelPRI13);
                }
                else
                {
                    amplifierListPRI13.View.Filter = new Predicate<object>(filterBackupAmpsPRI13);
                }
            }
            else
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI13.View.Filter = new Predicate<object>(filterByModelAndSystemPRI13);
                }
                else
                {
                    amplifierListPRI13.View.Filter = new Predicate<object>(filterBackupAmpsAndSystemPRI13);
                }
            }
        }

        /// <summary>
        /// Slot 14 version of the same choice.
        /// </summary>
        private void SetAmplifierFilterPRI14()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI14.View.Filter = new Predicate<object>(filterByModelPRI14);
                }
                else
                {
                    amplifierListPRI14.View.Filter = new Predicate<object>(filterBackupAmpsPRI14);
                }
            }
            else
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI14.View.Filter = new Predicate<object>(filterByModelAndSystemPRI14);
                }
                else
                {
                    amplifierListPRI14.View.Filter = new Predicate<object>(filterBackupAmpsAndSystemPRI14);
                }
            }
        }

        /// <summary>
        /// Slot 15 version of the same choice.
        /// </summary>
        private void SetAmplifierFilterPRI15()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI15.View.Filter = new Predicate<object>(filterByModelPRI15);
                }
                else
                {
                    amplifierListPRI15.View.Filter = new Predicate<object>(filterBackupAmpsPRI15);
                }
            }
            else
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI15.View.Filter = new Predicate<object>(filterByModelAndSystemPRI15);
                }
                else
                {
                    amplifierListPRI15.View.Filter = new Predicate<object>(filterBackupAmpsAndSystemPRI15);
                }
            }
        }

        /// <summary>
        /// Slot 16 version, the last amplifier setter; like the others it replaces whatever filter
        /// amplifierListPRI16's view held before.
        /// </summary>
        private void SetAmplifierFilterPRI16()
        {
            if (string.IsNullOrEmpty(_endpointItem.AbSystem))
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI16.View.Filter = new Predicate<object>(filterByModelPRI16);
                }
                else
                {
                    amplifierListPRI16.View.Filter = new Predicate<object>(filterBackupAmpsPRI16);
                }
            }
            else
            {
                if ("ENA2200-AC2".Equals(_endpointItem.DeviceModel))
                {
                    amplifierListPRI16.View.Filter = new Predicate<object>(filterByModelAndSystemPRI16);
                }
                else
                {
                    amplifierListPRI16.View.Filter = new Predicate<object>(filterBackupAmpsAndSystemPRI16);
                }
            }
        }

        /// <summary>
        /// Admits an amplifier only if filterBackupAmpsPRI1 admits it and its AmpSubtype equals the
        /// endpoint's DeviceModel. The &amp;&amp; short-circuits, so the subtype comparison runs
        /// only for amplifiers that are not backups, not of the excluded subtype and not held by
        /// another slot. DeviceModel is read on each call rather than captured when the predicate
        /// was installed.
        /// </summary>
        private bool filterByModelPRI1(object obj)
        {
            // The view passes items as object, and each must be an AmplifierEndpoint: the as-cast
            // yields null for anything else, and the member accesses that follow then throw a
            // NullReferenceException.
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            // AmpSubtype.Equals is called on the amplifier's value, so AmpSubtype must not be null
            // once the base rules pass. Example: with DeviceModel equal to the fixed model string,
            // only amplifiers whose AmpSubtype is exactly that string, letter case included, stay
            // in the list.
            return (filterBackupAmpsPRI1(obj) && amp.AmpSubtype.Equals(_endpointItem.DeviceModel));
        }

        /// <summary>
        /// Slot 2 counterpart of filterByModelPRI1; delegating to filterBackupAmpsPRI2 keeps the
        /// amplifier stored in PRI2 itself in slot 2's list.
        /// </summary>
        private bool filterByModelPRI2(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            return (filterBackupAmpsPRI2(obj) && amp.AmpSubtype.Equals(_endpointItem.DeviceModel));
        }

        /// <summary>
        /// Slot 3 counterpart; the same base-then-subtype order holds in each of these model
        /// predicates.
        /// </summary>
        private bool filterByModelPRI3(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            return (filterBackupAmpsPRI3(obj) && amp.AmpSubtype.Equals(_endpointItem.DeviceModel));
        }

        private bool filterByModelPRI4(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            return (filterBackupAmpsPRI4(obj) && amp.AmpSubtype.Equals(_endpointItem.DeviceModel));
        }

        private bool filterByModelPRI5(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            return (filterBackupAmpsPRI5(obj) && amp.AmpSubtype.Equals(_endpointItem.DeviceModel));
        }

        private bool filterByModelPRI6(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            return (filterBackupAmpsPRI6(obj) && amp.AmpSubtype.Equals(_endpointItem.DeviceModel));
        }

        /// <summary>
        /// Slot 7 counterpart; any change to the model rule has to be repeated in all sixteen of
        /// these methods to keep the slots consistent.
        /// </summary>
        private bool filterByModelPRI7(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            return (filterBackupAmpsPRI7(obj) && amp.AmpSubtype.Equals(_endpointItem.DeviceModel));
        }

        private bool filterByModelPRI8(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            return (filterBackupAmpsPRI8(obj) && amp.AmpSubtype.Equals(_endpointItem.DeviceModel));
        }

        private bool filterByModelPRI9(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            return (filterBackupAmpsPRI9(obj) && amp.AmpSubtype.Equals(_endpointItem.DeviceModel));
        }

        private bool filterByModelPRI10(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            return (filterBackupAmpsPRI10(obj) && amp.AmpSubtype.Equals(_endpointItem.DeviceModel));
        }

        private bool filterByModelPRI11(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            return (filterBackupAmpsPRI11(obj) && amp.AmpSubtype.Equals(_endpointItem.DeviceModel));
        }

        private bool filterByModelPRI12(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            return (filterBackupAmpsPRI12(obj) && amp.AmpSubtype.Equals(_endpointItem.DeviceModel));
        }

        private bool filterByModelPRI13(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            return (filterBackupAmpsPRI13(obj) && amp.AmpSubtype.Equals(_endpointItem.DeviceModel));
        }

        private bool filterByModelPRI14(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            return (filterBackupAmpsPRI14(obj) && amp.AmpSubtype.Equals(_endpointItem.DeviceModel));
        }

        private bool filterByModelPRI15(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            return (filterBackupAmpsPRI15(obj) && amp.AmpSubtype.Equals(_endpointItem.DeviceModel));
        }

        /// <summary>
        /// Slot 16 counterpart; it relies on filterBackupAmpsPRI16 for the base rules before
        /// comparing the subtype.
        /// </summary>
        private bool filterByModelPRI16(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            return (filterBackupAmpsPRI16(obj) && amp.AmpSubtype.Equals(_endpointItem.DeviceModel));
        }

        /// <summary>
        /// Base amplifier rule for slot 1: rejects backup amplifiers and amplifiers of one fixed
        /// subtype, then rejects any amplifier equal to the value held by another slot, PRI2
        /// through PRI16. PRI1 is absent from the comparison, so the amplifier already chosen for
        /// slot 1 stays in its own list. Example: with amplifier A in PRI1 and amplifier B in PRI4,
        /// slot 1's list shows A but not B.
        /// </summary>
        private bool filterBackupAmpsPRI1(object obj)
        {
            // As in filterByModelPRI1, a non-AmplifierEndpoint item gives null here, and the
            // property reads below would then throw.
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            // The backup flag and the subtype are tested before any slot comparison, so a rejected
            // amplifier costs no comparisons against the PRI values.
            if (amp.IsBackupAmplifier || amp.AmpSubtype == "ENA2100AC")
            {
                return false;
            }

            // Fifteen negated comparisons joined by &&: the first match stops evaluation and
            // returns false. Sameness is decided by AmplifierEndpoint.Equals, and the PRI values
            // are read each time the view runs this filter, so a change in another slot shows here
            // only after this list is filtered again.
            return (!amp.Equals(PRI2) && !amp.Equals(PRI3) && !amp.Equals(PRI4) && !amp.Equals(PRI5) && !amp.Equals(PRI6) && 
                    !amp.Equals(PRI7) && !amp.Equals(PRI8) && !amp.Equals(PRI9) && !amp.Equals(PRI10) && !amp.Equals(PRI11) &&
                    !amp.Equals(PRI12) && !amp.Equals(PRI13) && !amp.Equals(PRI14) && !amp.Equals(PRI15) && !amp.Equals(PRI16));
        }

        /// <summary>
        /// Slot 2 version: the same backup and subtype rejection, then comparison against every
        /// slot except PRI2.
        /// </summary>
        private bool filterBackupAmpsPRI2(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            if (amp.IsBackupAmplifier || amp.AmpSubtype == "ENA2100AC")
            {
                return false;
            }

            return (!amp.Equals(PRI1) && !amp.Equals(PRI3) && !amp.Equals(PRI4) && !amp.Equals(PRI5) && !amp.Equals(PRI6) &&
                    !amp.Equals(PRI7) && !amp.Equals(PRI8) && !amp.Equals(PRI9) && !amp.Equals(PRI10) && !amp.Equals(PRI11) &&
                    !amp.Equals(PRI12) && !amp.Equals(PRI13) && !amp.Equals(PRI14) && !amp.Equals(PRI15) && !amp.Equals(PRI16));
        }

        /// <summary>
        /// Slot 3 version; it compares against PRI1, PRI2 and PRI4 through PRI16.
        /// </summary>
        private bool filterBackupAmpsPRI3(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            if (amp.IsBackupAmplifier || amp.AmpSubtype == "ENA2100AC")
            {
                return false;
            }

            return (!amp.Equals(PRI1) && !amp.Equals(PRI2) && !amp.Equals(PRI4) && !amp.Equals(PRI5) && !amp.Equals(PRI6) &&
                    !amp.Equals(PRI7) && !amp.Equals(PRI8) && !amp.Equals(PRI9) && !amp.Equals(PRI10) && !amp.Equals(PRI11) &&
                    !amp.Equals(PRI12) && !amp.Equals(PRI13) && !amp.Equals(PRI14) && !amp.Equals(PRI15) && !amp.Equals(PRI16));
        }

        /// <summary>
        /// Slot 4 version. Example: a non-backup amplifier already stored in PRI9 fails the PRI9
        /// term and is hidden here, and it reappears once PRI9 holds something else and this view
        /// is filtered again.
        /// </summary>
        private bool filterBackupAmpsPRI4(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            if (amp.IsBackupAmplifier || amp.AmpSubtype == "ENA2100AC")
            {
                return false;
            }

            return (!amp.Equals(PRI1) && !amp.Equals(PRI2) && !amp.Equals(PRI3) && !amp.Equals(PRI5) && !amp.Equals(PRI6) &&
                    !amp.Equals(PRI7) && !amp.Equals(PRI8) && !amp.Equals(PRI9) && !amp.Equals(PRI10) && !amp.Equals(PRI11) &&
                    !amp.Equals(PRI12) && !amp.Equals(PRI13) && !amp.Equals(PRI14) && !amp.Equals(PRI15) && !amp.Equals(PRI16));
        }

        /// <summary>
        /// Slot 5 version; it compares against every slot but PRI5.
        /// </summary>
        private bool filterBackupAmpsPRI5(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            if (amp.IsBackupAmplifier || amp.AmpSubtype == "ENA2100AC")
            {
                return false;
            }

            return (!amp.Equals(PRI1) && !amp.Equals(PRI2) && !amp.Equals(PRI3) && !amp.Equals(PRI4) && !amp.Equals(PRI6) &&
                    !amp.Equals(PRI7) && !amp.Equals(PRI8) && !amp.Equals(PRI9) && !amp.Equals(PRI10) && !amp.Equals(PRI11) &&
                    !amp.Equals(PRI12) && !amp.Equals(PRI13) && !amp.Equals(PRI14) && !amp.Equals(PRI15) && !amp.Equals(PRI16));
        }

        /// <summary>
        /// Slot 6 version; it compares against every slot but PRI6.
        /// </summary>
        private bool filterBackupAmpsPRI6(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            if (amp.IsBackupAmplifier || amp.AmpSubtype == "ENA2100AC")
            {
                return false;
            }

            return (!amp.Equals(PRI1) && !amp.Equals(PRI2) && !amp.Equals(PRI3) && !amp.Equals(PRI4) && !amp.Equals(PRI5) &&
                    !amp.Equals(PRI7) && !amp.Equals(PRI8) && !amp.Equals(PRI9) && !amp.Equals(PRI10) && !amp.Equals(PRI11) &&
                    !amp.Equals(PRI12) && !amp.Equals(PRI13) && !amp.Equals(PRI14) && !amp.Equals(PRI15) && !amp.Equals(PRI16));
        }

        /// <summary>
        /// Slot 7 version; it compares against every slot but PRI7.
        /// </summary>
        private bool filterBackupAmpsPRI7(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            if (amp.IsBackupAmplifier || amp.AmpSubtype == "ENA2100AC")
            {
                return false;
            }

            return (!amp.Equals(PRI1) && !amp.Equals(PRI2) && !amp.Equals(PRI3) && !amp.Equals(PRI4) && !amp.Equals(PRI5) &&
                    !amp.Equals(PRI6) && !amp.Equals(PRI8) && !amp.Equals(PRI9) && !amp.Equals(PRI10) && !amp.Equals(PRI11) &&
                    !amp.Equals(PRI12) && !amp.Equals(PRI13) && !amp.Equals(PRI14) && !amp.Equals(PRI15) && !amp.Equals(PRI16));
        }

        /// <summary>
        /// Slot 8 version; it compares against every slot but PRI8.
        /// </summary>
        private bool filterBackupAmpsPRI8(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            if (amp.IsBackupAmplifier || amp.AmpSubtype == "ENA2100AC")
            {
                return false;
            }

            return (!amp.Equals(PRI1) && !amp.Equals(PRI2) && !amp.Equals(PRI3) && !amp.Equals(PRI4) && !amp.Equals(PRI5) &&
                    !amp.Equals(PRI6) && !amp.Equals(PRI7) && !amp.Equals(PRI9) && !amp.Equals(PRI10) && !amp.Equals(PRI11) &&
                    !amp.Equals(PRI12) && !amp.Equals(PRI13) && !amp.Equals(PRI14) && !amp.Equals(PRI15) && !amp.Equals(PRI16));
        }

        /// <summary>
        /// Slot 9 version; it compares against every slot but PRI9.
        /// </summary>
        private bool filterBackupAmpsPRI9(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            if (amp.IsBackupAmplifier || amp.AmpSubtype == "ENA2100AC")
            {
                return false;
            }

            return (!amp.Equals(PRI1) && !amp.Equals(PRI2) && !amp.Equals(PRI3) && !amp.Equals(PRI4) && !amp.Equals(PRI5) &&
                    !amp.Equals(PRI6) && !amp.Equals(PRI7) && !amp.Equals(PRI8) && !amp.Equals(PRI10) && !amp.Equals(PRI11) &&
                    !amp.Equals(PRI12) && !amp.Equals(PRI13) && !amp.Equals(PRI14) && !amp.Equals(PRI15) && !amp.Equals(PRI16));
        }

        /// <summary>
        /// Slot 10 version; it compares against every slot but PRI10.
        /// </summary>
        private bool filterBackupAmpsPRI10(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            if (amp.IsBackupAmplifier || amp.AmpSubtype == "ENA2100AC")
            {
                return false;
            }

            return (!amp.Equals(PRI1) && !amp.Equals(PRI2) && !amp.Equals(PRI3) && !amp.Equals(PRI4) && !amp.Equals(PRI5) &&
                    !amp.Equals(PRI6) && !amp.Equals(PRI7) && !amp.Equals(PRI8) && !amp.Equals(PRI9) && !amp.Equals(PRI11) &&
                    !amp.Equals(PRI12) && !amp.Equals(PRI13) && !amp.Equals(PRI14) && !amp.Equals(PRI15) && !amp.Equals(PRI16));
        }

        /// <summary>
        /// Slot 11 version; it compares against every slot but PRI11.
        /// </summary>
        private bool filterBackupAmpsPRI11(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            if (amp.IsBackupAmplifier || amp.AmpSubtype == "ENA2100AC")
            {
                return false;
            }

            return (!amp.Equals(PRI1) && !amp.Equals(PRI2) && !amp.Equals(PRI3) && !amp.Equals(PRI4) && !amp.Equals(PRI5) &&
                    !amp.Equals(PRI6) && !amp.Equals(PRI7) && !amp.Equals(PRI8) && !amp.Equals(PRI9) && !amp.Equals(PRI10) &&
                    !amp.Equals(PRI12) && !amp.Equals(PRI13) && !amp.Equals(PRI14) && !amp.Equals(PRI15) && !amp.Equals(PRI16));
        }

        /// <summary>
        /// Slot 12 version; it compares against PRI1 to PRI11 and PRI13 to PRI16. Adding a slot
        /// would mean adding its PRI value to the chain in every one of these methods, or that
        /// slot's amplifier would stay offered in other lists.
        /// </summary>
        private bool filterBackupAmpsPRI12(object obj)
        {
            AmplifierEndpoint amp = obj as AmplifierEndpoint;

            if (amp.IsBackupAmplifier || amp.AmpSubtype == "ENA2100AC")
            {
                return false;
            }

            return (!amp.Equals(PRI1) && !amp.Equals(PRI2) && !amp.Equals(PRI3) && !amp.Equals(PRI4) && !amp.Equals(PRI5) &&
                    !amp.Equals(PRI6) && !amp.Equals(PRI7) && !amp.Equals(PRI8) && !amp.Equals(PRI9) && !amp.Equals(PRI10) &&
                    !amp.Equals(PRI11) && !amp.Equals(PRI13) && !amp.Equals(PRI14) && !amp.Equals(PRI15) && !amp.Equals(PRI16));
        }
    }
}
