// Replacement for Telerik UI for WPF: RadTreeView and RadTreeViewItem (a WPF TreeView with
// multiple selection kept on the items as SelectionMode says, selection preview events, load on
// demand, dragging its items out and path lookup), with their event arguments.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class SelectionChangedEventArgs : RadRoutedEventArgs
    {
        public SelectionChangedEventArgs(RoutedEvent routedEvent, IList removedItems, IList addedItems) : base(routedEvent, null)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; }

        public IList RemovedItems { get; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class RadTreeView : System.Windows.Controls.TreeView
    {
        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(RadTreeView), new PropertyMetadata(SelectionMode.Single));
        public static readonly DependencyProperty IsDragDropEnabledProperty =
            DependencyProperty.Register("IsDragDropEnabled", typeof(bool), typeof(RadTreeView));
        public static readonly RoutedEvent PreviewSelectedEvent =
            EventManager.RegisterRoutedEvent("PreviewSelected", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadTreeView));
        public static readonly RoutedEvent LoadOnDemandEvent =
            EventManager.RegisterRoutedEvent("LoadOnDemand", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadTreeView));
        public static readonly RoutedEvent PreviewSelectionChangedEvent =
            EventManager.RegisterRoutedEvent("PreviewSelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(RadTreeView));

        public RadTreeView()
        {
            SelectedItems = new ObservableCollection<object>();
            // Clearing SelectedItems unselects their items.
            SelectedItems.CollectionChanged += (s, e) => { if (e.Action == NotifyCollectionChangedAction.Reset) UnselectOthers(this); };
        }

        public SelectionMode SelectionMode
        {
            get => (SelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        public bool IsDragDropEnabled
        {
            get => (bool)GetValue(IsDragDropEnabledProperty);
            set => SetValue(IsDragDropEnabledProperty, value);
        }

        public event EventHandler<RadRoutedEventArgs> PreviewSelected
        {
            add => AddHandler(PreviewSelectedEvent, value);
            remove => RemoveHandler(PreviewSelectedEvent, value);
        }

        public event EventHandler<RadRoutedEventArgs> LoadOnDemand
        {
            add => AddHandler(LoadOnDemandEvent, value);
            remove => RemoveHandler(LoadOnDemandEvent, value);
        }

        public event SelectionChangedEventHandler PreviewSelectionChanged
        {
            add => AddHandler(PreviewSelectionChangedEvent, value);
            remove => RemoveHandler(PreviewSelectionChangedEvent, value);
        }

        /// <summary>The selected data items, in the order they were selected.</summary>
        public ObservableCollection<object> SelectedItems { get; }

        /// <summary>The container of the item selected last.</summary>
        public RadTreeViewItem SelectedContainer { get; private set; }

        private const string PathSeparator = "\\";

        public ScrollViewer ScrollViewer
        {
            get
            {
                ApplyTemplate();
                return Template?.FindName("_tv_scrollviewer_", this) as ScrollViewer ?? ParentOfTypeExtensions.ParentOfType<ScrollViewer>(this) ?? new ScrollViewer();
            }
        }

        protected override DependencyObject GetContainerForItemOverride() => new RadTreeViewItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is RadTreeViewItem;

        /// <summary>Expands every item along the path of item texts, separated by PathSeparator.</summary>
        public void ExpandItemByPath(string path)
        {
            FindByPath(path, true);
        }

        /// <summary>Bindable both ways: follows the tree's selection, and a value set from outside is selected.</summary>
        public static readonly new DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(RadTreeView),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadTreeView)d).SelectItem(e.NewValue)));

        private bool _followingSelection;

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            _followingSelection = true;
            SetCurrentValue(SelectedItemProperty, e.NewValue);
            _followingSelection = false;
        }

        /// <summary>The selected data item; setting it selects that item's container, null clears the selection.</summary>
        public new object SelectedItem
        {
            get => base.SelectedItem;
            set
            {
                if (Equals(GetValue(SelectedItemProperty), value))
                    SelectItem(value);
                else
                    SetCurrentValue(SelectedItemProperty, value);
            }
        }

        private void SelectItem(object value)
        {
            if (_followingSelection)
                return;
            if (value == null)
            {
                if (SelectedContainer != null)
                    SelectedContainer.IsSelected = false;
                SelectedItems.Clear();
                SelectedContainer = null;
                return;
            }
            var container = FindContainer(this, value);
            if (container != null)
                container.IsSelected = true;
        }

        private static RadTreeViewItem FindContainer(ItemsControl parent, object item)
        {
            if (parent.ItemContainerGenerator.ContainerFromItem(item) is RadTreeViewItem found)
                return found;
            foreach (var child in parent.Items)
                if (parent.ItemContainerGenerator.ContainerFromItem(child) is RadTreeViewItem container && (found = FindContainer(container, item)) != null)
                    return found;
            return null;
        }

        /// <summary>Expands the path and scrolls its last item into view, offset by the given distance.</summary>
        public void BringPathIntoView(string path, Point offset)
        {
            var container = FindByPath(path, false);
            container?.BringIntoView(new Rect(new Point(-offset.X, -offset.Y), new Size(container.ActualWidth + offset.X, container.ActualHeight + offset.Y)));
        }

        /// <summary>Expands the path and selects its last item.</summary>
        public void SelectItemByPath(string path)
        {
            var container = FindByPath(path, false);
            if (container == null)
                return;
            container.IsSelected = true;
            container.BringIntoView();
        }

        private RadTreeViewItem FindByPath(string path, bool expandLast)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            ItemsControl parent = this;
            RadTreeViewItem container = null;
            var parts = path.Split(new[] { PathSeparator }, StringSplitOptions.None);
            for (var i = 0; i < parts.Length; i++)
            {
                parent.ApplyTemplate();
                parent.UpdateLayout();
                var item = parent.Items.Cast<object>().FirstOrDefault(x => ItemText(x) == parts[i]);
                container = item == null ? null : parent.ItemContainerGenerator.ContainerFromItem(item) as RadTreeViewItem;
                if (container == null)
                    return null;
                if (i < parts.Length - 1 || expandLast)
                    container.IsExpanded = true;
                parent = container;
            }
            return container;
        }

        private string ItemText(object item)
        {
            var path = TextSearch.GetTextPath(this);
            if (string.IsNullOrEmpty(path))
                path = DisplayMemberPath;
            if (string.IsNullOrEmpty(path) || item == null)
                return (item as HeaderedItemsControl)?.Header?.ToString() ?? item?.ToString();
            return item.GetType().GetProperty(path)?.GetValue(item)?.ToString();
        }

        /// <summary>
        /// Asks PreviewSelected, then PreviewSelectionChanged, whether the item may be selected,
        /// and keeps SelectedItems in step with the selection mode and the Shift and Control keys.
        /// </summary>
        internal bool Select(RadTreeViewItem container)
        {
            var item = container.Item ?? container;
            // WPF's tree unselected the item selected before through its IsSelected binding too:
            // while the tree adds to its selection, each of SelectedItems is selected there again.
            if (AddsToSelection)
                foreach (var selected in SelectedItems.Where(x => x != item).ToList())
                    if (FindContainer(this, selected) is RadTreeViewItem other)
                        other.IsSelected = true;
            var preview = new RadRoutedEventArgs(PreviewSelectedEvent, item);
            container.RaiseEvent(preview);
            if (preview.Handled)
                return false;
            var multiple = AddsToSelection;
            var removed = multiple ? new ArrayList() : new ArrayList(SelectedItems.Where(x => x != item).ToList());
            var changing = new SelectionChangedEventArgs(PreviewSelectionChangedEvent, removed, new ArrayList { item });
            changing.Source = this;
            RaiseEvent(changing);
            if (changing.Handled)
                return false;
            if (!SelectedItems.Contains(item))
                SelectedItems.Add(item);
            foreach (var old in removed)
                SelectedItems.Remove(old);
            SelectedContainer = container;
            UnselectOthers(this);
            return true;
        }

        /// <summary>Whether a selection adds to the selected items, as SelectionMode and the Shift and Control keys say.</summary>
        internal bool AddsToSelection => SelectionMode != SelectionMode.Single && (SelectionMode == SelectionMode.Multiple || KeyboardModifiers.IsControlDown || KeyboardModifiers.IsShiftDown);

        /// <summary>Unselects every item that is no longer among SelectedItems.</summary>
        private void UnselectOthers(ItemsControl parent)
        {
            foreach (var child in parent.Items)
                if (parent.ItemContainerGenerator.ContainerFromItem(child) is RadTreeViewItem container)
                {
                    if (container.IsSelected && !SelectedItems.Contains(container.Item ?? container))
                        container.IsSelected = false;
                    UnselectOthers(container);
                }
        }

        internal void Deselect(RadTreeViewItem container)
        {
            SelectedItems.Remove(container.Item ?? container);
        }

        private Point _pressedAt;

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            _pressedAt = e.GetPosition(this);
        }

        /// <summary>
        /// With IsDragDropEnabled, an item dragged with the left button (further than the system's
        /// drag distance) carries the selected items, or itself when it is not among them, to the
        /// drop target as an object[].
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var container = (e.OriginalSource as DependencyObject).ParentOfType<RadTreeViewItem>();
            var moved = e.GetPosition(this) - _pressedAt;
            if (IsDragDropEnabled && e.LeftButton == MouseButtonState.Pressed && container != null
                && (Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance))
                DragDrop.DoDragDrop(container, new DataObject(SelectedItems.Contains(container.Item) ? SelectedItems.ToArray() : new[] { container.Item }), DragDropEffects.Copy);
        }

        internal void RaiseLoadOnDemand(RadTreeViewItem container)
        {
            container.RaiseEvent(new RadRoutedEventArgs(LoadOnDemandEvent, container));
        }
    }

    public class RadTreeViewItem : TreeViewItem
    {
        private bool _selecting;

        public static readonly DependencyProperty IsLoadOnDemandEnabledProperty =
            DependencyProperty.Register("IsLoadOnDemandEnabled", typeof(bool), typeof(RadTreeViewItem), new PropertyMetadata(false, (d, e) => ((RadTreeViewItem)d).ShowExpander()));

        static RadTreeViewItem()
        {
            // WPF's tree unselects the item selected before; while the tree selects several, an
            // item it still holds among its SelectedItems stays selected.
            IsSelectedProperty.OverrideMetadata(typeof(RadTreeViewItem), new FrameworkPropertyMetadata { CoerceValueCallback = (d, value) =>
                (bool)value || ((RadTreeViewItem)d).ParentTreeView is RadTreeView tree && tree.AddsToSelection && tree.SelectedItems.Contains(((RadTreeViewItem)d).Item) });
        }

        /// <summary>Set as the current value, so a binding of the item's IsSelected stays in place.</summary>
        public new bool IsSelected
        {
            get => base.IsSelected;
            set => SetCurrentValue(IsSelectedProperty, value);
        }

        /// <summary>Set as the current value, so a binding of the item's IsExpanded stays in place.</summary>
        public new bool IsExpanded
        {
            get => base.IsExpanded;
            set => SetCurrentValue(IsExpandedProperty, value);
        }

        /// <summary>Children that load when the item is expanded: the item offers its expander before it has any.</summary>
        public bool IsLoadOnDemandEnabled
        {
            get => (bool)GetValue(IsLoadOnDemandEnabledProperty);
            set => SetValue(IsLoadOnDemandEnabledProperty, value);
        }

        /// <summary>The data item this container shows.</summary>
        public object Item => ItemsControlFromItemContainer(this)?.ItemContainerGenerator.ItemFromContainer(this) is var item && item != DependencyProperty.UnsetValue && item != null
            ? item
            : DataContext;

        private RadTreeView ParentTreeView => ParentOfTypeExtensions.ParentOfType<RadTreeView>(this);

        protected override DependencyObject GetContainerForItemOverride() => new RadTreeViewItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is RadTreeViewItem;

        /// <summary>The data item's text, so the item compares with its data item by text.</summary>
        public override string ToString() => Item is object item && item != this ? item.ToString() : base.ToString();

        protected override void OnSelected(RoutedEventArgs e)
        {
            var tree = ParentTreeView;
            if (!_selecting && tree != null && e.OriginalSource == this)
            {
                _selecting = true;
                if (!tree.Select(this))
                    IsSelected = false;
                _selecting = false;
            }
            base.OnSelected(e);
        }

        protected override void OnUnselected(RoutedEventArgs e)
        {
            if (!_selecting && e.OriginalSource == this && !(KeyboardModifiers.IsControlDown || KeyboardModifiers.IsShiftDown))
                ParentTreeView?.Deselect(this);
            base.OnUnselected(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ShowExpander();
        }

        /// <summary>WPF's item template hides its expander (the "Expander" part) while the item has no children.</summary>
        private void ShowExpander()
        {
            if (GetTemplateChild("Expander") is UIElement expander)
            {
                if (IsLoadOnDemandEnabled)
                    expander.Visibility = Visibility.Visible;
                else
                    expander.ClearValue(VisibilityProperty);
            }
        }

        protected override void OnExpanded(RoutedEventArgs e)
        {
            base.OnExpanded(e);
            if (e.OriginalSource == this)
                ParentTreeView?.RaiseLoadOnDemand(this);
        }
    }
}
