/*
 * Code-behind for a WPF control that edits the GPI settings of an input action on a node item.
 * Every constructor runs InitializeComponent first, and the ones taking arguments then call
 * SetDataContext, which wraps the item and one action in a GpiEditorViewModel and makes it the
 * DataContext. The button handlers each move focus to an autocomplete box and call Populate to
 * fill its suggestions. Unloading calls Cleanup on that view model.
 */
using GalaSoft.MvvmLight;

using PAConfig.ViewModel;

using PAConfigData.Actions;

using PAConfigModel.Models;

using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PAConfig.Controls
{
    /// <summary>
    /// Interaction logic for GpiEditor.xaml
    /// </summary>
    public partial class GpiEditor : UserControl
    {
        public GpiEditor()
        {
            this.InitializeComponent();
            // The DataContext is only non-null here when one is inherited or set by the XAML, and
            // it is then expected to be a NodeItem.
            if (this.DataContext != null)
            {
                var item = this.DataContext as NodeItem;
                // ElementAt(0) needs at least one input action and throws if the sequence is
                // empty.
                var data = item.InputActions.ElementAt(0);
                this.SetDataContext(item, data);
            }
        }

        /// <summary>
        /// Creates a control for editing the first GPI action of a given item
        /// and marks the item as not dropped.
        /// </summary>
        /// <param name="item">The item to edit.</param>
        public GpiEditor(NodeItem item)
            : this()
        {
            // Because this() has already run, this replaces any view model the parameterless
            // constructor may have set.
            var data = item.InputActions.ElementAt(0);
            this.SetDataContext(item, data);
            (this.DataContext as GpiEditorViewModel).ItemNotDropped = true;
        }

        /// <summary>
        /// Creates a control for editing GPI settings of a given action
        /// for a given node item.
        /// </summary>
        /// <param name="item">The item that owns the action.</param>
        /// <param name="data">The input action to edit.</param>
        public GpiEditor(NodeItem item, object data)
            : this()
        {
            // The data must be an InputAction, because SetDataContext calls ToString on it and a
            // failed cast gives null.
            this.SetDataContext(item, data as InputAction);
        }

        private void SetDataContext(NodeItem item, InputAction data)
        {
            // The action's ToString text becomes the name shown by the view model.
            var viewModel = new GpiEditorViewModel(item, data)
            {
                ActionName = data.ToString()
            };

            this.DataContext = viewModel;
        }

        /// <summary>
        /// Focus moves input to the box before Populate fills its suggestions from the text already
        /// typed.
        /// </summary>
        private void RadButton_Click_1(object sender, RoutedEventArgs e)
        {
            this.RadAutoCompleteBox.Focus();
            this.RadAutoCompleteBox.Populate(this.RadAutoCompleteBox.SearchText);
        }

        private void RadButton_Click_6(object sender, RoutedEventArgs e)
        {
            this.VSDestinations.Focus();
            this.VSDestinations.Populate(this.VSDestinations.SearchText);
        }

        /// <summary>
        /// The DataContext is cast to the MvvmLight ViewModelBase, so it must be a view model and
        /// not the raw NodeItem.
        /// </summary>
        private void Root_Unloaded(object sender, RoutedEventArgs e)
        {
            ((ViewModelBase)this.DataContext).Cleanup();
        }

        private void RadButton_Click_2(object sender, RoutedEventArgs e)
        {
            this.RadAutoCompleteBoxSources.Focus();
            // Unlike the handlers that pass SearchText, this one passes an empty search text,
            // ignoring whatever was typed.
            this.RadAutoCompleteBoxSources.Populate(string.Empty);
        }

        private void RadButton_Click_3(object sender, RoutedEventArgs e)
        {
            this.OverrideListRadAutoCompleteBox.Focus();
            this.OverrideListRadAutoCompleteBox.Populate(this.OverrideListRadAutoCompleteBox.SearchText);
        }

        private void RadButton_Click_4(object sender, RoutedEventArgs e)
        {
            this.OverrideListAdvancedRadAutoCompleteBox.Focus();
            this.OverrideListAdvancedRadAutoCompleteBox.Populate(this.OverrideListAdvancedRadAutoCompleteBox.SearchText);
        }

        private void RadButton_Click_5(object sender, RoutedEventArgs e)
        {
            this.AlsoIncludeBox.Focus();
            this.AlsoIncludeBox.Populate(string.Empty);
        }

        private void RadButton_Click_SourceSelectorMultipleAdv(object sender, RoutedEventArgs e)
        {
            this.RadAutoCompleteBoxSourcesAdv.Focus();
            this.RadAutoCompleteBoxSourcesAdv.Populate(string.Empty);
        }

        private void RadButton_Click(object sender, RoutedEventArgs e)
        {
            this.ModifyIdTargetSelector.Focus();
            this.ModifyIdTargetSelector.Populate(string.Empty);
        }

        private void RadButton_Click_7(object sender, RoutedEventArgs e)
        {
            this.AlwaysIncludeRadAutoCompleteBox.Focus();
            this.AlwaysIncludeRadAutoCompleteBox.Populate(this.AlwaysIncludeRadAutoCompleteBox.SearchText);
        }
    }
}
