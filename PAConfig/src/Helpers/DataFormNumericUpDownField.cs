/*
 * A Telerik data form field that edits its bound member with a whole-number RadNumericUpDown. The
 * control's Minimum, Maximum and UpdateValueEvent are bound to this field's own dependency
 * properties, so values set on the field flow through to the control. Its Value is bound to the
 * field's DataMemberBinding, and it is enabled only while the field is not read-only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;

namespace PAConfig.Helpers
{
    public class DataFormNumericUpDownField : DataFormDataField
    {

        private static DependencyProperty MinimumValueProperty;
        private static DependencyProperty MaximumValueProperty;
        private static DependencyProperty UpdateValueOnEventProperty;

        static DataFormNumericUpDownField()
        {
            // The bounds default to the full double range; the update event registration gives no
            // metadata, so its default is the enum's zero value.
            MinimumValueProperty = DependencyProperty.Register("MinimumValue", typeof(double), typeof(DataFormNumericUpDownField), new PropertyMetadata(double.MinValue));
            MaximumValueProperty = DependencyProperty.Register("MaximumValue", typeof(double), typeof(DataFormNumericUpDownField), new PropertyMetadata(double.MaxValue));
            UpdateValueOnEventProperty = DependencyProperty.Register("UpdateValueOnEvent", typeof(UpdateValueEvent), typeof(DataFormNumericUpDownField));
        }

        protected override DependencyProperty GetControlBindingProperty()
        {
            // Tells the base field which control property carries the data member. GetControl
            // binds the same property.
            return RadRangeBase.ValueProperty;
        }

        protected override Control GetControl()
        {
            DependencyProperty property = this.GetControlBindingProperty();
            // IsInteger restricts input to whole numbers, even though the bounds are doubles.
            RadNumericUpDown control = new RadNumericUpDown
            {
                IsInteger = true,
                HorizontalAlignment = HorizontalAlignment.Left,
                MinWidth = 55
            };

            // The binding paths are the names passed to Register, with this field as the source.
            // If a name differs, the binding finds nothing and the control keeps its own default.
            control.SetBinding(RadNumericUpDown.MinimumProperty, new Binding("MinimumValue")
            {
                Source = this
            });
            control.SetBinding(RadNumericUpDown.MaximumProperty, new Binding("MaximumValue")
            {
                Source = this
            });
            control.SetBinding(RadNumericUpDown.UpdateValueEventProperty, new Binding("UpdateValueOnEvent")
            {
                Source = this
            });

            // Without a DataMemberBinding, the control shows a value that is not tied to any item
            // property.
            if (this.DataMemberBinding != null)
            {
                Binding binding = this.DataMemberBinding;
                control.SetBinding(property, binding);
            }

            // The inverted converter maps IsReadOnly true to IsEnabled false, so a read-only field
            // shows a disabled control.
            control.SetBinding(RadNumericUpDown.IsEnabledProperty, new Binding("IsReadOnly")
            {
                Source = this,
                Converter = new InvertedBooleanConverter()
            });

            return control;
        }


        /// <summary>
        /// Gets or sets the minimum value to allow.
        /// </summary>
        public double MinimumValue
        {
            get
            {
                // Returns double.MinValue until a minimum is set, which leaves the lower end
                // effectively open.
                return (double)this.GetValue(MinimumValueProperty);
            }
            set
            {
                this.SetValue(MinimumValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum value to allow.
        /// </summary>
        public double MaximumValue
        {
            get
            {
                // Returns double.MaxValue until a maximum is set.
                return (double)this.GetValue(MaximumValueProperty);
            }
            set
            {
                this.SetValue(MaximumValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets when the value input into the control should be committed.
        /// </summary>
        public UpdateValueEvent UpdateValueOnEvent
        {
            get
            {
                // Returns the enum's zero value until set, because the registration gives no
                // default.
                return (UpdateValueEvent)this.GetValue(UpdateValueOnEventProperty);
            }
            set
            {
                this.SetValue(UpdateValueOnEventProperty, value);
            }
        }
    }
}
