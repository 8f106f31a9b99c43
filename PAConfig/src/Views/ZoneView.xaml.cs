using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PAConfigModel.Models;
using Telerik.Windows.Controls;
using SelectionChangedEventArgs = Telerik.Windows.Controls.SelectionChangedEventArgs;

namespace PAConfig.Views
{
	/// <summary>
	/// Interaction logic for ZoneView.xaml
	/// </summary>
	public partial class ZoneView : UserControl
	{
		public ZoneView()
		{
			this.InitializeComponent();
			// Registered on the whole view so drag enter and leave from any tree item reach one
			// handler.
			AddHandler(DragEnterEvent, new DragEventHandler(OnTreeItemDragEnter));
			AddHandler(DragLeaveEvent, new DragEventHandler(OnTreeItemDragLeave));
		}

		/// <summary>
		/// Cancels any selection change that adds no Zone or Endpoint, and refocuses the current
		/// container so keyboard focus stays on the kept selection.
		/// </summary>
		private void RadTreeView_PreviewSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.OfType<Zone>().Count() == 0 &&
				e.AddedItems.OfType<Endpoint>().Count() == 0)
			{
				RadTreeViewItem container = ZoneTreeView.SelectedContainer;
				container?.Focus();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Handles the RadTreeViewItem's DragLeave event
		/// </summary>
		private void OnTreeItemDragLeave(object sender, DragEventArgs e)
		{
			// get the RadTreeViewItem
			var treeviewItem = (e.OriginalSource as FrameworkElement).ParentOfType<RadTreeViewItem>();
			if (treeviewItem == null)
				return;

			// hide the drop visual
			VisualStateManager.GoToState(treeviewItem, "Normal", true);
		}

		/// <summary>
		/// Handles the RadTreeViewItem's DragEnter event
		/// </summary>
		private void OnTreeItemDragEnter(object sender, DragEventArgs e)
		{
			// get the RadTreeViewItem
			var treeviewItem = (e.OriginalSource as FrameworkElement).ParentOfType<RadTreeViewItem>();
			if (treeviewItem == null)
				return;

			// show the drop visual
			VisualStateManager.GoToState(treeviewItem, "MouseOver", true);
		}

		// If our SelectedItems Endpoint selected does not contain the item right clicked, clear our SelectedItems and select the item we right clicked on.
		private void ZoneTreeView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			RadTreeViewItem preExistingSelectedItem = new RadTreeViewItem();
			UIElement parentObject = VisualTreeHelper.GetParent(e.OriginalSource as UIElement) as UIElement;
			// Walks up from the clicked element until the enclosing tree item or the root is
			// reached.
			while (parentObject != null && !(parentObject is RadTreeViewItem))
			{
				parentObject = VisualTreeHelper.GetParent(parentObject as DependencyObject) as UIElement;
			}

			var comparer = new EndpointSelectedComparer();

			preExistingSelectedItem = parentObject as RadTreeViewItem;
			// SelectedItems holds data items while the clicked target is a container, so only the
			// comparer's ToString match ties them; a click outside any item gives null and always
			// clears the selection.
			if (!ZoneTreeView.SelectedItems.Contains(preExistingSelectedItem, comparer))
			{
				ZoneTreeView.SelectedItems.Clear();
				if (preExistingSelectedItem != null)
				{
					preExistingSelectedItem.IsSelected = true;
					preExistingSelectedItem.Focus();
				}
			}
		}

		/// <summary>
		/// Lines and SIP devices dragged from the configuration tree onto a zone become its members
		/// (once each); the zone sends addToZone for them.
		/// </summary>
		private void ZoneTreeView_Drop(object sender, DragEventArgs e)
		{
			var zone = (e.OriginalSource as DependencyObject).ParentOfType<RadTreeViewItem>()?.DataContext as Zone;
			if (zone == null)
				return;

			foreach (var node in (e.Data.GetData(typeof(object[])) as object[] ?? new object[0]).OfType<NodeItem>())
			{
				var sipDevice = node as SipDeviceItem;
				object line = null;
				var username = sipDevice?.UserName ?? (node is LineItem && ((IDictionary<string, object>)node.DeviceProperties).TryGetValue("username", out line) ? line as string : null);
				if (username != null && !zone.Endpoints.Any(x => x.Username == username))
					zone.Endpoints.Add(new Endpoint(username, sipDevice != null ? typeof(SipDeviceItem) : typeof(Endpoint)) { DisplayName = sipDevice?.DisplayName ?? node.Header });
			}
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Closes the add-zones menu from the Close button inside its template.
			this.addMultipleZonesMenu.IsOpen = false;
		}
	}

	/// <summary>
	/// Matches by ToString text, so two distinct objects with the same text count as equal and
	/// hash alike.
	/// </summary>
	class EndpointSelectedComparer : IEqualityComparer<Object>
	{
		public bool Equals(object x, object y)
		{
			if (x == y) return true;
			if (x == null || y == null) return false;
			String a = x.ToString();
			String b = y.ToString();
			return a == b;

		}
		public int GetHashCode(object obj)
		{
			if (obj == null) return 0;
			return obj.ToString()?.GetHashCode() ?? 0;
		}
	}
}
