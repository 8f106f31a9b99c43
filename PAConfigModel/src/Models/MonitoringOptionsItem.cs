/*
 * Holds line-monitoring settings for a node and serializes them with GetConfigString into a
 * lower-cased monitoring_options fragment. Mode gates everything: "off" writes an empty wrapper.
 * Otherwise the LET and SLM enable flags decide which option blocks and the severity element
 * follow. The LET and SLM setters keep one rule: when both are false, SuspendMonitoring is forced
 * to false. EnableShorted and EnableOpen are read-only and stay true. Equals compares every
 * setting, and Clone gives a shallow copy.
 */
using GalaSoft.MvvmLight;
using Gurock.SmartInspect;
using PAConfigData;
using System;
using System.Text;


namespace PAConfigModel.Models
{
    public class MonitoringOptionsItem : NodeItem, ICloneable
    {
        /// <summary>
        /// Unlike the constructor below, this passes no parent to the base and writes no debug log
        /// entry.
        /// </summary>
        public MonitoringOptionsItem() { }
        #region Constructors
        public MonitoringOptionsItem(NodeItem parent) : base(parent) 
        {
            SiAuto.Main.LogDebug("Create MonitoringOptionsItem");
        }
        #endregion

        #region Properties

        #region Mode Property
        /// <summary>
        /// The <see cref="Mode" /> property's name.
        /// </summary>
        public const string ModePropertyName = "Mode";

        /// <summary>
        /// GetConfigString tests Mode only against "off", "continuous" and "manual",
        /// case-sensitively. With the default "off", only the empty wrapper is produced.
        /// </summary>
        private string _mode = "off";

        /// <summary>
        /// Sets and gets the monitorMode property.
        /// </summary>
        public string Mode
        {
            get
            {
                return this._mode;
            }

            set
            {
                if (this._mode == value)
                {
                    return;
                }

                this._mode = value;
                this.RaisePropertyChanged(ModePropertyName);
            }
        }
        #endregion

        #region EnableLetMonitoring Property

        /// <summary>
        /// The <see cref="EnableLetMonitoring" /> property's name.
        /// </summary>
        public const string EnableLetMonitoringPropertyName = "EnableLetMonitoring";

        /// <summary>
        /// Starts false, as do SLM monitoring, load change, detailed reporting,
        /// severity-as-warning, suspension and both remove-fault flags.
        /// </summary>
        private bool _enableLetMonitoring;

        /// <summary>
        /// Sets and gets the enableLetMonitoring property.
        /// </summary>
        public bool EnableLetMonitoring
        {
            get
            {
                return this._enableLetMonitoring;
            }

            set
            {
                if (this._enableLetMonitoring == value)
                {
                    return;
                }

                this._enableLetMonitoring = value;

                // When the last monitoring type is switched off, SuspendMonitoring is cleared.
                // This matches GetConfigString, which writes suspension settings only while LET or
                // SLM is on. That setter raises its own notification, so it arrives before this
                // property's one.
                if (!this._enableSlmMonitoring && !this._enableLetMonitoring)
                    this.SuspendMonitoring = false;

                this.RaisePropertyChanged(EnableLetMonitoringPropertyName);

            }
        }
        #endregion

        #region EnableSlmMonitoring Property

        /// <summary>
        /// The <see cref="EnableSlmMonitoring" /> property's name.
        /// </summary>
        public const string EnableSlmMonitoringPropertyName = "EnableSlmMonitoring";

        private bool _enableSlmMonitoring;

        /// <summary>
        /// Sets and gets the enableSlmMonitoring property.
        /// </summary>
        public bool EnableSlmMonitoring
        {
            get
            {
                return this._enableSlmMonitoring;
            }

            set
            {
                if (this._enableSlmMonitoring == value)
                {
                    return;
                }

                this._enableSlmMonitoring = value;

                // Same rule as in EnableLetMonitoring: with both types off, SuspendMonitoring is
                // reset to false before this notification is raised.
                if (!this._enableSlmMonitoring && !this._enableLetMonitoring)
                    this.SuspendMonitoring = false;

                this.RaisePropertyChanged(EnableSlmMonitoringPropertyName);

            }
        }
        #endregion

