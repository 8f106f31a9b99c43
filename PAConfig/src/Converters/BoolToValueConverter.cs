using System;
using System.Globalization;
using System.Windows.Data;

namespace PAConfig.Converters
{
    /// <summary>
    /// Base of the converters that turn a bool into one of two values of type T, set in XAML as
    /// TrueValue and FalseValue. Anything that is not true gives FalseValue.
    /// </summary>
    public class BoolToValueConverter<T> : IValueConverter
    {
        public T TrueValue { get; set; }

        public T FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, TrueValue);
        }
    }
}
