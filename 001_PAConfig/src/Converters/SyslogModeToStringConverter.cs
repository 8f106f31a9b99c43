using System;
using System.Globalization;
using System.Windows.Data;

namespace PAConfig.Converters
{
    /// <summary>
    /// Maps the stored syslog mode to its label and back; unknown values give null.
    /// </summary>
    public class SyslogModeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value?.ToString())
            {
                case Constants.minimumLogValue:
                    return Constants.minimumLogLabel;
                case Constants.detailedLogValue:
                    return Constants.detailedLogLabel;
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value?.ToString())
            {
                case Constants.minimumLogLabel:
                    return Constants.minimumLogValue;
                case Constants.detailedLogLabel:
                    return Constants.detailedLogValue;
                default:
                    return null;
            }
        }
    }
}
