/*
 * Edits one SIP trunk entry in a dialog. The entry is either an existing SipTrunkItem, which is
 * edited in place with a clone kept for Cancel, or a new item built from a dropped PaDevice
 * template. Property setters write straight into the model and, through the overridden
 * RaisePropertyChanged, mark PendingChanges. Finish closes the window and sends a pair of target
 * XPath and configuration on the "newSipTrunk" token. For a dropped device that configuration is a
 * filled-in clone of the device; for an existing item it is the item's config string. The private
 * constructor registers for the next trunk ID, the list of other trunks and view-model messages,
 * and marshals each reply to the UI thread. Cleanup removes those registrations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using GalaSoft.MvvmLight;
using ViewModelBase = GalaSoft.MvvmLight.ViewModelBase;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using PAConfigModel.Models;
using PAConfigData.Devices;
using PACommon;
using PAConfig.Helpers;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using GalaSoft.MvvmLight.Ioc;
using System.Xml;

namespace PAConfig.ViewModel
{
    public class SipTrunkItemViewModel : ViewModelBase
    {
        private PaDevice _droppedDevice;
        private readonly SipTrunkItem _sipTrunkItem;
        /// <summary>
        /// Clone taken when an existing item is opened, and read back by OnCancelCmd to restore
        /// every edited field. It stays null for a dropped device, so Cancel then only closes the
        /// window and clears PendingChanges.
        /// </summary>
        private readonly SipTrunkItem _untouchedValues;
        /// <summary>
        /// XPath sent with the configuration on Finish. It is the item's own XPath when editing and
        /// the parent node's XPath when adding a dropped device.
        /// </summary>
        private string _targetPath;
        /// <summary>
        /// Set when Finish starts, which makes both CanFinish and CanCancelCommand return false. It
        /// is cleared only by the PendingChanges setter going to false, so a double click cannot
        /// run Finish twice.
        /// </summary>
        bool executingFinish = false;
        private bool _pendingChanges;
        public bool PendingChanges
        {
            get { return _pendingChanges; }
            set
            {
                if (_pendingChanges == value)
                    return;
                var oldValue = _pendingChanges;
                _pendingChanges = value;
                // Clearing pending changes also re-arms Finish, so a later edit can be committed
                // again.
                if (!_pendingChanges)
                {
                    executingFinish = false;
                }
                // Uses the four-argument overload, which is overridden below to skip setting
                // PendingChanges; the one-argument form would set this property again from inside
                // its own setter.
                RaisePropertyChanged(nameof(PendingChanges), oldValue, _pendingChanges, false);
            }
        }

        public const string DisplayNamePropertyName = "DisplayName";
        [Required(ErrorMessage = "Display Name is required")]
        [Display(
            Name = "Display Name",
            Description = "The Display Name of the Device",
            Prompt = "Enter Display Name",
            GroupName = "Basic")]
        public string DisplayName
        {
            get { return _sipTrunkItem.Header; }
            set
            {
                // Null or empty input is ignored, so binding can never blank the header. An
                // unchanged value raises nothing and so does not mark pending changes.
                if (String.IsNullOrEmpty(value))
                    return;
                if (_sipTrunkItem.Header == value)
                    return;
                _sipTrunkItem.Header = value;
                RaisePropertyChanged(DisplayNamePropertyName);
            }
        }

        public const string DescriptionPropertyName = "Description";
        [Display(
            Name = "Description",
            Description = "Device Type Description",
            Order = 10,
            GroupName = "Basic")]
        public string Description
        {
            get { return _sipTrunkItem.DeviceDescription; }
        }
        
        public const string TrunkIdPropertyName = "TrunkId";
        [Display(
            Name = "ID",
            Description = "The unique identifier of the Device",
            Order = 100,
            GroupName = "Basic")]
        public string TrunkId
        {
            get { return _sipTrunkItem.TrunkId; }
            // Only ReceiveNextTrunkId assigns this. Because it goes through the overridden
            // RaisePropertyChanged, receiving an ID marks a new device as having pending changes.
            private set
            {
                _sipTrunkItem.TrunkId = value;
                RaisePropertyChanged(TrunkIdPropertyName);
            }
        }

        public const string HostPropertyName = "Host";
        [Display(
            Name = "IP Address",
            Description = "The IP address of the Device",
            Order = 100,
            GroupName = "Basic")]
        public string Host
        {
            get { return _sipTrunkItem.Host; }
            set
            {
                // ValidateProperty throws before the assignment, so a host that fails validation
                // never reaches the model. There is no equality check, so setting the same value
                // still marks pending changes.
                ValidateProperty(HostPropertyName, value);
                _sipTrunkItem.Host = value;
                RaisePropertyChanged(HostPropertyName);
            }
        }

        private SipTrunkHostConfiguration _hostConfiguration;
        public SipTrunkHostConfiguration HostConfiguration
        {
            get { return _hostConfiguration; }
            set
            {
                if (value == _hostConfiguration)
                    return;

                _hostConfiguration = value;
                // Switching between IP address and hostname mode blanks the host, so a value
                // checked under one mode is not kept under the other. With Host empty, CanFinish
                // returns false until a new host is entered.
                _sipTrunkItem.Host = "";

                RaisePropertyChanged(nameof(HostConfiguration));
                RaisePropertyChanged(HostPropertyName);
            }
        }

        public bool DisableMonitoring
        {
            get { return _sipTrunkItem.DisableMonitoring; }
            set
            {
                if (_sipTrunkItem.DisableMonitoring == value)
                    return;

                _sipTrunkItem.DisableMonitoring = value;
                RaisePropertyChanged(nameof(DisableMonitoring));
            }
        }

        public bool IsAbSystemConfig { get; private set; }

        private AssignToSystemType _assignToSystem;
        public AssignToSystemType AssignToSystem
        {
            get { return _assignToSystem; }
            set
            {
                // No equality check here: any assignment, even of the same value, marks pending
                // changes.
                _assignToSystem = value;
                RaisePropertyChanged(nameof(AssignToSystem));
            }
        }

        /// <summary>
        /// True unless EndpointInfo contains "AlphaCom".
        /// </summary>
        public bool IsSipTrunkItem => _sipTrunkItem.EndpointInfo.Contains("AlphaCom") == false;

        private AssignToSystemType _isExigoSystem;
        public AssignToSystemType IsExigoSystem
        {
            get { return _isExigoSystem; }
            set
            {
                _isExigoSystem = value;
                RaisePropertyChanged(nameof(IsExigoSystem));
            }
        }

        /// <summary>
        /// Filled by ReceiveSipTrunkList with ("id", value) pairs for the other trunks. These are
        /// the choices offered for ExigoAcontroller.
        /// </summary>
        public List<KeyValuePair<string, string>> SipTrunks { get; protected set; }

        private KeyValuePair<string, string> _exigoAcontroller;
        public KeyValuePair<string, string> ExigoAcontroller
        {
            get { return _exigoAcontroller; }
            set
            {
                _exigoAcontroller = value;
                RaisePropertyChanged(nameof(ExigoAcontroller));
            }
        }

        [System.ComponentModel.Browsable(false)]
        public string RootHeader
        {
            get { return _sipTrunkItem.Header; }
        }

        private RelayCommand<UserControl> _finishCommand;
        public RelayCommand<UserControl> FinishCommand
        {
            get
            {
                return _finishCommand
                    ?? (_finishCommand = new RelayCommand<UserControl>(OnFinishCmd, CanFinish));
            }
        }
        private bool CanFinish(UserControl arg)
        {
            // Finish needs a non-blank Host and DisplayName plus unsaved edits, and is refused
            // while a finish is already running.
            if (executingFinish || string.IsNullOrWhiteSpace(Host) || string.IsNullOrWhiteSpace(DisplayName))
                return false;
            else
                return PendingChanges;
        }
        private void OnFinishCmd(UserControl control)
        {
            if (executingFinish)
                return;
            
            // Order matters: the flag blocks re-entry while the window closes and the
            // configuration is sent. Setting PendingChanges to false afterwards clears the flag
            // again.
            executingFinish = true;
            CloseWindow(control);
            ConfigSipTrunk();
            PendingChanges = false;
        }
        private void ConfigSipTrunk()
        {
            if (_sipTrunkItem != null)
                SendSipTrunkConfig();
        }

        private RelayCommand<UserControl> _cancelCommand;
        public RelayCommand<UserControl> CancelCommand
        {
            get
            {
                return _cancelCommand
                    ?? (_cancelCommand = new RelayCommand<UserControl>(OnCancelCmd, CanCancelCommand));
            }
        }
        private bool CanCancelCommand(UserControl arg)
        {
            // Cancel is offered only when there is something to undo and no finish is in progress.
            if (executingFinish)
                return false;
            else
                return PendingChanges;
        }
        private void OnCancelCmd(UserControl control)
        {
            CloseWindow(control);
            if (_untouchedValues != null)
            {
                // Each setter here writes to the model and marks pending changes, which
                // PendingChanges = false clears at the end. DisplayName ignores an empty header,
                // so an empty original header is not restored.
                DisplayName = _untouchedValues.Header;
                // HostConfiguration must come before Host. Its setter blanks the host and selects
                // which validation Host applies, and the mode is inferred from whether the
                // original host is a valid IP address.
                HostConfiguration = CommonFunctions.IsIpAddressStringValid(_untouchedValues.Host) ?
                    SipTrunkHostConfiguration.IpAddress : SipTrunkHostConfiguration.Hostname;
                Host = _untouchedValues.Host;
                DisableMonitoring = _untouchedValues.DisableMonitoring;
                AssignToSystem = GetAssignToABSystemType(_untouchedValues.AbSystem);
                IsExigoSystem = GetIsExigoSystemType(_untouchedValues.ExigoAcontrollerId);
                // A controller ID is restored only for ControllerB; the other cases reset
                // ExigoAcontroller to an empty pair.
                if (IsExigoSystem.Equals(AssignToSystemType.ControllerB))
                {
                    ExigoAcontroller = new KeyValuePair<string, string>("id", _untouchedValues.ExigoAcontrollerId);
                }
                else
                {
                    ExigoAcontroller = new KeyValuePair<string, string>();
                }
            }
            PendingChanges = false;
        }

        /// <summary>
        /// Shared by both public constructors. Registrations are made before any request goes out,
        /// so the replies can be received. CheckBeginInvokeOnUI runs the handler at once on the UI
        /// thread and otherwise queues it there.
        /// </summary>
        private SipTrunkItemViewModel()
        {
            SipTrunks = new List<KeyValuePair<string, string>>();
            Messenger.Default.Register<ViewModelMessage>(this, (message) =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                OnReceiveViewModelMessage(message));
            });
            // Sent right after registering for ViewModelMessage, so an IsAbSystemConfig reply
            // reaches OnReceiveViewModelMessage.
            Messenger.Default.Send(ViewModelMessage.GetProjectSystemType);
            Messenger.Default.Register<int>(this, "nextTrunkId", (id) =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                ReceiveNextTrunkId(id));
            });
            Messenger.Default.Register<List<string>>(this, MessengerTokens.SipTrunkList, (list) =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                ReceiveSipTrunkList(list));
            });
        }

        /// <summary>
        /// Editing path. Backing fields are assigned directly rather than through the setters, so
        /// opening the item raises no notifications and leaves PendingChanges false.
        /// </summary>
        public SipTrunkItemViewModel(SipTrunkItem item) : this()
        {
            _sipTrunkItem = item;
            // The clone is taken before anything is written, so it keeps the values as loaded.
            _untouchedValues = (SipTrunkItem)_sipTrunkItem.Clone();

            _targetPath = _sipTrunkItem.XPath;

            _assignToSystem = GetAssignToABSystemType(_sipTrunkItem.AbSystem);
            _isExigoSystem = GetIsExigoSystemType(_sipTrunkItem.ExigoAcontrollerId);
            if (IsExigoSystem.Equals(AssignToSystemType.ControllerB))
            {
                _exigoAcontroller = new KeyValuePair<string, string>("id", _sipTrunkItem.ExigoAcontrollerId);
            }

            // The host mode is inferred from the stored host. For example, a stored host that is a
            // valid IP address selects IpAddress and anything else selects Hostname.
            _hostConfiguration = CommonFunctions.IsIpAddressStringValid(_sipTrunkItem.Host) ?
                SipTrunkHostConfiguration.IpAddress : SipTrunkHostConfiguration.Hostname;

            _pendingChanges = false;
            Messenger.Default.Send(ViewModelMessage.GetSipTrunks);
        }

        /// <summary>
        /// Adding path. The dropped template is cloned so the original device is never modified,
        /// and EndpointInfo is read from the "text" element of the first child of its comment data.
        /// </summary>
        public SipTrunkItemViewModel(PaDevice data, NodeItem parent) : this()
        {
            _droppedDevice = (PaDevice)data.Clone();

            _sipTrunkItem = new SipTrunkItem(parent, _droppedDevice.Name, _droppedDevice.DeviceImage)
            {
                EndpointInfo = _droppedDevice.CommentData.FirstChild["text"].InnerText
            };
            _hostConfiguration = SipTrunkHostConfiguration.IpAddress;
            _targetPath = parent.XPath;
            // Requests a trunk ID keyed by the device name. The answer arrives on the
            // "nextTrunkId" token registered in the private constructor.
            Messenger.Default.Send(_droppedDevice.Name, "getNextTrunkId");
            Messenger.Default.Send(ViewModelMessage.GetSipTrunks);
        }

        public override void Cleanup()
        {
            Messenger.Default.Unregister<ViewModelMessage>(this);
            // ReceiveNextTrunkId may already have removed this registration after its first reply.
            Messenger.Default.Unregister<int>(this, "nextTrunkId");
            Messenger.Default.Unregister<List<string>>(this, MessengerTokens.SipTrunkList);
            _droppedDevice = null;
            base.Cleanup();
        }

        /// <summary>
        /// Every one-argument notification, including TrunkId being filled in, marks the view model
        /// as having unsaved edits.
        /// </summary>
        public override void RaisePropertyChanged(string propertyName = null)
        {
            PendingChanges = true;
            base.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Drops the old value, new value and broadcast arguments and raises a plain notification
        /// without touching PendingChanges. The PendingChanges setter relies on this.
        /// </summary>
        public override void RaisePropertyChanged<T>(string propertyName, T oldValue, T newValue, bool broadcast)
        {
            base.RaisePropertyChanged(propertyName);
        }

        private void SendSipTrunkConfig()
        {
            KeyValuePair<string, object> trunkConfig;

            // A dropped device is committed by editing its XML; an existing item is committed
            // through its model properties.
            if (_droppedDevice != null)
            {
                // Because these paths start with "//", each query searches the whole document that
                // ConfigData belongs to and returns the first match.
                var id = _droppedDevice.ConfigData.SelectSingleNode("//id");
                var display = _droppedDevice.ConfigData.SelectSingleNode("//display");
                var host = _droppedDevice.ConfigData.SelectSingleNode("//host");
                var disableMonitoring = _droppedDevice.ConfigData.SelectSingleNode("//disable_monitoring");
                // Values are written, and the optional elements appended, only when all four nodes
                // exist. Otherwise the clone is sent with only the path placeholder replaced.
                if (id != null && display != null && host != null && disableMonitoring != null)
                {
                    id.InnerText = TrunkId;
                    display.InnerText = DisplayName;
                    host.InnerText = Host;
                    // bool.ToString gives "True" or "False", so lowercasing yields "true" or
                    // "false".
                    disableMonitoring.InnerText = DisableMonitoring.ToString().ToLower();
           
                    var doc = _droppedDevice.ConfigData.OwnerDocument;
                    var node = _droppedDevice.ConfigData.SelectSingleNode("//sip_trunk");
                    // Both writes no ab_system element at all; ControllerA and ControllerB write
                    // "A" or "B".
                    if (!AssignToSystem.Equals(AssignToSystemType.Both))
                    {
                        XmlElement abSys = doc.CreateElement("ab_system");
                        abSys.InnerText = GetAbSystem(AssignToSystem);
                        node.AppendChild(abSys);
                    }
                    
                    if (!IsExigoSystem.Equals(AssignToSystemType.Both))
                    {
                        XmlElement exigoA = doc.CreateElement("exigo_a_controller");
                        // ControllerA writes "0" and ControllerB writes the chosen controller's
                        // ID. This mirrors GetIsExigoSystemType, which reads "0" as ControllerA
                        // and any other non-null ID as ControllerB.
                        exigoA.InnerText = IsExigoSystem.Equals(AssignToSystemType.ControllerA) == true ? "0" : ExigoAcontroller.Value;
                        node.AppendChild(exigoA);
                    }
                }

                var path = _droppedDevice.CommentData.SelectSingleNode("//path");
                if (path != null)
                    path.InnerText = path.InnerText.Replace("{%device_id}", TrunkId);

                trunkConfig = new KeyValuePair<string, object>(_targetPath, _droppedDevice.Clone());
            }
            else
            {
                // The Exigo choice is stored as "0" for ControllerA, the selected ID for
                // ControllerB, and null for Both.
                _sipTrunkItem.AbSystem = GetAbSystem(AssignToSystem);
                switch (IsExigoSystem)
                {
                    case AssignToSystemType.ControllerA:
                        _sipTrunkItem.ExigoAcontrollerId = "0";
                        break;
                    case AssignToSystemType.ControllerB:
                        _sipTrunkItem.ExigoAcontrollerId = ExigoAcontroller.Value;
                        break;
                    default:
                        _sipTrunkItem.ExigoAcontrollerId = null;
                        break;
                }
                
                trunkConfig = new KeyValuePair<string, object>(_targetPath, _sipTrunkItem.GetConfigString());
            }
            Messenger.Default.Send(trunkConfig, "newSipTrunk");
        }

        private static void CloseWindow(UserControl control)
        {
            // A null control, or one whose direct parent is not a RadWindow, leaves every window
            // open.
            if (control == null)
                return;

            RadWindow parentWin = control.Parent as RadWindow;
            if (parentWin != null)
                parentWin.Close();
        }

        /// <summary>
        /// In IP mode the host must be non-empty and a valid IP address. In hostname mode it must
        /// be non-blank and at most 64 characters, so a 65-character name throws. Any other
        /// property name is not checked.
        /// </summary>
        private void ValidateProperty(string propName, string value)
        {
            if (propName == HostPropertyName && HostConfiguration == SipTrunkHostConfiguration.IpAddress)
            {
                if (string.IsNullOrEmpty(value) || !CommonFunctions.IsIpAddressStringValid(value))
                    throw new ValidationException("Invalid IP address");
            }
            else if (propName == HostPropertyName)
            {
                if (string.IsNullOrWhiteSpace(value) || value.Length > 64)
                    throw new ValidationException("Invalid Hostname");
            }
        }

        private void ReceiveNextTrunkId(int nextId)
        {
            // Only assign the next trunk ID if we still don't already have the ID.
            if (TrunkId == null)
            {
                if (nextId > 0)
                    TrunkId = nextId.ToString();
            }
            // The registration is removed after the first reply, whether or not it was used. An ID
            // of zero or less is ignored and is not requested again.
            Messenger.Default.Unregister<int>(this, "nextTrunkId");
        }

        private void ReceiveSipTrunkList(List<string> list)
        {
            foreach (var item in list)
            {
                // Each entry is "|"-separated "key:value" pairs. For example, "id:3|host:x" with
                // TrunkId "5" adds ("id","3"). The trunk's own ID is skipped, so it cannot select
                // itself as controller; if TrunkId is still null when the list arrives, every ID
                // is added. New pairs are appended to the existing list.
                var items = item.Split('|');
                foreach (var propValue in items)
                {
                    var pair = propValue.Split(':');
                    if (pair[0].Equals("id") && !pair[1].Equals(TrunkId))
                        SipTrunks.Add(new KeyValuePair<string, string>(pair[0], pair[1]));
                }
            }
        }

        private void OnReceiveViewModelMessage(ViewModelMessage message)
        {
            // Only IsAbSystemConfig is acted on. The flag is never reset here, and no change
            // notification is raised for it.
            if (message == ViewModelMessage.IsAbSystemConfig)
            {
                IsAbSystemConfig = true;
            }
        }

        /// <summary>
        /// Null or empty maps to Both, "A" to ControllerA and "B" to ControllerB. Any other string
        /// also falls back to Both.
        /// </summary>
        private static AssignToSystemType GetAssignToABSystemType(string abSystem)
        {
            AssignToSystemType ast = AssignToSystemType.Both;
            if (String.IsNullOrEmpty(abSystem))
            {
                ast = AssignToSystemType.Both;
            }
            else
            {
                switch (abSystem)
                {
                    case "A":
                        ast = AssignToSystemType.ControllerA;
                        break;
                    case "B":
                        ast = AssignToSystemType.ControllerB;
                        break;
                }
            }
            return ast;
        }

        private static AssignToSystemType GetIsExigoSystemType(string exigoSystemId)
        {
            AssignToSystemType ast = AssignToSystemType.Both;
            // Null means no Exigo controller (Both) and "0" means ControllerA. Any other value,
            // including an empty string, is taken as a controller ID for ControllerB.
            switch (exigoSystemId)
            {
                case null:
                    ast = AssignToSystemType.Both;
                    break;
                case "0":
                    ast = AssignToSystemType.ControllerA;
                    break;
                default:
                    ast = AssignToSystemType.ControllerB;
                    break;
            }
            return ast;
        }

        //AssignToSystemType.ControllerA = "A", .ControllerB = "B", .Both = null
        private static string GetAbSystem(AssignToSystemType assignToSystem)
        {
            // Inverse of GetAssignToABSystemType. The null returned for Both clears the model's
            // AbSystem when an existing item is committed.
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
