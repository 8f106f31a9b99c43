// Replacement for Telerik UI for WPF: the editor controls, buttons, menus and small helpers that
// the views use. Each control is the nearest plain WPF control plus the properties the views set,
// so the XAML compiles and runs with WPF's default look.
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsPrefix("http://schemas.telerik.com/2008/xaml/presentation", "telerik")]

namespace Telerik.Windows.Controls
{
    public class RadButton : Button
    {
    }

    public class RadToggleButton : ToggleButton
    {
    }

    /// <summary>A button that opens its DropDownContent in a popup below itself while IsOpen.</summary>
    public class RadDropDownButton : Button
    {
        public static readonly DependencyProperty DropDownContentProperty =
            DependencyProperty.Register("DropDownContent", typeof(object), typeof(RadDropDownButton),
                new PropertyMetadata(null, (d, e) => ((RadDropDownButton)d)._content.Content = e.NewValue));
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(RadDropDownButton),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadDropDownButton)d)._popup.IsOpen = (bool)e.NewValue));

        private readonly ContentControl _content = new ContentControl();
        private readonly Popup _popup;

        public RadDropDownButton()
        {
            _popup = new Popup { PlacementTarget = this, StaysOpen = false, Child = new Border { Child = _content, Background = SystemColors.WindowBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1) } };
            _popup.Closed += (s, e) => IsOpen = false;
        }

        public object DropDownContent
        {
            get => GetValue(DropDownContentProperty);
            set => SetValue(DropDownContentProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        protected override void OnClick()
        {
            base.OnClick();
            IsOpen = !IsOpen;
        }
    }

    public class RadComboBox : ComboBox
    {
        /// <summary>
        /// These three properties are only stored; no clear button is drawn or wired here, whereas
        /// Telerik's combo box shows a button that clears the selection when they make it visible.
        /// </summary>
        public static readonly DependencyProperty IsClearButtonVisibleProperty =
            DependencyProperty.Register("IsClearButtonVisible", typeof(bool), typeof(RadComboBox));
        public static readonly DependencyProperty ClearSelectionButtonVisibilityProperty =
            DependencyProperty.Register("ClearSelectionButtonVisibility", typeof(Visibility), typeof(RadComboBox), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty ClearSelectionButtonContentProperty =
            DependencyProperty.Register("ClearSelectionButtonContent", typeof(object), typeof(RadComboBox));

        public bool IsClearButtonVisible
        {
            get => (bool)GetValue(IsClearButtonVisibleProperty);
            set => SetValue(IsClearButtonVisibleProperty, value);
        }

        public Visibility ClearSelectionButtonVisibility
        {
            get => (Visibility)GetValue(ClearSelectionButtonVisibilityProperty);
            set => SetValue(ClearSelectionButtonVisibilityProperty, value);
        }

        public object ClearSelectionButtonContent
        {
            get => GetValue(ClearSelectionButtonContentProperty);
            set => SetValue(ClearSelectionButtonContentProperty, value);
        }
    }

    public class RadSlider : Slider
    {
        /// <summary>
        /// Both properties are only stored and no large ticks are drawn, unlike Telerik's slider,
        /// which draws them at LargeTickFrequency while IsLargeTickVisible is true.
        /// </summary>
        public static readonly DependencyProperty IsLargeTickVisibleProperty =
            DependencyProperty.Register("IsLargeTickVisible", typeof(bool), typeof(RadSlider));
        public static readonly DependencyProperty LargeTickFrequencyProperty =
            DependencyProperty.Register("LargeTickFrequency", typeof(double), typeof(RadSlider));

        public bool IsLargeTickVisible
        {
            get => (bool)GetValue(IsLargeTickVisibleProperty);
            set => SetValue(IsLargeTickVisibleProperty, value);
        }

        public double LargeTickFrequency
        {
            get => (double)GetValue(LargeTickFrequencyProperty);
            set => SetValue(LargeTickFrequencyProperty, value);
        }
    }

    /// <summary>When a bound value is written back to its source.</summary>
    public enum UpdateValueEvent
    {
        LostFocus,
        PropertyChanged
    }

    public abstract class RadRangeBase : RangeBase
    {
    }

    /// <summary>A text box for a number with up and down buttons, built from WPF parts.</summary>
    public class RadNumericUpDown : RadRangeBase
    {
        public static readonly DependencyProperty IsIntegerProperty =
            DependencyProperty.Register("IsInteger", typeof(bool), typeof(RadNumericUpDown), new PropertyMetadata(false, (d, e) => ((RadNumericUpDown)d).ShowValue()));
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(RadNumericUpDown), new PropertyMetadata(true));
        public static readonly DependencyProperty NumberDecimalDigitsProperty =
            DependencyProperty.Register("NumberDecimalDigits", typeof(int), typeof(RadNumericUpDown), new PropertyMetadata(-1, (d, e) => ((RadNumericUpDown)d).ShowValue()));
        public static readonly DependencyProperty UpdateValueEventProperty =
            DependencyProperty.Register("UpdateValueEvent", typeof(UpdateValueEvent), typeof(RadNumericUpDown), new PropertyMetadata(UpdateValueEvent.LostFocus));

        private readonly TextBox _text = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        static RadNumericUpDown()
        {
            MaximumProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(double.MaxValue));
            MinimumProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(double.MinValue));
            SmallChangeProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(1.0));
        }

        public RadNumericUpDown()
        {
            var up = new RepeatButton { Content = "\u25B2", FontSize = 6, Command = null };
            var down = new RepeatButton { Content = "\u25BC", FontSize = 6 };
            up.Click += (s, e) => Value += SmallChange;
            down.Click += (s, e) => Value -= SmallChange;
            var buttons = new UniformGrid { Rows = 2, Columns = 1, Width = 16 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            DockPanel.SetDock(buttons, Dock.Right);
            var panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(_text);
            AddVisualChild(panel);
            _panel = panel;
            _text.LostFocus += (s, e) => ReadText();
            _text.TextChanged += (s, e) => { if (UpdateValueEvent == UpdateValueEvent.PropertyChanged && _text.IsKeyboardFocused) ReadText(); };
            _text.KeyDown += (s, e) => { if (e.Key == Key.Enter) ReadText(); };
            ShowValue();
        }

        private readonly DockPanel _panel;

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _panel;

        protected override Size MeasureOverride(Size constraint)
        {
            _panel.Measure(constraint);
            return _panel.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _panel.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        public bool IsInteger
        {
            get => (bool)GetValue(IsIntegerProperty);
            set => SetValue(IsIntegerProperty, value);
        }

        public bool IsEditable
        {
            get => (bool)GetValue(IsEditableProperty);
            set => SetValue(IsEditableProperty, value);
        }

        public int NumberDecimalDigits
        {
            get => (int)GetValue(NumberDecimalDigitsProperty);
            set => SetValue(NumberDecimalDigitsProperty, value);
        }

        public UpdateValueEvent UpdateValueEvent
        {
            get => (UpdateValueEvent)GetValue(UpdateValueEventProperty);
            set => SetValue(UpdateValueEventProperty, value);
        }

        public NumberFormatInfo NumberFormatInfo { get; set; } = CultureInfo.CurrentCulture.NumberFormat;

        /// <summary>
        /// Value here is RangeBase's plain double, so it can never be empty, unlike Telerik's
        /// nullable Value, where a cleared box gives null; clearing the text here makes ReadText
        /// fail to parse and restore the last value instead.
        /// </summary>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            ShowValue();
        }

        private void ShowValue()
        {
            // While the user types, text that already reads as the value is left as typed.
            if (_text.IsKeyboardFocused && double.TryParse(_text.Text, NumberStyles.Number, NumberFormatInfo, out var typed) && typed == Value)
                return;
            var digits = IsInteger ? 0 : NumberDecimalDigits >= 0 ? NumberDecimalDigits : NumberFormatInfo.NumberDecimalDigits;
            _text.IsReadOnly = !IsEditable;
            _text.Text = Value.ToString("F" + digits, NumberFormatInfo);
        }

        private void ReadText()
        {
            if (double.TryParse(_text.Text, NumberStyles.Number, NumberFormatInfo, out var value))
                Value = IsInteger ? Math.Round(value) : value;
            else
                ShowValue();
        }
    }

    /// <summary>When the watermark of a RadWatermarkTextBox is shown.</summary>
    public enum WatermarkBehavior
    {
        HideOnClick,
        HiddenWhenFocused,
        HideOnTextEntered
    }

    /// <summary>A text box that shows WatermarkContent while it is empty.</summary>
    public class RadWatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkContentProperty =
            DependencyProperty.Register("WatermarkContent", typeof(object), typeof(RadWatermarkTextBox), new PropertyMetadata((d, e) => ((RadWatermarkTextBox)d)._adorner?.InvalidateVisual()));

        private WatermarkAdorner _adorner;

        public RadWatermarkTextBox()
        {
            Loaded += (s, e) =>
            {
                var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(this);
                if (layer != null && _adorner == null)
                    layer.Add(_adorner = new WatermarkAdorner(this));
            };
        }

        public object WatermarkContent
        {
            get => GetValue(WatermarkContentProperty);
            set => SetValue(WatermarkContentProperty, value);
        }

        public WatermarkBehavior WatermarkBehavior { get; set; } = WatermarkBehavior.HideOnTextEntered;

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            _adorner?.InvalidateVisual();
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            _adorner?.InvalidateVisual();
        }

        private sealed class WatermarkAdorner : System.Windows.Documents.Adorner
        {
            private readonly RadWatermarkTextBox _box;

            public WatermarkAdorner(RadWatermarkTextBox box) : base(box)
            {
                _box = box;
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                var hidden = !string.IsNullOrEmpty(_box.Text) || (_box.WatermarkBehavior != WatermarkBehavior.HideOnTextEntered && _box.IsKeyboardFocusWithin);
                if (hidden || _box.WatermarkContent == null)
                    return;
                // WatermarkContent is drawn only as its ToString text in gray, so an element given
                // as content shows just that text, while Telerik's box presents it as real
                // content.
                var text = new FormattedText(_box.WatermarkContent.ToString(), CultureInfo.CurrentCulture, _box.FlowDirection,
                    new Typeface(_box.FontFamily, _box.FontStyle, _box.FontWeight, _box.FontStretch), _box.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(_box).PixelsPerDip);
                drawingContext.DrawText(text, new Point(_box.Padding.Left + _box.BorderThickness.Left + 3, _box.Padding.Top + _box.BorderThickness.Top + 1));
            }
        }
    }

    /// <summary>Whether a RadAutoCompleteBox keeps one selected item or several.</summary>
    public enum AutoCompleteSelectionMode
    {
        Single,
        Multiple
    }

    /// <summary>
    /// An editable list of the ItemsSource entries that adds the chosen one to SelectedItems
    /// (Multiple) or sets it as SelectedItem (Single).
    /// </summary>
    public class RadAutoCompleteBox : ComboBox
    {
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(IEnumerable), typeof(RadAutoCompleteBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(AutoCompleteSelectionMode), typeof(RadAutoCompleteBox), new PropertyMetadata(AutoCompleteSelectionMode.Multiple));
        public static readonly DependencyProperty IsClearButtonVisibleProperty =
            DependencyProperty.Register("IsClearButtonVisible", typeof(bool), typeof(RadAutoCompleteBox));
        /// <summary>
        /// This is only stored and no text completion happens here, while Telerik's box completes
        /// typed text with the first match when it is true.
        /// </summary>
        public static readonly DependencyProperty IsTextCompletionEnabledProperty =
            DependencyProperty.Register("IsTextCompletionEnabled", typeof(bool), typeof(RadAutoCompleteBox));

        public RadAutoCompleteBox()
        {
            IsEditable = true;
        }

        public IEnumerable SelectedItems
        {
            get => (IEnumerable)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        public AutoCompleteSelectionMode SelectionMode
        {
            get => (AutoCompleteSelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        public bool IsClearButtonVisible
        {
            get => (bool)GetValue(IsClearButtonVisibleProperty);
            set => SetValue(IsClearButtonVisibleProperty, value);
        }

        public bool IsTextCompletionEnabled
        {
            get => (bool)GetValue(IsTextCompletionEnabledProperty);
            set => SetValue(IsTextCompletionEnabledProperty, value);
        }

        /// <summary>
        /// This is the whole editable text, which in Multiple mode includes the joined selections;
        /// Telerik's SearchText holds only the text typed after the selected items.
        /// </summary>
        public string SearchText => Text;

        /// <summary>Opens the drop-down; typing moves to the first item that starts with the text.</summary>
        public void Populate(string searchText)
        {
            // The search text is ignored and all items stay listed; Telerik's Populate filters the
            // drop-down to the items matching the text.
            IsDropDownOpen = true;
        }

        protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Items are only added here, never removed, and nothing is recorded unless
            // SelectedItems is bound to an IList; Telerik's box keeps its own SelectedItems and
            // lets each chosen item be removed.
            if (SelectionMode == AutoCompleteSelectionMode.Multiple && SelectedItem != null && SelectedItems is IList list)
            {
                if (!list.Contains(SelectedItem))
                    list.Add(SelectedItem);
                Text = string.Join("; ", System.Linq.Enumerable.Cast<object>(list));
            }
        }
    }

    public class RadListBox : System.Windows.Controls.ListBox
    {
        public RadListBox()
        {
            SelectionHelper = new ListBox.SelectionHelper(this);
        }

        public ListBox.SelectionHelper SelectionHelper { get; }
    }

    public class RadExpander : Expander
    {
    }

    public class RadTabControl : TabControl
    {
    }

    public class RadTabItem : TabItem
    {
    }

    /// <summary>Shows its content, greyed out and locked while IsBusy.</summary>
    public class RadBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(RadBusyIndicator), new PropertyMetadata(false, (d, e) =>
            {
                var busy = (RadBusyIndicator)d;
                // Only mouse hit-testing and opacity change, so keyboard input still reaches the
                // content and no progress animation or busy message appears, unlike Telerik's
                // indicator.
                busy.IsHitTestVisible = !(bool)e.NewValue;
                busy.Opacity = (bool)e.NewValue ? 0.5 : 1.0;
            }));

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }
    }

    public class RadMenuItem : MenuItem
    {
    }

    /// <summary>A context menu; the attached ContextMenu property sets it as the element's context menu.</summary>
    public class RadContextMenu : ContextMenu
    {
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu),
                new PropertyMetadata(null, (d, e) => { if (d is FrameworkElement element) element.ContextMenu = (ContextMenu)e.NewValue; }));

        public static RadContextMenu GetContextMenu(DependencyObject element) => (RadContextMenu)element.GetValue(ContextMenuProperty);

        public static void SetContextMenu(DependencyObject element, RadContextMenu value) => element.SetValue(ContextMenuProperty, value);
    }

    /// <summary>The theme name set on an element; the replacement keeps WPF's own look.</summary>
    public static class StyleManager
    {
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.RegisterAttached("Theme", typeof(string), typeof(StyleManager));

        public static string GetTheme(DependencyObject element) => (string)element.GetValue(ThemeProperty);

        public static void SetTheme(DependencyObject element, string value) => element.SetValue(ThemeProperty, value);
    }

    /// <summary>
    /// Re-applies the binding of the named property once the element is loaded, optionally with
    /// another binding mode.
    /// </summary>
    public static class AutoBindBehavior
    {
        public static readonly DependencyProperty UpdateBindingOnElementLoadedProperty =
            DependencyProperty.RegisterAttached("UpdateBindingOnElementLoaded", typeof(string), typeof(AutoBindBehavior),
                new PropertyMetadata(null, OnUpdateBindingOnElementLoadedChanged));
        public static readonly DependencyProperty BindingModeOverrideProperty =
            DependencyProperty.RegisterAttached("BindingModeOverride", typeof(BindingMode), typeof(AutoBindBehavior),
                new PropertyMetadata(BindingMode.Default));

        public static string GetUpdateBindingOnElementLoaded(DependencyObject element) => (string)element.GetValue(UpdateBindingOnElementLoadedProperty);

        public static void SetUpdateBindingOnElementLoaded(DependencyObject element, string value) => element.SetValue(UpdateBindingOnElementLoadedProperty, value);

        public static BindingMode GetBindingModeOverride(DependencyObject element) => (BindingMode)element.GetValue(BindingModeOverrideProperty);

        public static void SetBindingModeOverride(DependencyObject element, BindingMode value) => element.SetValue(BindingModeOverrideProperty, value);

        private static void OnUpdateBindingOnElementLoadedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
                element.Loaded += (s, args) => Rebind(element);
        }

        private static void Rebind(FrameworkElement element)
        {
            var name = GetUpdateBindingOnElementLoaded(element);
            var descriptor = name == null ? null : System.ComponentModel.DependencyPropertyDescriptor.FromName(name, element.GetType(), element.GetType());
            var binding = descriptor == null ? null : BindingOperations.GetBinding(element, descriptor.DependencyProperty);
            if (binding == null)
                return;
            var mode = GetBindingModeOverride(element);
            var copy = new Binding
            {
                Path = binding.Path, Converter = binding.Converter, ConverterParameter = binding.ConverterParameter,
                UpdateSourceTrigger = binding.UpdateSourceTrigger, StringFormat = binding.StringFormat,
                Mode = mode == BindingMode.Default ? binding.Mode : mode
            };
            if (binding.ElementName != null) copy.ElementName = binding.ElementName;
            else if (binding.RelativeSource != null) copy.RelativeSource = binding.RelativeSource;
            else if (binding.Source != null) copy.Source = binding.Source;
            element.SetBinding(descriptor.DependencyProperty, copy);
        }
    }

    public class InvertedBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    /// <summary>The size states of a fluid content control.</summary>
    public enum FluidContentControlState
    {
        Small,
        Normal,
        Large
    }

    public static class KeyboardModifiers
    {
        public static bool IsShiftDown => (Keyboard.Modifiers & ModifierKeys.Shift) != 0;

        public static bool IsControlDown => (Keyboard.Modifiers & ModifierKeys.Control) != 0;
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>The nearest visual (or else logical) ancestor of the given type, or null.</summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            if (element == null)
                return null;
            var parent = element is Visual ? VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            while (parent != null && !(parent is T))
                parent = parent is Visual ? VisualTreeHelper.GetParent(parent) ?? LogicalTreeHelper.GetParent(parent) : LogicalTreeHelper.GetParent(parent);
            return parent as T;
        }

        /// <summary>The nearest visual ancestor of the given type, or null.</summary>
        public static T GetVisualParent<T>(this DependencyObject element) where T : DependencyObject
        {
            var parent = element == null ? null : VisualTreeHelper.GetParent(element);
            while (parent != null && !(parent is T))
                parent = VisualTreeHelper.GetParent(parent);
            return parent as T;
        }
    }
}

