using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PAConfigModel.Models;
using PAConfig.Helpers;
using PAConfig.ViewModel;
using Telerik.Windows;
using Gurock.SmartInspect;
using Telerik.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using PACommon;
using PAConfigData.ActionCalls;
using PAConfigData.Actions;
using PAConfigData.Component;
using PAConfigData.Devices;
using PAConfigData.Programs;

namespace PAConfig.Views
{
  public partial class ComponentView : UserControl
  {
    /// <summary>
    /// Registers DataFile with a null default and a change callback that only logs the new value,
    /// so bindings can observe changes to it.
    /// </summary>
    static ComponentView()
    {
      FrameworkPropertyMetadata metadata =
          new FrameworkPropertyMetadata(null, OnDataFileChanged);
      DataFileProperty = DependencyProperty.Register("DataFile",
          typeof(string), typeof(ComponentView), metadata);
    }

    public ComponentView()
    {
      this.InitializeComponent();
      // Handlers are attached on the whole control so drag enter/leave from any nested tree
      // element reach here; the item is found by walking up from the original source.
      this.AddHandler(UIElement.DragEnterEvent, new DragEventHandler(OnTreeItemDragEnter));
      this.AddHandler(UIElement.DragLeaveEvent, new DragEventHandler(OnTreeItemDragLeave));
    }

    public static readonly DependencyProperty DataFileProperty;

    public string DataFile
    {
      get { return (string)this.GetValue(DataFileProperty); }
      set { this.SetValue(DataFileProperty, value); }
    }

    private static void OnDataFileChanged(DependencyObject d,
                                          DependencyPropertyChangedEventArgs e)
    {
      SiAuto.Main.LogString(Level.Debug, "New DataFile Value", e.NewValue?.ToString());
    }


    private void OnTreeItemDragLeave(object sender, DragEventArgs e)
    {
      // Restores the hover visual once a drag leaves an item, since the tree does not reset it on
      // its own during drag.
      var item = (e.OriginalSource as FrameworkElement).ParentOfType<RadTreeViewItem>();
      if (item == null)
        return;

      VisualStateManager.GoToState(item, "Normal", true);
    }

    private void OnTreeItemDragEnter(object sender, DragEventArgs e)
    {
      var item = (e.OriginalSource as FrameworkElement).ParentOfType<RadTreeViewItem>();
      if (item == null)
        return;

      VisualStateManager.GoToState(item, "MouseOver", true);
    }

    private void endpointTreeView_Drop(object sender, DragEventArgs e)
    {
      // A component dragged from the library (ComponentLibraryView) onto a tree item: the message
      // for its kind opens the editor or selector that adds it there.
      var node = (e.OriginalSource as FrameworkElement).ParentOfType<RadTreeViewItem>()?.DataContext as NodeItem;
      if (node == null)
        return;

      switch (e.Data.GetData(typeof(PaComponent)))
      {
        // The editor writes its settings into the action it gets, so it gets a copy of the library's.
        case InputAction inputAction when node.IsInputActionAllowed(inputAction):
          Messenger.Default.Send(new KeyValuePair<NodeItem, InputAction>(node, (InputAction)inputAction.Clone()), "InputActionDropped");
          break;
        // The same rule as pasting an output action; the editor gets a copy too.
        case OutputAction outputAction when node.CanPasteOutputAction && node.IsOutputActionAllowed(outputAction.Name):
          Messenger.Default.Send(new KeyValuePair<NodeItem, OutputAction>(node, (OutputAction)outputAction.Clone()), "OutputActionDropped");
          break;
        case AudioProgram audioProgram:
          Messenger.Default.Send(new KeyValuePair<NodeItem, AudioProgram>(node, audioProgram), "AudioProgramDropped");
          break;
        case ActionCall actionCall:
          Messenger.Default.Send(new KeyValuePair<NodeItem, ActionCall>(node, actionCall), "ActionCallDropped");
          break;
        case PaDevice device:
          OnDeviceDropped(node, device);
          break;
      }
    }

    private void OnDeviceDropped(NodeItem node, PaDevice device)
    {
      var endpoint = node as EndpointItem;
      var pair = new KeyValuePair<NodeItem, PaDevice>(node, device);
      // A trunk is told by its type id, as ComponentViewModel adds it; a SIP device (its directory
      // entry names a trunk) belongs to the trunk it is dropped on.
      if (device.DeviceTypeId == "sip_trunk")
        Messenger.Default.Send(pair, "SipTrunkDropped");
      else if (device.DirectoryData?.SelectSingleNode("//trunk_id") != null)
      {
        if (node is SipTrunkItem)
          Messenger.Default.Send(pair, "SipDeviceDropped");
      }
      else if (device.Name == PACommon.Constants.AGA_BOARD)
      {
        if (endpoint?.SupportsAgaBoardExpansion == true)
          Messenger.Default.Send(new KeyValuePair<string, object>(node.XPath, device), "newAgaExpansionBoardDropped");
      }
      // An expansion module's data is a block of keys, which the selector adds to the endpoint's keys.
      else if (device.ConfigData?["keys"] != null)
      {
        if (endpoint?.SupportsTA10Expansion == true)
          Messenger.Default.Send(pair, "ExpansionModuleDropped");
      }
      // A/B systems choose the controller (or a pair) first; elsewhere an amplifier (as
      // DeviceSelectorViewModel.IsDeviceAmplifier tells one) is asked whether it is a backup, and
      // any other device is added as it is.
      else if ((this.DataContext as ComponentViewModel)?.Nodes.FirstOrDefault()?.Items.OfType<EndpointItem>().FirstOrDefault()?.AbSystem != null)
        Messenger.Default.Send(pair, "newABDeviceDropped");
      else if (device.DeviceTypeId == "2" && (device.AllowedAsBackupAmp ?? true))
        Messenger.Default.Send(pair, MessengerTokens.NewAmplifierDropped);
      else
        Messenger.Default.Send<object>(device.Clone(), "newEndpoint");
    }

