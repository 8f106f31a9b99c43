using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Gurock.SmartInspect;
using PACommon;
using PAConfig.Controls;
using PAConfig.Properties;
using PAConfigData;
using PAConfigData.Actions;
using PAConfigData.Enums;
using PAConfigData.Interfaces;
using PAConfigModel;
using PAConfigModel.Interfaces;
using PAConfigModel.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.FileDialogs;

namespace PAConfig.ViewModel
{
    public partial class ComponentViewModel
    {
        private void OnItemDoubleClicked()
        {
            SiAuto.Main.LogMessage("'{0}' DoubleClicked", SelectedNodeItem.Header);

            object view = null;
            object action = null;

            if (SelectedNodeItem.InputActions.Count > 0)
            {
                action = SelectedNodeItem.InputActions.ElementAt(0);
                // Keys and GPIs always get the GPI editor; a GPIO node gets it only when its
                // parent's gpio_type is gpi.
                if (SelectedNodeItem.XPath.Contains("/config/keys/key[kid="))
                    view = new GpiEditor(SelectedNodeItem, action);
                if (SelectedNodeItem.XPath.Contains("/config/gpis/gpi[kid="))
                    view = new GpiEditor(SelectedNodeItem, action);
                // Only show the GPI editor if the GPIO_Type is GPI.
                if (SelectedNodeItem.XPath.Contains("/config/gpios/gpio[kid="))
                    if (SelectedNodeItem.Parent.DeviceProperties.gpio_type == "gpi")
                        view = new GpiEditor(SelectedNodeItem, action);
            }
            else if (SelectedNodeItem.XPath != null && SelectedNodeItem.OutputActions.Count > 0)
            {
                action = SelectedNodeItem.OutputActions.ElementAt(0);
                if (SelectedNodeItem.XPath.Contains("/config/gpos/gpo[kid="))
                    view = new GpoEditor(SelectedNodeItem, action);
                // Only show the GPO editor if the GPIO_Type is GPO.
                if (SelectedNodeItem.XPath.Contains("/config/gpios/gpio[kid="))
                    if (SelectedNodeItem.DeviceProperties.gpio_type == "gpo")
                        view = new GpoEditor(SelectedNodeItem, action);
            }

            // No editor is opened when the node's path matches none of the known patterns, even if
            // it has actions.
            if (view != null)
            {
                var win = new RadWindow();
                win.Header = string.Format("{0} -> {1}", action, SelectedNodeItem.Header);
                win.Width = 550;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.ResizeMode = ResizeMode.NoResize;
                win.IsRestricted = true;
                win.Owner = Application.Current.MainWindow;
                win.Content = view;
                win.ShowDialog();
            }

            // Editors that own resources are disposed after the modal window closes, whether or
            // not an editor was shown.
            if (view is IDisposable)
                ((IDisposable) view).Dispose();
        }

        /// <summary>
        ///  CanDeleteItem determines whether or not this item may be deleted by the user.
        /// </summary>
        /// <param name="item">this item</param>
        /// <returns>true or false</returns>
        private bool CanDeleteItem(NodeItem item)
        {
            // Devices other than ESC1 are deletable outright; other nodes qualify only by path
            // pattern, most of them only while they still hold an action or program.
            if (item == null || item.XPath == null)
                return false;

            // Items that are not editable cannot be deleted.
            if (item.IsEditable == false)
                return false;
            
            // ESC1 devices cannot be deleted.
            if (item.DeviceType != null && item.DeviceType.Equals("ESC1"))
                return false;

            // All other devices can be deleted.
            if (item.DeviceType != null)
                return true;

            if (item.XPath.Contains("lets/let[kid="))
                return true;

            if (item.XPath.Contains("/dir[username=") && item.Parent.XPath.Contains("/sip_trunk[id="))
                return true;

            if (item.XPath.Contains("on_action") || item.XPath.Contains("off_action"))
                return item.InputActions.Count > 0;
            
            if (item.XPath.Contains("press_action") || item.XPath.Contains("release_action"))
                return item.InputActions.Count > 0;
            
            if (item.XPath.Contains("/action[kid="))
                return item.InputActions.Count > 0;
            
            if (item.XPath.Contains("/action[id="))
                return item.InputActions.Count > 0;
            
            if (item.XPath.Contains("/config/gpos/gpo[kid="))
                return item.OutputActions.Count > 0;
            
            if (item.XPath.Contains("/gpio[kid="))
                return item.OutputActions.Count > 0;
            
            if (item.XPath.EndsWith("auto_mute"))
                return item.OutputActions.Count > 0;

            if (item.XPath.Contains("/config/lines/line[kid=") || item.XPath.Contains("dir[username='0"))
                return item.AudioPrograms.Count > 0;
            
            // Directory entries starting with 98 or 99 followed by the project's dirno range index
            // are always deletable.
            if (item.XPath.Contains($"/dir[username='98{_currentProject.DirnoRangeIndex}"))
                return true;
            
            if (item.XPath.Contains($"/dir[username='99{_currentProject.DirnoRangeIndex}"))
                return true;

            if (item.XPath.Contains($"/rule[name='modbus"))
                return true;

            return false;
        }

