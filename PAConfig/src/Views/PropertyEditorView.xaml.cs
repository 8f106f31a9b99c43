using System.Windows;
using System.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// A dialog body that shows an editor (DataEditor) for the view model in its DataContext, with
    /// the view model's Finish and Cancel commands below it.
    /// </summary>
    public partial class PropertyEditorView : UserControl
    {
        public static readonly DependencyProperty DataEditorProperty =
            DependencyProperty.Register(nameof(DataEditor), typeof(UserControl), typeof(PropertyEditorView));

        public UserControl DataEditor
        {
            get { return (UserControl)GetValue(DataEditorProperty); }
            set { SetValue(DataEditorProperty, value); }
        }

        public PropertyEditorView()
        {
            InitializeComponent();
        }
    }
}
