/*
 * Scales a signal level by the integer converter parameter in double arithmetic. It divides for
 * display and multiplies on the way back, so fractional levels are kept.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PAConfig.Converters
{
    /// <summary>
    /// Divides signal level for dB display purpose.
    /// </summary>
    public class DecibelToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = System.Convert.ToDouble(value);
            int numParam;
            if (int.TryParse(parameter.ToString(), out numParam))
            {
                // With parameter 10, a level of 57 displays as 5.7, and 5.7 converts back to 57
                // within floating-point rounding. A zero parameter gives infinity or NaN rather
                // than an exception.
                return val / numParam;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double val = System.Convert.ToDouble(value);
            int numParam;
            if (int.TryParse(parameter.ToString(), out numParam))
            {
                return val * numParam;
            }
            return null;
        }
    }
}
