using System;
using System.Globalization;
using System.Windows.Data;

namespace PAConfig.Converters
{
    /// <summary>
    /// Base of the converters that map false and true to two values of type T, given in that
    /// order by the derived class.
    /// </summary>
    public class BooleanConverter<T> : IValueConverter
    {
        public BooleanConverter(T falseValue, T trueValue)
        {
            False = falseValue;
            True = trueValue;
        }

        public T True { get; set; }

        public T False { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? True : False;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is T t && Equals(t, True);
        }
    }
}
