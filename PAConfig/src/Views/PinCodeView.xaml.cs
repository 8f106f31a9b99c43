/*
 * Code-behind that selects the first PIN code in the view model's PinCodeSource once the list has
 * loaded.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for PinCodeView.xaml
    /// </summary>
    public partial class PinCodeView : UserControl
    {
        public PinCodeView()
        {
            InitializeComponent();
        }

        private void pinCodeList_Loaded(object sender, RoutedEventArgs e)
        {
            var set = (DataContext as ViewModel.PinCodeItemViewModel).PinCodeSource;
            // The Count check leaves an empty source with nothing selected rather than reading
            // set[0].
            if (set.Count > 0)
                pinCodeList.SelectionHelper.SelectItems(new List<PAConfigModel.Models.PinCode>() { set[0] });
        }
    }
}