        #region EnableLoadChange Property

        /// <summary>
        /// The <see cref="EnableLoadChange" /> property's name.
        /// </summary>
        public const string EnableLoadChangePropertyName = "EnableLoadChange";

        private bool _enableLoadChange;

        /// <summary>
        /// Sets and gets the enableLoadChange property.
        /// </summary>
        public bool EnableLoadChange
        {
            get
            {
                return this._enableLoadChange;
            }

            set
            {
                if (this._enableLoadChange == value)
                {
                    return;
                }

                this._enableLoadChange = value;
                this.RaisePropertyChanged(EnableLoadChangePropertyName);

            }
        }
        #endregion

        #region EnableGroundFault Property

        /// <summary>
        /// The <see cref="EnableGroundFault" /> property's name.
        /// </summary>
        public const string EnableGroundFaultPropertyName = "EnableGroundFault";

        /// <summary>
        /// Defaults to true, so a new item reports ground faults as true once SLM monitoring is
        /// enabled.
        /// </summary>
        private bool _enableGroundFault = true;

        /// <summary>
        /// Sets and gets the enableGroundFault property.
        /// </summary>
        public bool EnableGroundFault
        {
            get
            {
                return this._enableGroundFault;
            }

            set
            {
                if (this._enableGroundFault == value)
                {
                    return;
                }

                this._enableGroundFault = value;
                this.RaisePropertyChanged(EnableGroundFaultPropertyName);

            }
        }
        #endregion

        #region EnableShorted Property

        /// <summary>
        /// There is no setter, so this stays true. It is written as true in the SLM report options
        /// and still takes part in Equals.
        /// </summary>
        private bool _enableShorted = true;

        /// <summary>
        /// Gets the EnableShorted property.
        /// </summary>
        public bool EnableShorted
        {
            get
            {
                return this._enableShorted;
            }
        }
        #endregion

        #region EnableOpen Property

        /// <summary>
        /// Read-only and always true, like EnableShorted.
        /// </summary>
        private bool _enableOpen = true;

        /// <summary>
        /// Gets the EnableOpen property.
        /// </summary>
        public bool EnableOpen
        {
            get { return _enableOpen; }
        }

        #endregion

        #region EnableDetailedLineFaultReport Property

        private bool _enableDetailedLineFaultReport;

        /// <summary>
        /// Sets and gets the EnableDetailedLineFaultReport property.
        /// </summary>
        public bool EnableDetailedLineFaultReport
        {
            get { return _enableDetailedLineFaultReport; }
            set
            {
                if (this._enableDetailedLineFaultReport == value)
                {
                    return;
                }

                this._enableDetailedLineFaultReport = value;

                // nameof gives "EnableDetailedLineFaultReport", the same string style the other
                // properties keep in their name constants.
                this.RaisePropertyChanged(nameof(EnableDetailedLineFaultReport));

            }
        }
        #endregion

        #region ReportFaultsAsWarning
        /// <summary>
        /// The <see cref="ReportFaultsAsWarning" /> property's name.
        /// </summary>
        public const string ReportFaultsAsWarningPropertyName = "ReportFaultsAsWarning";

        private bool _reportFaultsAsWarning;

        /// <summary>
        /// Sets and gets the reportFaultsAsWarning property.
        /// </summary>
        public bool ReportFaultsAsWarning
        {
            get
            {
                return this._reportFaultsAsWarning;
            }

            set
            {
                if (this._reportFaultsAsWarning == value)
                {
                    return;
                }

                this._reportFaultsAsWarning = value;
                this.RaisePropertyChanged(ReportFaultsAsWarningPropertyName);

            }
        }
        #endregion

        #region UseSystemSetting
        /// <summary>
        /// The <see cref="UseSystemSetting" /> property's name.
        /// </summary>
        public const string UseSystemSettingPropertyName = "UseSystemSetting";

        /// <summary>
        /// When true, GetConfigString leaves out the severity element, and ReportFaultsAsWarning
        /// then has no effect on the output.
        /// </summary>
        private bool _useSystemSetting = false;

