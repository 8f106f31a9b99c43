using System;
using System.Globalization;
using System.Windows.Data;

namespace PAConfig.Converters
{
    /// <summary>
    /// Maps the stored missing-device reporting value to its label and back; unknown values give null.
    /// </summary>
    public class MissingReportingToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value?.ToString())
            {
                case Constants.inPrimaryValue:
                    return Constants.inPrimaryLabel;
                case Constants.inBothValue:
                    return Constants.inBothLabel;
                case Constants.noneValue:
                    return Constants.noneLabel;
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value?.ToString())
            {
                case Constants.inPrimaryLabel:
                    return Constants.inPrimaryValue;
                case Constants.inBothLabel:
                    return Constants.inBothValue;
                case Constants.noneLabel:
                    return Constants.noneValue;
                default:
                    return null;
            }
        }
    }
}
