/*
 * Backs a dialog opened for a dropped PaDevice. It works on a clone and lets the user set a
 * backup-amplifier flag. Finish closes the hosting RadWindow and sends a further clone under the
 * "newEndpoint" token; Cancel only closes the window.
 */
using GalaSoft.MvvmLight;
using ViewModelBase = GalaSoft.MvvmLight.ViewModelBase;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using PAConfigData.Devices;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace PAConfig.ViewModel
{
  public class AmplifierSelectorViewModel : ViewModelBase
  {
    private PaDevice droppedDevice;

    public AmplifierSelectorViewModel( PaDevice data )
    {
      // Edits never touch the device passed in; only clones of this copy leave the class.
      droppedDevice = (PaDevice)data.Clone();
    }

    public override void Cleanup()
    {
      droppedDevice = null;

      base.Cleanup();
    }

    /// <summary>
    /// The <see cref="BackupAmplifier" /> property's name.
    /// </summary>
    public const string BackupAmplifierPropertyName = "BackupAmplifier";

    private bool backupAmplifier = false;

    /// <summary>
    /// Sets and gets the BackupAmplifier property.
    /// Changes to that property's value raise the PropertyChanged event. 
    /// </summary>
    public bool BackupAmplifier
    {
      get
      {
        return backupAmplifier;
      }

      set
      {
        if( backupAmplifier == value )
        {
          return;
        }

        backupAmplifier = value;
        RaisePropertyChanged( BackupAmplifierPropertyName );
      }
    }

    private RelayCommand<UserControl> _finishCommand;

    public RelayCommand<UserControl> FinishCommand
    {
      get
      {
        return _finishCommand
            ?? ( _finishCommand = new RelayCommand<UserControl>( OnFinishCmd ) );
      }
    }

    private RelayCommand<UserControl> _cancelCommand;
    public RelayCommand<UserControl> CancelCommand
    {
      get
      {
        return _cancelCommand
            ?? (_cancelCommand = new RelayCommand<UserControl>(OnCancelCmd));
      }
    }


    /// <summary>
    /// The message is sent as object, so with MVVM Light it reaches receivers registered for object
    /// with the "newEndpoint" token.
    /// </summary>
    private void OnFinishCmd( UserControl control )
    {
      // save the selection in the PaDevice
      CloseWindow( control );

      droppedDevice.BackupAmplifier = BackupAmplifier;

      // emit the PaDevice object
      Messenger.Default.Send( ( object )droppedDevice.Clone(), "newEndpoint" );
    }

    private void OnCancelCmd( UserControl control )
    {
      CloseWindow( control );
    }

    /// <summary>
    /// Only closes when the control's direct Parent is a RadWindow; otherwise nothing happens.
    /// </summary>
    private void CloseWindow( UserControl control )
    {
      RadWindow parentRadWindow = ( ( UserControl )control ).Parent as RadWindow;

      if( parentRadWindow != null )
      {
        parentRadWindow.Close();
      }
    }
  }
}
