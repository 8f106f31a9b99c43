using System;
using System.Globalization;
using System.Windows.Data;

namespace PAConfig.Converters
{
    /// <summary>
    /// Maps the stored audio device mode to its label and back; unknown values give null.
    /// </summary>
    public class AudioDeviceModeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value?.ToString())
            {
                case Constants.voiceValue:
                    return Constants.voiceLabel;
                case Constants.hdAudioValue:
                    return Constants.hdAudioLabel;
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value?.ToString())
            {
                case Constants.voiceLabel:
                    return Constants.voiceValue;
                case Constants.hdAudioLabel:
                    return Constants.hdAudioValue;
                default:
                    return null;
            }
        }
    }
}
