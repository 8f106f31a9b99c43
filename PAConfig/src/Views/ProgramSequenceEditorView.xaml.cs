/*
 * Code-behind for a user control whose button click makes an autocomplete box refresh its
 * suggestions for the text already typed.
 */
using System.Windows;
using System.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for ProgramSequenceEditorView.xaml
    /// </summary>
    public partial class ProgramSequenceEditorView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ProgramSequenceEditorView()
        {
            InitializeComponent();
        }

        private void RadButton_Click(object sender, RoutedEventArgs e)
        {
            RadAutoCompleteBoxSources?.Focus();
            // If the box is null, the whole call is skipped and SearchText is never read.
            RadAutoCompleteBoxSources?.Populate(this.RadAutoCompleteBoxSources.SearchText);
        }
    }
}
