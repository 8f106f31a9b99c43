/*
 * Lets the user pick a device endpoint, fills in its addresses, directory number and domain
 * controller, and then writes the settings to the device and reboots it. The constructor
 * subscribes to messenger tokens that supply the domain controller list, the endpoint list and a
 * system index, and each reply is marshalled to the UI thread. Choosing an endpoint copies its
 * username into the directory number and asks for the device IP, either from configuration data or
 * from a discovered device. Property setters reject malformed values, and ValidParams gates the
 * command. Running the command asks for credentials, may store the new IP in configuration, then
 * posts the settings and sends a reboot request on a background worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using GalaSoft.MvvmLight;
using ViewModelBase = GalaSoft.MvvmLight.ViewModelBase;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Gurock.SmartInspect;
using PAConfig.Controls;
using PACommon;
using PAConfigModel.Models;
using Telerik.Windows.Controls;

namespace PAConfig.ViewModel
{
    public class DeviceConfigurationViewModel : ViewModelBase, IDisposable
    {
        #region Private Members

        /// <summary>
        /// One or more digits and nothing else, so "30000001" matches and "3000-1" fails.
        /// </summary>
        private readonly Regex dirnoRegEx = new Regex("^\\d+$");

        /// <summary>
        /// Domain controller addresses from the DomainIpList message. The list is indexed by the
        /// first two digits of a directory number minus _systemIdIndex. It stays null until that
        /// message arrives, and SelectedEndpoint skips the lookup until then.
        /// </summary>
        private List<string> _domainIpAddresses = null;
        private string _oldIpAddress = "";
        private string _newIpAddress = "";
        /// <summary>
        /// Runs the HTTP calls off the UI thread. The same instance is reused for every apply, and
        /// its IsBusy flag disables the command in ValidParams, so only one apply runs at a time.
        /// </summary>
        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// Set by RequestConfigDataCallBack when the device reported 0.0.0.0. The credentials
        /// handler then writes the new IP to configuration even if the old and new addresses are
        /// equal, and clears the flag afterwards.
        /// </summary>
        private bool saveIpAddress;
        /// <summary>
        /// Offset subtracted from the two-digit prefix of a directory number before indexing
        /// _domainIpAddresses. For example, prefix 30 with index 28 gives entry 2.
        /// </summary>
        private int _systemIdIndex = 0;

        #endregion

        #region Public Observable Properties

        /// <summary>
        /// The <see cref="OldIpAddress" /> property's name.
        /// </summary>
        public const string OldIpAddressPropertyName = "OldIpAddress";

        /// <summary>
        /// The <see cref="NewIpAddress" /> property's name.
        /// </summary>
        public const string NewIpAddressPropertyName = "NewIpAddress";

        /// <summary>
        /// The <see cref="TakeIpFromDiscoveredDevice" /> property's name.
        /// </summary>
        public const string TakeIpFromDiscoveredDevicePropertyName = "TakeIpFromDiscoveredDevice";

        /// <summary>
        /// While true, both IP fields are filled from "discoveredIp" messages instead of from the
        /// configuration data query.
        /// </summary>
        private bool _takeIpFromDiscoveredDevice = false;

        /// <summary>
        /// The <see cref="DomainControllerIP" /> property's name.
        /// </summary>
        public const string DomainControllerIPPropertyName = "DomainControllerIP";

        /// <summary>
        /// The <see cref="NewDirectoryNumber" /> property's name.
        /// </summary>
        public const string NewDirectoryNumberPropertyName = "NewDirectoryNumber";

        private string _domainControllerIP = "";
        private string _newDirectoryNumber = "";

        /// <summary>
        /// The <see cref="SubnetMask" /> property's name.
        /// </summary>
        public const string SubnetMaskPropertyName = "SubnetMask";

        /// <summary>
        /// Default mask. It is split into four bytes for the if0_netbyte fields when the form is
        /// built.
        /// </summary>
        private string _subnetMask = "255.255.255.0";

        /// <summary>
        /// The <see cref="GatewayIP" /> property's name.
        /// </summary>
        public const string GatewayIPPropertyName = "GatewayIP";

        private string _gatewayIP = "";

        /// <summary>
        /// The <see cref="DnsServer1" /> property's name.
        /// </summary>
        public const string DnsServer1PropertyName = "DnsServer1";

        /// <summary>
        /// Sent as four zero bytes in the ns00 fields unless edited.
        /// </summary>
        private string _dnsServer1 = "0.0.0.0";

        /// <summary>
        /// The <see cref="DnsServer2" /> property's name.
        /// </summary>
        public const string DnsServer2PropertyName = "DnsServer2";

        private string _dnsServer2 = "0.0.0.0";

        /// <summary>
        /// The <see cref="ReadIpAddress" /> property's name.
        /// </summary>
        public const string ReadIpAddressPropertyName = "ReadIpAddress";

        /// <summary>
        /// When true, GetMessage adds "readipaddress=on&amp;" to the posted form.
        /// </summary>
        private bool _readIpAddress = true;

        /// <summary>
        /// The <see cref="EnableRstp" /> property's name.
        /// </summary>
        public const string EnableRstpPropertyName = "EnableRstp";

        /// <summary>
        /// When true, GetMessage adds "rstp=on&amp;" to the posted form.
        /// </summary>
        private bool _enableRstp = false;

        /// <summary>
        /// Rebuilt from scratch each time an endpoint list arrives, and grouped by the "Endpoint"
        /// property.
        /// </summary>
        private CollectionViewSource _endpoints;

        /// <summary>
        /// The <see cref="SelectedEndpoint" /> property's name.
        /// </summary>
        public const string SelectedEndpointPropertyName = "SelectedEndpoint";

        /// <summary>
        /// The Username of this endpoint serves as the directory number and as the key in the
        /// configuration paths.
        /// </summary>
        private DeviceEndpoint _selectedEntpoint = null;

        /// <summary>
        /// Sets and gets the OldIpAddress property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string OldIpAddress
        {
            get
            {
                return _oldIpAddress;
            }

            set
            {
                if (_oldIpAddress == value)
                {
                    return;
                }

                // The value is stored before the check, so a rejected entry stays in the field and
                // ValidParams keeps the command disabled. The throw also skips
                // RaisePropertyChanged.
                _oldIpAddress = value;
                if (IsInvalidIpAddress(_oldIpAddress))
                    throw new ValidationException("Invalid IP Address");
                RaisePropertyChanged(OldIpAddressPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the NewIpAddress property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string NewIpAddress
        {
            get
            {
                return _newIpAddress;
            }

            set
            {
                if (_newIpAddress == value)
                {
                    return;
                }

                // Same store-then-validate order as OldIpAddress, so a bad value is kept and only
                // ValidParams blocks its use.
                _newIpAddress = value;
                if (IsInvalidIpAddress(_newIpAddress))
                    throw new ValidationException("Invalid IP Address");
                RaisePropertyChanged(NewIpAddressPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the TakeIpFromDiscoveredDevice property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public bool TakeIpFromDiscoveredDevice
        {
            get
            {
                return _takeIpFromDiscoveredDevice;
            }

            set
            {
                if (_takeIpFromDiscoveredDevice == value)
                {
                    return;
                }
                
                _takeIpFromDiscoveredDevice = value;

                // The handler ignores empty replies and sets both IP fields to the discovered
                // address. The device is therefore contacted at its current address and keeps it
                // unless NewIpAddress is edited. The request is sent only after registration so
                // that the reply has a receiver.
                if (_takeIpFromDiscoveredDevice)
                {
                    Messenger.Default.Register<string>(this, "discoveredIp", (ip) =>
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            if (string.IsNullOrEmpty(ip))
                                return;
                            OldIpAddress = ip;
                            NewIpAddress = ip;
                        });
                    });
                    Messenger.Default.Send(ViewModelMessage.GetIpFromDiscoveredDevice);
                }
                else
                {

                    // Stops the discovered-IP updates and re-reads the IP from configuration data
                    // for the current endpoint.
                    Messenger.Default.Unregister<string>(this, "discoveredIp");
                    if (SelectedEndpoint == null)
                        return;
                    GetDeviceIpAddress(SelectedEndpoint.Username);
                }
                RaisePropertyChanged(TakeIpFromDiscoveredDevicePropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the DomainControllerIP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string DomainControllerIP
        {
            get
            {
                return _domainControllerIP;
            }

            set
            {
                if (_domainControllerIP == value)
                {
                    return;
                }

                _domainControllerIP = value;
                if (IsInvalidIpAddress(_domainControllerIP))
                    throw new ValidationException("Invalid IP Address");
                RaisePropertyChanged(DomainControllerIPPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the NewDirectoryNumber property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public string NewDirectoryNumber
        {
            get
            {
                return _newDirectoryNumber;
            }

            set
            {
                if (_newDirectoryNumber == value)
                {
                    return;
                }

                _newDirectoryNumber = value;
                // IsInvalidDirectoryNumber treats blank as valid, so clearing the field does not
                // throw. ValidParams rejects a blank value separately.
                if (IsInvalidDirectoryNumber(_newDirectoryNumber))
                    throw new ValidationException("Invalid Directory Number");
                RaisePropertyChanged(NewDirectoryNumberPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the SubnetMask property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string SubnetMask
        {
            get
            {
                return _subnetMask;
            }

            set
            {
                if (_subnetMask == value)
                {
                    return;
                }

                _subnetMask = value;
                // The mask is checked with the same IP string test as the addresses.
                if (IsInvalidIpAddress(_subnetMask))
                    throw new ValidationException("Invalid IP Address");
                RaisePropertyChanged(SubnetMaskPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the GatewayIP property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public string GatewayIP
        {
            get
            {
                return _gatewayIP;
            }

            set
            {
                if (_gatewayIP == value)
                {
                    return;
                }
                _gatewayIP = value;
                if (IsInvalidIpAddress(_gatewayIP))
                    throw new ValidationException("Invalid IP Address");
                RaisePropertyChanged(GatewayIPPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the DnsServer1 property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public string DnsServer1
        {
            get
            {
                return _dnsServer1;
            }

            set
            {
                if (_dnsServer1 == value)
                {
                    return;
                }
                _dnsServer1 = value;
                if (IsInvalidIpAddress(_dnsServer1))
                    throw new ValidationException("Invalid IP Address");
                RaisePropertyChanged(DnsServer1PropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the DnsServer2 property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public string DnsServer2
        {
            get
            {
                return _dnsServer2;
            }

            set
            {
                if (_dnsServer2 == value)
                {
                    return;
                }

                _dnsServer2 = value;
                if (IsInvalidIpAddress(_dnsServer2))
                    throw new ValidationException("Invalid IP Address");
                RaisePropertyChanged(DnsServer2PropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the ReadIpAddress property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public bool ReadIpAddress
        {
            get
            {
                return _readIpAddress;
            }

            set
            {
                if (_readIpAddress == value)
                {
                    return;
                }

                _readIpAddress = value;
                RaisePropertyChanged(ReadIpAddressPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the EnableRstp property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool EnableRstp
        {
            get
            {
                return _enableRstp;
            }

            set
            {
                if (_enableRstp == value)
                {
                    return;
                }

                _enableRstp = value;
                RaisePropertyChanged(EnableRstpPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the Endpoints property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public CollectionViewSource Endpoints
        {
            get
            {
                return _endpoints;
            }

            // No equality check, so every assignment notifies. OnReceiveEndpointsList always
            // assigns a new source.
            set
            {
                _endpoints = value;
                RaisePropertyChanged("Endpoints");
            }
        }

        /// <summary>
        /// Sets and gets the SelectedEndpoint property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public DeviceEndpoint SelectedEndpoint
        {
            get
            {
                return _selectedEntpoint;
            }

            set
            {
                if (_selectedEntpoint == value)
                {
                    return;
                }
                
                _selectedEntpoint = value;

                // Clearing the selection only notifies and leaves the previously filled fields as
                // they are.
                if (_selectedEntpoint == null)
                {
                    RaisePropertyChanged(SelectedEndpointPropertyName);
                    return;
                }

                // This goes through the validating setter. A username that is not all digits
                // throws here, and the remaining steps do not run.
                NewDirectoryNumber = _selectedEntpoint.Username;
                
                // Either path fills the IP fields asynchronously, through the discoveredIp handler
                // or through RequestConfigDataCallBack.
                if (TakeIpFromDiscoveredDevice)
                    Messenger.Default.Send(ViewModelMessage.GetIpFromDiscoveredDevice);
                else
                    GetDeviceIpAddress(NewDirectoryNumber);
                
                if (_domainIpAddresses != null)
                {
                    // Captures the first two digits when there are at least three digits.
                    // "30000001" yields "30", while "12" does not match. An index outside the list
                    // leaves DomainControllerIP unchanged.
                    Match exp = Regex.Match(NewDirectoryNumber, @"^(\d{2})\d+");
                    if (exp.Success)
                    {
                        int idx = int.Parse(exp.Groups[1].Value) - _systemIdIndex;
                        if (idx >= 0 && idx < _domainIpAddresses.Count)
                        {
                            DomainControllerIP = _domainIpAddresses[idx];
                        }
                    }
                }
                RaisePropertyChanged(SelectedEndpointPropertyName);
            }
        }

        /// <summary>
        /// Gets the SetConfigParamsCommand.
        /// </summary>
        public RelayCommand SetConfigParamsCommand
        {
            get
            {
                // Created on first use. Its CanExecute is ValidParams, so the command stays
                // disabled while the worker runs or any field is missing or invalid.
                return _setConfigParamsCmd ?? (_setConfigParamsCmd = new RelayCommand(ExecuteSetConfigParamsCommand, CanExecuteSetConfigParamsCommand));
            }
        }

        #endregion

        #region Private Observable Properties

        private RelayCommand _setConfigParamsCmd;
        private bool disposedValue;

        #endregion

        #region Constructor

        public DeviceConfigurationViewModel()
        {            
            // Each handler is dispatched to the UI thread, so fields that bindings read are only
            // changed there.
            Messenger.Default.Register<List<string>>(this, PACommon.MessengerTokens.DomainIpList, action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => 
                    OnDomainIpList(action));
            });

            Messenger.Default.Register<List<DeviceEndpoint>>(this, "endpointsSourceList", action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => 
                    OnReceiveEndpointsList(action));
            });

            Messenger.Default.Register<int>(this, "systemIdIndex", (idx) =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    _systemIdIndex = idx);
            });

            // Sent after the handlers are registered, so a reply on the DomainIpList token has a
            // receiver.
            Messenger.Default.Send(ViewModelMessage.GetDomainIp);

            // The handlers attached here are detached in Cleanup, and the worker is disposed in
            // Dispose.
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += DoWorkEventHandler;
            backgroundWorker.RunWorkerCompleted += RunWorkerCompletedEventHandler;
        }

        #endregion

        #region Public Methods

        public override void Cleanup()
        {
            // Setting this to false unregisters the discoveredIp handler through the property
            // setter. It also re-queries the device IP if an endpoint is selected.
            TakeIpFromDiscoveredDevice = false;

            Messenger.Default.Unregister<List<string>>(this, PACommon.MessengerTokens.DomainIpList);
            Messenger.Default.Unregister<List<DeviceEndpoint>>(this, "endpointsSourceList");
            Messenger.Default.Unregister<int>(this, "systemIdIndex");

            backgroundWorker.DoWork -= DoWorkEventHandler;
            backgroundWorker.RunWorkerCompleted -= RunWorkerCompletedEventHandler;

            base.Cleanup();
        }

        /// <summary>
        /// Static, so a caller can request data without an instance. The endpoint list comes back
        /// on the "endpointsSourceList" token, which the constructor handles.
        /// </summary>
        public static void RequestEndpointsList()
        {
            Messenger.Default.Send(ViewModelMessage.RequestConfigEndpoints);
            Messenger.Default.Send(ViewModelMessage.GetEndpoints);
        }
        #endregion

        #region Commands

        /// <summary>
        /// Returns false while the worker is busy or while any field is blank or malformed.
        /// </summary>
        private bool CanExecuteSetConfigParamsCommand()
        {
            return ValidParams();
        }

        /// <summary>
        /// Only opens the credentials prompt. The real work continues in
        /// OnUserCredentialsPromptClosed.
        /// </summary>
        private void ExecuteSetConfigParamsCommand()
        {
            SendSetDirectoryCommand(OldIpAddress, NewDirectoryNumber);
        }

        #endregion

        #region Private / Internal Methods

        /// <summary>
        /// Queries the ipv4_cidr value of the eth0 interface of the endpoint whose username
        /// matches. The username is inserted between the quotes as it is. The reply is delivered to
        /// RequestConfigDataCallBack.
        /// </summary>
        private void GetDeviceIpAddress(string username)
        {
            NotificationMessageAction<string> cmd =
                new NotificationMessageAction<string>("/config_endpoints/endpoints/endpoint[username='" + username + "']/config/os_ip/interfaces/iface[name='eth0']/ipv4_cidr",
                RequestConfigDataCallBack);

            Messenger.Default.Send(cmd, "RequestConfigData");
        }

        private void RequestConfigDataCallBack(string receivedData)
        {
            // Expects "address/prefix". "a.b.c.d/24" splits into two parts and sets both fields to
            // "a.b.c.d". An empty reply or one without a slash sets both fields to 0.0.0.0. Both
            // values go through the validating setters.
            string[] parts = receivedData.Split('/');

            if (parts.Length == 2)
            {
                OldIpAddress = parts[0];
                NewIpAddress = parts[0];
            }
            else
            {
                OldIpAddress = "0.0.0.0";
                NewIpAddress = "0.0.0.0";
            }

            // Check if we should save the ip address (only for devices without a valid ip).
            saveIpAddress = NewIpAddress.Equals("0.0.0.0");
        }

        /// <summary>
        /// Stores the address as a static eth0 interface with a fixed /24 prefix, whatever
        /// SubnetMask holds. The path selects the interface list of the endpoint with this
        /// username.
        /// </summary>
        private static void SaveDeviceIpAddress(string username, string _newIpAddress)
        {
            string etpath = "/config_endpoints/endpoints/endpoint[username='" + username + "']/config/os_ip/interfaces/iface";

            Iface iface = new Iface
            {
                IfaceName = "eth0",
                IpAddress = _newIpAddress + "/24",
                UseDhcp = false
            };

            KeyValuePair<string, Iface> setIpData = new KeyValuePair<string, Iface>(etpath, (Iface)iface.Clone());

            Messenger.Default.Send(setIpData, "SetIfaceData");
        }

        /// <summary>
        /// Inverts the shared validity check so that callers read as "invalid".
        /// </summary>
        private static bool IsInvalidIpAddress(string ipAddress)
        {
            return !CommonFunctions.IsIpAddressStringValid(ipAddress);
        }

        /// <summary>
        /// Blank counts as valid so the setter accepts an empty field. Otherwise the value must be
        /// digits only.
        /// </summary>
        private bool IsInvalidDirectoryNumber(string directoryNumber)
        {
            if (string.IsNullOrWhiteSpace(directoryNumber))
                return false;
            return !dirnoRegEx.Match(directoryNumber).Success;
        }

        private void SendSetDirectoryCommand(string ipAddress, string directoryNumber)
        {
            // The dialog result is handled in the Closed event, not after ShowDialog returns.
            var dlg = new UserCredentials();
            dlg.Closed += OnUserCredentialsPromptClosed;
            dlg.ShowDialog();
        }

        private void OnUserCredentialsPromptClosed(object sender, WindowClosedEventArgs e)
        {
            // Continues only for a true dialog result with non-empty credentials, so a cancelled
            // or blank prompt does nothing.
            if (e.DialogResult == null)
                return;

            if (!(bool)e.DialogResult)
                return;

            if (string.IsNullOrEmpty(e.PromptResult))
                return;

            if (SelectedEndpoint != null && ((saveIpAddress) || !NewIpAddress.Equals(OldIpAddress)))
            {
                SaveDeviceIpAddress(SelectedEndpoint.Username, NewIpAddress);
                saveIpAddress = false;
            }

            ApplyDeviceConfig(e.PromptResult);
        }

        private void ApplyDeviceConfig(string credentials)
        {
            // RunWorkerAsync throws if the worker is already running. ValidParams disables the
            // command while IsBusy, which prevents this.
            backgroundWorker.RunWorkerAsync(credentials);
        }

        private void DoWorkEventHandler(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. The matching LeaveThread call is in
            // RunWorkerCompletedEventHandler.
            SiAuto.Main.EnterThread(Level.Verbose, "ApplyDeviceConfigThread");

            Messenger.Default.Send(ViewModelMessage.BusyIndicatorShow);

            string authInfo = e.Argument.ToString();
            // The prompt text is Base64 encoded as the value for the HTTP Basic Authorization
            // header.
            authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));

            // Configuration goes first. If it throws anything other than a protocol violation, the
            // reboot is skipped and the error reaches RunWorkerCompleted.
            SendConfigToDevice(authInfo);
            SendRebootToDevice(authInfo);
        }

        private void SendConfigToDevice(string authInfo)
        {
            try
            {
                // Properties are read from the worker thread. An address with fewer than four
                // parts makes GetMessage throw IndexOutOfRangeException, which is not caught here
                // and shows up as the completion error.
                string postMessage = GetMessage(NewDirectoryNumber,
                    GetIpAddressBytes(DomainControllerIP), GetIpAddressBytes(NewIpAddress),
                    GetIpAddressBytes(SubnetMask), GetIpAddressBytes(GatewayIP),
                    GetIpAddressBytes(DnsServer1), GetIpAddressBytes(DnsServer2),
                    ReadIpAddress, EnableRstp);

                Gurock.SmartInspect.SiAuto.Main.LogString(Level.Verbose, "HttpWebRequest Message", postMessage);

                // URL Example: "http://10.100.7.167/goform/zForm_save_changes?
                // sigmode=exi&exi0_ipbyte1=10&exi0_ipbyte2=100&exi0_ipbyte3=7&
                // exi0_ipbyte4=131&dirno_req_exi=30000001&ip_type0=STATIC&
                // if0_ipbyte1=10&if0_ipbyte2=100&if0_ipbyte3=7&if0_ipbyte4=181&
                // if0_netbyte1=255&if0_netbyte2=255&if0_netbyte3=255&if0_netbyte4=0&
                // if0_gwbyte1=10&if0_gwbyte2=100&if0_gwbyte3=7&if0_gwbyte4=1&
                // ns00_byte1=0&ns00_byte2=0&ns00_byte3=0&ns00_byte4=0&
                // ns10_byte1=0&ns10_byte2=0&ns10_byte3=0&ns10_byte4=0&
                // readipaddress=on&signallingMode=Save"

                HttpWebRequest conf_request = (HttpWebRequest)WebRequest.Create($"http://{OldIpAddress}/goform/zForm_save_changes");
                // The request goes to the device's current address, because the new settings only
                // apply after the reboot.
                conf_request.Method = "POST";
                conf_request.Headers["Authorization"] = "Basic " + authInfo;
                conf_request.Host = OldIpAddress;
                conf_request.ContentType = "application/x-www-form-urlencoded";
                conf_request.ContentLength = postMessage.Length;
                // The form is sent as ASCII bytes.
                byte[] bytes = new ASCIIEncoding().GetBytes(postMessage);

                Messenger.Default.Send(new KeyValuePair<ViewModelMessage, string>(ViewModelMessage.BusyIndicatorMessageUpdate, "Sending Configuration..."));

                using (Stream newStream = conf_request.GetRequestStream())
                {
                    newStream.Write(bytes, 0, bytes.Length);
                }

                // The response body is read fully and only logged. Success is not judged from its
                // content.
                using (HttpWebResponse response = (HttpWebResponse)conf_request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    string responseText = sr.ReadToEnd();
                    SiAuto.Main.LogString(Level.Verbose, "HTTP WebRequest Response", responseText);
                }
            }
            catch (WebException webEx)
            {
                // A protocol violation is logged and treated as completion. Any other WebException
                // propagates to the completion handler.
                if (webEx.Status == WebExceptionStatus.ServerProtocolViolation)
                {
                    SiAuto.Main.LogError("SendConfigToDevice Server Protocol Violation: {0}", webEx.Message);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Also uses the current address. The new address is passed as the redirect target, and the
        /// connection is not kept alive.
        /// </summary>
        private void SendRebootToDevice(string authInfo)
        {
            // URL Example: "http://10.100.7.131/goform/zForm_send_cmd?message_delay_redirect=Apply&delayed_redirect_ipaddress=10.100.7.131"
            HttpWebRequest reboot_request = (HttpWebRequest)WebRequest.Create($"http://{OldIpAddress}/goform/zForm_send_cmd?message_delay_redirect=Apply&delayed_redirect_ipaddress={NewIpAddress}");
            reboot_request.Method = "GET";
            reboot_request.Headers["Authorization"] = "Basic " + authInfo;
            reboot_request.Host = OldIpAddress;
            reboot_request.KeepAlive = false;

            try
            {
                Messenger.Default.Send(new KeyValuePair<ViewModelMessage, string>(ViewModelMessage.BusyIndicatorMessageUpdate, "Sending Reboot..."));

                using (HttpWebResponse response = (HttpWebResponse)reboot_request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    string responseText = sr.ReadToEnd();
                    SiAuto.Main.LogString(Level.Verbose, "HTTP WebRequest Response", responseText);
                }
            }
            catch (WebException webEx)
            {
                // Same handling as SendConfigToDevice: a protocol violation is only logged, and
                // other web errors are rethrown.
                if (webEx.Status == WebExceptionStatus.ServerProtocolViolation)
                {
                    SiAuto.Main.LogError("SendRebootToDevice Server Protocol Violation: {0}", webEx.Message);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs after the worker finishes, whether it succeeded or failed.
        /// </summary>
        private void RunWorkerCompletedEventHandler(object sender, RunWorkerCompletedEventArgs e)
        {
            SiAuto.Main.LeaveThread(Level.Verbose, "ApplyDeviceConfigThread");

            Messenger.Default.Send(ViewModelMessage.BusyIndicatorHide);

            // e.Error holds any exception from DoWork, such as a rethrown WebException or a
            // malformed IP split, and is shown in an alert owned by the main window.
            if (e.Error != null)
            {
                string message = $"An Error occurred: {e.Error.Message}";
                RadWindow.Alert(new DialogParameters
                {
                    Content = message,
                    Header = "Error",
                    Owner = Application.Current.MainWindow,
                    DialogStartupLocation = WindowStartupLocation.CenterOwner
                });
            }

            // Re-notifies the selection so that bindings and command state refresh after the
            // apply.
            RaisePropertyChanged(SelectedEndpointPropertyName);
        }

        private static string GetMessage(
            string dirno, string[] domainIP, string[] deviceIP,
            string[] subnetIP, string[] gatewayIP,
            string[] dns1IP, string[] dns2IP, bool readIp, bool enableRstp)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("sigmode=exi&");
            sb.Append($"exi0_ipbyte1={domainIP[0]}&exi0_ipbyte2={domainIP[1]}&exi0_ipbyte3={domainIP[2]}&exi0_ipbyte4={domainIP[3]}&");
            sb.Append($"dirno_req_exi={dirno}&");
            sb.Append("ip_type0=STATIC&");
            sb.Append($"if0_ipbyte1={deviceIP[0]}&if0_ipbyte2={deviceIP[1]}&if0_ipbyte3={deviceIP[2]}&if0_ipbyte4={deviceIP[3]}&");
            sb.Append($"if0_netbyte1={subnetIP[0]}&if0_netbyte2={subnetIP[1]}&if0_netbyte3={subnetIP[2]}&if0_netbyte4={subnetIP[3]}&");
            sb.Append($"if0_gwbyte1={gatewayIP[0]}&if0_gwbyte2={gatewayIP[1]}&if0_gwbyte3={gatewayIP[2]}&if0_gwbyte4={gatewayIP[3]}&");
            sb.Append($"ns00_byte1={dns1IP[0]}&ns00_byte2={dns1IP[1]}&ns00_byte3={dns1IP[2]}&ns00_byte4={dns1IP[3]}&");
            sb.Append($"ns10_byte1={dns2IP[0]}&ns10_byte2={dns2IP[1]}&ns10_byte3={dns2IP[2]}&ns10_byte4={dns2IP[3]}&");
            if (readIp)
                sb.Append("readipaddress=on&");
            if (enableRstp)
                sb.Append("rstp=on&");
            sb.Append("signallingMode=Save");
            return sb.ToString();
        }

        private static string[] GetIpAddressBytes(string ipAddress)
        {
            return ipAddress.Split('.');
        }

        private bool ValidParams()
        {
            // Checked first, so the command stays disabled for the whole apply.
            if (backgroundWorker.IsBusy)
                return false;

            // Validate required data
            if (string.IsNullOrWhiteSpace(OldIpAddress) ||
                string.IsNullOrWhiteSpace(NewIpAddress) ||
                string.IsNullOrWhiteSpace(DomainControllerIP) ||
                string.IsNullOrWhiteSpace(NewDirectoryNumber) ||
                string.IsNullOrWhiteSpace(SubnetMask) ||
                string.IsNullOrWhiteSpace(GatewayIP) ||
                string.IsNullOrWhiteSpace(DnsServer1) ||
                string.IsNullOrWhiteSpace(DnsServer2))
            {
                return false;
            }

            // The blank check already rejects an empty directory number, so the blank-as-valid
            // rule in IsInvalidDirectoryNumber does not matter here.
            if (IsInvalidIpAddress(OldIpAddress) ||
                IsInvalidIpAddress(NewIpAddress) ||
                IsInvalidIpAddress(DomainControllerIP) ||
                IsInvalidIpAddress(SubnetMask) ||
                IsInvalidDirectoryNumber(NewDirectoryNumber) ||
                IsInvalidIpAddress(GatewayIP) ||
                IsInvalidIpAddress(DnsServer1) ||
                IsInvalidIpAddress(DnsServer2))
            {
                return false;
            }

            return true;
        }

        private void OnReceiveEndpointsList(List<DeviceEndpoint> list)
        {
            // Add data to sortable collection source
            Endpoints = new CollectionViewSource { Source = list };
            // The grouping is added after Endpoints is assigned, on the new source.
            Endpoints.GroupDescriptions.Add(new PropertyGroupDescription("Endpoint"));
        }

        private void OnDomainIpList(List<string> list)
        {
            // Replaces the reference. The new list is only consulted on the next change of
            // SelectedEndpoint.
            _domainIpAddresses = list;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposedValue flag makes repeated calls harmless. Only the worker is released.
            if (!disposedValue)
            {
                if (disposing)
                {
                    backgroundWorker?.Dispose();
                }
                
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