        /// <summary>
        /// Sets and gets the useSystemSetting property.
        /// </summary>
        public bool UseSystemSetting
        {
            get
            {
                return this._useSystemSetting;
            }

            set
            {
                if (this._useSystemSetting == value)
                {
                    return;
                }

                this._useSystemSetting = value;
                this.RaisePropertyChanged(UseSystemSettingPropertyName);

            }
        }
        #endregion

        #region SuspendMonitoring

        public const string SuspendMonitoringPropertyName = "SuspendMonitoring";

        private bool _suspendMonitoring;
        public bool SuspendMonitoring
        {
            get { return _suspendMonitoring; }

            // This setter has no equality guard, so it notifies on every assignment. That includes
            // the forced false from the LET and SLM setters when it was already false.
            set
            {
                _suspendMonitoring = value;
                this.RaisePropertyChanged(SuspendMonitoringPropertyName);
            }
        }
        #endregion

        #region SuspendMonitoringPriorityLevel

        /// <summary>
        /// Defaults to 20 with no range check. The value is written unchanged into
        /// suspend_monitoring_priority_level, and only in continuous mode with LET or SLM on.
        /// </summary>
        private int _suspendMonitoringPriorityLevel = 20;
        public const string SuspendMonitoringPriorityLevelPropertyName = "SuspendMonitoringPriorityLevel";

        public int SuspendMonitoringPriorityLevel
        {
            get { return _suspendMonitoringPriorityLevel; }

            set
            {
                _suspendMonitoringPriorityLevel = value;

                this.RaisePropertyChanged(SuspendMonitoringPriorityLevelPropertyName);
            }
        }
        #endregion

        #region EnableRemoveSlmFaults

        public const string EnableRemoveSlmFaultsPropertyName = "EnableRemoveSlmFaults";

        private bool _enableRemoveSlmFaults;

        public bool EnableRemoveSlmFaults
        {
            get { return _enableRemoveSlmFaults; }

            // Like SuspendMonitoring, this notifies on every assignment. It is serialized only in
            // manual mode with LET or SLM on.
            set
            {
                _enableRemoveSlmFaults = value;
                this.RaisePropertyChanged(EnableRemoveSlmFaultsPropertyName);
            }
        }
        #endregion

        #region EnableRemoveLetFaults

        public const string EnableRemoveLetFaultsPropertyName = "EnableRemoveLetFaults";

        private bool _enableRemoveLetFaults;

