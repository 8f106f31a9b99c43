/*
 * Moves a configuration between the project and the controller, and builds the source, destination
 * and endpoint lists that other views ask for. Sending and reading each run on a background
 * worker. The worker first probes controller access over HTTP, then calls the repository sync,
 * posts the resulting text to the transfer log and throws on failure, so the completion handler
 * sees the error. The completion handler hides the busy indicator and reports the outcome through
 * the messenger. It asks for credentials when the error text holds 401 and handles the reboot
 * request stored in the project. The lookup methods fill cached lists from the repository only
 * while they are empty, then broadcast them under a token.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Gurock.SmartInspect;
using PACommon;
using PAConfig.Properties;
using PAConfigData;
using PAConfigData.Enums;
using PAConfigModel.Interfaces;
using PAConfigModel.Models;
using Telerik.Windows.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using PAConfig.Controls;

namespace PAConfig.ViewModel
{
	public partial class ComponentViewModel
	{
		/// <summary>
		/// Answers a destination request by reading the destination leaf list below the given path.
		/// For path "/a/b" it queries "/a/b/gpo_function/call/destination" and sends the matching
		/// zones under the "destinationList" token.
		/// </summary>
		private void OnReceiveOutputDestinationRequest(string path)
		{
			var requestDestinationPath = $"{path}/gpo_function/call/destination";
            SiAuto.Main.LogString(Level.Debug,"ReceiveDestinationRequest Path", requestDestinationPath);
			Messenger.Default.Send(GetDestinationData(requestDestinationPath), "destinationList");
		}

		/// <summary>
		/// Maps the group names stored at destinationPath to zones from the repository. A null leaf
		/// list yields an empty ZoneList. The result is cloned before it is returned, so receivers
		/// get their own list.
		/// </summary>
		private ZoneList GetDestinationData(string destinationPath)
		{
			var data = new ZoneList();
			var groups = _zap.GetLeafListData(destinationPath);
			if (groups != null)
			{
				// includeSequences false leaves sequence groups out of the zones matched below.
				var zoneList = _zap.LoadGroups(includeSequences: false, showInBackground: false) as ZoneList;
				// A cancel destination with no groups set falls back to every zone whose user name
				// is all digits, e.g. "101" is kept and "hall1" is not.
				if (destinationPath.Contains("group_cancel") && groups.Count == 0)
				{
					// Zones with numeric username
					foreach (var item in zoneList)
					{
						if (item.UserName.All(char.IsNumber))
						{
							data.Add((Zone) item.Clone());
						}
					}
				}
				else
				{
					// Keeps the order of the stored group names; a name that matches several
					// zones, or is listed twice, adds each match each time.
					foreach (string groupName in groups)
					{
						foreach (var poiList in zoneList)
						{
							if (poiList.UserName == groupName)
							{
								data.Add((Zone)poiList.Clone());
							}
						}
					}
				}
			}
			return (ZoneList)data.Clone();
		}

		/// <summary>
		/// Sends the project configuration to the controller on a background worker. systemId and
		/// credentials go to the repository sync and to the reboot. An empty systemId writes the
		/// log line without a controller prefix.
		/// </summary>
		private void OnTransferSendConfig(string systemId = "", string credentials = "")
		{
			using (BackgroundWorker worker = new BackgroundWorker())
			{
				worker.DoWork += delegate (object sender, DoWorkEventArgs e)
				{
					// Brackets the work in a named log thread; the finally block closes it on
					// every path, including the early return and the thrown error.
					SiAuto.Main.EnterThread("OnTransferSendConfig");
					try
					{
					WorkerParameters par = e.Argument as WorkerParameters;
					if (par == null)
						return;

					ZapRepository zap = par.zap;
					string sysId = par.SystemId;
					string creds = par.Credentials;

						string error;
						// Access is probed before syncing, and the && skips the sync when no
						// controller answers, leaving error with the probe's message.
						var synced = HasControllerAccess(sysId, amcCredentials.Credentials, out error) && zap.SyncToController(sysId, creds, out error);
						// The transfer log lists what the sync returned for the controller, or its error.
						Messenger.Default.Send(new KeyValuePair<ViewModelMessage, string>(ViewModelMessage.TransferOutput, (string.IsNullOrEmpty(sysId) ? "" : "Controller " + sysId + ": ") + error));
						if (!synced)
						{
							e.Result = false;
							// Throwing makes the worker report the message as e.Error in the
							// completion handler, which is where the 401 check and the error
							// dialog happen.
							throw new ApplicationException(error);
						}
						e.Result = true;
					}
					finally
					{
						SiAuto.Main.LeaveThread("OnTransferSendConfig");
					}
				};
				// Runs after the worker ends. Outcomes are checked in the order cancelled, error,
				// false result, success, because reading e.Result throws when e.Error is set.
				worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
				{
					Messenger.Default.Send(ViewModelMessage.HideBusyIndicator);
					if (e.Cancelled)
					{
						Messenger.Default.Send(ViewModelMessage.Cancelled);
					}
					else if (e.Error != null)
					{
						// An authorization failure carries 401 in its message. Instead of an error
						// dialog, the user is asked for credentials on the UI thread, with this
						// method handed over as the callback. The A/B flag is set only when no
						// single system was named.
						if (e.Error.Message.Contains("401"))
						{
							GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(delegate
							{
								RequestUserCredentials(e.Error.Message, IsAbSystem() && string.IsNullOrEmpty(systemId), OnTransferSendConfig);
							});
						}
						else
						{
							// Any other failure is logged, sent as TransferFailed with its text
							// and shown in a dialog on the UI thread.
							SiAuto.Main.LogError("Transfer failed with message: {0}", e.Error.Message);
							var msg = new KeyValuePair<ViewModelMessage, string>(ViewModelMessage.TransferFailed, e.Error.Message);
							Messenger.Default.Send(msg);
							GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(delegate
							{
								DisplayZapErrorMessage(e.Error.Message, IsAbSystem() && string.IsNullOrEmpty(systemId));
							});
						}
					}
					else if (!(bool)e.Result)
					{
						Messenger.Default.Send(ViewModelMessage.TransferFailed);
					}
					else
					{
						Messenger.Default.Send(ViewModelMessage.TransferCompleted);
					}

					// Reboot controller if requested, once the configuration was sent; the request
					// stays for the next transfer when this one failed.
					if (_currentProject.RequestControllerReboot && e.Error == null && !e.Cancelled && (bool)e.Result)
					{
						string ipaddress;
						// An A/B system gets the reboot command on each domain whose address
						// resolves; otherwise only the domain looked up with null is used.
						if (IsAbSystem())
						{
							if (_zap.GetDomainIpAddress("A", out ipaddress))
								SendRebootToController(ipaddress, credentials);
							if (_zap.GetDomainIpAddress("B", out ipaddress))
								SendRebootToController(ipaddress, credentials);
						}
						else
						{
							if (_zap.GetDomainIpAddress(null, out ipaddress))
								SendRebootToController(ipaddress, credentials);
						}
						// The request is cleared both in memory and in the project file, so the
						// next transfer does not repeat it.
						_currentProject.RequestControllerReboot = false;
						_configProjectFileService.SetConfigSystemElement("RequestControllerReboot", false, _currentProject.Path);
					}
					BackgroundWorker idle = sender as BackgroundWorker;
					if (idle != null)
						idle.Dispose();
				};
				// A new worker is never busy, so this block runs on every call. The busy indicator
				// is shown before the work starts and hidden first thing in the completion
				// handler.
				if (false == worker.IsBusy)
				{
					// With a reboot pending, the user is alerted before the transfer starts; the
					// reboot itself is sent only after a successful transfer.
					if (_currentProject.RequestControllerReboot)
					{
						RadWindow.Alert(new DialogParameters
						{
							Header = "Confirm",
							Content = Strings.ComponentViewModel_TransferRequestRebootContent,
							Owner = System.Windows.Application.Current.MainWindow
						});
					}

					Messenger.Default.Send(ViewModelMessage.ShowBusyIndicator);
					WorkerParameters par = new WorkerParameters { zap = this._zap, SystemId = systemId, Credentials = credentials };
					worker.RunWorkerAsync(par);
				}
			}
		}

		/// <summary>
		/// Probes a controller with an HTTP GET to its index page using Basic authentication, with
		/// the credentials text Base64 encoded as given, e.g. "user:pw". Returns true on any
		/// successful response. Returns false for an empty address, where errormsg stays "Ok", or
		/// for a WebException, whose message becomes errormsg. Other exceptions are not caught.
		/// </summary>
		private bool httpAccess(string ipAddress, string credentials, out string errormsg)
		{
			errormsg = "Ok";
			if (string.IsNullOrEmpty(ipAddress))
				return false;
			var authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(credentials));
			var request = (HttpWebRequest)HttpWebRequest.Create("http://" + ipAddress + "/php/index.php");
			request.Method = "GET";
			request.Headers["Authorization"] = "Basic " + authInfo;
			request.Host = ipAddress;
			request.KeepAlive = false;
			// One second keeps the probe short; an unreachable controller ends as a timeout
			// WebException and so as false.
			request.Timeout = 1000; // Time-out in msec

			try
			{
				// Execute HTTP request to controller
				using (var resp = (HttpWebResponse)request.GetResponse())
				{
					SiAuto.Main.LogString(Level.Verbose, "Verify access to device", ipAddress);
					using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
					{
						SiAuto.Main.LogString(Level.Verbose, $"HTTP WebRequest Response", $"{reader.ReadToEnd()}");
					}
				}
				return true;
			}
			catch (WebException we)
			{
				// Only protocol violations are logged here. Every WebException, including a 401
				// response, ends as false with its message, which lets the caller's 401 check find
				// it.
				if (we.Status == WebExceptionStatus.ServerProtocolViolation)
				{
					SiAuto.Main.LogError("No access to device, {0}", we.Message);
				}
				errormsg = we.Message;
				return false;
			}
		}

		/// <summary>
		/// Decides whether the sync may proceed. For an A/B system, both domain addresses are
		/// probed and one answering controller is enough. Only when both fail is error built from
		/// both messages, e.g. "Controller A: &lt;msg&gt;\nController B: &lt;msg&gt;". Otherwise
		/// the domain for sysid is probed, or the null domain when sysid is empty, and a domain
		/// without an address gives "Error: No access".
		/// </summary>
		private bool HasControllerAccess(string sysid, string credentials, out string error)
		{
			error = "Ok";
			if (IsAbSystem())
			{
				string ipaddress0;
				_zap.GetDomainIpAddress("A", out ipaddress0);
				string ipaddress1;
				_zap.GetDomainIpAddress("B", out ipaddress1);
				// Both probes run even when the first succeeds, each keeping its own error text.
				bool ok0 = httpAccess(ipaddress0, credentials, out string err0);
				bool ok1 = httpAccess(ipaddress1, credentials, out string err1);
				if (!ok0 && !ok1)
				{
					error = "Controller A: " + err0 + "\nController B: " + err1; ;
					return false;
				}
				return true;
			}
			else
			{
				if (_zap.GetDomainIpAddress(string.IsNullOrEmpty(sysid) ? null : sysid, out string ipaddress))
				{
					return httpAccess(ipaddress, credentials, out error);
				}
			}
			error = "Error: No access";
			return false;
		}

		/// <summary>
		/// Sends the reset command to one controller over HTTP with Basic authentication, falling
		/// back to a fixed credentials string when none are given. An empty address is skipped. No
		/// timeout is set here, unlike the access probe.
		/// </summary>
		private static void SendRebootToController(string ipAddress, string credentials)
		{
			if (string.IsNullOrEmpty(ipAddress))
				return;
			string crd = string.IsNullOrEmpty(credentials) ? "<username>:<password>" :
				credentials;
			var authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(crd));
			var request = (HttpWebRequest)HttpWebRequest.Create("http://" + ipAddress + "/php/sys_control.php?action=reset&type=amc");
			request.Method = "GET";
			request.Headers["Authorization"] = "Basic " + authInfo;
			request.Host = ipAddress;
			request.KeepAlive = false;

			try
			{
				// Execute HTTP request to controller
				using (var resp = (HttpWebResponse)request.GetResponse())
				{
					SiAuto.Main.LogString(Level.Verbose, "Sending Small Reset command to Domain Controller", ipAddress);
					using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
					{
						SiAuto.Main.LogString(Level.Verbose, string.Format("HTTP WebRequest Response"), $"{reader.ReadToEnd()}");
					}
				}
				return;
			}
			catch (WebException we)
			{
				// A protocol violation is logged and ignored. Any other WebException is rethrown
				// to the caller, here the send-config completion handler.
				if (we.Status == WebExceptionStatus.ServerProtocolViolation)
				{
					SiAuto.Main.LogError($"SendRebootToController, Server Protocol Violation: {we.Message}");
					return;
				}
				throw;                
			}
		}
		
		/// <summary>
		/// Matches a two-string callback shape and ignores both arguments, reading without a
		/// credentials prompt.
		/// </summary>
		private void OnTransferGetLocalConfig(string dummy1, string dummy2)
		{
			OnTransferGetLocalConfig(false);
		}

		/// <summary>
		/// Reads the configuration from the controller. With requestCredentials, the stored
		/// credentials are reset and a credentials dialog is shown instead, its success callback
		/// pointing back here; nothing is transferred in that call.
		/// </summary>
		private void OnTransferGetLocalConfig(bool requestCredentials)
		{
			if (requestCredentials)
			{
				amcCredentials.resetCredentials();
				UserCredentials requestCredentials2 = new UserCredentials();
				requestCredentials2.Header = Strings.UserCredentials_PleaseEnterCredentials ?? "";
				requestCredentials2.onSuccess = OnTransferGetLocalConfig;
				requestCredentials2.Closed += new EventHandler<WindowClosedEventArgs>(OnUserCredentialsPromptClosed);
				requestCredentials2.ShowDialog();
				return;
			}
			using (BackgroundWorker worker = new BackgroundWorker())
			{
				worker.DoWork += delegate (object sender, DoWorkEventArgs e)
				{
					SiAuto.Main.EnterThread("OnTransferGetLocalConfig");
					WorkerParameters par = e.Argument as WorkerParameters;
					if (par == null)
						return;
					
					ZapRepository zap = par.zap;
					try
					{
						string error;
						// par.SystemId is never set for this worker, so a system that is not A/B
						// probes the domain looked up with null. The log gets the text on success
						// as well as on failure.
						var synced = HasControllerAccess(par.SystemId, amcCredentials.Credentials, out error) && zap.SyncFromController(out error);
						Messenger.Default.Send(new KeyValuePair<ViewModelMessage, string>(ViewModelMessage.TransferOutput, error));
						if (!synced)
						{
							e.Result = false;
							throw new ApplicationException(error);
						}
						// After a successful read, connected IP addresses are merged from the null
						// domain and then from domain B. A domain with an address that adds
						// nothing produces a transfer message; a domain without an address is
						// skipped.
						zap.GetDomainIpAddress(null, out string ipAddress);
						if (!string.IsNullOrEmpty(ipAddress))
						{
							int added = zap.GetAndMergeConnectedIPs(ipAddress);
							if (added == 0)
								SendTransferMessage("Read IP addresses",
									$"Could not read IP addresses from domain controller IP {ipAddress}");
						}
						zap.GetDomainIpAddress("B", out ipAddress);
						if (!string.IsNullOrEmpty(ipAddress))
						{
							int added = zap.GetAndMergeConnectedIPs(ipAddress);
							if (added == 0)
								SendTransferMessage("Read IP addresses",
								$"Could not read IP addresses from domain controller IP {ipAddress}");

						}
						e.Result = true;
					}
					finally
					{
						SiAuto.Main.LeaveThread("OnTransferGetLocalConfig");
					}
				};
				// Unlike sending, an error always shows the error dialog, and a 401 then also asks
				// for credentials.
				worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
				{
					Messenger.Default.Send(ViewModelMessage.HideBusyIndicator);
					if (e.Cancelled)
					{
						Messenger.Default.Send(ViewModelMessage.Cancelled);
						return;
					}
					if (e.Error != null)
					{
						var msg = new KeyValuePair<ViewModelMessage, string>(ViewModelMessage.TransferFailed, e.Error.Message);
						Messenger.Default.Send(msg);
						DispatcherHelper.CheckBeginInvokeOnUI(delegate ()
						{
							DisplayZapErrorMessage(e.Error.Message, true);
						});
						if (e.Error.Message.Contains("401"))
						{
							DispatcherHelper.CheckBeginInvokeOnUI(delegate ()
							{
								RequestUserCredentials(e.Error.Message, IsAbSystem(), OnTransferGetLocalConfig);
							});
							return;
						}
					}
					else
					{
						// Result is type-checked before the cast, so a worker that set no result
						// does not make the cast throw.
						if (e.Result is bool)
						{
							if (false == (bool)e.Result)
							{
								Messenger.Default.Send(ViewModelMessage.TransferFailed);
								return;
							}
						}
						// A successful read clears any pending reboot request in the project and
						// its file and marks the version state as updated. It then announces
						// completion and the exchanged data.
						_currentProject.RequestControllerReboot = false;
						_configProjectFileService.SetConfigSystemElement("RequestControllerReboot", false, _currentProject.Path);
						SetVersionAndUpdated(true);
						Messenger.Default.Send(ViewModelMessage.TransferCompleted);
						Messenger.Default.Send(ViewModelMessage.DataExchanged);
					}
				};
				if (false == worker.IsBusy)
				{
					Messenger.Default.Send(ViewModelMessage.ShowBusyIndicator);
					WorkerParameters par = new WorkerParameters { zap = this._zap };
					worker.RunWorkerAsync(par);
				}
			}
		}

		/// <summary>
		/// Builds the tick tone list once. While the list is empty, messages whose key starts with
		/// "ticktone" are added with their message file name; later calls only resend the cached
		/// list.
		/// </summary>
		private void LookupTickToneSources()
		{
			if (tickToneSourceList.Count == 0)
			{
				List<KeyValuePair<string, string>> audioMessages = _zap.GetAudioMessages();
				if (audioMessages != null)
				{
					Regex regex = new Regex("^ticktone");
					foreach (var audioMessage in audioMessages)
					{
						if (regex.Matches(audioMessage.Key).Count > 0)
						{
							var messageFileName = GetMessageFileName(audioMessage.Key);
							tickToneSourceList.Add(new MessageFileAudioSource()
							{
								DisplayName = audioMessage.Value,
								UserName = audioMessage.Key,
								Source = PaSource.source_tickt,
								FileName = messageFileName
							});
						}
					}
				}
			}

			Messenger.Default.Send(tickToneSourceList, "tickToneSourceList");
		}

		/// <summary>
		/// Fills the shared source list once from line inputs, messages, alarm signals, programs
		/// and call events, in that order, then broadcasts it. A later call with a non-empty list
		/// sends it unchanged, so repository changes are not picked up while the list holds
		/// entries.
		/// </summary>
		private void LookupAudioSources()
		{
			if (audioSourceList.Count == 0)
			{
				List<KeyValuePair<string, string>> audioInLines = _zap.GetAudioInLines();
				if (audioInLines != null)
				{
					foreach (var audioIn in audioInLines)
					{
						audioSourceList.Add(
							new AudioSource() { DisplayName = audioIn.Value, UserName = audioIn.Key, Source = PaSource.source_line });
					}
				}


				List<KeyValuePair<string, string>> audioMessages = _zap.GetAudioMessages();
				if (audioMessages != null)
				{
					// The three prefixes exclude each other, so a message is added at most once.
					// "941" becomes a message source, "935" a chime, "ticktone2" a tick tone, and
					// "950" is skipped.
					Regex regexMessage = new Regex("^94[0-9]");
					Regex regexClock = new Regex("^93[0-9]");
					Regex regexTick = new Regex("^ticktone");
					foreach (var audioMessage in audioMessages)
					{
						if (regexMessage.Matches(audioMessage.Key).Count > 0)
						{
							audioSourceList.Add(new AudioSource() { DisplayName = audioMessage.Value, UserName = audioMessage.Key, Source = PaSource.source_msg });
						}

						if (regexClock.Matches(audioMessage.Key).Count > 0)
						{
							audioSourceList.Add(new AudioSource() { DisplayName = audioMessage.Value, UserName = audioMessage.Key, Source = PaSource.source_chime });
						}

						if (regexTick.Matches(audioMessage.Key).Count > 0)
						{
							audioSourceList.Add(new AudioSource() { DisplayName = audioMessage.Value, UserName = audioMessage.Key, Source = PaSource.source_tickt });
						}
					}
				}

				List<KeyValuePair<string, string>> alarmSignals = _zap.GetAlarmSignals();
				if (alarmSignals != null)
				{
					foreach (var alarmSignal in alarmSignals)
					{
						audioSourceList.Add(
							new AudioSource() { DisplayName = alarmSignal.Value, UserName = alarmSignal.Key, Source = PaSource.source_alarm});
					}
				}

				List<KeyValuePair<string, string>> programSources = _zap.GetAudioPrograms();
				if (programSources != null)
				{
					foreach (var programSource in programSources)
					{
						audioSourceList.Add(
							new AudioSource() { DisplayName = programSource.Value, UserName = programSource.Key, Source = PaSource.source_program});
					}
				}

				List<KeyValuePair<string, string>> callEventSources = _zap.GetCallEvents();
				if (callEventSources != null)
				{
					foreach (var callEventSource in callEventSources)
					{
						audioSourceList.Add(
							new AudioSource() { DisplayName = callEventSource.Value, UserName = callEventSource.Key, Source = PaSource.local_mute });
					}
				}
			}
			Messenger.Default.Send(audioSourceList, "audioSourceList");
		}
		
		/// <summary>
		/// Builds program sequences from groups whose user name starts with "sequence_". The number
		/// after the prefix is the sequence index, e.g. "sequence_12" gives 12, while "sequence_x"
		/// keeps index 0. A number beyond the uint range makes uint.Parse throw.
		/// </summary>
		private void LookupProgramSequences()
		{
			if (programSequenceList.Count == 0)
			{
				var programSequences = _zap.LoadGroups(false, true) as ZoneList;
				var zones = programSequences.Where((x) => x.UserName.StartsWith("sequence_"));
				foreach (var programsequence in zones)
				{
					uint index = 0;
					Match match = Regex.Match(programsequence.UserName, @"^sequence_(\d+)$");
					if (match.Success)
						index = uint.Parse(match.Groups[1].Value);

					var programSequence = new ProgramSequence(programsequence.DisplayName, index);
					// Each line of the sequence group names a directory entry, and the first value
					// of that entry's display node becomes the program's display name.
					var configPath = $@"/domain/config/groups/group[username='{programsequence.UserName}']/line";
					List<string> linesSequence = _zap.GetLeafListData(configPath);
					if (linesSequence != null)
					{
						foreach (var lineSeq in linesSequence)
						{
							var prPath = $@"/domain/config/directory/dir[username='{lineSeq}']/display";
							var program = _zap.GetData(prPath);
							programSequence.AudioPrograms.Add(new AudioSource(){UserName = lineSeq, DisplayName = program[0].ToString(), Source = PaSource.source_program});
						}
					}

					programSequenceList.Add(programSequence);
				}
			}
			Messenger.Default.Send(programSequenceList, "programSequencesList");
		}

		/// <summary>
		/// Caches feedback lines as output sources once and broadcasts them under
		/// "audioOutputSourceList".
		/// </summary>
		private void LookupAudioOutputSources()
		{
			if (audioOutputSourceList.Count == 0)
			{
				List<KeyValuePair<string, string>> audioOutLines = _zap.GetAudioFeedbackLines();
				if (audioOutLines != null)
				{
					foreach (var audioOut in audioOutLines)
					{
						audioOutputSourceList.Add(
							new AudioSource() { DisplayName = audioOut.Value, UserName = audioOut.Key, Source = PaSource.source_output });
					}
				}
			}
			Messenger.Default.Send(audioOutputSourceList, "audioOutputSourceList");
		}

		/// <summary>
		/// Same build as LookupAudioSources, except that fault indication output lines come right
		/// after the line inputs and external sources come last. The result is sent under the
		/// AudioSourcesWithOutputLines token.
		/// </summary>
		private void LookupAudioSourceListWithAudioOutput()
		{
			if (audioSourceWithOutputList.Count == 0)
			{
				List<KeyValuePair<string, string>> audioInLines = _zap.GetAudioInLines();
				if (audioInLines != null)
				{
					foreach (var audioIn in audioInLines)
					{
						audioSourceWithOutputList.Add(
							new AudioSource() { DisplayName = audioIn.Value, UserName = audioIn.Key, Source = PaSource.source_line });
					}
				}
				List<KeyValuePair<string, string>> outFaultLines = _zap.GetFaultIndicationOutputLines();
				if (outFaultLines != null)
				{
					foreach (var outFault in outFaultLines)
					{
						audioSourceWithOutputList.Add(
							new AudioSource() {DisplayName = outFault.Value, UserName = outFault.Key, Source = PaSource.source_output});
					}
				}

				List<KeyValuePair<string, string>> audioMessages = _zap.GetAudioMessages();
				if (audioMessages != null)
				{
					Regex regexMessage = new Regex("^94[0-9]");
					Regex regexClock = new Regex("^93[0-9]");
					Regex regexTick = new Regex("^ticktone");
					foreach (var audioMessage in audioMessages)
					{
						if (regexMessage.Matches(audioMessage.Key).Count > 0)
						{
							audioSourceWithOutputList.Add(new AudioSource() { DisplayName = audioMessage.Value, UserName = audioMessage.Key, Source = PaSource.source_msg });
						}

						if (regexClock.Matches(audioMessage.Key).Count > 0)
						{
							audioSourceWithOutputList.Add(new AudioSource() { DisplayName = audioMessage.Value, UserName = audioMessage.Key, Source = PaSource.source_chime });
						}

						if (regexTick.Matches(audioMessage.Key).Count > 0)
						{
							audioSourceWithOutputList.Add(new AudioSource() { DisplayName = audioMessage.Value, UserName = audioMessage.Key, Source = PaSource.source_tickt });
						}
					}
				}

				List<KeyValuePair<string, string>> alarmSignals = _zap.GetAlarmSignals();
				if (alarmSignals != null)
				{
					foreach (var alarmSignal in alarmSignals)
					{
						audioSourceWithOutputList.Add(
							new AudioSource() { DisplayName = alarmSignal.Value, UserName = alarmSignal.Key, Source = PaSource.source_alarm });
					}
				}

				List<KeyValuePair<string, string>> programSources = _zap.GetAudioPrograms();
				if (programSources != null)
				{
					foreach (var programSource in programSources)
					{
						audioSourceWithOutputList.Add(
							new AudioSource() { DisplayName = programSource.Value, UserName = programSource.Key, Source = PaSource.source_program});
					}
				}

				List<KeyValuePair<string, string>> callEventSources = _zap.GetCallEvents();
				if (callEventSources != null)
				{
					foreach (var callEventSource in callEventSources)
					{
						audioSourceWithOutputList.Add(
							new AudioSource() { DisplayName = callEventSource.Value, UserName = callEventSource.Key, Source = PaSource.local_mute });
					}
				}

				List<KeyValuePair<string, string>> externalSources = _zap.GetExternalSources();
				if (externalSources != null)
				{
					foreach (var callEventSource in externalSources)
					{
						audioSourceWithOutputList.Add(
							new AudioSource() { DisplayName = callEventSource.Value, UserName = callEventSource.Key, Source = PaSource.ExtSource });
					}
				}
			}
			Messenger.Default.Send(audioSourceWithOutputList, MessengerTokens.AudioSourcesWithOutputLines);
		}

		/// <summary>
		/// Rebuilds the endpoint list on every call from the tree nodes, using each item's header
		/// as the display name.
		/// </summary>
		private void LookupEndpoints()
		{
			var endpointList = new List<DeviceEndpoint>();
			foreach (EndpointItem endpoint in GetAllEndpoints())
			{
				endpointList.Add(new DeviceEndpoint()
				{
					DisplayName = endpoint.Header,
					Username = endpoint.UserName
				});
			}
			Messenger.Default.Send(endpointList, "endpointsSourceList");
		}

		/// <summary>
		/// Which tree items count as endpoints depends on the grouping. Ungrouped, every child of a
		/// top node that has a device type counts. Grouped by type, the children with type "ESC1"
		/// count, followed by the typed children of each device group item. The query is lazy and
		/// runs when enumerated.
		/// </summary>
		private IEnumerable<NodeItem> GetAllEndpoints()
		{
			IEnumerable<NodeItem> endpoints = null;
			if (IsGroupByTypeChecked == false)
			{
				endpoints = Nodes.SelectMany(a => a.Items).Where(a => a.DeviceType != null);
			}
			else
			{
				endpoints = Nodes
					.SelectMany(z => z.Items).Where(x => x.DeviceType != null && x.DeviceType.Equals("ESC1"))
					.Concat(Nodes.SelectMany(x => x.Items).Where(y => y is DeviceGroupItem).SelectMany(a => a.Items).Where(a => a.DeviceType != null));
			}

			return endpoints;
		}

		/// <summary>
		/// Caches message sources once: line inputs that match the in-line pattern, then directory
		/// endpoints that do not match the same shape ending in 0, then every audio program. The
		/// list is sent under "messageSourceList".
		/// </summary>
		private void LookupMessageSources()
		{
			if (deviceEndpointList.Count == 0)
			{
				// Load Vlines
				List<KeyValuePair<string, string>> audioInLines = _zap.GetAudioInLines();
				if (audioInLines != null)
				{
					foreach (var audioIn in audioInLines)
					{
						// The pattern is two digits, then 2, 3 or 5, two or more digits, and a
						// final 1 or 2. "0230011" is kept and "0230010" is not.
						if (Regex.IsMatch(audioIn.Key, @"^\d{2}(2|3|5)\d{2,}(1|2)$"))
						{
							deviceEndpointList.Add(
							new DeviceEndpoint()
							{
								DisplayName = audioIn.Value,
								Username = audioIn.Key
							});
						}
					}
				}
				var dirEndpoints = _zap.GetDirectoryEndpoints();
				if (dirEndpoints != null)
				{
					foreach (var audioIn in dirEndpoints)
					{
						// Entries with the same shape but ending in 0 are left out: "0250030" is
						// skipped, while "0250031" or "abc" is added.
						if (!Regex.IsMatch(audioIn.Key, @"^\d{2}(2|3|5)\d{2,}0$"))
						{
							deviceEndpointList.Add(
							new DeviceEndpoint()
							{
								DisplayName = audioIn.Value,
								Username = audioIn.Key
							});
						}
					}
				}
				// load programs
				List<KeyValuePair<string, string>> programList = _zap.GetAudioPrograms();
				foreach (var program in programList)
				{
					deviceEndpointList.Add(
						new DeviceEndpoint()
						{
							DisplayName = program.Value,
							Username = program.Key
						});
				}
			}
			Messenger.Default.Send(deviceEndpointList, "messageSourceList");
		}
	}
}
