/*
 * Code-behind that selects the first PowerSource in the collection behind the view model's
 * PowerSourcesSource view once the list has loaded.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PAConfigModel.Models;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for PowerSourceView.xaml
    /// </summary>
    public partial class PowerSourceView : UserControl
    {
        public PowerSourceView()
        {
            InitializeComponent();
        }

        private void powersourceList_Loaded(object sender, RoutedEventArgs e)
        {
            // SourceCollection is the collection underneath the view, and it is read as
            // Collection<PowerSource> so that it can be indexed.
            var set = (DataContext as ViewModel.PowerSourceItemViewModel).PowerSourcesSource.SourceCollection as Collection<PowerSource>;
            // With zero power sources, nothing is selected.
            if (set.Count > 0)
                powersourceList.SelectionHelper.SelectItems(new List<PowerSource>() { set[0] });
        }
    }
}
