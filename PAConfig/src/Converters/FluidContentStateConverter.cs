/*
 * Translates ContentState values into fluid content control sizes and back. Maximized maps to
 * Small, Minimized to Normal and Hidden to Large. Each direction falls back to the
 * Normal/Minimized pair for unlisted values, so the two methods stay inverses for the three listed
 * states.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PAConfigData.Enums;
using Telerik.Windows.Controls;

namespace PAConfig.Converters
{
    public class FluidContentStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((ContentState)value)
            {
                case ContentState.Maximized:
                    return FluidContentControlState.Small;
                case ContentState.Minimized:
                    return FluidContentControlState.Normal;
                case ContentState.Hidden:
                    return FluidContentControlState.Large;
                default:
                    // Any other ContentState shows at Normal size, the same as Minimized, so it
                    // converts back as Minimized.
                    return FluidContentControlState.Normal;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((FluidContentControlState)value)
            {
                case FluidContentControlState.Small:
                    return ContentState.Maximized;
                case FluidContentControlState.Normal:
                    return ContentState.Minimized;
                case FluidContentControlState.Large:
                    return ContentState.Hidden;
                default:
                    // Unlisted sizes return Minimized, mirroring the Normal fallback in Convert.
                    return ContentState.Minimized;
            }
        }
    }
}
