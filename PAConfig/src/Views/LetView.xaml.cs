/*
 * Code-behind that selects the first entry of the view model's LetSource once the Let list has
 * loaded.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for LetView.xaml
    /// </summary>
    public partial class LetView : UserControl
    {
        public LetView()
        {
            InitializeComponent();
        }

        private void letList_Loaded(object sender, RoutedEventArgs e)
        {
            var set = (DataContext as ViewModel.LetItemViewModel).LetSource;
            // The single first item is wrapped in a new list because SelectionHelper.SelectItems
            // is handed a collection of items to select.
            letList.SelectionHelper.SelectItems(new List<PAConfigModel.Models.Let>() { set[0] });
        }
    }
}
