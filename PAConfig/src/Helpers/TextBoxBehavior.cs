/*
 * Setting ForceToUpper on an element runs OnForceToUpperChanged, which turns the flag into the
 * text box's own CharacterCasing, so the casing work happens inside the TextBox.
 */
using System.Windows;
using System.Windows.Controls;

namespace PAConfig.Behaviors
{
    /// <summary>
    /// Attached behaviour for text boxes: ForceToUpper makes everything typed upper case.
    /// </summary>
    public static class TextBoxBehavior
    {
        public static readonly DependencyProperty ForceToUpperProperty =
            DependencyProperty.RegisterAttached("ForceToUpper", typeof(bool), typeof(TextBoxBehavior),
                new PropertyMetadata(false, OnForceToUpperChanged));

        public static bool GetForceToUpper(DependencyObject element) => (bool)element.GetValue(ForceToUpperProperty);

        public static void SetForceToUpper(DependencyObject element, bool value) => element.SetValue(ForceToUpperProperty, value);

        private static void OnForceToUpperChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Elements that are not text boxes keep the value with no effect; setting it back to
            // false restores Normal casing.
            if (d is TextBox textBox)
                textBox.CharacterCasing = (bool)e.NewValue ? CharacterCasing.Upper : CharacterCasing.Normal;
        }
    }
}
