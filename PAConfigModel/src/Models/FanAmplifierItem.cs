/*
 * Holds a fan and amplifier configuration node as a set of numeric settings, each limited by a
 * Range attribute and grouped for editors by its Display attribute. Every setter follows the same
 * path. It returns at once when the value is unchanged, validates the new value against that
 * property's own attributes, stores it, and passes the property name and value to
 * SendPropertyValue. SendPropertyValue wraps the pair in a one-element XML string and broadcasts
 * it through the MvvmLight default messenger, keyed by the node's inherited XPath and sent under
 * its ReportId token. A value that fails validation is logged through SmartInspect instead, and
 * its field keeps the value it had.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using GalaSoft.MvvmLight.Messaging;
using Gurock.SmartInspect;
using PAConfigModel.Helpers;

namespace PAConfigModel.Models
{
  /// <summary>
  /// Takes from NodeItem the XPath and ReportId that every outgoing message carries, and the
  /// RaisePropertyChanged used when a value is rejected. No setter reads another property. Ordering
  /// between thresholds, such as an ON level above its OFF level, is therefore kept only by the
  /// declared ranges, which for the temperature levels never overlap.
  /// </summary>
  public class FanAmplifierItem : NodeItem
  {
    /// <summary>
    /// Backing fields start at zero, which is inside a declared range only for the main-board
    /// offset (-25 to 0). A field is written only after its setter's validation has returned, so a
    /// value stored through a setter always lies inside that property's range.
    /// </summary>
    private short _temp_emergency_shutdown_on;
    private short _temp_graceful_degradation_on;
    private short _temp_graceful_degradation_off;
    private short _temp_alarm_high_on;
    private short _temp_alarm_high_off;
    private short _temp_max_pwm_on;
    private short _temp_max_pwm_off;
    private short _temp_fan_on;
    private short _temp_fan_off;
    private short _time_graceful_degradation_off;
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
    private short _temp_sensor_main_board_offset;
    private short _time_verify_fan_operating;
    /// <summary>
    /// Declared as int because its upper bound of 86400 exceeds short.MaxValue of 32767.
    /// </summary>
    private int _time_wait_verify_fan_operating;

    /// <summary>
    /// Only hands the parent to NodeItem. Every setting stays at its zero default until its setter
    /// runs, so a newly built item has sent no messages.
    /// </summary>
    public FanAmplifierItem(NodeItem parent)
      : base(parent)
    {
    }

    /// <summary>
    /// Browsable(false) keeps this property out of a PropertyGrid. The Display Name, Description
    /// and GroupName serve editors that read data annotations, and the Range is the only validation
    /// attribute the setter's check finds.
    /// </summary>
    [Browsable(false)]
    [Range(79, 83)]
    [Display(Name = "Emergency Shutdown ON", Description = "Start Emergency Shutdown ON sequence if ambient temp is above this limit\nMinimum=79, Maximum=83", GroupName = "Temperatures")]
    public short temp_emergency_shutdown_on
    {
      get => this._temp_emergency_shutdown_on;
      set
      {
        // The equality test runs before validation, so assigning the current value neither
        // validates nor sends. While the field is still at its default of zero, setting zero
        // returns here without an error even though 0 lies outside 79 to 83.
        if (this._temp_emergency_shutdown_on == value)
          return;
        try
        {
          // ValidateProperty finds the attributes through MemberName, so it must name this
          // property exactly. RangeAttribute with int bounds compares the boxed short as an
          // integer: 84 throws ValidationException, while 83 passes.
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = nameof (temp_emergency_shutdown_on)
          });
          // The store comes after validation, so a thrown ValidationException skips both the store
          // and the message.
          this._temp_emergency_shutdown_on = value;
          // With a value of 80, the message carries
          // <temp_emergency_shutdown_on>80</temp_emergency_shutdown_on>. The success path makes no
          // RaisePropertyChanged call of its own.
          this.SendPropertyValue(nameof (temp_emergency_shutdown_on), this._temp_emergency_shutdown_on);
        }
        catch (ValidationException ex)
        {
          // A rejected value is logged; the property keeps its previous value, and the change is
          // raised so a bound editor shows it again.
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(temp_emergency_shutdown_on));
        }
      }
    }

    /// <summary>
    /// The range 74 to 78 sits just below emergency shutdown's 79 to 83 and just above Graceful
    /// Degradation OFF's 69 to 73. Any set of valid values therefore keeps this level between those
    /// two.
    /// </summary>
    [Browsable(false)]
    [Range(74, 78)]
    [Display(Name = "Graceful Degradation ON", Description = "Start Graceful Degradation ON sequence if ambient temp is above this limit\nMinimum=74, Maximum=78", GroupName = "Temperatures")]
    public short temp_graceful_degradation_on
    {
      get => this._temp_graceful_degradation_on;
      set
      {
        if (this._temp_graceful_degradation_on == value)
          return;
        try
        {
          // From here on, MemberName is a string literal rather than nameof. Renaming a property
          // means editing this string and the one passed to SendPropertyValue. A name that matches
          // no property makes ValidateProperty throw ArgumentException, which the
          // ValidationException catch does not handle.
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "temp_graceful_degradation_on"
          });
          this._temp_graceful_degradation_on = value;
          // The same literal becomes the XML element name, so it fixes the tag that receivers of
          // the message see.
          this.SendPropertyValue("temp_graceful_degradation_on", this._temp_graceful_degradation_on);
        }
        catch (ValidationException ex)
        {
          // Only ValidationException is caught. An exception thrown by the send propagates out of
          // the setter after the field has already been updated.
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(temp_graceful_degradation_on));
        }
      }
    }

    [Browsable(false)]
    [Range(69, 73)]
    [Display(Name = "Graceful Degradation OFF", Description = "Start Graceful Degradation OFF sequence if ambient temp is below this limit\nMinimum=69, Maximum=73", GroupName = "Temperatures")]
    public short temp_graceful_degradation_off
    {
      get => this._temp_graceful_degradation_off;
      set
      {
        if (this._temp_graceful_degradation_off == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "temp_graceful_degradation_off"
          });
          this._temp_graceful_degradation_off = value;
          this.SendPropertyValue("temp_graceful_degradation_off", this._temp_graceful_degradation_off);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(temp_graceful_degradation_off));
        }
      }
    }

    /// <summary>
    /// Alarm ON allows 63 to 68 and Alarm OFF allows 56 to 62. The smallest valid ON, 63, still
    /// exceeds the largest valid OFF, 62, so the two differ by at least 1.
    /// </summary>
    [Browsable(false)]
    [Range(63, 68)]
    [Display(Name = "Alarm High ON", Description = "Start Alarm ON sequence if ambient temp is above this limit\nMinimum=63, Maximum=68", GroupName = "Temperatures")]
    public short temp_alarm_high_on
    {
      get => this._temp_alarm_high_on;
      set
      {
        if (this._temp_alarm_high_on == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "temp_alarm_high_on"
          });
          this._temp_alarm_high_on = value;
          this.SendPropertyValue("temp_alarm_high_on", this._temp_alarm_high_on);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(temp_alarm_high_on));
        }
      }
    }

    [Browsable(false)]
    [Range(56, 62)]
    [Display(Name = "Alarm High OFF", Description = "Start Alarm OFF sequence if ambient temp is below this limit\nMinimum=56, Maximum=62", GroupName = "Temperatures")]
    public short temp_alarm_high_off
    {
      get => this._temp_alarm_high_off;
      set
      {
        if (this._temp_alarm_high_off == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "temp_alarm_high_off"
          });
          this._temp_alarm_high_off = value;
          this.SendPropertyValue("temp_alarm_high_off", this._temp_alarm_high_off);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(temp_alarm_high_off));
        }
      }
    }

    /// <summary>
    /// At nine values, 47 to 55 is the widest temperature range, yet its minimum of 47 still lies
    /// above the Max Pwm OFF maximum of 46.
    /// </summary>
    [Browsable(false)]
    [Range(47, 55)]
    [Display(Name = "Max Pwm ON", Description = "Start local Fan Max Pwm sequence if ambient temp is above this limit\nMinimum=47, Maximum=55", GroupName = "Temperatures")]
    public short temp_max_pwm_on
    {
      get => this._temp_max_pwm_on;
      set
      {
        if (this._temp_max_pwm_on == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "temp_max_pwm_on"
          });
          this._temp_max_pwm_on = value;
          this.SendPropertyValue("temp_max_pwm_on", this._temp_max_pwm_on);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(temp_max_pwm_on));
        }
      }
    }

    [Browsable(false)]
    [Range(42, 46)]
    [Display(Name = "Max Pwm OFF", Description = "Start Fan normal Pwm sequence if ambient temp is below this limit\nMinimum=42, Maximum=46", GroupName = "Temperatures")]
    public short temp_max_pwm_off
    {
      get => this._temp_max_pwm_off;
      set
      {
        if (this._temp_max_pwm_off == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "temp_max_pwm_off"
          });
          this._temp_max_pwm_off = value;
          this.SendPropertyValue("temp_max_pwm_off", this._temp_max_pwm_off);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(temp_max_pwm_off));
        }
      }
    }

    /// <summary>
    /// Fan ON allows 33 to 41, above Fan OFF's 28 to 32. With Fan ON at 33 and Fan OFF at 32, the
    /// gap shrinks to 1.
    /// </summary>
    [Browsable(false)]
    [Range(33, 41)]
    [Display(Name = "Fan ON", Description = "Start Fan when ambient temp is above this limit\nMinimum=33, Maximum=41", GroupName = "Temperatures")]
    public short temp_fan_on
    {
      get => this._temp_fan_on;
      set
      {
        if (this._temp_fan_on == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "temp_fan_on"
          });
          this._temp_fan_on = value;
          this.SendPropertyValue("temp_fan_on", this._temp_fan_on);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(temp_fan_on));
        }
      }
    }

    /// <summary>
    /// This is the lowest rung of the temperature ladder. Its range ends at 32, one below the Fan
    /// ON minimum.
    /// </summary>
    [Browsable(false)]
    [Range(28, 32)]
    [Display(Name = "Fan OFF", Description = "Stop Fan when ambient temp is below this limit\nMinimum=28, Maximum=32", GroupName = "Temperatures")]
    public short temp_fan_off
    {
      get => this._temp_fan_off;
      set
      {
        if (this._temp_fan_off == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "temp_fan_off"
          });
          this._temp_fan_off = value;
          this.SendPropertyValue("temp_fan_off", this._temp_fan_off);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(temp_fan_off));
        }
      }
    }

    /// <summary>
    /// Timing values are checked only against their own ranges. Nothing links this time to the
    /// temperature threshold its Description refers to.
    /// </summary>
    [Browsable(false)]
    [Range(10, 50)]
    [Display(Name = "Time Graceful Degradation OFF", Description = "Start Grace Degradation OFF sequence if ambient temp is below this limit after this time\nMinimum=10, Maximum=50", GroupName = "Timing")]
    public short time_graceful_degradation_off
    {
      get => this._time_graceful_degradation_off;
      set
      {
        if (this._time_graceful_degradation_off == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "time_graceful_degradation_off"
          });
          this._time_graceful_degradation_off = value;
          this.SendPropertyValue("time_graceful_degradation_off", this._time_graceful_degradation_off);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(time_graceful_degradation_off));
        }
      }
    }

    /// <summary>
    /// Without Browsable(false), this property is shown by a PropertyGrid by default, as are the
    /// other members below that lack the attribute.
    /// </summary>
    [Range(10, 80)]
    [Display(Name = "Alarm High ON", Description = "Start Alarm ON sequence if ambient temp is above this limit after this time\nMinimum=10, Maximum=80", GroupName = "Timing")]
    public short time_alarm_high_on
    {
      get => this._time_alarm_high_on;
      set
      {
        if (this._time_alarm_high_on == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "time_alarm_high_on"
          });
          this._time_alarm_high_on = value;
          this.SendPropertyValue("time_alarm_high_on", this._time_alarm_high_on);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(time_alarm_high_on));
        }
      }
    }

    /// <summary>
    /// The range 10 to 50 matches time_graceful_degradation_off and time_max_pwm_off, while
    /// time_alarm_high_on allows up to 80.
    /// </summary>
    [Range(10, 50)]
    [Display(Name = "Alarm High OFF", Description = "Start Alarm OFF sequence if ambient temp is below this limit for this amount of time\nMinimum=10, Maximum=50", GroupName = "Timing")]
    public short time_alarm_high_off
    {
      get => this._time_alarm_high_off;
      set
      {
        if (this._time_alarm_high_off == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "time_alarm_high_off"
          });
          this._time_alarm_high_off = value;
          this.SendPropertyValue("time_alarm_high_off", this._time_alarm_high_off);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(time_alarm_high_off));
        }
      }
    }

    [Range(10, 50)]
    [Display(Name = "Max Pwm OFF", Description = "Start Fan normal pwm sequence if ambient temp is below this temp limit for this amount of time\nMinimum=10, Maximum=50", GroupName = "Timing")]
    public short time_max_pwm_off
    {
      get => this._time_max_pwm_off;
      set
      {
        if (this._time_max_pwm_off == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "time_max_pwm_off"
          });
          this._time_max_pwm_off = value;
          this.SendPropertyValue("time_max_pwm_off", this._time_max_pwm_off);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(time_max_pwm_off));
        }
      }
    }

    /// <summary>
    /// Its Description counts seconds, so the valid span is 10 to 100 seconds.
    /// </summary>
    [Range(10, 100)]
    [Display(Name = "Wait Fan OFF", Description = "Number of seconds Fan is running after lowest Temp level for Fan running reached\nMinimum=10, Maximum=100", GroupName = "Timing")]
    public short time_wait_fan_off
    {
      get => this._time_wait_fan_off;
      set
      {
        if (this._time_wait_fan_off == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "time_wait_fan_off"
          });
          this._time_wait_fan_off = value;
          this.SendPropertyValue("time_wait_fan_off", this._time_wait_fan_off);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(time_wait_fan_off));
        }
      }
    }

    /// <summary>
    /// Its Description counts milliseconds, unlike the second-based waits above. The bound of 5000
    /// fits in a short, whose maximum is 32767.
    /// </summary>
    [Browsable(false)]
    [Range(1000, 5000)]
    [Display(Name = "Sampling Interval", Description = "Number of milliseconds Fan is samples temperatur and handling results\nMinimum=1000, Maximum=5000", GroupName = "Timing")]
    public short time_sampling_interval
    {
      get => this._time_sampling_interval;
      set
      {
        if (this._time_sampling_interval == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "time_sampling_interval"
          });
          this._time_sampling_interval = value;
          this.SendPropertyValue("time_sampling_interval", this._time_sampling_interval);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(time_sampling_interval));
        }
      }
    }

    /// <summary>
    /// Also in milliseconds, 1000 to 4000. Because it is validated independently, a spin-up longer
    /// than the sampling interval, such as 4000 against 1000, is accepted.
    /// </summary>
    [Range(1000, 4000)]
    [Display(Name = "Fan Spin Up", Description = "Number of milliseconds Fan is running at full speed after spinning up\nMinimum=1000, Maximum=4000", GroupName = "Timing")]
    public short time_fan_spin_up
    {
      get => this._time_fan_spin_up;
      set
      {
        if (this._time_fan_spin_up == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "time_fan_spin_up"
          });
          this._time_fan_spin_up = value;
          this.SendPropertyValue("time_fan_spin_up", this._time_fan_spin_up);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(time_fan_spin_up));
        }
      }
    }

    /// <summary>
    /// Both RPM factors are percentages. This one accepts 1 to 20 and the status factor starts at
    /// 20, so a valid change factor never exceeds a valid status factor.
    /// </summary>
    [Range(1, 20)]
    [Display(Name = "RPM Deviation", Description = "Fan RPM Deviation in percentage (used for Fan speed checking)\nMinimum=1, Maximum=20", GroupName = "Others")]
    public short rpm_change_deviation_factor
    {
      get => this._rpm_change_deviation_factor;
      set
      {
        if (this._rpm_change_deviation_factor == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "rpm_change_deviation_factor"
          });
          this._rpm_change_deviation_factor = value;
          this.SendPropertyValue("rpm_change_deviation_factor", this._rpm_change_deviation_factor);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(rpm_change_deviation_factor));
        }
      }
    }

    [Range(20, 40)]
    [Display(Name = "RPM Status Deviation", Description = "Fan RPM Deviation in percentage (used for Fan sys_message reports)\nMinimum=20, Maximum=40", GroupName = "Others")]
    public short rpm_status_deviation_factor
    {
      get => this._rpm_status_deviation_factor;
      set
      {
        if (this._rpm_status_deviation_factor == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "rpm_status_deviation_factor"
          });
          this._rpm_status_deviation_factor = value;
          this.SendPropertyValue("rpm_status_deviation_factor", this._rpm_status_deviation_factor);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(rpm_status_deviation_factor));
        }
      }
    }

    /// <summary>
    /// A percentage of FAN_PWM_MAX per its Description. Its range of 25 to 50 stays below the
    /// spin-up factor's 70 to 100 for any valid pair.
    /// </summary>
    [Browsable(false)]
    [Range(25, 50)]
    [Display(Name = "Pwm Low Operate", Description = "Lowest possible Fan speed, in percentage of FAN_PWM_MAX\nMinimum=25, Maximum=50", GroupName = "Others")]
    public short pwm_low_operate
    {
      get => this._pwm_low_operate;
      set
      {
        if (this._pwm_low_operate == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "pwm_low_operate"
          });
          this._pwm_low_operate = value;
          this.SendPropertyValue("pwm_low_operate", this._pwm_low_operate);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(pwm_low_operate));
        }
      }
    }

    [Range(70, 100)]
    [Display(Name = "Pwm Spin Up", Description = "Start Fan with Spin-Up factor in percentage of FAN_PWM_MAX\nMinimum=70, Maximum=100", GroupName = "Others")]
    public short pwm_spin_up_factor
    {
      get => this._pwm_spin_up_factor;
      set
      {
        if (this._pwm_spin_up_factor == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "pwm_spin_up_factor"
          });
          this._pwm_spin_up_factor = value;
          this.SendPropertyValue("pwm_spin_up_factor", this._pwm_spin_up_factor);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(pwm_spin_up_factor));
        }
      }
    }

    /// <summary>
    /// A call count rather than a time, limited to 1 to 10.
    /// </summary>
    [Browsable(false)]
    [Range(1, 10)]
    [Display(Name = "Tach Read Update", Description = "Number of calls to paAmpFanUpdate() before calling tach read feature\nMinimum=1, Maximum=10", GroupName = "Others")]
    public short tach_read_update
    {
      get => this._tach_read_update;
      set
      {
        if (this._tach_read_update == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "tach_read_update"
          });
          this._tach_read_update = value;
          this.SendPropertyValue("tach_read_update", this._tach_read_update);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(tach_read_update));
        }
      }
    }

    /// <summary>
    /// A percentage threshold for reporting temperature change, limited to 1 to 15.
    /// </summary>
    [Range(1, 15)]
    [Display(Name = "Deviation Report", Description = "Minimum this percent change in temp before reported\nMinimum=1, Maximum=15", GroupName = "Others")]
    public short temp_deviation_report_factor
    {
      get => this._temp_deviation_report_factor;
      set
      {
        if (this._temp_deviation_report_factor == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "temp_deviation_report_factor"
          });
          this._temp_deviation_report_factor = value;
          this.SendPropertyValue("temp_deviation_report_factor", this._temp_deviation_report_factor);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(temp_deviation_report_factor));
        }
      }
    }

    /// <summary>
    /// This is the only range that reaches below zero. A negative value such as -5 is formatted by
    /// string.Format with the current culture, so its sign is that culture's negative sign.
    /// </summary>
    [Browsable(false)]
    [Range(-25, 0)]
    [Display(Name = "Sensor Main Board Offset", Description = "Temperature correction for influence of ambient component heat\nMinimum=-25, Maximum=0", GroupName = "Temperatures")]
    public short temp_sensor_main_board_offset
    {
      get => this._temp_sensor_main_board_offset;
      set
      {
        // Zero is both the default and a valid value here, so an unset field already holds an
        // in-range value. Assigning 0 to it still sends no message, because of the equality test.
        if (this._temp_sensor_main_board_offset == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "temp_sensor_main_board_offset"
          });
          this._temp_sensor_main_board_offset = value;
          this.SendPropertyValue("temp_sensor_main_board_offset", this._temp_sensor_main_board_offset);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(temp_sensor_main_board_offset));
        }
      }
    }

    /// <summary>
    /// Counted in seconds per its Description, 50 to 120.
    /// </summary>
    [Range(50, 120)]
    [Display(Name = "Verify Fan Operation", Description = "Number of seconds Fan is running with fixed speed (60 % of max) when Verify Fan Operating procedure is activated\nMinimum=50, Maximum=120", GroupName = "Timing")]
    public short time_verify_fan_operating
    {
      get => this._time_verify_fan_operating;
      set
      {
        if (this._time_verify_fan_operating == value)
          return;
        try
        {
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "time_verify_fan_operating"
          });
          this._time_verify_fan_operating = value;
          this.SendPropertyValue("time_verify_fan_operating", this._time_verify_fan_operating);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(time_verify_fan_operating));
        }
      }
    }

    /// <summary>
    /// Its Description counts seconds, so the upper bound of 86400 seconds is 24 hours and the
    /// lower bound of 600 is 10 minutes.
    /// </summary>
    [Range(600, 86400)]
    [Display(Name = "Wait Verify Fan Operation", Description = "Number of seconds to wait after Fan is set idle (stops running) before Verify Fan Operating procedure is activated\nMinimum=600, Maximum=86400", GroupName = "Timing")]
    public int time_wait_verify_fan_operating
    {
      get => this._time_wait_verify_fan_operating;
      set
      {
        if (this._time_wait_verify_fan_operating == value)
          return;
        try
        {
          // ValidateProperty requires the value to be assignable to the property's type. Here both
          // are int, as in every other setter both are short.
          System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value, new ValidationContext(this, null, null)
          {
            MemberName = "time_wait_verify_fan_operating"
          });
          this._time_wait_verify_fan_operating = value;
          this.SendPropertyValue("time_wait_verify_fan_operating", this._time_wait_verify_fan_operating);
        }
        catch (ValidationException ex)
        {
          SiAuto.Main.LogError(ex.Message);
          RaisePropertyChanged(nameof(time_wait_verify_fan_operating));
        }
      }
    }

    /// <summary>
    /// Serves every setter, because short values widen implicitly to the int parameter. The message
    /// pairs the node's XPath with a one-element XML string whose tag is the property name. For
    /// example, time_wait_fan_off with 30 gives
    /// &lt;time_wait_fan_off&gt;30&lt;/time_wait_fan_off&gt;. The name is not escaped, so it must
    /// already be a valid XML element name, as every property name used here is.
    /// </summary>
    private void SendPropertyValue(string propertyName, int propertyValue)
    {
      PropertyChangeMessage message = new PropertyChangeMessage(new KeyValuePair<string, object>(this.XPath, string.Format("<{0}>{1}</{0}>", propertyName, propertyValue)), null);
      // Sending with a token reaches only recipients registered for PropertyChangeMessage under an
      // equal token, so ReportId decides which listeners see the change. With no such recipient,
      // the send does nothing.
      Messenger.Default.Send(message, this.ReportId);
    }
  }
}
