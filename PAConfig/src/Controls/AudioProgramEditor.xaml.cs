/*
 * Hosts an editor for a node's audio program by wrapping the node and an AudioProgram in an
 * AudioProgramViewModel that becomes the DataContext. Each constructor funnels into
 * SetDataContext, and unloading the control calls Cleanup on that view model.
 */
using System.Windows;

using System.Windows.Controls;

using PAConfigData.Programs;

using PAConfigModel.Models;

using PAConfig.ViewModel;

using Telerik.Windows.Controls;

namespace PAConfig.Controls

{
    /// <summary>

    /// AudioProgramEditor.xaml 的交互逻辑

    /// </summary>

    public partial class AudioProgramEditor : UserControl

    {
        public AudioProgramEditor()

        {
            InitializeComponent();


            // Runs only if a DataContext is already present here; it is then expected to be a
            // NodeItem.
            if (this.DataContext != null)

            {
                var item = this.DataContext as NodeItem;


                // Name comes from the node's program and Feature from GetProgramUsername, so the
                // view model gets a separate AudioProgram.
                var data = new AudioProgram()

                {
                    Name = item.AudioProgram.Name,
                    Feature = item.AudioProgram.GetProgramUsername()
                };
                SetDataContext(item, data);
            }
        }


        /// <summary>
        /// Chaining to this() runs InitializeComponent and the check above first; the view model
        /// built here then replaces any DataContext set there.
        /// </summary>
        public AudioProgramEditor(NodeItem item) : this()

        {
            var data = new AudioProgram()

            {
                Name = item.AudioProgram.Name,
                Feature = item.AudioProgram.GetProgramUsername()
            };
            SetDataContext(item, data);
        }


        public AudioProgramEditor(NodeItem item, object data) : this()

        {
            // The as cast passes null when data is not an AudioProgram.
            SetDataContext(item, data as AudioProgram);
        }


        private void SetDataContext(NodeItem item, AudioProgram data)

        {
            var viewModel = new AudioProgramViewModel(item, data);

            DataContext = viewModel;
        }


        /// <summary>
        /// Requires DataContext to still be a ViewModelBase, which SetDataContext ensures.
        /// </summary>
        private void Root_Unloaded(object sender, RoutedEventArgs e)

        {
            ((GalaSoft.MvvmLight.ViewModelBase) DataContext).Cleanup();
        }
    }
}
