/*
 * Binds a boolean to the autocomplete selection mode: true gives Contains matching and false gives
 * Equals.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Telerik.Windows.Controls.Primitives;

namespace PAConfig.Converters
{
    public class BoolToSelectionModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((bool)value) ? AutoCompleteSelectionMode.Contains : AutoCompleteSelectionMode.Equals;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any mode other than Contains converts back to false.
            return ((AutoCompleteSelectionMode)value == AutoCompleteSelectionMode.Contains);
        }
    }
}