    private void endpointTreeView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      RadTreeViewItem cItem = new RadTreeViewItem();
      // Walks up the visual tree from the clicked element until it reaches the containing tree
      // item, so a right-click on text or an icon still selects its item.
      UIElement oParent = VisualTreeHelper.GetParent(e.OriginalSource as UIElement) as UIElement;
      while (oParent != null && !(oParent is RadTreeViewItem))
        oParent = VisualTreeHelper.GetParent(oParent) as UIElement;
      cItem = oParent as RadTreeViewItem;
      // Selection is cleared first, so right-clicking empty space leaves nothing selected and the
      // context menu acts on at most the clicked item.
      endpointTreeView.SelectedItems.Clear();
      if (cItem != null)
      {
        cItem.IsSelected = true;
        cItem.Focus();
      }
    }

    private void RootDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Hands the tree control to the view model through a static member; it is reassigned every
      // time the data context changes.
      ComponentViewModel.ComponentTreeView = endpointTreeView;
    }

    private void endpointTreeView_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
    {
      // We want to hide the TreeView context menu for a DeviceGroupItem
      if (((RadTreeView)sender).SelectedItem
        is DeviceGroupItem)
      {
        e.Handled = true;
        return;
      }
      // Anything that is not a NodeItem, including an empty selection, gets no context menu.
      NodeItem node = ((RadTreeView)sender).SelectedItem as NodeItem;

      if (node == null)
      {
        e.Handled = true;
        return;
      }

      // Hide the context menu if node doesn't have child nodes and is a node without setdefaults or claim all/none
      if (node.Items.Count == 0 & (node.HasDefaultCommands() | node.HasNoCommands()))
      {
        e.Handled = true;
        return;
      }
    }
    private void endpointTreeView_PreviewSelected(object sender, RadRoutedEventArgs e)
    {
      // allow multi-selecting of only single command across all endpoints
      if (!(KeyboardModifiers.IsShiftDown || KeyboardModifiers.IsControlDown))
        return;
      // While Shift or Ctrl is held, only an EndpointItem may be added to the selection; any other
      // item is refused.
      if (!(e.OriginalSource is EndpointItem))
      {
        // deselect child commands in an endpoint that is different from the others selected
        if (KeyboardModifiers.IsShiftDown || KeyboardModifiers.IsControlDown)
        {
          e.Handled = true;
          return;
        }
      }

      // Indexes are collected first and removed afterwards, because removing inside the loop would
      // shift the remaining indexes.
      var deselectItems = new List<int>();
      for (int i = 0; i < endpointTreeView.SelectedItems.Count; i++)
      {
        NodeItem mSelectedItem = endpointTreeView.SelectedItems[i] as NodeItem;
        if (mSelectedItem.IsSelected && String.IsNullOrEmpty(mSelectedItem.DeviceType))
        {
          deselectItems.Add(i);
        }
      }

      // deselect items from selected collection (1 or more) to prevent multiple selection
      deselectItems.Reverse();
      foreach (int item in deselectItems)
      {
        endpointTreeView.SelectedItems.RemoveAt(item);
      }
    }      

    private void OnLoadEndpoint(object sender, RadRoutedEventArgs e)
    {
      var treeViewItem = e.OriginalSource as RadTreeViewItem;
      if (treeViewItem == null)
        return;

      var endpointItem = treeViewItem.Item as EndpointItem;
      // Only endpoints still flagged for load-on-demand are loaded, so expanding an already loaded
      // endpoint does nothing.
      if (endpointItem != null && endpointItem.IsLoadOnDemand)
        DoLoadEndpointItem(endpointItem);
    }

    private void DoLoadEndpointItem(EndpointItem endpointItem)
    {
      var viewModel = this.DataContext as ComponentViewModel;
      // For a paired endpoint, load-on-demand is switched off on the pair as well before the
      // background load starts.
      if (endpointItem.IsPaired)
        viewModel.SetPairedLoadOnDemand(endpointItem, false);
      viewModel.DoLoadEndpointBkg(endpointItem);
    }
  }
}
