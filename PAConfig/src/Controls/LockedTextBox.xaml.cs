/*
 * Shows a text box that stays disabled until the user asks to edit it. Hovering the control
 * reveals an edit button, clicking it enables the box and hides the button, and losing focus
 * disables the box again. The text is a dependency property, so it can be bound and can be set as
 * the control's XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace PAConfig.Controls
{
    /// <summary>
    /// Interaction logic for LockedTextBox.xaml
    /// </summary>
    [ContentProperty("TextBoxText")]
    public partial class LockedTextBox : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the value defaults to null and changes raise no callback
        /// in this class.
        /// </summary>
        public static readonly DependencyProperty TextBoxTextProperty =
           DependencyProperty.Register("TextBoxText", typeof(string),
               typeof(LockedTextBox));

        public string TextBoxText
        {
            get => (string)GetValue(TextBoxTextProperty);
            set => SetValue(TextBoxTextProperty, value);
        }

        public LockedTextBox()
        {
            InitializeComponent();
            // The button starts hidden so that it only appears while the pointer is over the
            // control.
            LockedTextBoxEditBtn.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Canvas.OnMouseEnter
        /// </summary>
        private void TheLockedTextBoxOnMouseEnterHandler(
            object sender, MouseEventArgs e)
        {
            LockedTextBoxEditBtn.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Canvas.OnMouseLeave
        /// </summary>
        private void TheLockedTextBoxOnMouseLeaveHandler(
            object sender,
            MouseEventArgs e)
        {
            LockedTextBoxEditBtn.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// LockedTextBoxEditBtn.OnClick
        /// </summary>
        private void LockedTextBoxEditBtnClick(object sender, RoutedEventArgs e)
        {
            TheLockedTextBox.IsEnabled = true;
            // The button is hidden once editing starts, but a later mouse enter shows it again
            // even while the box is enabled.
            LockedTextBoxEditBtn.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// TheLockedTextBox.OnLostFocus
        /// </summary>
        private void LockedTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // This re-locks the box after any edit; the button stays hidden until the next mouse
            // enter.
            TheLockedTextBox.IsEnabled = false;
        }
    }
}