        /// <summary>
        /// CanDeleteExpansionModuleItem - items that are of DeviceType EndPointItem or of the DeviceType GPIO, GPI, SIP
        /// have the ability to have Expansion Modules.  We will also make sure the project has some Expansion Modules under it.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>True if matches above conditions</returns>
        private static bool CanDeleteExpansionModuleItem(NodeItem item)
        {
            // Only endpoints supporting some kind of expansion qualify, and only while expansion
            // modules are actually present.
            if (item is EndpointItem)
            {
                if (item is EndpointItem ep && (ep.SupportsExpansionModules || ep.SupportsTA10Expansion || ep.SupportsAgaBoardExpansion))
                    return ep.HasExpansionModules();
            }

            return false;
        }

        private async Task RequestItemDeleteAsync(NodeItem item)
        {
            await OnItemDeleteAsync(item);
        }

        private void RequestExpansionModuleDelete(NodeItem item)
        {
            // Deletion runs only through the confirmation callback; the passed item is not used
            // here.
            RadWindow.Confirm("Are you sure you want to delete all Expansion Modules from this Device?", OnExpansionModulesDeleteAsync);
        }

        private bool CanExecutePasteCommand()
        {
	        var item = this.SelectedNodeItem;
			if (item == null || item.XPath == null)
				return false;

			if (!item.IsEditable)
				return false;

			//can paste inputActions
			if (item.CanPasteInputAction)
			{
				if (Clipboard.ContainsData("input_action"))
				{
					//check whether the copied/cut action is allowed to be pasted to the node
					//indices are [0] = InputAction object, [1] = ZapTableName;ActionType;Subtype (e.g.: zap_actions;SIP Line;SIP Line Button Filter)
					var dataArray = Clipboard.GetData("input_action").ToString().Split('|');
					// A two-part entry is checked by its zap table name; a single-part entry can
					// only be a backup request pasted to a backup amplifier.
					if (dataArray.Length > 1)
					{
						var actionTypeArray = dataArray[1].Split(';');
						return actionTypeArray.Length > 0 && item.IsInputActionAllowed(actionTypeArray[0]);
					}

					// a backup request can only be pasted to a backup amplifier
					return dataArray.Length > 0 && (dataArray[0].Contains("backup_request") && item.RootNodeItem.IsBackupAmplifier);
				}

				return false;
			}
			
			//can paste outputActions
			if (item.CanPasteOutputAction && Clipboard.ContainsData("output_action"))
			{
				//check whether the copied/cut action is allowed to be pasted to the node
				//indices are [0] = OutputAction object, [1] = ZapTableName;ActionType;Subtype (e.g.: zap_actions;SIP Line;SIP Line Button Filter) or empty
				var dataArray = Clipboard.GetData("output_action").ToString().Split('|')[0].Split(';'); //second part of output_action ([1]) is a action parameter of type string that is not used here

				if (dataArray.Length > 1)
				{
					var actionTypeArray = dataArray[1].Split(';');
					return actionTypeArray.Length > 0 && item.IsOutputActionAllowed(actionTypeArray[0]);
				}
			}

			return false;
		}

