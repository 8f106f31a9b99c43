/*
 * Builds lookup lists for the component tree by querying _zap and broadcasts each one through the
 * MVVM Light Messenger, under either a string token or a MessengerTokens value, so other view
 * models receive the data. Most lookups cache their result in a field and query only while that
 * list is empty, while flowires, SIP trunks and domain addresses are rebuilt on every call. The
 * second half handles new single or paired devices: the database work runs on the thread pool
 * through Task.Run, event handlers are attached with Traverse, and the tree insert is queued to
 * the UI thread. Progress goes out as LoadProjectStep messages, and each run ends with
 * UpdateTreeView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Gurock.SmartInspect;
using PACommon;
using PAConfigData;
using PAConfigData.Devices;
using PAConfigData.Enums;
using PAConfigData.Interfaces;
using PAConfigModel;
using PAConfigModel.Interfaces;
using PAConfigModel.Models;

namespace PAConfig.ViewModel
{
    public partial class ComponentViewModel
    {
		/// <summary>
		/// Keys become Username and values become DisplayName. If _zap returns null the list stays
		/// empty, so the next call queries again.
		/// </summary>
		private void LookupExternalEndpoints()
		{
			if (externalEndpointList.Count == 0)
			{
				var extEndpointList = _zap.GetExternalDevices();
				if (extEndpointList != null)
				{
					foreach (var item in extEndpointList)
					{
						externalEndpointList.Add(new ExternalEndpoint { DisplayName = item.Value, Username = item.Key });
					}
				}
			}
			// Sent even when nothing loaded, so receivers get an empty list rather than no
			// message.
			Messenger.Default.Send(externalEndpointList, "externalEndpointsSourceList");
		}

		/// <summary>
		/// Uses the same query-once caching as LookupExternalEndpoints, applied to external
		/// sources.
		/// </summary>
		private void LookupExternalSources()
		{
            if (externalSourceList.Count == 0)
            {
                var extSourceList = _zap.GetExternalSources();
                if (extSourceList != null)
                {
                    foreach (var item in extSourceList)
                    {
                        externalSourceList.Add(new ExternalSource { DisplayName = item.Value, Username = item.Key });
                    }
                }
            }
            Messenger.Default.Send(externalSourceList, "externalSourcesList");
		}

		/// <summary>
		/// Builds a fresh, uncached list on every call. For each flowire it also sends a request
		/// for that endpoint's do_missing_debounce value, and any reply is handed to the endpoint's
		/// callback on the UI thread.
		/// </summary>
		private void LookupFlowires()
		{
			List<FlowireEndpoint> flowireList = new List<FlowireEndpoint>();
			var extFlowireList = _zap.GetFlowires();
			
			if (extFlowireList != null)
			{
				foreach (var item in extFlowireList)
				{
					FlowireEndpoint tmpFlo = new FlowireEndpoint
					{
						Username = item.Key,
						DisplayName = item.Value
					};
					// tmpFlo is declared inside the loop, so each callback closure updates its own
					// endpoint object. The path selects the endpoint by its username.
					var notificationAction = new NotificationMessageAction<string>("/config_endpoints/endpoints/endpoint[username='" + tmpFlo.Username + "']/do_missing_debounce", 
					data => 									 //Call back
					{
						DispatcherHelper.CheckBeginInvokeOnUI(() =>
						{
							tmpFlo.RequestDelayMissingReportCallBack(data);
						});
					});
					 Messenger.Default.Send(notificationAction, "RequestConfigData");
					flowireList.Add(tmpFlo);
				}
			}

			Messenger.Default.Send(flowireList, MessengerTokens.FlowireSourceList);
		}

		/// <summary>
		/// Caches directory endpoints, external devices and flowires in one list, in that order.
		/// Directory and flowire entries become DeviceEndpoint, and external ones become
		/// ExternalEndpoint.
		/// </summary>
		private void LookupAllEndpoints()
		{
			if (allEndpointsList.Count == 0)
			{
				var devEndpointList = _zap.GetDirectoryEndpoints();
				if (devEndpointList != null)
				{
					foreach (var item in devEndpointList)
					{
						allEndpointsList.Add(new DeviceEndpoint { DisplayName = item.Value, Username = item.Key });
					}
				}
				var extEndpointList = _zap.GetExternalDevices();
				if (extEndpointList != null)
				{
					foreach (var item in extEndpointList)
					{
						allEndpointsList.Add(new ExternalEndpoint { DisplayName = item.Value, Username = item.Key });
					}
				}
				var extFlowireList = _zap.GetFlowires();
				if (extFlowireList != null)
				{
					foreach (var item in extFlowireList)
					{
						// A flowire with a null or empty name falls back to its username, so key
						// "1234" with value "" is shown as "1234".
						allEndpointsList.Add(new DeviceEndpoint { DisplayName = string.IsNullOrEmpty(item.Value) ? item.Key : item.Value, Username = item.Key });
					}
				}
			}

			Messenger.Default.Send(allEndpointsList, "allEndpointsSourceList");
		}

		private void LookupAmplifiers()
		{
			if (amplifierList.Count == 0)
			{
				// Tuple items map in order to username, display name, backup flag, registration
				// system and subtype.
				var ampsList = _zap.GetAmplifiersList(_currentProject.SystemIdIndex);
				if (ampsList != null)
				{
					foreach (var item in ampsList)
					{
						amplifierList.Add(new AmplifierEndpoint { Username = item.Item1, DisplayName = item.Item2, IsBackupAmplifier = item.Item3, RegistrationSystem = item.Item4, AmpSubtype = item.Item5 });
					}
				}
			}

            Messenger.Default.Send(amplifierList, MessengerTokens.AmplifierList);
		}

		/// <summary>
		/// Derives three control output names per loaded amplifier, so amplifier "Amp 1" yields
		/// "CO1 of Amp 1", "CO2 of Amp 1" and "CO3 of Amp 1". If amplifierList is still empty, the
		/// result is empty and is rebuilt on the next call.
		/// </summary>
		private void LookupCtrlOutputs()
		{
			if (ctrlOutputList.Count == 0 && amplifierList != null)
			{
				foreach (var item in amplifierList)
				{
                    ctrlOutputList.Add("CO1 of " + item.DisplayName);
                    ctrlOutputList.Add("CO2 of " + item.DisplayName);
                    ctrlOutputList.Add("CO3 of " + item.DisplayName);
                }
            }
            Messenger.Default.Send(ctrlOutputList, MessengerTokens.CtrlOutputList);
        }
		/// <summary>
		/// Rebuilt on every call. Only trunk entries containing "id:&lt;digits&gt;" are considered,
		/// and that id is used to read the comment attached to the trunk.
		/// </summary>
		private void LookupSipTrunks()
		{
			var trunkList = new List<string>();
			var data = _zap.GetListData("/domain/config/sip_trunks/sip_trunk");
			foreach (var item in data)
			{
				// For example, an entry containing "id:12" yields trunkId "12".
				var match = Regex.Match(item, @"id:(\d+)");
				if (match.Success)
				{
					var trunkId = match.Groups[1]?.Value;
					if (!string.IsNullOrEmpty(trunkId))
					{
						var comment = _zap.GetData($"/comments/comment[path='/domain/config/sip_trunks/sip_trunk[id=\"{trunkId}\"]']/text");
						// The null-conditional chain gives a nullable bool, so a comment
						// containing the marker text excludes the trunk. A comment without the
						// marker, or any null along the chain, ends at true and keeps the trunk.
						if ((!comment?[0]?.ToString()?.Contains("AlphaCom")) ?? true)
						{
							trunkList.Add(item);
						}
					}
				}
			}
			Messenger.Default.Send(trunkList, MessengerTokens.SipTrunkList);
		}
		private void LookupDomainIp()
		{
			var ipList = new List<string>();
			var domainIp = "";
			// An A/B system asks for the side A and side B addresses separately, and other systems
			// make one call with a null side. Only successful calls add an entry, so the list
			// holds zero to two addresses.
			if (IsAbSystem())
			{
				if (_zap.GetDomainIpAddress("A", out domainIp))
					ipList.Add(domainIp);
				if (_zap.GetDomainIpAddress("B", out domainIp))
					ipList.Add(domainIp);
			}
			else
			{
				if (_zap.GetDomainIpAddress(null, out domainIp))
					ipList.Add(domainIp);
			}
			Messenger.Default.Send(ipList, MessengerTokens.DomainIpList);
		}
		private void LookupProjectSystemType()
		{
			// Nothing is sent for other systems.
			if (IsAbSystem())
			{
				Messenger.Default.Send(ViewModelMessage.IsAbSystemConfig);
			}
		}
		/// <summary>
		/// Cached like the other lookups. Item1 is the name, Item2 the description, Item3 the
		/// priority text and Item4 the label, and an empty description falls back to the name.
		/// </summary>
		private void LookupSystemMessageTypes()
		{
			if (systemMessageTypesList.Count == 0)
			{
				var sysMsgList = _zap.GetSystemMessageTypes();
				if (sysMsgList != null)
				{
					foreach (var item in sysMsgList)
					{
						FaultPriority priority = FaultPriority.none;
						try
						{
							// Enum.Parse is case-sensitive and throws on null or unknown text.
							// That exception is logged here and the priority stays none. It also
							// accepts numeric text such as "7".
							priority = (FaultPriority)Enum.Parse(typeof(FaultPriority), item.Item3);
						}
						catch (Exception ex)
						{
							SiAuto.Main.LogException("LookupSystemMessageTypes exception", ex);
						}
						if (string.IsNullOrEmpty(item.Item2))
						{
							systemMessageTypesList.Add(new MsgData { Name = item.Item1, Description = item.Item1, SysMsgLevel = priority, Label = item.Item4 });
						}
						else systemMessageTypesList.Add(new MsgData { Name = item.Item1, Description = item.Item2, SysMsgLevel = priority, Label = item.Item4 });
					}
				}
			}

			Messenger.Default.Send(systemMessageTypesList, "systemMessageTypesList");
		}

		/// <summary>
		/// When AddMultipleDevices is set, the loop runs AddNumberOfDevices times and reports
		/// progress such as "Adding device number 2 of 5". Each add is awaited before the next, and
		/// a null result, such as a SIP trunk that placed itself, is skipped.
		/// </summary>
		private async Task OnReceiveNewEndpointDataAsync(object newEndpoint)
		{
			Messenger.Default.Send(ViewModelMessage.CloseExportImportWindow);
			int numberOfDevices = 1;
			if (((PaDevice)newEndpoint).AddMultipleDevices)
			{
				numberOfDevices = ((PaDevice)newEndpoint).AddNumberOfDevices;
			}
			for (int i = 0; i < numberOfDevices; i++)
			{
				if (((PaDevice)newEndpoint).AddMultipleDevices)
				{
					Messenger.Default.Send(new KeyValuePair<ViewModelMessage, string>(ViewModelMessage.LoadProjectStep, $"Adding device number {i+1} of {numberOfDevices}"));
				}
				var newEndpointItem = await AddNewEndpointAsync(newEndpoint, true);
				if (newEndpointItem is null) continue;
				// Attaches event handlers to the item and its children before it enters the tree.
				newEndpointItem.Traverse(SetEventHandlerWorker, Nodes[0].ReportId);
				// CheckBeginInvokeOnUI queues the work when called off the UI thread, so the
				// insert may finish after the loop has moved on to the next device.
				DispatcherHelper.CheckBeginInvokeOnUI(() =>
				{
					var parent = FindEndpointParent(newEndpointItem);

					// When grouping is on and no group matches the device type, the item is not
					// placed in the tree.
					if (parent is null) return;
					newEndpointItem.Parent = parent;
					var idx = GetNewEndpointIdx(parent, newEndpointItem);
					if (idx >= 0)
					{
						parent.Items.Insert(idx, newEndpointItem);
					}
					else
					{
						parent.Items.Add(newEndpointItem);
					}
					foreach (var item in parent.Items.Where(x => x.IsExpanded))
						item.SetExpanded(false);
				});
			}
			// These are sent even if every add returned null.
			Messenger.Default.Send(new KeyValuePair<ViewModelMessage, string>(ViewModelMessage.LoadProjectStep, "Loading database"));
			Messenger.Default.Send(ViewModelMessage.UpdateTreeView);
		}

		/// <summary>
		/// Returns the root node, or, when grouping by type, the matching device group, which may
		/// be null.
		/// </summary>
		private NodeItem FindEndpointParent(EndpointItem newEndpointItem)
		{
			NodeItem endpointParent = Nodes[0];
			if (IsGroupByTypeChecked)
			{
				endpointParent = GetDeviceGroup(newEndpointItem);
			}
			return endpointParent;
		}

		/// <summary>
		/// Scans device group items under all top-level nodes and returns the first whose header
		/// matches the device's category. Amplifier models split by IsBackupAmplifier between
		/// "Amplifiers" and "Backup Amplifiers", and panel and kit models go to their own groups.
		/// Any other type returns null.
		/// </summary>
		private NodeItem GetDeviceGroup(EndpointItem newEndpointItem)
		{
			NodeItem newType = null;
			var ampModelsType = new[] { "ENA2200", "ENA2400", "ENA2400AC", "ENA2100AC", "ENA2200-AC2", "ENA2400-AC2" };
			var panelModelsType = new[] { "CRM-V", "CRM-V-48", "CRM-V-96", "EAPFX-1", "EAPFX-6", "EAPFX-1-V2", "EAPFX-6-V2", "EAPII-1", "EAPII-6",
				"EAPIR-8", "ECPIR-3P", "ECPIR-P" };
			var kitsModelsType = new[] { "TKIS-2", "TKIE-1", "TKIE-2", "IP-SPEAKER", "AVC-NODE", "LCM-A", "1670-Analog-Amplifier_TKIS-2" };

			foreach (var item in Nodes.SelectMany(x => x.Items).Where(y => y is DeviceGroupItem))
			{
				if (item.Header == "Amplifiers" && ampModelsType.Contains(newEndpointItem.DeviceType) && !newEndpointItem.IsBackupAmplifier)
				{
					newType = item;
					break;
				}
				if (item.Header == "Backup Amplifiers" && ampModelsType.Contains(newEndpointItem.DeviceType) && newEndpointItem.IsBackupAmplifier)
				{
					newType = item;
					break;
				}
				if (item.Header == "Panels" && panelModelsType.Contains(newEndpointItem.DeviceType))
				{
					newType = item;
					break;
				}
				if (item.Header == "Kits" && kitsModelsType.Contains(newEndpointItem.DeviceType))
				{
					newType = item;
					break;
				}
			}
			return newType;
		}
		/// <summary>
		/// Returns the sibling index to insert before, or -1 to append. Non-endpoint items, ESC1
		/// items and usernames not matching the pattern are skipped.
		/// </summary>
		private static int GetNewEndpointIdx(NodeItem parent, EndpointItem newEndpointItem)
		{
			int i = -1;
			// Needs at least six digits ending in 0, capturing the third digit as a category. For
			// example, "123450" gives category "3", while "12345" does not match.
			var reg = new Regex(@"^\d{2}(\d)\d{2,}0$");
			for (int idx = 0; idx < parent.Items.Count; idx++)
			{
				if (!(parent.Items[idx] is EndpointItem item) || item.DeviceType == "ESC1")
					continue;
				var matchItem = reg.Match(item.UserName);
				var matchNewItem = reg.Match(newEndpointItem.UserName);
				if (matchItem.Success && matchNewItem.Success)
				{
					// Within the same category the new item goes before the first larger number,
					// so 101200 lands before 101300.
					if (matchItem.Groups[1].Value.Equals(matchNewItem.Groups[1].Value))
					{
						int newEndpoint = int.Parse(newEndpointItem.UserName);
						int p = int.Parse(item.UserName);
						if (newEndpoint < p) // No other devices are under paged type, just add at the right position
						{
							i = idx;
							break;
						}
						continue;
					}
					// A new category "2" item goes before the first item of any other category.
					if (matchNewItem.Groups[1].Value.Equals("2") && !matchItem.Groups[1].Value.Equals("2")) // System panels last
					{
						i = idx;
						break;
					}
					// A new category "1" item passes category "2" items, then stops at the first
					// item of another category.
					if (matchNewItem.Groups[1].Value.Equals("1") && matchItem.Groups[1].Value.Equals("2")) // Pager zone front
					{
						continue;
					}
					if (matchNewItem.Groups[1].Value.Equals("1") && !matchItem.Groups[1].Value.Equals("1")) // Pager zone front
					{
						i = idx;
						break;
					}
					// A new category "5" item passes categories "1" and "2". Every other
					// combination inserts at the current item.
					if (matchNewItem.Groups[1].Value.Equals("5") && (matchItem.Groups[1].Value.Equals("2") || matchItem.Groups[1].Value.Equals("1"))) // Pager zone6 behind systempanels
					{
						continue;
					}
					i = idx;
					break;
				}
			}
			return i;
		}

		/// <summary>
		/// Adds newEndpoints[0], then newEndpoints[1] using the first device's DeviceId as
		/// inheritId. If either add returns null, the iteration skips tree placement. Both items
		/// are appended under the first device's parent without GetNewEndpointIdx ordering.
		/// </summary>
		private async Task OnReceiveNewPairedEndpointDataAsync(object[] newEndpoints)
		{
			Messenger.Default.Send(ViewModelMessage.CloseExportImportWindow);
			int numberOfDevices = 1;
			if (((PaDevice)newEndpoints[0]).AddMultipleDevices)
			{
				numberOfDevices = ((PaDevice)newEndpoints[0]).AddNumberOfDevices;
			}
			for (int i = 0; i < numberOfDevices; i++)
			{
				if (((PaDevice)newEndpoints[0]).AddMultipleDevices)
				{
					Messenger.Default.Send(new KeyValuePair<ViewModelMessage, string>(ViewModelMessage.LoadProjectStep, $"Adding device pair number {i+1} of {numberOfDevices}"));
				}
				var addedDevice = await AddNewEndpointAsync(newEndpoints[0], true).ConfigureAwait(true);
				if (addedDevice is null) continue;
				var newPairedEndpointItem = await AddNewEndpointAsync(newEndpoints[1], addedDevice.DeviceId, true).ConfigureAwait(true);
				if (newPairedEndpointItem is null) continue;
				// The first device takes its A/B sync settings from its partner.
				addedDevice.IsPaired = true;
				addedDevice.AbSyncInputAudio = newPairedEndpointItem.AbSyncInputAudio;
				addedDevice.AbSyncInputCmd = newPairedEndpointItem.AbSyncInputCmd;
				addedDevice.Traverse(SetEventHandlerWorker, Nodes[0].ReportId);
				newPairedEndpointItem.Traverse(SetEventHandlerWorker, Nodes[0].ReportId);
				var newPairedParent = FindEndpointParent(addedDevice);
				if (newPairedParent is null) continue;
				addedDevice.Parent = newPairedParent;
				newPairedEndpointItem.Parent = newPairedParent;
				DispatcherHelper.CheckBeginInvokeOnUI(() =>
				{
					newPairedParent.Items.Add(addedDevice);
					newPairedParent.Items.Add(newPairedEndpointItem);
					foreach (var item in newPairedParent.Items.Where(x => x.IsExpanded))
						item.SetExpanded(false);
				});
			}
			Messenger.Default.Send(new KeyValuePair<ViewModelMessage, string>(ViewModelMessage.LoadProjectStep, "Loading database"));
			Messenger.Default.Send(ViewModelMessage.UpdateTreeView);
		}

		/// <summary>
		/// Overload that passes inheritId 0.
		/// </summary>
		private async Task<EndpointItem> AddNewEndpointAsync(object endpointData, bool loadEndpoint = true)
		{
			return await AddNewEndpointAsync(endpointData, 0, loadEndpoint).ConfigureAwait(true);
		}

		private async Task<EndpointItem> AddNewEndpointAsync(object endpointData, int inheritId, bool loadEndpoint = true)
		{
			// Task.Run unwraps the async delegate's Task, so the await yields the EndpointItem,
			// and ConfigureAwait(true) resumes on the caller's context.
			return await Task.Run(() => AddNewDeviceToZdbAsync(endpointData, inheritId, loadEndpoint)).ConfigureAwait(true);
		}

		private async Task<EndpointItem> AddNewDeviceToZdbAsync(object endpointData, int inheritId, bool loadEndpoint = true)
		{
			var endpointInput = (PaDevice)endpointData;
			// SIP trunks are inserted at the top of the "Integration" node here. Returning null
			// tells callers to skip their own placement.
			if (endpointInput.DeviceTypeId == "sip_trunk")
			{
				var newSipTrunkParent = GetSipTrunkParent();
				var newTrunkItem = AddNewSipTrunk(endpointInput, newSipTrunkParent);
				newTrunkItem.Traverse(SetEventHandlerWorker, Nodes[0].ReportId);
				DispatcherHelper.CheckBeginInvokeOnUI(() =>
				{
					newSipTrunkParent.Items.Insert(0, newTrunkItem);
				});
				return null;
			}
			SetDefaultAudioDeviceMode();
			return await AddDevice(inheritId, endpointInput, loadEndpoint);
		}

		private NodeItem GetSipTrunkParent()
		{
			// First throws InvalidOperationException if no top-level child is headed
			// "Integration".
			return Nodes.SelectMany(x => x.Items).First(y => y.Header.Equals("Integration"));
		}
	}
}
