/*
 * Setting ControlBorder runs OnControlBorderChanged, which copies the thickness onto the element's
 * own BorderThickness.
 */
using System.Windows;
using System.Windows.Controls;

namespace PAConfig.Helpers
{
    /// <summary>
    /// Attached theming values: ControlBorder sets the border thickness of the border or control
    /// it is put on.
    /// </summary>
    public static class Theming
    {
        /// <summary>
        /// Until a value is set, the callback does not run, so the element's own border thickness
        /// stays as it is.
        /// </summary>
        public static readonly DependencyProperty ControlBorderProperty =
            DependencyProperty.RegisterAttached("ControlBorder", typeof(Thickness), typeof(Theming),
                new PropertyMetadata(default(Thickness), OnControlBorderChanged));

        public static Thickness GetControlBorder(DependencyObject element) => (Thickness)element.GetValue(ControlBorderProperty);

        public static void SetControlBorder(DependencyObject element, Thickness value) => element.SetValue(ControlBorderProperty, value);

        private static void OnControlBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Border is tested separately because it is not a Control; any other element keeps the
            // value without effect.
            if (d is Border border)
                border.BorderThickness = (Thickness)e.NewValue;
            else if (d is Control control)
                control.BorderThickness = (Thickness)e.NewValue;
        }
    }
}
