/*
 * Pairs a command with a bindable label; the constructor rejects a null command and logs the
 * label, and the setter notifies listeners only when the label changes.
 */
using System;
using GalaSoft.MvvmLight;
using System.Windows.Input;

namespace ZalbeVex.ViewModel
{
    public class CommandViewModel : ViewModelBase
    {
        #region Fields

        private string _displayName = "";

        #endregion
        public CommandViewModel(string displayName, ICommand command)
        {
            if (command == null)
            {
                // Only the command is checked; a null display name is accepted.
                throw new ArgumentNullException("command");
            }


            _displayName = displayName;
            Gurock.SmartInspect.SiAuto.Main.LogString(Gurock.SmartInspect.Level.Debug, "Command Display Name", DisplayName);

            Command = command;




        }

        public ICommand Command { get; private set; }
        public const string DisplayNamePropertyName = "DisplayName";
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                // Equal values return early, so no change event fires.
                if (_displayName == value)
                {
                    return;
                }

                _displayName = value;



                // The constant must match the property name so bound views refresh.
                RaisePropertyChanged(DisplayNamePropertyName);
            }
        }




    }
}
