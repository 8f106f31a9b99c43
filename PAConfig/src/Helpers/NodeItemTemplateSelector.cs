/*
 * Chooses a hierarchical tree template by the runtime type of each node item and falls back to a
 * generic tree item template.
 */
using System.Windows;
using System.Windows.Controls;
using PAConfigModel.Models;

namespace PAConfig.Helpers
{
    public class NodeItemTemplateSelector : DataTemplateSelector
    {
        public HierarchicalDataTemplate SystemItemTemplate { get; set; }
        public HierarchicalDataTemplate TreeViewItemTemplate { get; set; }
        public HierarchicalDataTemplate EndpointItemTemplate { get; set; }
        public HierarchicalDataTemplate SipTrunkItemTemplate { get; set; }
        public HierarchicalDataTemplate DeviceGroupItemTemplate { get; set; }
        /// <summary>
        /// The checks run in order and the first match wins, so if one of these types derived from
        /// another, the earlier branch would claim it. A null item matches nothing and gets
        /// TreeViewItemTemplate.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Get the data type
            if (item is SystemItem)
            {
                return SystemItemTemplate;
            }
            else if (item is EndpointItem)
            {
                return EndpointItemTemplate;
            }
            else if (item is SipTrunkItem)
            {
                return SipTrunkItemTemplate;
            }
            else if (item is DeviceGroupItem)
            {
                return DeviceGroupItemTemplate;
            }
            else
            {
                return TreeViewItemTemplate;
            }
        }

    }

}
