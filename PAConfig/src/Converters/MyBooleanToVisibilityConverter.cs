/*
 * Specializes the boolean converter to Visibility using Hidden and Visible; Hidden still reserves
 * layout space.
 */
using System.Windows;

namespace PAConfig.Converters
{
    /// <inheritdoc />
    public sealed class MyBooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        public MyBooleanToVisibilityConverter()
            : base(Visibility.Hidden, Visibility.Visible)
        {}
    }
}
