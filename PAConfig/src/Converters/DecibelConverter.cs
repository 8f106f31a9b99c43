/*
 * Divides an integer signal level by the integer converter parameter for display and multiplies it
 * back when the bound value is edited.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PAConfig.Converters
{
    /// <summary>
    /// Divides signal level for dB display purpose.
    /// </summary>
    public class DecibelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int val = System.Convert.ToInt32(value);
            int numParam;
            if (int.TryParse(parameter.ToString(), out numParam))
            {
                // Integer division truncates, so with parameter 10 a level of 57 shows as 5 and
                // converts back to 50.
                return val / numParam;
            }
            // A parameter that does not parse as an integer yields null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int val = System.Convert.ToInt32(value);
            int numParam;
            if (int.TryParse(parameter.ToString(), out numParam))
            {
                return val * numParam;
            }
            return null;
        }
    }
}
