/*
 * Help control whose hyperlinks open their target address outside the application instead of
 * navigating inside the control.
 */
using Telerik.Windows.Documents.UI.Layers;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace PAConfig.Views
{
  public partial class HelpView : UserControl
  {
    public HelpView()
    {
      this.InitializeComponent();
      eulaTextBox.UILayersBuilder = new UILayersBuilder();
    }

    private void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      // The link's absolute URI is handed to Process.Start, and marking the event handled stops
      // further handlers from acting on it.
      Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
      e.Handled = true;
    }
  }
}
