/*
 * Lets a property grid edit one fan controller's settings. Each public short property reads and
 * writes the same-named field of the FanControllerItem passed to the constructor. Display
 * attributes give the grid label, description and category, and Browsable(false) hides a property
 * from the grid. Every setter follows the same sequence: return early on an equal value, check the
 * value against the property's own Range attribute with Validator.ValidateProperty, write it to
 * the item and raise the change. A rejected value is logged and the change raised so the editor
 * snaps back. Groups lists the three category names used by the Display attributes.
 */
using GalaSoft.MvvmLight;
using PAConfigModel.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Gurock.SmartInspect;

namespace PAConfig.ViewModel
{
    public class FanControllerViewModel : ViewModelBase
    {
        /// <summary>
        /// All setters write straight into this item; the view model holds no copy of the values,
        /// so edits are visible to anything else holding the same item.
        /// </summary>
        private readonly FanControllerItem _fanControllerItem;

        private List<string> _groups;
        public FanControllerViewModel(FanControllerItem item)
        {
            _fanControllerItem = item;

            // Built once here, so Groups returns the same list instance on every read.
            _groups = GetGroups();
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        /// <summary>
        /// Hidden from the grid; its entries match, in order, the GroupName values used on the
        /// settings below.
        /// </summary>
        [Browsable(false)]
        public List<string> Groups
        {
            get { return _groups; }
        }

        private string _selectedGroup;
        /// <summary>
        /// Hidden from the grid and not read anywhere in this class; setting it only raises its
        /// change notification.
        /// </summary>
        [Browsable(false)]
        public string SelectedGroup
        {
            get { return _selectedGroup; }
            set
            {
                _selectedGroup = value;
                RaisePropertyChanged(nameof(SelectedGroup));
            }
        }

        /// <summary>
        /// Ambient temperature thresholds use disjoint, descending ranges (63-68, 59-62, 52-58,
        /// 46-51, 40-45, 30-39). Any accepted values therefore keep each ON limit above its OFF
        /// limit without a cross-field check, which this class never makes.
        /// </summary>
        [Range(63, 68)]
        [Display(Name = "Alarm High ON",
             Description = "Start Alarm ON sequence if ambient temp is above this limit\nMinimum=63, Maximum=68",
             GroupName = "Temperatures")]
        public short temp_alarm_high_on
        {
            get => _fanControllerItem.temp_alarm_high_on;
            set
            {
                // Assigning the current value returns before validation, so no log entry and no
                // change notification are produced.
                if (_fanControllerItem.temp_alarm_high_on == value)
                {
                    return;
                }
                try
                {
                    // ValidationContext names this view model's property, so the Range attribute
                    // above is what gets checked; a value such as 70 throws ValidationException
                    // and the item keeps its old value.
                    Validator.ValidateProperty(value, 
                        new ValidationContext(this, null, null){MemberName = nameof(temp_alarm_high_on)});
                    var oldValue = _fanControllerItem.temp_alarm_high_on;
                    _fanControllerItem.temp_alarm_high_on = value;
                    RaisePropertyChanged(nameof(temp_alarm_high_on));
                }
                catch (ValidationException exception)
                {
                    // A rejected value is logged and the change is raised, so a bound editor
                    // shows the item's unchanged value again.
                    SiAuto.Main.LogError(exception.Message);
                    RaisePropertyChanged(nameof(temp_alarm_high_on));
                }
            }
        }

        [Range(59, 62)]
        [Display(Name = "Alarm High OFF",
             Description = "Start Alarm OFF sequence if ambient temp is below this limit\nMinimum=59, Maximum=62",
             GroupName = "Temperatures")]
        public short temp_alarm_high_off
        {
            get => _fanControllerItem.temp_alarm_high_off;
            set
            {
                // Range 59-62: 60 is stored; 63 is rejected, which keeps this OFF limit strictly
                // below the lowest allowed ON limit of 63.
                if (_fanControllerItem.temp_alarm_high_off == value)
                {
                    return;
                }
                try
                {
                    // Same check as the other setters, against this property's 59-62 range.
                    Validator.ValidateProperty(value, 
                        new ValidationContext(this, null, null){MemberName = nameof(temp_alarm_high_off)});
                    var oldValue = _fanControllerItem.temp_alarm_high_off;
                    _fanControllerItem.temp_alarm_high_off = value;
                    RaisePropertyChanged(nameof(temp_alarm_high_off));
                }
                catch (ValidationException exception)
                {
                    SiAuto.Main.LogError(exception.Message);
                    RaisePropertyChanged(nameof(temp_alarm_high_off));
                }
            }
        }

        [Range(52, 58)]
        [Display(Name = "Max Pwm ON",
             Description = "Start local Fan Max Pwm sequence is ambient temp is above this limit\nMinimum=52, Maximum=58",
             GroupName = "Temperatures")]
        public short temp_max_pwm_on
        {
            get => _fanControllerItem.temp_max_pwm_on;
            set
            {
                // Range 52-58 sits wholly below the alarm OFF range, so the max-PWM stage always
                // switches on at a lower temperature than the alarm.
                if (_fanControllerItem.temp_max_pwm_on == value)
                {
                    return;
                }
                try
                {
                    Validator.ValidateProperty(value, 
                        new ValidationContext(this, null, null){MemberName = nameof(temp_max_pwm_on)});
                    var oldValue = _fanControllerItem.temp_max_pwm_on;
                    _fanControllerItem.temp_max_pwm_on = value;
                    RaisePropertyChanged(nameof(temp_max_pwm_on));
                }
                catch (ValidationException exception)
                {
                    SiAuto.Main.LogError(exception.Message);
                    RaisePropertyChanged(nameof(temp_max_pwm_on));
                }
            }
        }

        [Range(46, 51)]
        [Display(Name = "Max Pwm OFF",
             Description = "Start Fan normal Pwm sequence is ambient temp is below this limit\nMinimum=46, Maximum=51",
             GroupName = "Temperatures")]
        public short temp_max_pwm_off
        {
            get => _fanControllerItem.temp_max_pwm_off;
            set
            {
                // Range 46-51: 45 is rejected and the grid shows the previous value again through
                // the notification in the catch block.
                if (_fanControllerItem.temp_max_pwm_off == value)
                {
                    return;
                }
                try
                {
                    Validator.ValidateProperty(value, 
                        new ValidationContext(this, null, null){MemberName = nameof(temp_max_pwm_off)});
                    var oldValue = _fanControllerItem.temp_max_pwm_off;
                    _fanControllerItem.temp_max_pwm_off = value;
                    RaisePropertyChanged(nameof(temp_max_pwm_off));
                }
                catch (ValidationException exception)
                {
                    SiAuto.Main.LogError(exception.Message);
                    RaisePropertyChanged(nameof(temp_max_pwm_off));
                }
            }
        }

        [Range(40, 45)]
        [Display(Name = "Fan ON",
             Description = "Start Fan when ambient temp is above this limit\nMinimum=40, Maximum=45",
             GroupName = "Temperatures")]
        public short temp_fan_on
        {
            get => _fanControllerItem.temp_fan_on;
            set
            {
                // Range 40-45; its lowest value 40 is still above the highest fan OFF value of 39.
                if (_fanControllerItem.temp_fan_on == value)
                {
                    return;
                }
                try
                {
                    Validator.ValidateProperty(value, 
                        new ValidationContext(this, null, null){MemberName = nameof(temp_fan_on)});
                    var oldValue = _fanControllerItem.temp_fan_on;
                    _fanControllerItem.temp_fan_on = value;
                    RaisePropertyChanged(nameof(temp_fan_on));
                }
                catch (ValidationException exception)
                {
                    SiAuto.Main.LogError(exception.Message);
                    RaisePropertyChanged(nameof(temp_fan_on));
                }
            }
        }

        [Range(30, 39)]
        [Display(Name = "Fan OFF",
             Description = "Stop Fan when ambient temp is below this limit\nMinimum=30, Maximum=39",
             GroupName = "Temperatures")]
        public short temp_fan_off
        {
            get => _fanControllerItem.temp_fan_off;
            set
            {
                // Range 30-39: 30 and 39 are both accepted because RangeAttribute bounds are
                // inclusive.
                if (_fanControllerItem.temp_fan_off == value)
                {
                    return;
                }
                try
                {
                    Validator.ValidateProperty(value, 
                        new ValidationContext(this, null, null){MemberName = nameof(temp_fan_off)});
                    var oldValue = _fanControllerItem.temp_fan_off;
                    _fanControllerItem.temp_fan_off = value;
                    RaisePropertyChanged(nameof(temp_fan_off));
                }
                catch (ValidationException exception)
                {
                    SiAuto.Main.LogError(exception.Message);
                    RaisePropertyChanged(nameof(temp_fan_off));
                }
            }
        }

        /// <summary>
        /// Timing values use the "Timing" category; this one accepts 10 to 80 inclusive, wider than
        /// the 10-50 used by the two OFF delays below.
        /// </summary>
        [Range(10, 80)]
        [Display(Name = "Alarm High ON",
             Description = "Start Alarm ON sequence if ambient temp is above this limit after this time\nMinimum=10, Maximum=80",
             GroupName = "Timing")]
        public short time_alarm_high_on
        {
            get => _fanControllerItem.time_alarm_high_on;
            set
            {
                // An equal value returns early here as in every setter, so re-entering the same
                // number causes no revalidation.
                if (_fanControllerItem.time_alarm_high_on == value)
                {
                    return;
                }
                try
                {
                    Validator.ValidateProperty(value, 
                        new ValidationContext(this, null, null){MemberName = nameof(time_alarm_high_on)});
                    var oldValue = _fanControllerItem.time_alarm_high_on;
                    _fanControllerItem.time_alarm_high_on = value;
                    RaisePropertyChanged(nameof(time_alarm_high_on));
                }
                catch (ValidationException exception)
                {
                    SiAuto.Main.LogError(exception.Message);
                    RaisePropertyChanged(nameof(time_alarm_high_on));
                }
            }
        }

        [Range(10, 50)]
        [Display(Name = "Alarm High OFF",
             Description = "Start Alarm OFF sequence if ambient temp is below this limit for this amount of time\nMinimum=10, Maximum=50",
             GroupName = "Timing")]
        public short time_alarm_high_off
        {
            get => _fanControllerItem.time_alarm_high_off;
            set
            {
                // Range 10-50: 51 throws ValidationException, which is caught, logged, and
                // answered with a notification for this same property.
                if (_fanControllerItem.time_alarm_high_off == value)
                {
                    return;
                }
                try
                {
                    Validator.ValidateProperty(value, 
                        new ValidationContext(this, null, null){MemberName = nameof(time_alarm_high_off)});
                    var oldValue = _fanControllerItem.time_alarm_high_off;
                    _fanControllerItem.time_alarm_high_off = value;
                    RaisePropertyChanged(nameof(time_alarm_high_off));
                }
                catch (ValidationException exception)
                {
                    SiAuto.Main.LogError(exception.Message);
                    RaisePropertyChanged(nameof(time_alarm_high_off));
                }
            }
        }

        [Range(10, 50)]
        [Display(Name = "Max Pwm OFF",
             Description = "Start Fan normal pwm sequence if ambient temp is below this temp limit for this amount of time\nMinimum=10, Maximum=50",
             GroupName = "Timing")]
        public short time_max_pwm_off
        {
            get => _fanControllerItem.time_max_pwm_off;
            set
            {
                // Range 10-50; the value is only stored after validation succeeds, so the item
                // never holds an out-of-range value set through this view model.
                if (_fanControllerItem.time_max_pwm_off == value)
                {
                    return;
                }
                try
                {
                    Validator.ValidateProperty(value, 
                        new ValidationContext(this, null, null){MemberName = nameof(time_max_pwm_off)});
                    var oldValue = _fanControllerItem.time_max_pwm_off;
                    _fanControllerItem.time_max_pwm_off = value;
                    RaisePropertyChanged(nameof(time_max_pwm_off));
                }
                catch (ValidationException exception)
                {
                    SiAuto.Main.LogError(exception.Message);
                    RaisePropertyChanged(nameof(time_max_pwm_off));
                }
            }
        }

        [Range(10, 100)]
        [Display(Name = "Wait Fan OFF",
             Description = "Number of seconds Fan is running after lowest Temp level for Fan running reached\nMinimum=10, Maximum=100",
             GroupName = "Timing")]
        public short time_wait_fan_off
        {
            get => _fanControllerItem.time_wait_fan_off;
            set
            {
                // Range 10-100, compared with the incoming short value: 5 or 101 are rejected, 100
                // is stored.
                if (_fanControllerItem.time_wait_fan_off == value)
                {
                    return;
                }
                try
                {
                    Validator.ValidateProperty(value, 
                        new ValidationContext(this, null, null){MemberName = nameof(time_wait_fan_off)});
                    var oldValue = _fanControllerItem.time_wait_fan_off;
                    _fanControllerItem.time_wait_fan_off = value;
                    RaisePropertyChanged(nameof(time_wait_fan_off));
                }
                catch (ValidationException exception)
                {
                    SiAuto.Main.LogError(exception.Message);
                    RaisePropertyChanged(nameof(time_wait_fan_off));
                }
            }
        }

        /// <summary>
        /// Hidden from the grid by Browsable(false) but still validated whenever code sets it;
        /// 1000-5000 fits well inside the short range of up to 32767.
        /// </summary>
        [Browsable(false)]
        [Range(1000, 5000)]
        [Display(Name = "Sampling Interval",
             Description = "Number of milliseconds Fan is samples temperatur and handling results\nMinimum=1000, Maximum=5000",
             GroupName = "Timing")]
        public short time_sampling_interval
        {
            get => _fanControllerItem.time_sampling_interval;
            set
            {
                // An unchanged value skips validation entirely.
                if (_fanControllerItem.time_sampling_interval == value)
                {
                    return;
                }
                try
                {
                    Validator.ValidateProperty(value, 
                        new ValidationContext(this, null, null){MemberName = nameof(time_sampling_interval)});
                    var oldValue = _fanControllerItem.time_sampling_interval;
                    _fanControllerItem.time_sampling_interval = value;
                    RaisePropertyChanged(nameof(time_sampling_interval));
                }
                catch (ValidationException exception)
                {
                    SiAuto.Main.LogError(exception.Message);
                    RaisePropertyChanged(nameof(time_sampling_interval));
                }
            }
        }

        [Range(1000, 4000)]
        [Display(Name = "Fan Spin Up",
             Description = "Number of milliseconds Fan is running at full speed after spinning up\nMinimum=1000, Maximum=4000",
             GroupName = "Timing")]
        public short time_fan_spin_up
        {
            get => _fanControllerItem.time_fan_spin_up;
            set
            {
                // Range 1000-4000: 4500 is rejected and the item keeps its earlier spin-up time.
                if (_fanControllerItem.time_fan_spin_up == value)
                {
                    return;
                }
                try
                {
                    Validator.ValidateProperty(value, 
                        new ValidationContext(this, null, null){MemberName = nameof(time_fan_spin_up)});
                    var oldValue = _fanControllerItem.time_fan_spin_up;
                    _fanControllerItem.time_fan_spin_up = value;
                    RaisePropertyChanged(nameof(time_fan_spin_up));
                }
                catch (ValidationException exception)
                {
                    SiAuto.Main.LogError(exception.Message);
                    RaisePropertyChanged(nameof(time_fan_spin_up));
                }
            }
        }

        [Range(1, 20)]
        [Display(Name = "RPM Deviation",
             Description = "Fan RPM Deviation in percentage (used for Fan speed checking)\nMinimum=1, Maximum=20",
             GroupName = "Others")]
        public short rpm_change_deviation_factor
        {
            get => _fanControllerItem.rpm_change_deviation_factor;
            set
            {
                // "Others" category; range 1 to 20 inclusive.
                if (_fanControllerItem.rpm_change_deviation_factor == value)
                {
                    return;
                }
                try
                {
                    Validator.ValidateProperty(value, 
                        new ValidationContext(this, null, null){MemberName = nameof(rpm_change_deviation_factor)});
                    var oldValue = _fanControllerItem.rpm_change_deviation_factor;
                    _fanControllerItem.rpm_change_deviation_factor = value;
                    RaisePropertyChanged(nameof(rpm_change_deviation_factor));
                }
                catch (ValidationException exception)
                {
                    SiAuto.Main.LogError(exception.Message);
                    RaisePropertyChanged(nameof(rpm_change_deviation_factor));
                }
            }
        }

        [Range(20, 40)]
        [Display(Name = "RPM Status Deviation",
             Description = "Fan RPM Deviation in percentage (used for Fan sys_message reports)\nMinimum=20, Maximum=40",
             GroupName = "Others")]
        public short rpm_status_deviation_factor
        {
            get => _fanControllerItem.rpm_status_deviation_factor;
            set
            {
                // Range 20-40 starts at the top of the change-deviation range of 1-20; the two
                // values are not checked against each other.
                if (_fanControllerItem.rpm_status_deviation_factor == value)
                {
                    return;
                }
                try
                {
                    Validator.ValidateProperty(value, 
                        new ValidationContext(this, null, null){MemberName = nameof(rpm_status_deviation_factor)});
                    var oldValue = _fanControllerItem.rpm_status_deviation_factor;
                    _fanControllerItem.rpm_status_deviation_factor = value;
                    RaisePropertyChanged(nameof(rpm_status_deviation_factor));
                }
                catch (ValidationException exception)
                {
                    SiAuto.Main.LogError(exception.Message);
                    RaisePropertyChanged(nameof(rpm_status_deviation_factor));
                }
            }
        }

        [Range(25, 50)]
        [Display(Name = "Pwm Low Operate",
             Description = "Lowest possible Fan speed, in percentage of FAN_PWM_MAX\nMinimum=25, Maximum=50",
             GroupName = "Others")]
        public short pwm_low_operate
        {
            get => _fanControllerItem.pwm_low_operate;
            set
            {
                // Range 25-50 keeps the lowest operating value at or below half of the 70-100
                // spin-up range's start.
                if (_fanControllerItem.pwm_low_operate == value)
                {
                    return;
                }
                try
                {
                    Validator.ValidateProperty(value, 
                        new ValidationContext(this, null, null){MemberName = nameof(pwm_low_operate)});
                    var oldValue = _fanControllerItem.pwm_low_operate;
                    _fanControllerItem.pwm_low_operate = value;
                    RaisePropertyChanged(nameof(pwm_low_operate));
                }
                catch (ValidationException exception)
                {
                    SiAuto.Main.LogError(exception.Message);
                    RaisePropertyChanged(nameof(pwm_low_operate));
                }
            }
        }

        [Range(70, 100)]
        [Display(Name = "Pwm Spin Up",
             Description = "Start Fan with Spin-Up factor in percentage of FAN_PWM_MAX\nMinimum=70, Maximum=100",
             GroupName = "Others")]
        public short pwm_spin_up_factor
        {
            get => _fanControllerItem.pwm_spin_up_factor;
            set
            {
                // Range 70-100: 100 is the highest accepted value, 69 is rejected and logged.
                if (_fanControllerItem.pwm_spin_up_factor == value)
                {
                    return;
                }
                try
                {
                    Validator.ValidateProperty(value, 
                        new ValidationContext(this, null, null){MemberName = nameof(pwm_spin_up_factor)});
                    var oldValue = _fanControllerItem.pwm_spin_up_factor;
                    _fanControllerItem.pwm_spin_up_factor = value;
                    RaisePropertyChanged(nameof(pwm_spin_up_factor));
                }
                catch (ValidationException exception)
                {
                    SiAuto.Main.LogError(exception.Message);
                    RaisePropertyChanged(nameof(pwm_spin_up_factor));
                }
            }
        }

        /// <summary>
        /// Hidden from the grid like time_sampling_interval; code can still set it within 1-10, and
        /// other values are logged and not stored.
        /// </summary>
        [Browsable(false)]
        [Range(1, 10)]
        [Display(Name = "Tach Read Update",
             Description = "Number of calls to paAmpFanUpdate() before calling tach read feature\nMinimum=1, Maximum=10",
             GroupName = "Others")]
        public short tach_read_update
        {
            get => _fanControllerItem.tach_read_update;
            set
            {
                if (_fanControllerItem.tach_read_update == value)
                {
                    return;
                }
                try
                {
                    Validator.ValidateProperty(value, 
                        new ValidationContext(this, null, null){MemberName = nameof(tach_read_update)});
                    var oldValue = _fanControllerItem.tach_read_update;
                    _fanControllerItem.tach_read_update = value;
                    RaisePropertyChanged(nameof(tach_read_update));
                }
                catch (ValidationException exception)
                {
                    SiAuto.Main.LogError(exception.Message);
                    RaisePropertyChanged(nameof(tach_read_update));
                }
            }
        }

        [Range(1, 15)]
        [Display(Name = "Deviation Report",
             Description = "Minimum this percent change in temp before reported\nMinimum=1, Maximum=15",
             GroupName = "Others")]
        public short temp_deviation_report_factor
        {
            get => _fanControllerItem.temp_deviation_report_factor;
            set
            {
                // Range 1-15: 0 and 16 are rejected, and the catch block's notification makes the
                // grid reread the item's unchanged value.
                if (_fanControllerItem.temp_deviation_report_factor == value)
                {
                    return;
                }
                try
                {
                    Validator.ValidateProperty(value, 
                        new ValidationContext(this, null, null){MemberName = nameof(temp_deviation_report_factor)});
                    var oldValue = _fanControllerItem.temp_deviation_report_factor;
                    _fanControllerItem.temp_deviation_report_factor = value;
                    RaisePropertyChanged(nameof(temp_deviation_report_factor));
                }
                catch (ValidationException exception)
                {
                    SiAuto.Main.LogError(exception.Message);
                    RaisePropertyChanged(nameof(temp_deviation_report_factor));
                }
            }
        }

        /// <summary>
        /// The three names are the GroupName values used in the Display attributes, in the order
        /// the settings are declared.
        /// </summary>
        private List<string> GetGroups()
        {
            return new List<string>(new[]
            {
                "Temperatures",
                "Timing",
                "Others",
            });
        }
    }
}
