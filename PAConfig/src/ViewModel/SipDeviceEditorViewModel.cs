/*
 * Backs a dialog that either edits an existing SIP device item or sets up a device newly dropped
 * onto a SIP trunk. Both constructors first register messenger handlers and then send requests for
 * the project system type, the directory number list and the number range index. Replies arrive
 * later on the UI thread. DisplayName writes straight through to the edited item, and changes made
 * through the one-argument RaisePropertyChanged mark the dialog as having pending changes. Finish
 * checks the number range, closes the window and publishes the result on "newSipDevice". Cancel
 * restores the cloned original values, and Cleanup unregisters the handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using ViewModelBase = GalaSoft.MvvmLight.ViewModelBase;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using PAConfig.Properties;
using PACommon;
using PAConfigData.Component;
using PAConfigData.Devices;
using PAConfigModel.Models;
using Telerik.Windows.Controls;

namespace PAConfig.ViewModel
{
	public class SipDeviceEditorViewModel : ViewModelBase
	{
		private PaDevice _droppedDevice;
		private SipDeviceItem _sipDeviceItem;
		/// <summary>
		/// Clone taken when editing starts. Cancel restores header, comment and system from it. It
		/// is only set by the edit constructor, so cancelling a new device restores nothing.
		/// </summary>
		private SipDeviceItem _untouchedValues;
		private string _userComment = "";
		private string _defaultDisplayName;
		private string _targetPath;
		/// <summary>
		/// True while Finish runs. It disables both commands and blocks a second Finish. It is
		/// cleared on a range conflict or when PendingChanges goes false.
		/// </summary>
		private bool executingFinish;
		private int _dirnoRangeIndex;
		/// <summary>
		/// Stays null until the list handler registered in the constructor receives a reply.
		/// </summary>
		private List<string> _currentDirectoryNumbers;

		public const string DisplayNamPropertyName = "DisplayName";
		private string _displayName;

		public const string SipFeaturePropertyName = "SipFeature";
		private string _sipFeature;

		public const string EnableSipFeaturePropertyName = "EnableSipFeature";
		private bool _enableSipFeature;

		public const string UserCommentPropertyName = "UserComment";

		private AssignToSystemType _assignToSystem;
		private bool _pendingChanges;

		private RelayCommand<UserControl> _finishCommand;
		private RelayCommand<UserControl> _cancelCommand;

		/// <summary>
		/// Handlers are registered before the matching requests are sent, so a reply delivered on
		/// the UI thread is handled at once rather than being missed.
		/// </summary>
		private SipDeviceEditorViewModel()
		{
			Messenger.Default.Register<ViewModelMessage>(this, message => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveViewModelMessage(message)));

			Messenger.Default.Send(ViewModelMessage.GetProjectSystemType);

			Messenger.Default.Register<List<string>>(this, "requestedDirnos", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveDirnoList(action)));
			Messenger.Default.Register<int>(this, "dirnoRangeIndex", idx => DispatcherHelper.CheckBeginInvokeOnUI(() => _dirnoRangeIndex = idx));
			Messenger.Default.Send(ViewModelMessage.GetDirnoRangeIndex);
			Messenger.Default.Send("username", "requestDirectoryTable");
		}

		/// <summary>
		/// Edit mode. _droppedDevice stays null, which sends SendSipDeviceConfig down the
		/// config-string branch. The parent must be a SipTrunkItem or the cast throws.
		/// </summary>
		public SipDeviceEditorViewModel(SipDeviceItem sipDeviceItem) : this()
		{
			_sipDeviceItem = sipDeviceItem;
			_untouchedValues = (SipDeviceItem)_sipDeviceItem.Clone();

			_displayName = _sipDeviceItem.Header;
			_sipFeature = _sipDeviceItem.UserName;
			_userComment = _sipDeviceItem.UserComment;
			_assignToSystem = GetAssignToSystemType(_sipDeviceItem.AbSystem);
			_targetPath = _sipDeviceItem.XPath;

			FeatureLabel = ((SipTrunkItem)_sipDeviceItem.Parent).FullDeviceName.Equals("SIP Trunk") ? Strings.SipDeviceEditor_DirectoryNumberLabel : Strings.SipDeviceEditor_FeatureNumberLabel;

			// Fields are set directly rather than through properties, so the editor opens with no
			// pending changes and no duplicate check on the item's own number.
			_enableSipFeature = false;
			_pendingChanges = false;
		}

		public SipDeviceEditorViewModel(PaDevice data, NodeItem sipTrunkItem) : this()
		{
			_droppedDevice = (PaDevice)data.Clone();

			_defaultDisplayName = sipTrunkItem.Header;
			_targetPath = sipTrunkItem.XPath;

			_displayName = "@" + _defaultDisplayName;

			FeatureLabel = _droppedDevice.Name.Equals("SIP Device") ? Strings.SipDeviceEditor_DirectoryNumberLabel : Strings.SipDeviceEditor_FeatureNumberLabel;

			_enableSipFeature = true;
			_pendingChanges = true;
		}

		public override void Cleanup()
		{
			Messenger.Default.Unregister<ViewModelMessage>(this);
			Messenger.Default.Unregister<List<string>>(this, "requestedDirnos");
			Messenger.Default.Unregister<int>(this, "dirnoRangeIndex");

			_droppedDevice = null;

			base.Cleanup();
		}

		public override void RaisePropertyChanged(string propertyName = null)
		{
			// Every change through this overload marks the dialog dirty. PendingChanges itself
			// uses the other overload to avoid re-entering here.
			PendingChanges = true;
			base.RaisePropertyChanged(propertyName);
		}

		public override void RaisePropertyChanged<T>(string propertyName, T oldValue, T newValue, bool broadcast)
		{
			// Calls the base one-argument version non-virtually, so PendingChanges is not set. The
			// old and new values and the broadcast flag are ignored.
			base.RaisePropertyChanged(propertyName);
		}

		#region Public Properties

		//
		// Display Name: header
		//
		public string DisplayName
		{
			get
			{
				return _displayName;
			}
			set
			{
				if (_displayName == value)
					return;

				_displayName = value;
				// Only in edit mode. The header changes at once, which is why Cancel must restore
				// it.
				if (_sipDeviceItem != null)
					_sipDeviceItem.Header = _displayName;
				RaisePropertyChanged(DisplayNamPropertyName);
			}
		}

		//
		// SIP FEATURE: user name
		//
		public string SipFeature
		{
			get
			{
				return _sipFeature;
			}
			set
			{
				if (_sipFeature == value)
					return;

				int dnTest;
				// Non-numeric input such as "12a" clears the number and strips it from the name,
				// turning "2001@Trunk1" into "@Trunk1". It then throws for the binding to show.
				if (!int.TryParse(value, out dnTest))
				{
					_sipFeature = string.Empty;
					SetDisplayName();
					throw new ValidationException("Feature Number must be numeric");
				}

				//if non-blank SipFeature already exists, throw
				_sipFeature = value.Trim();
				// The value is already stored when this throws, and no change is raised. CanFinish
				// runs the same check, so Finish stays disabled while the duplicate remains.
				if (EnableSipFeature && _currentDirectoryNumbers.Contains(_sipFeature))
				{
					throw new ValidationException("The Number is already in use");
				}

				SetDisplayName();
				RaisePropertyChanged(SipFeaturePropertyName);
			}
		}

		//
		// enables user to pick an existing dn before editing SipFeature
		//
		public bool EnableSipFeature
		{
			get
			{
				return _enableSipFeature;
			}
			set
			{
				if (_enableSipFeature == value)
					return;

				_enableSipFeature = value;
				RaisePropertyChanged(EnableSipFeaturePropertyName);
			}
		}

		//
		// USER COMMENT
		//
		public string UserComment
		{
			get
			{
				return _userComment;
			}
			set
			{
				if (_userComment == value)
					return;
				_userComment = value;
				RaisePropertyChanged(UserCommentPropertyName);
			}
		}

		//
		// Ab System
		//
		public AssignToSystemType AssignToSystem
		{
			get
			{
				return _assignToSystem;
			}
			set
			{
				_assignToSystem = value;
				RaisePropertyChanged("AssignToSystem");
			}
		}

		public bool IsAbSystemConfig { get; private set; }

		public bool PendingChanges
		{
			get
			{
				return _pendingChanges;
			}
			set
			{
				if (_pendingChanges == value)
					return;

				var oldValue = _pendingChanges;
				_pendingChanges = value;

				// Clearing pending changes also ends a Finish run, which re-enables the commands.
				if (!_pendingChanges)
					executingFinish = false;

				RaisePropertyChanged("PendingChanges", oldValue, _pendingChanges, false);
			}
		}

		/// <summary>
		/// E.g. parent "SIP Trunk" and header "2001@Trunk1" give "SIP Trunk/2001@Trunk1".
		/// </summary>
		public string RootHeader => _sipDeviceItem == null ? DisplayName : string.Format("{0}/{1}", _sipDeviceItem.Parent.Header, _sipDeviceItem.Header);

		public string FeatureLabel { get; private set; }
		#endregion  Public Properties

		#region Commands

		//
		// Finish Command
		//
		public RelayCommand<UserControl> FinishCommand
		{
			// Created once on first access. The CanExecute delegate is re-queried by the WPF
			// command manager.
			get { return _finishCommand ?? (_finishCommand = new RelayCommand<UserControl>(OnFinishCmd, CanFinish)); }
		}

		private bool CanFinish(UserControl arg)
		{
			if (executingFinish || string.IsNullOrWhiteSpace(SipFeature) || string.IsNullOrWhiteSpace(DisplayName))
				return false;

			//if user has changed SipFeature to already existing DN, don't allow user to press Finish
			if (EnableSipFeature && _currentDirectoryNumbers.Contains(SipFeature))
				return false;

			return PendingChanges;
		}

		private void OnFinishCmd(UserControl control)
		{
			if (executingFinish)
				return;
			executingFinish = true;

            // _dirnoRangeIndex is 0 until the "dirnoRangeIndex" message arrives.
            if (CommonFunctions.DirnoIsInExigoRange(SipFeature, _dirnoRangeIndex))
            {
                RadWindow.Alert(Strings.SipDeviceEditor_RangeConflictMessage);
                // The editor stays open with its edits, so another number can be given or the
                // edits cancelled.
                executingFinish = false;
                // Returns before PendingChanges is cleared, so the edits remain pending.
                return;
            }
            else
            {
                //close editor
                CloseWindow(control);
                ConfigSipDevice();
            }

            // Also resets executingFinish through the PendingChanges setter.
            PendingChanges = false;
		}

		private void ConfigSipDevice()
		{
			//update the DENode for future configurations
			if (_sipDeviceItem != null)
			{
				_sipDeviceItem.DisplayName = DisplayName;
				_sipDeviceItem.UserComment = UserComment;
				// "Both" maps to null here.
				_sipDeviceItem.AbSystem = GetAbSystem(AssignToSystem);
			}

			SendSipDeviceConfig();
		}

		//
		// Cancel Command
		//
		public RelayCommand<UserControl> CancelCommand
		{
			get { return _cancelCommand ?? (_cancelCommand = new RelayCommand<UserControl>(OnCancelCmd, CanCancelCommand)); }
		}

		private bool CanCancelCommand(UserControl arg)
		{
			return !executingFinish && PendingChanges;
		}

		private void OnCancelCmd(UserControl control)
		{
			//close editor
			CloseWindow(control);

			// Only in edit mode. These setters raise changes that set PendingChanges again, so the
			// reset below must come after them.
			if (_untouchedValues != null)
			{
				DisplayName = _untouchedValues.Header;
				UserComment = _untouchedValues.UserComment;
				AssignToSystem = GetAssignToSystemType(_untouchedValues.AbSystem);
			}

			PendingChanges = false;
		}

		#endregion  Commands

		private void SendSipDeviceConfig()
		{
			KeyValuePair<string, object> newSipDev;
			if (_droppedDevice != null)
			{
				//username/display node
				var userName = _droppedDevice.DirectoryData.SelectSingleNode("//username");
				var userDisplay = _droppedDevice.DirectoryData.SelectSingleNode("//display");
				if (userName != null && userDisplay != null)
				{
					userName.InnerText = SipFeature;
					userDisplay.InnerText = DisplayName;

					//buttons alter ab_system label
					if (!AssignToSystem.Equals(AssignToSystemType.Both))
					{
						var systemNode = _droppedDevice.DirectoryData.OwnerDocument.CreateElement("ab_system");
						systemNode.InnerText = GetAbSystem(AssignToSystem);
						_droppedDevice.DirectoryData.SelectSingleNode("//dir").AppendChild(systemNode);
					}
				}

				var pathNode = _droppedDevice.CommentData.SelectSingleNode("//path");
				var textNode = _droppedDevice.CommentData.SelectSingleNode("//text");
				if (pathNode != null && textNode != null)
				{
					// The path text is used as a format string, so any {0} placeholder in it is
					// replaced by the number.
					pathNode.InnerText = string.Format(pathNode.InnerText, SipFeature);
					textNode.InnerText = UserComment;
				}

				newSipDev = new KeyValuePair<string, object> (_targetPath, _droppedDevice.Clone());
			}
			else
			{
				// Sends the new display name using the item's user name as the message token.
				Messenger.Default.Send(DisplayName, _sipDeviceItem.UserName);
				var sipDevString = _sipDeviceItem.GetConfigString();

				newSipDev = new KeyValuePair<string, object> (_targetPath, sipDevString);
			}

			Messenger.Default.Send(newSipDev, "newSipDevice");
		}

		private static void CloseWindow(UserControl control)
		{
			if (control == null)
				return;

			// Only closes when the control is hosted directly in a RadWindow; otherwise nothing
			// happens.
			var window = control.Parent as RadWindow;
			if (window != null) window.Close();
		}

		private void SetDisplayName()
		{
			// Rewrites the name only when it holds exactly one '@'. Names with none or with
			// several are left unchanged.
			var splitDisplay = DisplayName.Split('@');
			if (splitDisplay.Length == 2)
				DisplayName = _sipFeature.Trim() + "@" + splitDisplay[1];
		}

		private void OnReceiveDirnoList(List<string> directoryList)
		{
			_currentDirectoryNumbers = directoryList;
		}

		private void OnReceiveViewModelMessage(ViewModelMessage message)
		{
			if(message == ViewModelMessage.IsAbSystemConfig)
				IsAbSystemConfig = true;
		}
		
		/// <summary>
		/// Null or empty input, and any string other than "A" or "B", gives Both.
		/// </summary>
		private static AssignToSystemType GetAssignToSystemType(string abSystem)
		{
			var assignToSystem = AssignToSystemType.Both;

			if (string.IsNullOrEmpty(abSystem))
			{
				assignToSystem = AssignToSystemType.Both;
			}
			else
			{
				switch (abSystem)
				{
					case "A":
						assignToSystem = AssignToSystemType.ControllerA;
						break;
					case "B":
						assignToSystem = AssignToSystemType.ControllerB;
						break;
				}
			}

			return assignToSystem;
		}

		/// <summary>
		/// Inverse of GetAssignToSystemType. Both gives null, which round-trips back to Both.
		/// </summary>
		private static string GetAbSystem(AssignToSystemType assignToSystem)
		{
			switch (assignToSystem)
			{
				case AssignToSystemType.ControllerA:
					return "A";
				case AssignToSystemType.ControllerB:
					return "B";
				default:
					return null;
			}
		}
	}
}
