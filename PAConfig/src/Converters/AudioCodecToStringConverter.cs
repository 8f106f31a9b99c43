/*
 * Maps lower-case codec identifiers to display labels and back for data binding. Both directions
 * match value.ToString() exactly and case-sensitively, and unmatched input yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PAConfig.Converters
{
    public class AudioCodecToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            string selectedItem = value.ToString();

            switch (selectedItem)
            {
                case "default":
                    return "Default";
                case "g711u":
                    return "G.711u";
                case "g711a":
                    return "G.711a";
                case "g722":
                    return "G.722";
                // An unknown identifier, or one that differs only in case such as "G722", returns
                // null instead of a label.
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            string selectedItem = value.ToString();

            switch (selectedItem)
            {
                case "Default":
                    return "default";
                case "G.711u":
                    return "g711u";
                case "G.711a":
                    return "g711a";
                case "G.722":
                    return "g722";
                // Only the four labels Convert produces round-trip; any other text, such as
                // "g.722", returns null.
                default:
                    return null;
            }
        }
    }
}
