/*
 * Code-behind for a user control that calls Cleanup on its MVVM Light view model when the control
 * is unloaded.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for RecorderItemView.xaml
    /// </summary>
    public partial class RecorderItemView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RecorderItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The data context must be a non-null ViewModelBase here, or the cast or the call throws.
        /// </summary>
        private void Root_Unloaded(object sender, RoutedEventArgs e)
        {
            ((ViewModelBase)DataContext).Cleanup();
        }

    }
}
