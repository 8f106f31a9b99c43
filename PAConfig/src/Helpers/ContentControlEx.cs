/*
 * A ContentControl that picks its ContentTemplate from an attached DataTemplateSelector every time
 * its content changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace PAConfig.Helpers
{
    public class ContentControlEx : ContentControl
    {
        public DataTemplateSelector TemplateSelector
        {
            get
            {
                return (DataTemplateSelector)GetValue(TemplateSelectorProperty);
            }

            set
            {
                SetValue(TemplateSelectorProperty, value);
            }
        }

        // Register the dependency property
        public static readonly DependencyProperty TemplateSelectorProperty =
            DependencyProperty.Register("TemplateSelector", typeof(DataTemplateSelector),
            typeof(ContentControlEx), new PropertyMetadata(null));

        /// <summary>
        ///  Select the correct template
        /// </summary>
        /// <param name="oldContent">old content</param>
        /// <param name="newContent">new content</param>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // With no selector (the default is null), ContentTemplate keeps whatever value it
            // already has.
            if (TemplateSelector != null)
            {
                // Runs after the base handling and replaces any existing template with the one
                // chosen for the new content, passing this control as the container.
                ContentTemplate = TemplateSelector.SelectTemplate(newContent, this);
            }
        }
    }
}
