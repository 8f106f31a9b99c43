/*
 * Holds the fan controller settings of one configuration node, each as a range-checked property
 * whose accepted changes are sent out as a small XML fragment. Every setter follows one path. It
 * returns at once when the value is unchanged, checks the new value against its Range attribute
 * through the DataAnnotations Validator, and stores it. Only then does it call SendPropertyValue,
 * which pairs the fragment with the node's XPath and sends it on the default messenger under the
 * node's ReportId. A rejected value is logged through SmartInspect, and the field and any
 * listeners are left untouched.
 */
using Gurock.SmartInspect;
using PAConfigModel.Helpers;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PAConfigModel.Models
{
    /// <summary>
    /// Each setter checks only its own value; no setter compares one setting with another. The
    /// temperature limits still stay ordered because their ranges are disjoint and stacked: fan off
    /// 30–39 &lt; fan on 40–45 &lt; max pwm off 46–51 &lt; max pwm on 52–58 &lt; alarm off 59–62
    /// &lt; alarm on 63–68. So every accepted OFF limit is below its ON limit.
    /// </summary>
    public class FanControllerItem : NodeItem
    {
        /// <summary>
        /// Backing fields start at 0, which lies outside every declared Range, and nothing
        /// validates them at construction. Each field stays 0 until its setter accepts a value, and
        /// writing 0 while the field is still 0 returns early as unchanged and sends no message.
        /// </summary>
        private short _temp_alarm_high_on;
        private short _temp_alarm_high_off;
        private short _temp_max_pwm_on;
        private short _temp_max_pwm_off;
        private short _temp_fan_on;
        private short _temp_fan_off;
        private short _time_alarm_high_on;
        private short _time_alarm_high_off;
        private short _time_max_pwm_off;
        private short _time_wait_fan_off;
        private short _time_sampling_interval;
        private short _time_fan_spin_up;
        private short _rpm_change_deviation_factor;
        private short _rpm_status_deviation_factor;
        private short _pwm_low_operate;
        private short _pwm_spin_up_factor;
        private short _tach_read_update;
        private short _temp_deviation_report_factor;
        private short _time_verify_fan_operating;
        /// <summary>
        /// This field is an int, unlike the others, because its upper limit of 86400 is more than
        /// the short maximum of 32767.
        /// </summary>
        private int _time_wait_verify_fan_operating;

        /// <summary>
        /// The parent is handed to NodeItem; no setting is assigned here, so all start at their
        /// field defaults.
        /// </summary>
        public FanControllerItem(NodeItem parent) : base(parent) { }

        /// <summary>
        /// Browsable(false) hides this property from property grids that honor the attribute. The
        /// shared setter pattern works like this: setting 64 passes Range(63, 68), is stored, and
        /// sends "&lt;temp_alarm_high_on&gt;64&lt;/temp_alarm_high_on&gt;". Setting 70 makes
        /// ValidateProperty throw a ValidationException, which is caught and logged, and the stored
        /// value stays as it was.
        /// </summary>
        [Browsable(false)]
        [Range(63, 68)]
        [Display(Name = "Alarm High ON", Description = "Start Alarm ON sequence if ambient temp is above this limit\nMinimum=63, Maximum=68", GroupName = "Temperatures")]
        public short temp_alarm_high_on { get { return _temp_alarm_high_on; } set { if (_temp_alarm_high_on == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "temp_alarm_high_on" }); _temp_alarm_high_on = value; SendPropertyValue("temp_alarm_high_on", _temp_alarm_high_on); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        /// <summary>
        /// Because this range lies just below the ON range, the gap between the alarm ON and OFF
        /// limits is at least 1 (63 against 62) and at most 9 (68 against 59).
        /// </summary>
        [Browsable(false)]
        [Range(59, 62)]
        [Display(Name = "Alarm High OFF", Description = "Start Alarm OFF sequence if ambient temp is below this limit\nMinimum=59, Maximum=62", GroupName = "Temperatures")]
        public short temp_alarm_high_off { get { return _temp_alarm_high_off; } set { if (_temp_alarm_high_off == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "temp_alarm_high_off" }); _temp_alarm_high_off = value; SendPropertyValue("temp_alarm_high_off", _temp_alarm_high_off); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        [Browsable(false)]
        [Range(52, 58)]
        [Display(Name = "Max Pwm ON", Description = "Start local Fan Max Pwm sequence if ambient temp is above this limit\nMinimum=52, Maximum=58", GroupName = "Temperatures")]
        public short temp_max_pwm_on { get { return _temp_max_pwm_on; } set { if (_temp_max_pwm_on == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "temp_max_pwm_on" }); _temp_max_pwm_on = value; SendPropertyValue("temp_max_pwm_on", _temp_max_pwm_on); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        /// <summary>
        /// The range lies just below the Max Pwm ON range of 52–58, so the gap between the two
        /// limits runs from 1 (52 against 51) to 12 (58 against 46).
        /// </summary>
        [Browsable(false)]
        [Range(46, 51)]
        [Display(Name = "Max Pwm OFF", Description = "Start Fan normal Pwm sequence if ambient temp is below this limit\nMinimum=46, Maximum=51", GroupName = "Temperatures")]
        public short temp_max_pwm_off { get { return _temp_max_pwm_off; } set { if (_temp_max_pwm_off == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "temp_max_pwm_off" }); _temp_max_pwm_off = value; SendPropertyValue("temp_max_pwm_off", _temp_max_pwm_off); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        [Browsable(false)]
        [Range(40, 45)]
        [Display(Name = "Fan ON", Description = "Start Fan when ambient temp is above this limit\nMinimum=40, Maximum=45", GroupName = "Temperatures")]
        public short temp_fan_on { get { return _temp_fan_on; } set { if (_temp_fan_on == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "temp_fan_on" }); _temp_fan_on = value; SendPropertyValue("temp_fan_on", _temp_fan_on); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        /// <summary>
        /// Paired with Fan ON at 40–45, the gap between starting and stopping the fan runs from 1
        /// (40 against 39) to 15 (45 against 30).
        /// </summary>
        [Browsable(false)]
        [Range(30, 39)]
        [Display(Name = "Fan OFF", Description = "Stop Fan when ambient temp is below this limit\nMinimum=30, Maximum=39", GroupName = "Temperatures")]
        public short temp_fan_off { get { return _temp_fan_off; } set { if (_temp_fan_off == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "temp_fan_off" }); _temp_fan_off = value; SendPropertyValue("temp_fan_off", _temp_fan_off); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        /// <summary>
        /// The MemberName string must equal the property name, because the Validator reads the
        /// Range attribute from the property of that name. The same string also becomes the XML
        /// element name in the message, so renaming a property means changing both strings in its
        /// setter.
        /// </summary>
        [Range(10, 80)]
        [Display(Name = "Alarm High ON", Description = "Start Alarm ON sequence if ambient temp is above this limit after this time\nMinimum=10, Maximum=80", GroupName = "Timing")]
        public short time_alarm_high_on { get { return _time_alarm_high_on; } set { if (_time_alarm_high_on == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "time_alarm_high_on" }); _time_alarm_high_on = value; SendPropertyValue("time_alarm_high_on", _time_alarm_high_on); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        [Range(10, 50)]
        [Display(Name = "Alarm High OFF", Description = "Start Alarm OFF sequence if ambient temp is below this limit for this amount of time\nMinimum=10, Maximum=50", GroupName = "Timing")]
        public short time_alarm_high_off { get { return _time_alarm_high_off; } set { if (_time_alarm_high_off == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "time_alarm_high_off" }); _time_alarm_high_off = value; SendPropertyValue("time_alarm_high_off", _time_alarm_high_off); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        [Range(10, 50)]
        [Display(Name = "Max Pwm OFF", Description = "Start Fan normal pwm sequence if ambient temp is below this temp limit for this amount of time\nMinimum=10, Maximum=50", GroupName = "Timing")]
        public short time_max_pwm_off { get { return _time_max_pwm_off; } set { if (_time_max_pwm_off == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "time_max_pwm_off" }); _time_max_pwm_off = value; SendPropertyValue("time_max_pwm_off", _time_max_pwm_off); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        [Range(10, 100)]
        [Display(Name = "Wait Fan OFF", Description = "Number of seconds Fan is running after lowest Temp level for Fan running reached\nMinimum=10, Maximum=100", GroupName = "Timing")]
        public short time_wait_fan_off { get { return _time_wait_fan_off; } set { if (_time_wait_fan_off == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "time_wait_fan_off" }); _time_wait_fan_off = value; SendPropertyValue("time_wait_fan_off", _time_wait_fan_off); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        /// <summary>
        /// This range fits in a short, whose maximum is 32767, so the short type does not clip it.
        /// </summary>
        [Browsable(false)]
        [Range(1000, 5000)]
        [Display(Name = "Sampling Interval", Description = "Number of milliseconds Fan is samples temperatur and handling results\nMinimum=1000, Maximum=5000", GroupName = "Timing")]
        public short time_sampling_interval { get { return _time_sampling_interval; } set { if (_time_sampling_interval == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "time_sampling_interval" }); _time_sampling_interval = value; SendPropertyValue("time_sampling_interval", _time_sampling_interval); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        [Range(1000, 4000)]
        [Display(Name = "Fan Spin Up", Description = "Number of milliseconds Fan is running at full speed after spinning up\nMinimum=1000, Maximum=4000", GroupName = "Timing")]
        public short time_fan_spin_up { get { return _time_fan_spin_up; } set { if (_time_fan_spin_up == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "time_fan_spin_up" }); _time_fan_spin_up = value; SendPropertyValue("time_fan_spin_up", _time_fan_spin_up); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        /// <summary>
        /// This range meets the status deviation range of 20–40 at 20. Both factors can equal 20,
        /// but the status factor can never be below this one.
        /// </summary>
        [Range(1, 20)]
        [Display(Name = "RPM Deviation", Description = "Fan RPM Deviation in percentage (used for Fan speed checking)\nMinimum=1, Maximum=20", GroupName = "Others")]
        public short rpm_change_deviation_factor { get { return _rpm_change_deviation_factor; } set { if (_rpm_change_deviation_factor == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "rpm_change_deviation_factor" }); _rpm_change_deviation_factor = value; SendPropertyValue("rpm_change_deviation_factor", _rpm_change_deviation_factor); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        [Range(20, 40)]
        [Display(Name = "RPM Status Deviation", Description = "Fan RPM Deviation in percentage (used for Fan sys_message reports)\nMinimum=20, Maximum=40", GroupName = "Others")]
        public short rpm_status_deviation_factor { get { return _rpm_status_deviation_factor; } set { if (_rpm_status_deviation_factor == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "rpm_status_deviation_factor" }); _rpm_status_deviation_factor = value; SendPropertyValue("rpm_status_deviation_factor", _rpm_status_deviation_factor); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        /// <summary>
        /// Together with the spin-up range of 70–100, any accepted spin-up factor is at least 20
        /// percentage points above the lowest operating speed (70 against 50).
        /// </summary>
        [Browsable(false)]
        [Range(25, 50)]
        [Display(Name = "Pwm Low Operate", Description = "Lowest possible Fan speed, in percentage of FAN_PWM_MAX\nMinimum=25, Maximum=50", GroupName = "Others")]
        public short pwm_low_operate { get { return _pwm_low_operate; } set { if (_pwm_low_operate == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "pwm_low_operate" }); _pwm_low_operate = value; SendPropertyValue("pwm_low_operate", _pwm_low_operate); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        [Range(70, 100)]
        [Display(Name = "Pwm Spin Up", Description = "Start Fan with Spin-Up factor in percentage of FAN_PWM_MAX\nMinimum=70, Maximum=100", GroupName = "Others")]
        public short pwm_spin_up_factor { get { return _pwm_spin_up_factor; } set { if (_pwm_spin_up_factor == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "pwm_spin_up_factor" }); _pwm_spin_up_factor = value; SendPropertyValue("pwm_spin_up_factor", _pwm_spin_up_factor); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        /// <summary>
        /// Only the range 1–10 is enforced here; how the count is used is outside this class.
        /// </summary>
        [Browsable(false)]
        [Range(1, 10)]
        [Display(Name = "Tach Read Update", Description = "Number of calls to paAmpFanUpdate() before calling tach read feature\nMinimum=1, Maximum=10", GroupName = "Others")]
        public short tach_read_update { get { return _tach_read_update; } set { if (_tach_read_update == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "tach_read_update" }); _tach_read_update = value; SendPropertyValue("tach_read_update", _tach_read_update); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        [Range(1, 15)]
        [Display(Name = "Deviation Report", Description = "Minimum this percent change in temp before reported\nMinimum=1, Maximum=15", GroupName = "Others")]
        public short temp_deviation_report_factor { get { return _temp_deviation_report_factor; } set { if (_temp_deviation_report_factor == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "temp_deviation_report_factor" }); _temp_deviation_report_factor = value; SendPropertyValue("temp_deviation_report_factor", _temp_deviation_report_factor); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        /// <summary>
        /// At most 120 seconds, well inside the short range.
        /// </summary>
        [Range(50, 120)]
        [Display(Name = "Verify Fan Operation", Description = "Number of seconds Fan is running with fixed speed (60 % of max) when Verify Fan Operating procedure is activated\nMinimum=50, Maximum=120", GroupName = "Timing")]
        public short time_verify_fan_operating { get { return _time_verify_fan_operating; } set { if (_time_verify_fan_operating == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "time_verify_fan_operating" }); _time_verify_fan_operating = value; SendPropertyValue("time_verify_fan_operating", _time_verify_fan_operating); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }

        /// <summary>
        /// The upper limit of 86400 seconds is 24 hours; the lower limit of 600 seconds is 10
        /// minutes.
        /// </summary>
        [Range(600, 86400)]
        [Display(Name = "Wait Verify Fan Operation", Description = "Number of seconds to wait after Fan is set idle (stops running) before Verify Fan Operating procedure is activated\nMinimum=600, Maximum=86400", GroupName = "Timing")]
        public int time_wait_verify_fan_operating { get { return _time_wait_verify_fan_operating; } set { if (_time_wait_verify_fan_operating == value) return; try { Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "time_wait_verify_fan_operating" }); _time_wait_verify_fan_operating = value; SendPropertyValue("time_wait_verify_fan_operating", _time_wait_verify_fan_operating); } catch (ValidationException ex) { SiAuto.Main.LogError(ex.Message); } } }
        
        /// <summary>
        /// The value parameter is an int, so the short properties widen into it implicitly and the
        /// int property passes through unchanged.
        /// </summary>
        private void SendPropertyValue(string propertyName, int propertyValue)
        {
            // The payload pairs the node's XPath with a one-element fragment. For example,
            // "temp_fan_on" with 42 gives "<temp_fan_on>42</temp_fan_on>". The value is formatted
            // as a plain integer, and the property name is used as is for the element name.
            var pcm = new PropertyChangeMessage(new KeyValuePair<string, object>(XPath, string.Format("<{0}>{1}</{0}>", propertyName, propertyValue)), null);
            // With a token, MVVM Light's default messenger delivers the message only to recipients
            // registered for this message type with a token equal to ReportId.
            Messenger.Default.Send(pcm, ReportId);
        }
    }
}
