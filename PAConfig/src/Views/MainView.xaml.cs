/*
 * Main window that keeps its placement across runs: on close it saves its state, position and size
 * to the application settings, and once initialized it restores them, or starts centered when the
 * saved bounds touch no screen. The constructor limits document format providers to RTF.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Forms;

using PAConfig.Properties;
using PAConfig.ViewModel;

using Gurock.SmartInspect;
using Telerik.Windows.Documents.FormatProviders;
using Telerik.Windows.Documents.FormatProviders.Rtf;
using Telerik.Windows.Documents.UI.Extensibility;

namespace PAConfig.Views
{
  using Point = System.Windows.Point;
  using Rectangle = System.Drawing.Rectangle;

  public partial class MainView : Window
  {
    public MainView()
    {
      SiAuto.Main.EnterThread(Level.Message, "MainView");

      //register the RTF format provider
      RadCompositionInitializer.Catalog = new TypeCatalog(typeof(RtfFormatProvider));

      //disable automatic discovery at start-up
      DocumentFormatProvidersManager.AutomaticallyLoadFormatProviders = false;

      //register the default format providers that are enough for the tutorial
      DocumentFormatProvidersManager.RegisterFormatProvider(new RtfFormatProvider());
      // The format provider setup comes before InitializeComponent, so it is already in place when
      // the window's content is built.
      this.InitializeComponent();
    }

    private void WindowClosed(object sender, EventArgs e)
    {
      // Only a normal window records its bounds. A maximized one sets just the flag and keeps the
      // last normal bounds, and a minimized one changes nothing, so the previous values stay
      // saved.
      switch (this.WindowState)
      {
        case WindowState.Normal:
          Settings.Default.WindowMaximized = false;
          Settings.Default.PositionX = this.Left;
          Settings.Default.PositionY = this.Top;
          Settings.Default.WindowWidth = this.Width;
          Settings.Default.WindowHeight = this.Height;
          break;
        case WindowState.Maximized:
          Settings.Default.WindowMaximized = true;
          break;
      }

      Properties.Settings.Default.Save();

      // Clear authority codes in memory
      (System.Windows.Application.Current.FindResource("Locator") as ViewModelLocator)?.Cleanup();

      SiAuto.Main.LeaveThread(Level.Message, "MainView");
    }

    private void WindowInitialized(object sender, EventArgs e)
    {
      // A maximized restore returns before the saved position and size are applied.
      if (Settings.Default.WindowMaximized)
      {
        this.WindowState = WindowState.Maximized;
        return;
      }

      // Saved values are truncated to whole pixels, and any overlap with a screen counts as
      // visible. For example, a window at X 3000 and 800 wide covers 3000 to 3800, so on a single
      // 1920-wide screen at the origin it misses and starts centered.
      Rectangle settingsBounds = new Rectangle((int)Settings.Default.PositionX,
                                               (int)Settings.Default.PositionY,
                                               (int)Settings.Default.WindowWidth,
                                               (int)Settings.Default.WindowHeight);

      foreach (Screen screen in Screen.AllScreens)
      {
        // Check if the saved coordinates are visible on any screen
        if (settingsBounds.IntersectsWith(screen.Bounds))
        {
          this.Left = Settings.Default.PositionX;
          this.Top = Settings.Default.PositionY;
          this.Width = Settings.Default.WindowWidth;
          this.Height = Settings.Default.WindowHeight;
          SiAuto.Main.LogMessage("Window startup location is in visible area");
          return;
        }
      }

      // If we made it here, the position isn't on any screen, so we need to set the default
      SiAuto.Main.LogWarning("Window startup location is outside visible area. Starting in 'WindowStartupLocation.CenterScreen'");
      this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
    }
  }
}