        private void ExecutePasteCommand()
        {
	        var item = this.SelectedNodeItem;

			// Send pasting message to main view
			Messenger.Default.Send(ViewModelMessage.PastingActionsStarted);

			//indices are [0] = down/hold etc., [1] = factory default comment (for GPI only), [2] = backup comment
			var commentFragments = new string[2];
			//indices are [0] = down/hold etc., [1] = factory default comment (for GPI only), [2] = backup comment, [3] = source type, [4] = source param, [5] = filter param
			var actionToBePasted = new string[6];
			string restoreType, comment;

			if (Clipboard.ContainsData("input_action"))
			{ //is input action
				//catching inconsistency possibility where we have an action combo somewhere between the ";" chars, for the CanPaste methods this is currently not needed, though
				//since the parse method requires the ";" between the ZapTableName and the ActionType for valid parsing
				var dataArray = Clipboard.GetData("input_action").ToString().Split('|');
				actionToBePasted = dataArray;
				var inputAction = dataArray[0];

				//on_event/off_event and press_event/release_event have a kid element, unlike GPIO nodes where the kid is part of the node itself
				var kidMatch = Regex.Match(item.XPath, @"/action\[kid=(\d+)]");
				if (kidMatch.Success)
				{
					var onEvent = _zap.GetData(item.XPath + "/on_event");
					if (onEvent != null)
					{
						// The on_event value is read back from the existing node and wrapped
						// around the pasted action, so the rebuilt action element keeps the node's
						// own kid and event instead of the copied ones.
						var onEventString = onEvent[0].ToString();

						//devices with PTT
						//do not paste record message key, because device does not use PTT record events
						if (actionToBePasted[1].Split(';')[0] == "Record Message") //use ";" as separater to check for ActionType or ActionType;SubType
							inputAction = actionToBePasted[0].Replace("<use_ptt>true</use_ptt>", "<use_ptt>false</use_ptt>");

						// Rebuilds the whole action element around the kid captured from the
						// XPath, e.g. kid 3 gives
						// "<action><kid>3</kid><on_event>...</on_event>...</action>".
						restoreType = "<action><kid>" + kidMatch.Groups[1].Value + "</kid><on_event>" + onEventString + "</on_event>" + inputAction + "</action>";
					}
					else
					{
						// Without an on_event under the action node there is nothing to rebuild,
						// so the paste ends here and the view is told pasting has finished.
						Messenger.Default.Send(ViewModelMessage.PastingActionsFinished);
						return;
					}
				}
				else
				{
					if (_selectedNodeItem.IsPTT)
					{
						//devices with PTT
						var actionTypeArray = actionToBePasted[1].Split(';');
						//do not paste PTT key, because device does not use PTT
						if ("Live Speech".Equals(actionTypeArray[0])) //use ";" as separater to check for ActionType or ActionType;SubType
							inputAction = actionToBePasted[0].Replace("<use_ptt>true</use_ptt>", "<use_ptt>false</use_ptt>");
					}
					
					//inputAction chosen for record function. Set GPIO to GPI.
					var gpioMatch = Regex.Match(item.XPath, @"/gpio\[kid='(gpio\d)']");
					if (gpioMatch.Success)
					{
						// Cuts the XPath after the gpio predicate so gpio_type is set on the gpio
						// element itself, not on a child such as on_action.
						var gpioXpath = item.XPath.Substring(0, item.XPath.LastIndexOf(']') + 1);

						EditData(gpioXpath + "/gpio_type", ZapOperation.Replace, "<gpio_type>gpi</gpio_type>");
					}

					// The last path segment becomes the element name, e.g. ".../on_action" yields
					// "<on_action>" + action + "</on_action>"; the comment variable is only
					// borrowed for this and is reset to the XPath below.
					restoreType = item.XPath.Substring(item.XPath.LastIndexOf('/') + 1);
					comment = restoreType + ">" + inputAction + "</" + restoreType;
					restoreType = "<" + comment + ">";
				}

				comment = item.XPath;
			}
			else if (Clipboard.ContainsData("output_action"))
			{ //is output action
				//For GPIO nodes we delete the on_action and off_action element to make sure the gpio_type and respective gpo_function elements are present
				//in the final XML - this is needed if an output action is pasted to a GPIO
				if (item.XPath.Contains("gpio"))
				{
					// The existing on/off actions are deleted and gpio_type forced to gpo before
					// the append, so the node ends up holding one consistent output configuration.
					comment = item.XPath + "/on_action";
					EditData(comment, ZapOperation.Delete, "", false, false);
					comment = item.XPath + "/off_action";
					EditData(comment, ZapOperation.Delete, "", false, false);
					comment = item.XPath + "/gpio_type";
					EditData(comment, ZapOperation.Replace, "<gpio_type>gpo</gpio_type>", false, false);
				}

				//this copy-paste implementation is extra-ordinary, because PACS actions are not independent stuff like RemUIs, they are
				//tied to the nodes and filters, that be the reason why we have different comments for GPI [0] and GPO [1]
				//positional indices for actionToBePasted are: [0] = gpoAction to be pasted, [1] = GPO state, [2] = delay period, [3] = source type, [4] = source param, [5] = filter param
				var dataArray = Clipboard.GetData("output_action").ToString().Split('|');
				// The first clipboard part splits into action XML, name and third name part; index
				// 2 is read below, so a first part with fewer than three fields throws.
				actionToBePasted = dataArray[0].Split(';');
				if (dataArray.Length == 2)
					commentFragments = dataArray[1].Split(';');

				restoreType = actionToBePasted[0];

				// remove alarm tone when copying Audio Activity from Amp to Amp
				if (item.XPath.Contains("auto_mute") && actionToBePasted[1] == "Audio Activity")
				{
					restoreType = restoreType.Replace("<state_alarm_tone>on</state_alarm_tone>", "<state_alarm_tone>off</state_alarm_tone>");
				}

				comment = item.XPath + "/gpo_function";
				//check whether GPO has delay enabled in order to append a delay element accordingly
				if (commentFragments.Length == 3 && !string.IsNullOrEmpty(commentFragments[0]) && !string.IsNullOrEmpty(commentFragments[1]))
				{
					//if a "real" GPO node was selected, update the node by sending a message to GpoItem, otherwise update the device properties
					if(SelectedNodeItem is GpoItem gpoItem)
					{
						//update GPO with action in copy-buffer, example: <output_action>on_hold/off_hold|Pause;Hold;500</output_action>
						gpoItem.IdleMode = commentFragments[0];
						gpoItem.FailMode = commentFragments[2];

						try
						{
							// A delay that is not a valid unsigned number is logged and skipped,
							// so the idle and fail modes are still stored.
							gpoItem.GpoDelay = uint.Parse(commentFragments[1]);
						}
						catch (Exception ex)
						{
							SiAuto.Main.LogException("ExecutePasteCommand", ex);
						}

						SiAuto.Main.LogObject(Level.Debug, "Saving GPO settings", gpoItem);

						// A clone is sent so the receiver does not share the instance held by the
						// tree.
						Messenger.Default.Send(gpoItem.Clone() as GpoItem, "saveGpoSettings");
					}
					else
					{
						item.Traverse(SetEventHandlerWorker, item.ReportId);
						if (!item.XPath.EndsWith("auto_mute"))
						{
							SelectedNodeItem.DeviceProperties.idle_mode = commentFragments[0];
                            // An empty fail mode is stored as null.
                            SelectedNodeItem.DeviceProperties.fail_mode = string.IsNullOrEmpty(commentFragments[2]) ? null : commentFragments[2];
							try
							{
								SelectedNodeItem.DeviceProperties.delay = uint.Parse(commentFragments[1]);
							}
							catch (Exception ex)
							{
								SiAuto.Main.LogException("ExecutePasteCommand", ex);
							}
						}
					}
				}

				//append the third part of the action to its name
				actionToBePasted[1] = actionToBePasted[1] + ";" + actionToBePasted[2];
			}
			else
			{
				Messenger.Default.Send<ViewModelMessage>(ViewModelMessage.PastingActionsFinished);
				return;
			}

			// Comments, header and reload happen only after the append succeeds; on failure the
			// view is just told pasting finished.
			if (EditData(comment, ZapOperation.Append, restoreType))
			{
				SetComment(comment, actionToBePasted[1]);
				// ActionToBePasted has 2 different semicolon separated strings, each can have 2 parts. The first semicolon string has the name of
				// the action; the second is 3 items, comma separated, the delay, the idle mode, and the fail mode. The second string is the source
				// dtype and source dirno, comma separated. Since this is paste, need to make sure that the array has exactly two elements before
				// using index 1 in case of missing information.
				string[] strActionName = new string[2];
				strActionName = actionToBePasted[1].Split(';');
				// The sub-name wins when present, otherwise the action name is shown, e.g.
				// "Pause;Hold" gives "Hold".
				if (strActionName.Length == 2 && !String.IsNullOrEmpty(strActionName[1]))
				{
					item.HeaderPostfix = strActionName[1];
				}
				else
				{
					item.HeaderPostfix = strActionName[0];
				}

				// Source and filter fields exist only when the clipboard held six fields, which
				// the "|" split of an input action can give.
				if (actionToBePasted.Length == 6 && !String.IsNullOrEmpty(actionToBePasted[3])
										   && !String.IsNullOrEmpty(actionToBePasted[4])
										   && !String.IsNullOrEmpty(actionToBePasted[5]))
				{
					// Add source and filter info into the new action's comment.
					SetSourceFilterComment(comment, actionToBePasted[3] + ";" + actionToBePasted[4], actionToBePasted[5]);
				}

				//the item must be collapsed and expanded again in order to see the changed action
				//this works different in sip programming where we call ExpandTreeItem

				_expandedNodes = GetExpandedNodes(ComponentTreeView.ItemsSource);

				// The tree path is kept before clearing the selection so the same node can be
				// brought back into view after the reload.
				var id = item.GetTreePath();

				SelectedNodeItem = null;
				_bringIntoViewPath = id;

				if (item.RootNodeItem is EndpointItem endpointItem)
				{
					DoLoadEndpointBkg(endpointItem);
				}
				else
				{
					Messenger.Default.Send(ViewModelMessage.EndpointLoaded);
				}
			}
			else
				Messenger.Default.Send(ViewModelMessage.PastingActionsFinished);
		}

