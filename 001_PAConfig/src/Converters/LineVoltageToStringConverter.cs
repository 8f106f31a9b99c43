using System;
using System.Globalization;
using System.Windows.Data;

namespace PAConfig.Converters
{
    /// <summary>
    /// Maps the stored line voltage to its label and back; unknown values give null.
    /// </summary>
    public class LineVoltageToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value?.ToString())
            {
                case Constants.voltage70Value:
                    return Constants.voltage70Label;
                case Constants.voltage100Value:
                    return Constants.voltage100Label;
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value?.ToString())
            {
                case Constants.voltage70Label:
                    return Constants.voltage70Value;
                case Constants.voltage100Label:
                    return Constants.voltage100Value;
                default:
                    return null;
            }
        }
    }
}
