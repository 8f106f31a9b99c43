/*
 * Turns audio input identifiers into one of two display labels and back. Two identifiers share
 * each label, so ConvertBack uses the converter parameter to choose which identifier family to
 * return.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PAConfig.Converters
{
    public class AudioLineInToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            string selectedItem = value.ToString();

            switch (selectedItem)
            {
                // Both ln1 and mic map to the microphone label, and both ln2 and ln_in map to the
                // line label.
                case "ln1":
                    return "Microphone Input";
                case "ln2":
                    return "Line Input";
                case "mic":
                    return "Microphone Input";
                case "ln_in":
                    return "Line Input";
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            string selectedItem = value.ToString();
            // Only the exact text "RackDevice" selects ln1/ln2; any other parameter selects
            // mic/ln_in, e.g. "Line Input" with "RackDevice" returns "ln2".
            string productType = parameter.ToString();

            switch (selectedItem)
            {
                case "Microphone Input":
                    return !productType.Equals("RackDevice") ? "mic" : "ln1";
                case "Line Input":
                    return !productType.Equals("RackDevice") ? "ln_in" : "ln2";
                default:
                    return null;
            }
        }
    }
}
