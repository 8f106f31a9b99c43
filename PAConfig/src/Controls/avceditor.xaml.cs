/*
 * Code-behind for a grid control that, each time the grid finishes loading data, expands the first
 * group of its items.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace PAConfig.Controls
{
    /// <summary>
    /// Interaction logic for AvcEditor.xaml
    /// </summary>
    public partial class AvcEditor : UserControl
    {
        public AvcEditor()
        {
            InitializeComponent();
        }

        private void avcDevicesView_DataLoaded(object sender, EventArgs e)
        {
            foreach (var group in avcDevicesView.Items.Groups)
            {
                Telerik.Windows.Data.IGroup item = group as Telerik.Windows.Data.IGroup;
                avcDevicesView.ExpandGroup(item);
                // Leaves after one pass, so only the first group is expanded; with no groups,
                // nothing happens.
                return;
            }
        }
    }
}
