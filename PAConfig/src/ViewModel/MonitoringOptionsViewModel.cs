/*
 * Edits a MonitoringOptionsItem in place while holding a cloned snapshot of its values, so that
 * changes can be detected and reverted. Each property notification recomputes PendingChanges by
 * comparing the live item with that snapshot, and PendingChanges gates the Finish and Cancel
 * commands. Choosing a mode or toggling LET/SLM monitoring resets dependent options and re-raises
 * the derived flags. The constructor subscribes to a SystemConfig message and then requests one,
 * and the reply supplies the report-as-warning value when the system setting is in use. Finish
 * sends a clone of the item and re-snapshots; Cancel writes the snapshot back through the setters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Data;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

using Gurock.SmartInspect;

using PAConfig.Properties;

using PACommon;

using PAConfigData.Enums;

using PAConfigModel.Models;

namespace PAConfig.ViewModel
{
	public class MonitoringOptionsViewModel : ViewModelBase
	{
		#region Fields

		/// <summary>
		/// The caller's own instance: every setter writes straight into it, so unsaved edits are
		/// visible to whoever passed it in.
		/// </summary>
		private MonitoringOptionsItem _monitoringOptions;
		/// <summary>
		/// Baseline for PendingChanges and the values that Cancel restores; it is replaced only by
		/// Finish.
		/// </summary>
		private MonitoringOptionsItem _untouchedValues;
		private SystemConfig _systemConfig;
		private CollectionViewSource _modes;
		private MonitorMode _selectedMode;
		private bool _pendingChanges;
		private RelayCommand _finishCommand;
		private RelayCommand _cancelCommand;

		/// <summary>
		/// A freshly constructed item whose values serve as the defaults for load change, ground
		/// fault and suspend priority level.
		/// </summary>
		private readonly MonitoringOptionsItem _defaultVaules = new MonitoringOptionsItem();

		#endregion Fields

		#region Constructors

		public MonitoringOptionsViewModel(MonitoringOptionsItem options)
		{
			_monitoringOptions = options;
			_untouchedValues = (MonitoringOptionsItem) options.Clone();

			_modes = new CollectionViewSource
			{
				Source = GetModes()
			};

			// Matches the stored mode string against each enum value's ToString(); if nothing
			// matches, _selectedMode stays unset.
			foreach (MonitorMode mode in _modes.Source as ICollection<MonitorMode>)
			{
				if (!mode.Mode.ToString().Equals(_monitoringOptions.Mode))
				{
					continue;
				}
				_selectedMode = mode;
				break;
			}

			// Replies arrive under the "systemConfiguration" token and are marshalled to the UI
			// thread, because the handler sets bound properties.
			Messenger.Default.Register<SystemConfig>(this, "systemConfiguration", configItem =>
			{
				DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveSystemConfiguration(configItem));
			});

			// The registration above must already exist, or the reply to this request would be
			// missed.
			Messenger.Default.Send(ViewModelMessage.GetSystemConfiguration);
		}

		#endregion Constructors

		#region GalaSoft.MvvmLight.ViewModelBase Members

		public override void Cleanup()
		{
			// Unregistering first stops late configuration replies; the cancel then reverts
			// unsaved edits, which would otherwise stay in the shared options object.
			Messenger.Default.Unregister<SystemConfig>(this, "systemConfiguration");
			ExecuteCancelCommand();

			base.Cleanup();
		}

		public override void RaisePropertyChanged([CallerMemberName] String propertyName = null)
		{
			// The comparison is by value, so setting a field back to its original value clears the
			// flag again.
			PendingChanges = !_monitoringOptions.Equals(_untouchedValues);
			base.RaisePropertyChanged(propertyName);
		}

		#endregion GalaSoft.MvvmLight.ViewModelBase Members

		#region Properties
		
		public CollectionViewSource Modes
		{
			get { return _modes; }
		}

		public MonitorMode SelectedMode
		{
			get { return _selectedMode; }
			set
			{
				// The previous mode is kept to detect a switch away from off.
				MonitorMode originalValue = _selectedMode;
				_selectedMode = value;
				_monitoringOptions.Mode = _selectedMode.Mode.ToString();

				// general
				if (_selectedMode.Mode == MonitoringMode.off)
				{
					EnableLetMonitoring = false;
					EnableSlmMonitoring = false;
					ReportFaultsAsWarning = false;
				}

				// use system setting
				if (originalValue.Mode == MonitoringMode.off && !ReferenceEquals(_selectedMode, originalValue))
				{
					UseSystemSetting = true;
				}

				// suspend monitoring
				if (_selectedMode.Mode != MonitoringMode.continuous)
				{
					SuspendMonitoring = false;
					EnableRemoveLetFaults = false;
					EnableRemoveSlmFaults = false;
				}

				// The derived visibility flags depend on the mode, so they are re-raised here.
				RaisePropertyChanged(nameof(SuspendMonitoringOptions));
				RaisePropertyChanged(nameof(ManualMonitoringOptions));
				RaisePropertyChanged();
			}
		}

		public String Mode
		{
			get { return _monitoringOptions.Mode; }
			set
			{
				_monitoringOptions.Mode = value;
				RaisePropertyChanged();
			}
		}

		public bool EnableLetMonitoring
		{
			get { return _monitoringOptions.EnableLetMonitoring; }
			set
			{
				_monitoringOptions.EnableLetMonitoring = value;

				// In manual mode, turning LET off clears its remove option; in continuous mode,
				// turning it on forces suspend on.
				if (_selectedMode.Mode == MonitoringMode.manual && !_monitoringOptions.EnableLetMonitoring)
				{
					EnableRemoveLetFaults = false;
				}

				if (_selectedMode.Mode == MonitoringMode.continuous && _monitoringOptions.EnableLetMonitoring)
				{
					SuspendMonitoring = true;
				}

				RaisePropertyChanged(nameof(SuspendMonitoringOptions));
				RaisePropertyChanged(nameof(ManualMonitoringOptions));
				RaisePropertyChanged();
				// EnableReportOptions is derived from both monitoring flags.
				RaisePropertyChanged(nameof(EnableReportOptions));
			}
		}

		public bool EnableSlmMonitoring
		{
			get { return _monitoringOptions.EnableSlmMonitoring; }
			set
			{
				// Returning on an unchanged value keeps the defaults below from overwriting load
				// change and ground fault.
				if (value == _monitoringOptions.EnableSlmMonitoring)
				{
					return;
				}
				_monitoringOptions.EnableSlmMonitoring = value;

				if (_monitoringOptions.EnableSlmMonitoring)
				{
					// Enabling SLM resets both SLM sub-options to the defaults of a new item.
					EnableLoadChange = _defaultVaules.EnableLoadChange;
					EnableGroundFault = _defaultVaules.EnableGroundFault;
				}

				if (_selectedMode.Mode == MonitoringMode.manual && !_monitoringOptions.EnableSlmMonitoring)
				{
					EnableRemoveSlmFaults = false;
				}

				if (_selectedMode.Mode == MonitoringMode.continuous && _monitoringOptions.EnableSlmMonitoring)
				{
					SuspendMonitoring = true;
				}

				RaisePropertyChanged(nameof(SuspendMonitoringOptions));
				RaisePropertyChanged(nameof(ManualMonitoringOptions));
				RaisePropertyChanged();
				RaisePropertyChanged(nameof(EnableReportOptions));
			}
		}

		public bool EnableLoadChange
		{
			get { return _monitoringOptions.EnableLoadChange; }
			set
			{
				_monitoringOptions.EnableLoadChange = value;
				RaisePropertyChanged();
			}
		}

		public bool EnableGroundFault
		{
			get { return _monitoringOptions.EnableGroundFault; }
			set
			{
				_monitoringOptions.EnableGroundFault = value;
				RaisePropertyChanged();
			}
		}

		public bool EnableDetailedLineFaultReport
		{
			get { return _monitoringOptions.EnableDetailedLineFaultReport; }
			set
			{
				if (value == _monitoringOptions.EnableDetailedLineFaultReport)
				{
					return;
				}

				_monitoringOptions.EnableDetailedLineFaultReport = value;
				RaisePropertyChanged();
			}
		}

		public bool ReportFaultsAsWarning
		{
			get { return _monitoringOptions.ReportFaultsAsWarning; }
			set
			{
				if (value == _monitoringOptions.ReportFaultsAsWarning)
				{
					return;
				}

				_monitoringOptions.ReportFaultsAsWarning = value;
				RaisePropertyChanged();
			}
		}

		public bool UseSystemSetting
		{
			get { return _monitoringOptions.UseSystemSetting; }
			set
			{
				if (value == _monitoringOptions.UseSystemSetting)
				{
					return;
				}
				_monitoringOptions.UseSystemSetting = value;

				// Turning the setting on copies the value from _systemConfig, which is assigned by
				// OnReceiveSystemConfiguration.
				if (_monitoringOptions.UseSystemSetting)
				{
					ReportFaultsAsWarning = _systemConfig.LineFaultsAsWarning;
				}

				RaisePropertyChanged();
			}
		}

		public bool EnableReportOptions
		{
			get { return EnableLetMonitoring || EnableSlmMonitoring; }
		}

		public bool SuspendMonitoringOptions
		{
			// True only in continuous mode with at least one monitoring type enabled.
			get { return SelectedMode.Mode.Equals(MonitoringMode.continuous) && (EnableLetMonitoring || EnableSlmMonitoring); }
		}

		public bool ManualMonitoringOptions
		{
			get { return SelectedMode.Mode.Equals(MonitoringMode.manual) && (EnableLetMonitoring || EnableSlmMonitoring); }
		}

		public bool SuspendMonitoring
		{
			get { return _monitoringOptions.SuspendMonitoring; }
			set
			{
				_monitoringOptions.SuspendMonitoring = value;

				// Clearing suspend restores the default priority level, so a stale level is never
				// kept.
				if (!_monitoringOptions.SuspendMonitoring)
				{
					SuspendMonitoringPriorityLevel = _defaultVaules.SuspendMonitoringPriorityLevel;
				}

				RaisePropertyChanged();
			}
		}

		public Int32 SuspendMonitoringPriorityLevel
		{
			get { return _monitoringOptions.SuspendMonitoringPriorityLevel; }
			set
			{
				_monitoringOptions.SuspendMonitoringPriorityLevel = value;
				RaisePropertyChanged();
			}
		}

		public bool EnableRemoveSlmFaults
		{
			get { return _monitoringOptions.EnableRemoveSlmFaults; }
			set
			{
				_monitoringOptions.EnableRemoveSlmFaults = value;
				RaisePropertyChanged();
			}
		}

		public bool EnableRemoveLetFaults
		{
			get { return _monitoringOptions.EnableRemoveLetFaults; }
			set
			{
				_monitoringOptions.EnableRemoveLetFaults = value;
				RaisePropertyChanged();
			}
		}
		
		public String RootHeader
		{
			// Joins the two headers with a slash, e.g. "A" and "B" give "A/B".
			get { return _monitoringOptions.RootHeader + "/" + _monitoringOptions.Header; }
		}

		public bool PendingChanges
		{
			get { return _pendingChanges; }
			set { Set(ref _pendingChanges, value); }
		}

		#endregion Properties

		#region Commands

		public RelayCommand FinishCommand
		{
			get { return _finishCommand ?? (_finishCommand = new RelayCommand(ExecuteFinishCommand, CanExecuteFinishCommand)); }
		}

		private void ExecuteFinishCommand()
		{
			// Repeats the guard because the method can run without going through the command
			// binding.
			if (!FinishCommand.CanExecute(null))
			{
				return;
			}

			// Re-snapshotting makes the saved values the new baseline for PendingChanges and
			// Cancel.
			_untouchedValues = (MonitoringOptionsItem) _monitoringOptions.Clone();

			SiAuto.Main.LogObject(Level.Debug, "Saving Monitoring Options", _monitoringOptions);
			// A clone is sent so the receiver never shares the instance this view model keeps
			// editing.
			Messenger.Default.Send((MonitoringOptionsItem) _monitoringOptions.Clone(), "saveMonitoringOptions");
			PendingChanges = false;
		}

		private bool CanExecuteFinishCommand()
		{
			if (_monitoringOptions == null)
			{
				return false;
			}

			// Respond to quirks of legacy ENA (i.e. must be either LET or SLM, but not both)
			if (Regex.IsMatch(_monitoringOptions.EndpointDeviceType, "^ENA2.00-AC2") && (_monitoringOptions.Mode != "off"))
			{
				// XOR is true only when exactly one type is enabled, e.g. LET and SLM both on
				// blocks saving.
				if (!(_monitoringOptions.EnableLetMonitoring ^ _monitoringOptions.EnableSlmMonitoring))
				{
					return false;
				}
			}

			// Any mode other than off needs at least one monitoring type.
			if ((_monitoringOptions.Mode != "off") && !_monitoringOptions.EnableLetMonitoring && !_monitoringOptions.EnableSlmMonitoring)
			{
				return false;
			}

			// Otherwise saving is allowed only when something differs from the snapshot.
			return PendingChanges;
		}

		public RelayCommand CancelCommand
		{
			get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(ExecuteCancelCommand, CanExecuteCancelCommand)); }
		}

		private void ExecuteCancelCommand()
		{
			// Cleanup depends on this guard to do nothing when there is nothing to revert.
			if (!CancelCommand.CanExecute(null))
			{
				return;
			}

			// The mode is restored first because its setter clears monitoring, suspend and remove
			// options; the assignments below then overwrite those side effects.
			foreach (MonitorMode mode in _modes.Source as ICollection<MonitorMode>)
			{
				if (!mode.Mode.ToString().Equals(_untouchedValues.Mode))
				{
					continue;
				}

				SelectedMode = mode;
				break;
			}

			// Order matters: enabling SLM resets load change and ground fault, and enabling
			// monitoring in continuous mode forces suspend on, so those fields are restored
			// afterwards.
			EnableLetMonitoring = _untouchedValues.EnableLetMonitoring;
			EnableSlmMonitoring = _untouchedValues.EnableSlmMonitoring;
			EnableDetailedLineFaultReport = _untouchedValues.EnableDetailedLineFaultReport;
			EnableLoadChange = _untouchedValues.EnableLoadChange;
			EnableGroundFault = _untouchedValues.EnableGroundFault;

			SuspendMonitoring = _untouchedValues.SuspendMonitoring;
			// Restored after SuspendMonitoring, because clearing suspend resets the level to its
			// default.
			SuspendMonitoringPriorityLevel = _untouchedValues.SuspendMonitoringPriorityLevel;
			EnableRemoveSlmFaults = _untouchedValues.EnableRemoveSlmFaults;
			EnableRemoveLetFaults = _untouchedValues.EnableRemoveLetFaults;

			ReportFaultsAsWarning = _untouchedValues.ReportFaultsAsWarning;
			// Set last so that, if it turns on, the system value overrides the restored
			// ReportFaultsAsWarning.
			UseSystemSetting = _untouchedValues.UseSystemSetting;

			PendingChanges = false;
		}

		private bool CanExecuteCancelCommand()
		{
			return PendingChanges;
		}

		#endregion Commands

		#region Helpers

		/// <summary>
		/// Builds new instances on each call, in the order off, continuous, manual; selection uses
		/// the instances held in _modes.
		/// </summary>
		private static List<MonitorMode> GetModes()
		{
			return new List<MonitorMode>
			{
				new MonitorMode
				{
					Name = Strings.MonitorMode_OffLabel,
					Mode = MonitoringMode.off
				},
				new MonitorMode
				{
					Name = Strings.MonitorMode_ContinuousLabel,
					Mode = MonitoringMode.continuous
				},
				new MonitorMode
				{
					Name = Strings.MonitorMode_ManualLabel,
					Mode = MonitoringMode.manual
				}
			};
		}

		/// <summary>
		/// Runs on the UI thread. The system-driven value is also written into the snapshot, so it
		/// does not count as a user edit.
		/// </summary>
		private void OnReceiveSystemConfiguration(SystemConfig configItem)
		{
			_systemConfig = configItem;
			if (UseSystemSetting)
			{
				ReportFaultsAsWarning = _systemConfig.LineFaultsAsWarning;
				_untouchedValues.ReportFaultsAsWarning = ReportFaultsAsWarning;
			}
			
			PendingChanges = false;
		}
		#endregion Helpers
	}
}
