/*
 * Supplies three custom field types for a Telerik RadDataForm. Each overrides
 * GetControlBindingProperty, which names the control property that the field's DataMemberBinding
 * targets, and GetControl, which builds a fresh editor and attaches that binding to it. The slider
 * field binds the slider's range and step sizes back to dependency properties on the field itself,
 * so setting them on the field reconfigures the slider. The text field builds a multi-line TextBox
 * whose Return key inserts a bare line feed. The watermark field builds a RadWatermarkTextBox that
 * pushes edits to the source on every change.
 */
using Telerik.Windows.Controls;
using System;

using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;

namespace PAConfig.Helpers
{
    public class DataFormSliderField : DataFormDataField
    {
        /// <summary>
        /// Assigned once in the static constructor. The names given to Register must stay equal to
        /// the binding paths in GetControl and to the wrapper properties below, or the bindings
        /// find nothing.
        /// </summary>
        private static DependencyProperty MinimumValueProperty;
        private static DependencyProperty MaximumValueProperty;
        private static DependencyProperty SmallChangeValueProperty;
        private static DependencyProperty LargeChangeValueProperty;

        /// <summary>
        /// Registered without metadata, so each value is 0 until it is set. The style key override
        /// makes WPF look for a default style keyed on this subclass rather than on the base field
        /// type.
        /// </summary>
        static DataFormSliderField()
        {
            MinimumValueProperty = DependencyProperty.Register("MinimumValue", typeof(double), typeof(DataFormSliderField));
            MaximumValueProperty = DependencyProperty.Register("MaximumValue", typeof(double), typeof(DataFormSliderField));
            SmallChangeValueProperty = DependencyProperty.Register("SmallChangeValue", typeof(double), typeof(DataFormSliderField));
            LargeChangeValueProperty = DependencyProperty.Register("LargeChangeValue", typeof(double), typeof(DataFormSliderField));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DataFormSliderField), new FrameworkPropertyMetadata(typeof(DataFormSliderField)));
        }

        protected override DependencyProperty GetControlBindingProperty()
        {
            return RadSlider.ValueProperty;
        }

        /// <summary>
        /// Source = this on the four range bindings makes them read this field's own properties
        /// rather than the slider's DataContext.
        /// </summary>
        protected override Control GetControl()
        {
            DependencyProperty controlBindingProperty = this.GetControlBindingProperty();
            RadSlider radSlider = new RadSlider()
            {
                MinWidth = 150
            };

            radSlider.SetBinding(RadSlider.MinimumProperty, new Binding("MinimumValue")
            {
                Source = this
            });

            radSlider.SetBinding(RadSlider.MaximumProperty, new Binding("MaximumValue")
            {
                Source = this
            });

            radSlider.SetBinding(RadSlider.SmallChangeProperty, new Binding("SmallChangeValue")
            {
                Source = this
            });

            radSlider.SetBinding(RadSlider.LargeChangeProperty, new Binding("LargeChangeValue")
            {
                Source = this
            });

            if (this.DataMemberBinding != null)
            {
                Binding dataMemberBinding = this.DataMemberBinding;
                radSlider.SetBinding(controlBindingProperty, dataMemberBinding);
            }

            // IsEnabled follows the field's IsReadOnly, passed through InvertedBooleanConverter.
            radSlider.SetBinding(UIElement.IsEnabledProperty, new Binding("IsReadOnly")
            {
                Source = this,
                Converter = new InvertedBooleanConverter()
            });
            return radSlider;
        }

        /// <summary>
        /// These wrappers only call GetValue and SetValue. Bindings and XAML set the dependency
        /// property directly, so any logic added here would be bypassed.
        /// </summary>
        public double MinimumValue
        {
            get
            {
                return (double)GetValue(MinimumValueProperty);
            }
            set
            {
                SetValue(MinimumValueProperty, value);
            }
        }

        public double MaximumValue
        {
            get
            {
                return (double)GetValue(MaximumValueProperty);
            }
            set
            {
                SetValue(MaximumValueProperty, value);
            }
        }

        public double SmallChangeValue
        {
            get
            {
                return (double)GetValue(SmallChangeValueProperty);
            }
            set
            {
                SetValue(SmallChangeValueProperty, value);
            }
        }

        public double LargeChangeValue
        {
            get
            {
                return (double)GetValue(LargeChangeValueProperty);
            }
            set
            {
                SetValue(LargeChangeValueProperty, value);
            }
        }
    }

    public class DataFormTextField : DataFormDataField
    {
        protected override DependencyProperty GetControlBindingProperty()
        {
            return TextBox.TextProperty;
        }

        protected override Control GetControl()
        {
            DependencyProperty controlBindingProperty = this.GetControlBindingProperty();

            // AcceptsReturn makes the box multi-line, while KeyDownHandler intercepts the Return
            // key itself.
            TextBox tb = new TextBox() { AcceptsReturn = true };

            // PreviewKeyDown is a tunnelling event, so the handler runs before the TextBox
            // processes the key.
            tb.PreviewKeyDown += KeyDownHandler;

            if (this.DataMemberBinding != null)
            {
                Binding dataMemberBinding = this.DataMemberBinding;
                tb.SetBinding(controlBindingProperty, dataMemberBinding);
            }

            tb.SetBinding(UIElement.IsEnabledProperty, new Binding("IsReadOnly")
            {
                Source = this,
                Converter = new InvertedBooleanConverter()
            });
            return tb;
        }

        /// <summary>
        /// On Return, inserts a line feed at the caret and marks the key handled, so the TextBox's
        /// own Return handling does not run; other keys pass through. Example: text ab with the
        /// caret at 1 becomes a, line feed, b, with the caret at 2.
        /// </summary>
        private static void KeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox textBox = sender as TextBox;
                if (textBox != null)
                {
                    // The caret index is saved before Text is replaced, because assigning Text can
                    // move the caret. It is then restored just past the inserted character.
                    int currentPosition = textBox.CaretIndex;
                    string str = textBox.Text.Insert(textBox.CaretIndex, "\n");
                    textBox.Text = str;
                    textBox.CaretIndex = currentPosition + "\n".Length;
                    textBox.Focus();
                    e.Handled = true;
                }
            }
        }
    }

    public class DataFormWatermarkDataField : DataFormDataField
    {
        private static DependencyProperty WatermarkStringProperty;

        static DataFormWatermarkDataField()
        {
            WatermarkStringProperty = DependencyProperty.Register("WatermarkString", typeof(string), typeof(DataFormWatermarkDataField));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DataFormWatermarkDataField), new FrameworkPropertyMetadata(typeof(DataFormWatermarkDataField)));
        }

        /// <summary>
        /// Returns the base class's property unchanged, and GetControl binds DataMemberBinding to
        /// whatever that property is.
        /// </summary>
        protected override DependencyProperty GetControlBindingProperty()
        {
            return base.GetControlBindingProperty();
        }

        protected override Control GetControl()
        {
            DependencyProperty property = this.GetControlBindingProperty();

            RadWatermarkTextBox textBox = new RadWatermarkTextBox();
            // The watermark hides as soon as the box gets focus, and its content is bound to this
            // field's WatermarkString.
            textBox.WatermarkBehavior = WatermarkBehavior.HiddenWhenFocused;
            textBox.SetBinding(RadWatermarkTextBox.WatermarkContentProperty, new Binding("WatermarkString")
            {
                Source = this
            });

            if (this.DataMemberBinding != null)
            {
                Binding dataMemberBinding = this.DataMemberBinding;
                // Changes the field's own Binding object so the source updates on each keystroke
                // rather than on focus loss. This must happen before SetBinding, because WPF does
                // not allow a binding to change once it is in use.
                dataMemberBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                textBox.SetBinding(property, dataMemberBinding);
            }
            return textBox;
        }

        public string WatermarkString
        {
            get
            {
                return (string)GetValue(WatermarkStringProperty);
            }
            set
            {
                SetValue(WatermarkStringProperty, value);
            }
        }
    }
}
