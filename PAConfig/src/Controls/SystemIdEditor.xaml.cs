using System.Windows.Controls;
using PAConfig.ViewModel;

namespace PAConfig.Controls
{
    /// <summary>
    /// Edits the system A/B ids and the dirno range index of the project through a
    /// SystemIdViewModel; its OK and Cancel close the RadWindow that hosts it.
    /// </summary>
    public partial class SystemIdEditor : UserControl
    {
        public SystemIdEditor(int systemIdIndex, int dirnoRangeIndex, bool isAbSystem)
        {
            InitializeComponent();
            DataContext = new SystemIdViewModel(systemIdIndex, dirnoRangeIndex, isAbSystem);
        }
    }
}
