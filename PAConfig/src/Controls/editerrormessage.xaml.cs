/*
 * Shows an error as a short message plus detailed text, both held in dependency properties so the
 * XAML can bind to them. A button click copies the detailed text to the clipboard, logging the
 * attempt and any failure through SmartInspect.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Gurock.SmartInspect;

namespace PAConfig.Controls
{
    /// <summary>
    /// Interaction logic for EditErrorMessage.xaml
    /// </summary>
    public partial class EditErrorMessage : UserControl
    {

        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register(nameof(ErrorMessage), typeof(string), typeof(EditErrorMessage));        
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public static readonly DependencyProperty DetailedErrorMessageProperty = DependencyProperty.Register(nameof(DetailedErrorMessage), typeof(string), typeof(EditErrorMessage));
        public string DetailedErrorMessage
        {
            get { return (string)GetValue(DetailedErrorMessageProperty); }
            set { SetValue(DetailedErrorMessageProperty, value); }
        }

        /// <summary>
        /// Protected so outside code must use the two-string constructor, which chains here to load
        /// the XAML before setting both messages.
        /// </summary>
        protected EditErrorMessage()
        {
            InitializeComponent();
        }

        public EditErrorMessage(string message, string detailedMessage):this()
        {
            ErrorMessage = message;
            DetailedErrorMessage = detailedMessage;
        }

        private void RadButton_Click(object sender, RoutedEventArgs e)
        {
            SiAuto.Main.LogText(Level.Verbose, "Copy to ClipBoard", DetailedErrorMessage);

            try
            {
                // Passing true keeps the text on the clipboard after the application exits;
                // clipboard errors, such as another process holding it, are logged here and not
                // rethrown.
                Clipboard.SetDataObject(DetailedErrorMessage, true);
            }
            catch (Exception ex)
            {
                SiAuto.Main.LogException("Copy to Clipboard exception", ex);
            }            
        }
    }
}
