using Gurock.SmartInspect;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace PAConfigModel.Models
{
    public class CommandModel : INotifyPropertyChanged, IEquatable<CommandModel>
    {
        String _displayName;
        String _toolTip;
        public CommandModel(String displayName, ICommand command = null, Boolean isCheckable = false)
        {
            DisplayName = displayName;
            // Logs the name at debug level each time a command is built.
            SiAuto.Main.LogString(Level.Debug, "Command Display Name", DisplayName);
            Command = command;
            IsCheckable = isCheckable;
        }
        
        /// <summary>
        /// Gets the command that is invoked when the menu is clicked.
        /// </summary>
        public ICommand Command { get; private set; }

        /// <summary>
        /// Gets and sets the menu's display name.
        /// </summary>
        public String DisplayName
        {
            get { return _displayName; }
            set 
            { 
                _displayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        public String ToolTip
        {
            get {  return _toolTip; }
            set { _toolTip = value; OnPropertyChanged("ToolTip"); }
        }

        /// <summary>
        /// Indicates that the command is checkable
        /// </summary>
        public Boolean IsCheckable { get; private set; }

        /// <summary>
        /// Indicates that the command is checked
        /// </summary>
        public Boolean IsChecked { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Equality looks only at DisplayName and IsCheckable. Command, ToolTip and IsChecked are
        /// ignored. A null argument throws NullReferenceException.
        /// </summary>
        public Boolean Equals(CommandModel other)
        {
            // The non-short-circuit & evaluates both comparisons, which gives the same result as
            // && here.
            if (DisplayName == other.DisplayName & IsCheckable == other.IsCheckable)
                return true;
            return false;
        }

        private void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            { 
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