		private bool CanDuplicateEndpoint()
        {
			var item = this.SelectedNodeItem;
			// Only device root nodes, whose XPath ends in "/config", can be duplicated; ESC1 and
			// backup amplifiers never can.
			if (item == null || item.XPath == null || item.DeviceType == null || item.DeviceType.Equals("ESC1") || item.IsBackupAmplifier)
				return false; //not a device

			//for A/B systems we cannot duplicate inherited devices
			if (SelectedNodeItem is EndpointItem endpointItem && endpointItem.AbSystem == "B" && !string.IsNullOrEmpty(endpointItem.InheritFrom))
				return false;

			return (item.XPath.EndsWith("/config")); //item stores a device node
		}

		private void DuplicateEndpoint()
		{
			if (!(SelectedNodeItem is EndpointItem endpoint))
				return;

			if (endpoint.XPath == null)
				return; //device was probably deleted in the mean time

			//try to find source for A/B systems duplicating
			if (FindPairedEndpoint(endpoint, out string pairedEndpointName))
			{
				// With a paired device both are duplicated together, using the method that matches
				// whether the tree is grouped by type.
				RadWindow.Confirm($"This will create a new Device with identical configuration, and\nit will also duplicate the paired device {pairedEndpointName}.\nContinue?", async (sender, e) =>
				{
					if (e.DialogResult == true)
					{
						//user decided to clone pair device

						if (!IsGroupByTypeChecked)
						{
							await DuplicatePairedItemsInSystemNodeAsync(ComponentTreeView);
						}
						else
						{
							await DuplicatePairedItemsInDeviceGroupAsync(ComponentTreeView);
						}
					}
				});
			}
			else
			{
				//clone single device
				RadWindow.Confirm("This will create a new Device with identical configuration.\nContinue?", async (sender, e) =>
				{
					if (e.DialogResult != true)
						return; //not allowed to duplicate

					Messenger.Default.Send(ViewModelMessage.PastingActionsStarted);

					// The selection is read again at confirm time, since it may have changed while
					// the dialog was open.
					var selectedEndpoint = SelectedNodeItem as EndpointItem;
					await DuplicateOneEndpointAsync(selectedEndpoint, selectedEndpoint, ComponentTreeView, "", true);
				});
			}
		}

