/*
 * Chooses between two templates for Mib2Item entries by looking at the entry's XPath.
 */
using System.Windows;
using System.Windows.Controls;
using PAConfigModel.Models;

namespace PAConfig.Helpers
{
    internal class Mib2TemplateSelector : DataTemplateSelector
    {
        public DataTemplate GlobalMib2Template { get; set; }
        public DataTemplate DeviceMib2Template { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The match is a case-sensitive substring test, so any path containing "_mib2"
            // anywhere gets the global template.
            if ((item as Mib2Item).XPath.Contains("_mib2"))
            {
                return GlobalMib2Template;
            }
            else
            {
                return DeviceMib2Template;
            }

        }
    }
}