namespace Telerik.Windows.Controls.ListBox
{
    /// <summary>Selects items of a list box from code.</summary>
    public class SelectionHelper
    {
        private readonly System.Windows.Controls.ListBox _listBox;

        internal SelectionHelper(System.Windows.Controls.ListBox listBox)
        {
            _listBox = listBox;
        }

        /// <summary>Selects the given items in place of the current selection (only the first in single mode).</summary>
        public void SelectItems(IEnumerable items)
        {
            if (_listBox.SelectionMode == SelectionMode.Single)
            {
                _listBox.SelectedItem = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Cast<object>(items));
                return;
            }
            _listBox.SelectedItems.Clear();
            foreach (var item in items)
                _listBox.SelectedItems.Add(item);
        }
    }
}

namespace Telerik.Windows.Controls.Primitives
{
    /// <summary>How typed text is matched against the items of an auto-complete box.</summary>
    public enum AutoCompleteSelectionMode
    {
        Equals,
        Contains
    }
}

namespace Telerik.Windows.Controls.Animation
{
    /// <summary>The global switch for control animations; the replacement plays none.</summary>
    public static class AnimationManager
    {
        /// <summary>
        /// The flag is only stored and nothing reads it; this replacement has no animations, while
        /// Telerik's controls stop their animations when it is false.
        /// </summary>
        public static bool IsGlobalAnimationEnabled { get; set; } = true;
    }
}