        public bool EnableRemoveLetFaults
        {
            get { return _enableRemoveLetFaults; }

            // Same as EnableRemoveSlmFaults: no equality guard, and written only inside
            // manual_monitoring_options.
            set
            {
                _enableRemoveLetFaults = value;
                this.RaisePropertyChanged(EnableRemoveLetFaultsPropertyName);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Builds the fragment in a fixed order: monitor_mode, the two enable flags, SLM report
        /// options, suspension or manual options, then severity. Example: Mode "manual", LET true,
        /// SLM false, ReportFaultsAsWarning true, UseSystemSetting false. That gives monitor_mode
        /// manual, enable flags true and false, a manual block with both remove flags false, and
        /// severity warning. It has no SLM options and no suspend elements.
        /// </summary>
        public string GetConfigString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append("<monitoring_options>");

            // Mode must not be null here, because Equals is called on it. The test runs before the
            // final lower-casing, so "Off" does not count as off and would be written out.
            if (!this.Mode.Equals("off"))
            {
                sb.Append("<monitor_mode>" + this.Mode + "</monitor_mode>");

                // String.Format writes bools as "True" and "False". The ToLower at the end turns
                // them into "true" and "false".
                sb.Append(String.Format("<enable_let_monitoring>{0}</enable_let_monitoring>", this.EnableLetMonitoring));
                sb.Append(String.Format("<enable_slm_monitoring>{0}</enable_slm_monitoring>", this.EnableSlmMonitoring));

                // The five SLM report flags appear only while SLM monitoring is on. Shorted and
                // open are always written as true.
                if (this.EnableSlmMonitoring)
                {
                    sb.Append("<enabled_slm_report_options>");
                    sb.Append(String.Format("<enable_detailed_line_fault_reporting>{0}</enable_detailed_line_fault_reporting>", this.EnableDetailedLineFaultReport));
                    sb.Append(String.Format("<enable_load_change>{0}</enable_load_change>", this.EnableLoadChange));
                    sb.Append(String.Format("<enable_ground_fault>{0}</enable_ground_fault>", this.EnableGroundFault));
                    sb.Append(String.Format("<enable_shorted>{0}</enable_shorted>", this.EnableShorted));
                    sb.Append(String.Format("<enable_open>{0}</enable_open>", this.EnableOpen));
                    sb.Append("</enabled_slm_report_options>");
                }

                // Continuous and manual each add their own block, and only if at least one
                // monitoring type is on. Any other non-off Mode gets neither block.
                if (this.Mode.Equals("continuous") && (this.EnableSlmMonitoring || this.EnableLetMonitoring))
                {
                    sb.Append(String.Format("<suspend_monitoring>{0}</suspend_monitoring>", this.SuspendMonitoring));
                    sb.Append(String.Format("<suspend_monitoring_priority_level>{0}</suspend_monitoring_priority_level>", this.SuspendMonitoringPriorityLevel));
                }

                if (this.Mode.Equals("manual") && (this.EnableSlmMonitoring || this.EnableLetMonitoring))
                {
                    sb.Append("<manual_monitoring_options>");
                    sb.Append(String.Format("<enable_remove_slm_faults>{0}</enable_remove_slm_faults>", this.EnableRemoveSlmFaults));
                    sb.Append(String.Format("<enable_remove_let_faults>{0}</enable_remove_let_faults>", this.EnableRemoveLetFaults));
                    sb.Append("</manual_monitoring_options>");

                }

                if ((this.EnableSlmMonitoring || this.EnableLetMonitoring) && !this.UseSystemSetting)
                {
                    // Severity is "warning" when ReportFaultsAsWarning is set and "crit"
                    // otherwise. It is skipped entirely when UseSystemSetting is true or no
                    // monitoring type is on.
                    sb.Append("<severity>" + (this.ReportFaultsAsWarning ? "warning" : "crit") + "</severity>");
                }
            }

            // ToLower runs over the whole string, so the Mode text is lowered too; for example,
            // "Continuous" is written as continuous. Mode's case still matters for the tests
            // above.
            sb.Append("</monitoring_options>");
            //Ensuring that all Configuration is created with lower case string.
            return sb.ToString().ToLower();
        }
        #region Public Methods

        /// <summary>
        /// Determines whether otherItem holds the same settings as this item.
        /// </summary>
        /// <param name="otherItem">The node item to compare with.</param>
        /// <returns>true if all settings are equal; otherwise false.</returns>
        public override bool Equals(NodeItem otherItem)
        {
            // A null or non-MonitoringOptionsItem argument gives false. No NodeItem state is
            // compared, only the settings below.
            MonitoringOptionsItem other = otherItem as MonitoringOptionsItem;
            if (other == null)
                return false;

            return other.Mode == Mode &&
                   other.EnableLetMonitoring == EnableLetMonitoring &&
                   other.EnableSlmMonitoring == EnableSlmMonitoring &&
                   other.EnableDetailedLineFaultReport == EnableDetailedLineFaultReport &&
                   other.EnableLoadChange == EnableLoadChange &&
                   other.EnableGroundFault == EnableGroundFault &&
                   other.EnableShorted == EnableShorted &&
                   other.EnableOpen == EnableOpen &&
                   other.ReportFaultsAsWarning == ReportFaultsAsWarning &&
                   other.UseSystemSetting == UseSystemSetting &&
                   other.SuspendMonitoring == SuspendMonitoring &&
                   other.SuspendMonitoringPriorityLevel == SuspendMonitoringPriorityLevel &&
                   other.EnableRemoveLetFaults == EnableRemoveLetFaults &&
                   other.EnableRemoveSlmFaults == EnableRemoveSlmFaults;

        }

        /// <summary>
        /// This method is used to duplicate object self.
        /// </summary>
        /// <returns>Return the object which is duplicated.</returns>
        public new object Clone()
        {
            // Every field declared here is a bool, int or string, so the copy's settings are
            // independent. Inherited reference fields are shared with the original.
            return this.MemberwiseClone();
        }
        #endregion
    }
}
