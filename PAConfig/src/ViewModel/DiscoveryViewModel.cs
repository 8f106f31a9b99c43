/*
 * Scans a user-chosen IPv4 range for devices that answer a Zap request and lists them as ZapTarget
 * endpoints. It can also blink the fault LED of the selected endpoint or open it in a browser. The
 * constructor fills the first two address bytes and the third-byte range from the local address,
 * and the last-byte range covers 1 to 255; setters check each byte and range as it is typed. A
 * scan confirms very large ranges, then probes every address on a BackgroundWorker with
 * Parallel.For. The results are merged into zapDevices, which Endpoints wraps for the view.
 * Selection changes, and ViewModelMessage requests, announce the selected IP under the
 * "discoveredIp" token.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Data;

using GalaSoft.MvvmLight;
using ViewModelBase = GalaSoft.MvvmLight.ViewModelBase;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

using PAConfig.Properties;

using PACommon;
using PAConfigData;
using PAConfigData.Enums;

using PAConfigModel.Models;

using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace PAConfig.ViewModel
{
    public class DiscoveryViewModel : ViewModelBase
    {
        public DiscoveryViewModel()
        {
            zapDevices = new List<ZapTarget>();

            var ip = GetLocalIPAddress().Split('.');
            _ipByte1 = ip[0];
            _ipByte2 = ip[1];

            _firstIpRangeStart = ip[2];
            _firstIpRangeStop = ip[2];

            _secondIpRangeStart = "1";
            _secondIpRangeStop = "255";

            // Incoming ViewModelMessages are handed to the UI dispatcher before being handled,
            // because they may be sent from worker threads.
            Messenger.Default.Register(this, (ViewModelMessage message) =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveViewModelMessage(message));
            });
        }

        public override void Cleanup()
        {
            Messenger.Default.Unregister<ViewModelMessage>(this);
            base.Cleanup();
        }

        /// <summary>
        /// Holds the results of all scans. It is kept across scans unless CleanPreviousResult
        /// clears it, and it is the Source of each new Endpoints view.
        /// </summary>
        private List<ZapTarget> zapDevices;

        #region Properties

        private CollectionViewSource _endpoints;
        public CollectionViewSource Endpoints
        {
            get
            {
                return _endpoints;
            }

            set
            {
                _endpoints = value;
                RaisePropertyChanged(nameof(Endpoints));
            }
        }

        private string _ipByte1;

        public string IpByte1
        {
            get
            {
                return _ipByte1;
            }

            set
            {
                if (value == _ipByte1)
                    return;

                // The check comes before storing, so a value outside 1..255 throws and the field
                // keeps its previous value.
                if (!IsValidIpByte(value))
                    throw new ValidationException("Invalid Value");

                _ipByte1 = value;
                RaisePropertyChanged(nameof(IpByte1));
            }
        }

        private string _ipByte2;

        public string IpByte2
        {
            get
            {
                return _ipByte2;
            }

            set
            {
                if (value == _ipByte2)
                    return;

                if (!IsValidIpByte(value))
                    throw new ValidationException("Invalid Value");

                _ipByte2 = value;
                RaisePropertyChanged(nameof(IpByte2));
            }
        }

        private string _firstIpRangeStart;

        public string FirstIpRangeStart
        {
            get
            {
                return _firstIpRangeStart;
            }

            set
            {
                if (value == _firstIpRangeStart)
                    return;

                // The new value is stored before the range check. An invalid entry therefore stays
                // in the field while the thrown exception reports it, and StartScanCommand
                // re-checks both ranges before a scan.
                _firstIpRangeStart = value;

                if (!IsValidIpRange(_firstIpRangeStart, _firstIpRangeStop, true))
                    throw new ValidationException("Invalid Range");

                // Both ends are announced because a change to one end can make the pair valid or
                // invalid.
                RaisePropertyChanged(nameof(FirstIpRangeStart));
                RaisePropertyChanged(nameof(FirstIpRangeStop));
            }
        }

        private string _firstIpRangeStop;

        public string FirstIpRangeStop
        {
            get
            {
                return _firstIpRangeStop;
            }

            set
            {
                if (value == _firstIpRangeStop)
                    return;

                // Stored before validation, as in FirstIpRangeStart.
                _firstIpRangeStop = value;

                if (!IsValidIpRange(_firstIpRangeStart, _firstIpRangeStop, true))
                    throw new ValidationException("Invalid Range");

                RaisePropertyChanged(nameof(FirstIpRangeStart));
                RaisePropertyChanged(nameof(FirstIpRangeStop));
            }
        }

        private string _secondIpRangeStart;

        public string SecondIpRangeStart
        {
            get
            {
                return _secondIpRangeStart;
            }

            set
            {
                if (value == _secondIpRangeStart)
                    return;

                // The last-byte range uses the strict rule, so start and stop must differ.
                _secondIpRangeStart = value;

                if (!IsValidIpRange(_secondIpRangeStart, _secondIpRangeStop, false))
                    throw new ValidationException("Invalid Range");

                RaisePropertyChanged(nameof(SecondIpRangeStart));
                RaisePropertyChanged(nameof(SecondIpRangeStop));
            }
        }

        private string _secondIpRangeStop;

        public string SecondIpRangeStop
        {
            get
            {
                return _secondIpRangeStop;
            }

            set
            {
                if (value == _secondIpRangeStop)
                    return;

                _secondIpRangeStop = value;

                if (!IsValidIpRange(_secondIpRangeStart, _secondIpRangeStop, false))
                    throw new ValidationException("Invalid Range");

                RaisePropertyChanged(nameof(SecondIpRangeStart));
                RaisePropertyChanged(nameof(SecondIpRangeStop));
            }
        }

        private ZapTarget _selectedEndpoint;

        public ZapTarget SelectedEndpoint
        {
            get
            {
                return _selectedEndpoint;
            }

            set
            {
                if (value == _selectedEndpoint)
                    return;

                _selectedEndpoint = value;
                // Each selection change, including a reset to null, publishes the selected address
                // under "discoveredIp", with an empty string when nothing is selected.
                Messenger.Default.Send(_selectedEndpoint?.IpAddress ?? string.Empty, "discoveredIp");

                RaisePropertyChanged(nameof(SelectedEndpoint));
            }
        }

        public const string CleanPreviousResultPropertyName = "CleanPreviousResult";

        private bool _cleanPreviousResult;
        public bool CleanPreviousResult
        {
            get
            {
                return _cleanPreviousResult;
            }

            set
            {
                if (_cleanPreviousResult == value)
                    return;

                _cleanPreviousResult = value;
                RaisePropertyChanged(CleanPreviousResultPropertyName);
            }
        }

        public int FoundDevices
        {
            get
            {
                // Counts the items in the current view and gives 0 before the first scan has
                // created Endpoints.
                return Endpoints?.View?.Count() ?? 0;
            }
        }

        #endregion

        #region CommandBinding

        private RelayCommand _startScanCommand;

        public RelayCommand StartScanCommand
        {
            get
            {
                return _startScanCommand
                    ?? (_startScanCommand = new RelayCommand(() => { CheckAndScanIpRange(); }, () =>
                    {
                        // Both ranges are rechecked here because the setters store invalid values
                        // before throwing.
                        return IsValidIpRange(_firstIpRangeStart, _firstIpRangeStop, true) && IsValidIpRange(_secondIpRangeStart, _secondIpRangeStop, false);
                    }));
            }
        }

        private RelayCommand _identifyCommand;

        public RelayCommand IdentifyCommand
        {
            get
            {
                return _identifyCommand
                    ?? (_identifyCommand = new RelayCommand(() => { IdentifySelectedTarget(); }, () =>
                    {
                        return SelectedEndpoint != null;
                    }));
            }
        }

        private RelayCommand<string> _navigateToCommand;

        public RelayCommand<string> NavigateToCommand
        {
            get
            {
                return _navigateToCommand
                    ?? (_navigateToCommand = new RelayCommand<string>(p => { NavigateTo(p); }));
            }
        }
        #endregion

        #region Methods
        private void NavigateTo(string targetAddress)
        {
            Process.Start("http://" + targetAddress);
        }

        private void OnReceiveViewModelMessage(ViewModelMessage message)
        {
            switch (message)
            {
                case ViewModelMessage.GetIpFromDiscoveredDevice:
                    // Re-announces the current selection when asked for the discovered device's address.
                    Messenger.Default.Send(_selectedEndpoint?.IpAddress ?? string.Empty, "discoveredIp");
                    break;
            }
        }

        private void CheckAndScanIpRange()
        {
            // Both ends of each range are inclusive. For example, third bytes 10..12 give 3 and
            // last bytes 1..255 give 255, so 765 addresses need no confirmation. 20 third bytes
            // with 255 last bytes give 5100 and ask first.
            var firstIpByteCount = int.Parse(FirstIpRangeStop) + 1 - int.Parse(FirstIpRangeStart);
            var secondIpByteCount = int.Parse(SecondIpRangeStop) + 1 - int.Parse(SecondIpRangeStart);
            var addressCount = firstIpByteCount * secondIpByteCount;

            if (addressCount > 5000)
            {
                RadWindow.Confirm(new DialogParameters
                {
                    Header = "Please confirm",
                    Content = $"The selected range is very large ({addressCount} addresses),\nand the search will take a while to complete.\nContinue?",
                    Closed = ConfirmDialogClosed
                });
            }
            else
            {
                ScanIpRange();
            }
        }

        private void ConfirmDialogClosed(object sender, WindowClosedEventArgs e)
        {
            // DialogResult is a nullable bool, so only an explicit confirmation starts the scan;
            // cancelling or closing the dialog does not.
            if (e.DialogResult == true)
                ScanIpRange();
        }

        private void IdentifySelectedTarget()
        {
            if (SelectedEndpoint == null)
                return;

            // Uses the fixed port 50004 and gives up silently if SimpleConnect(100) fails.
            using (var client = new ZapClient(SelectedEndpoint.IpAddress, 50004))
            {
                if (client.SimpleConnect(100) == false)
                    return;

                // Integer milliseconds for half a blink cycle. For example, 2 blinks per second
                // gives 1000 / 2 / 2 = 250. With 3 blinks, that is 3 set/clear pairs and 5 sleeps,
                // since the last clear skips its trailing sleep.
                var delay = 1000 / Settings.Default.IdentificationBlinksPerSecond / 2;

                foreach (var i in Enumerable.Range(1, Settings.Default.IdentificationBlinks))
                {
                    string message;

                    message = ZapFrameBuilder.BuildZapFrame(@"{ ""rpc"":{ ""gpo_operate"" :{ ""kid"":""faultLed"", ""operation"":""set""} } }", ZapFrameEncoding.Json);
                    client.SendDataWithReply(message);
                    Thread.Sleep(delay);

                    message = ZapFrameBuilder.BuildZapFrame(@"{ ""rpc"":{ ""gpo_operate"" :{ ""kid"":""faultLed"", ""operation"":""clear""} } }", ZapFrameEncoding.Json);
                    client.SendDataWithReply(message);
                    if (i < Settings.Default.IdentificationBlinks)
                        Thread.Sleep(delay);
                }

                client.Disconnect();
            }
        }

        private ZapTarget TestTarget(string targetIp)
        {
            ZapTarget zapTarget = null;

            using (var client = new ZapClient(targetIp, 50004))
            {
                // Returns null for any address that does not accept the connection within
                // Settings.Default.ZapClientTimeout.
                if (client.SimpleConnect(Settings.Default.ZapClientTimeout) == false)
                    return null;

                var command = ZapFrameBuilder.BuildZapFrame(ZapFrameBuilder.BuildLuaZapGetMessage("/meta/device_type"), ZapFrameEncoding.Lua);
                var reply = client.SendDataWithReply(command);

                if (!string.IsNullOrEmpty(reply))
                {
                    // Takes the quoted text after "device_type = " as the type. A reply containing
                    // device_type = "X" gives DeviceType "X". With an empty reply or no match, the
                    // method returns null.
                    var regMatch = Regex.Match(reply, "device_type = \"(.+)\"");
                    if (regMatch.Success)
                    {
                        zapTarget = new ZapTarget()
                        {
                            IpAddress = targetIp,
                            DeviceType = regMatch.Groups[1].Value
                        };
                    }
                }

                client.Disconnect();
            }

            return zapTarget;
        }

        private IEnumerable<ZapTarget> FindTargets(string ipNetwork, int index)
        {
            // Yields at most one target: the probe result for network.index, or nothing when
            // TestTarget returns null.
            var result = TestTarget($"{ipNetwork}.{index}");
            if (result != null)
                yield return result;
        }

        private void ScanIpRange()
        {
            using (BackgroundWorker worker = new BackgroundWorker())
            {
                worker.DoWork += (sender, e) =>
                {
                    // The range values travel as strings in a Tuple captured on the UI thread, so
                    // the worker does not read the bound properties while the user may still be
                    // editing them.
                    var args = e.Argument as Tuple<string, string, string, string, string>;

                    var network = args.Item1;
                    var firstIpRangeStart = int.Parse(args.Item2);
                    // One is added to each stop so the loops below can use exclusive bounds while
                    // the user's ranges stay inclusive.
                    var firstIpRangeStop = int.Parse(args.Item3) + 1;
                    var secondIpRangeStart = int.Parse(args.Item4);
                    var secondIpRangeStop = int.Parse(args.Item5) + 1;

                    var foundDevices = new List<ZapTarget>();

                    for (int thirdByteValue = firstIpRangeStart; thirdByteValue < firstIpRangeStop; thirdByteValue++)
                    {
                        var ipNetwork = $"{network}.{thirdByteValue}";

                        // Third bytes are scanned one after another, while all last-byte addresses
                        // of each third byte are probed concurrently.
                        System.Threading.Tasks.Parallel.For(secondIpRangeStart, secondIpRangeStop, i =>
                        {
                            var results = FindTargets(ipNetwork, i);

                            foreach (var result in results)
                            {
                                if (!string.IsNullOrWhiteSpace(result.IpAddress)
                                    && !string.IsNullOrWhiteSpace(result.DeviceType))
                                {
                                    Messenger.Default.Send(new KeyValuePair<ViewModelMessage, string>(ViewModelMessage.Log, $"Found {result.DeviceType} at {result.IpAddress}"));
                                    // foundDevices is shared by the Parallel.For iterations, so
                                    // each Add is done under a lock.
                                    lock (foundDevices)
                                        foundDevices.Add(result);
                                }
                            }
                        });
                    }

                    e.Result = foundDevices;
                };

                worker.RunWorkerCompleted += (sender, e) =>
                {
                    if (e.Result != null)
                    {
                        // Appends only targets not already present, as ZapTarget's own equality
                        // decides. This lets results from earlier scans stay when
                        // CleanPreviousResult is off.
                        foreach (var target in e.Result as List<ZapTarget>)
                        {
                            if (!zapDevices.Contains(target))
                                zapDevices.Add(target);
                        }

                        zapDevices.Sort();
                        // A new CollectionViewSource is assigned, rather than the old view being
                        // refreshed, so the Endpoints setter raises the change. FoundDevices is
                        // raised separately because it is computed from Endpoints.
                        Endpoints = new CollectionViewSource { Source = zapDevices };
                        RaisePropertyChanged(nameof(FoundDevices));
                    }

                    // Clearing the selection also publishes an empty "discoveredIp".
                    // AutoPollingStop pairs with the AutoPollingStart sent before the scan began.
                    SelectedEndpoint = null;
                    Messenger.Default.Send(ViewModelMessage.AutoPollingStop);
                };

                if (!worker.IsBusy)
                {
                    // Previous results are dropped only when CleanPreviousResult is set; otherwise
                    // the new scan merges into them.
                    if (CleanPreviousResult)
                        zapDevices.Clear();

                    SelectedEndpoint = null;
                    Messenger.Default.Send(ViewModelMessage.AutoPollingStart);

                    worker.RunWorkerAsync(new Tuple<string, string, string, string, string>($"{IpByte1}.{IpByte2}", FirstIpRangeStart, FirstIpRangeStop, SecondIpRangeStart, SecondIpRangeStop));
                }
            }
        }

        private static string GetLocalIPAddress()
        {
            var result = "";

            // Check for Ethernet interface
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only Ethernet adapters that are up and have at least one gateway are used.
                // Within and across them, each later IPv4 unicast address overwrites the earlier
                // one, so the last match wins.
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet &&
                   adapter.OperationalStatus == OperationalStatus.Up)
                {
                    var properties = adapter.GetIPProperties();

                    // Add Check for active gateway
                    if (properties.GatewayAddresses.FirstOrDefault() != null)
                    {
                        foreach (var ip in properties.UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                                result = ip.Address.ToString();
                        }
                    }
                }
            }

            // Falls back to a fixed address when no adapter qualifies, so the split in the
            // constructor always has parts to read.
            if (string.IsNullOrEmpty(result))
                result = "192.168.1.5";

            return result;
        }

        private bool IsValidIpByte(string stringValue)
        {
            var result = false;

            // Accepts whole numbers from 1 to 255; 0, 256 and non-numeric text are rejected.
            if (int.TryParse(stringValue, out var tempInt) && tempInt > 0 && tempInt < 256)
                result = true;

            return result;
        }

        private bool IsValidIpRange(string startValue, string stopValue, bool allowEqual = false)
        {
            bool result = false;

            if (int.TryParse(startValue, out var tempStart) && int.TryParse(stopValue, out var tempEnd))
            {
                // The third-byte rule allows start equal to stop, with both ends anywhere in
                // 0..255, for example 7..7. The last-byte rule needs start < stop, start in 1..254
                // and stop in 2..255, so 1..255 passes while 5..5 and 0..10 fail.
                if (allowEqual)
                {
                    if (tempStart <= tempEnd && tempStart >= 0 && tempStart < 256 && tempEnd >= 0 && tempEnd < 256)
                        result = true;
                }
                else
                {
                    if (tempStart < tempEnd && tempStart > 0 && tempStart < 255 && tempEnd > 1 && tempEnd < 256)
                        result = true;
                }
            }

            return result;
        }

        #endregion // Methods
    }
}