		private void ExecuteGroupByTypeCommand()
		{
			IsGroupByTypeChecked = !IsGroupByTypeChecked;

			// The grouping choice is saved into the project file so it survives reopening the
			// project.
			_configProjectFileService.SetConfigSystemElement("UseGroupByType", IsGroupByTypeChecked, _currentProject.Path);

			GroupOrUngroupDevices();
		}

		private void ExecuteSetSystemIdsCommand()
		{
			var win = new RadWindow();
			win.Width = 360;
			win.Height = 250;
			win.Content = new SystemIdEditor(_currentProject.SystemIdIndex, _currentProject.DirnoRangeIndex, IsAbSystem());
			win.Owner = Application.Current.MainWindow;
			win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			win.Header = Strings.ComponentView_SetSystemIdLabel;
			// The dialog cannot be closed from its title bar, so it must be left through its own
			// controls.
			win.CanClose = false;
			win.ResizeMode = ResizeMode.NoResize;

			win.ShowDialog();
		}

		/// <summary>
		/// GroupOrUngroupDevices - Groups or ungroups devices based on IsGroupByTypeChecked
		/// </summary>
		private void GroupOrUngroupDevices()
		{
			// The first root node is taken as the system node holding all devices; an empty Nodes
			// throws.
			var systemItem = Nodes.ElementAt(0);

			if (IsGroupByTypeChecked)
				GroupDevicesByType(systemItem);
			else
				UngroupDevices(systemItem);
		}
	}
}
