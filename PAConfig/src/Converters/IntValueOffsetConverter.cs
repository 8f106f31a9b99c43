/*
 * Adds an integer offset parsed from the converter parameter to a bound int for display. It
 * subtracts the offset when converting back, so the two directions are exact inverses.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PAConfig.Converters
{
    /// <summary>
    /// Increments or decrements along the Integer range.
    /// </summary>
    public class IntValueOffsetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int val = (int) value;
            // With parameter "1", a stored 0 displays as 1, and 1 converts back to 0.
            int param = int.Parse(parameter.ToString());
            return val + param;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int val = (int) value;
            int param = int.Parse(parameter.ToString());
            return val - param;
        }
    }
}
