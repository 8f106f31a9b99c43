using System;
using System.Windows;
using System.Windows.Controls;

using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;

using Telerik.Windows.Controls;

using PAConfig.Properties;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// Dialog view model for changing the paired System A and B IDs and the dirno range index;
    /// changes are only sent after a second confirmation dialog.
    /// </summary>
    public class SystemIdViewModel : ViewModelBase
    {
        /// <summary>Struct used to store original system id's before user edit.</summary>
        private struct SystemIdData
        {
            internal int systemAiD;
            internal int systemBiD;
            internal int dirnoIdx;
        }
        /// <summary>Field for untially set system id's. Used with OkCommand to determine an effective update.</summary>
        private SystemIdData originalValues;

        #region Construction
        /// <summary>
        /// Standard class constructor.
        /// </summary>
        /// <param name="systemIdIndex">Index of the system id selected in the view.</param>
        /// <param name="dirnoRangeIndex">Index of the selected dirno range.</param>
        public SystemIdViewModel(int systemIdIndex, int dirnoRangeIndex, bool isAbSystem)
        {
            _systemAiD = systemIdIndex;
            // System B always starts one above System A, e.g. index 4 gives A=4, B=5.
            _systemBiD = systemIdIndex + 1;
            _dirnoRangeIdx = dirnoRangeIndex;
            _isAbSystem = isAbSystem;
            // Snapshot taken before any edit; OkCommandCanExecute compares against it so OK stays
            // disabled until a value actually differs.
            originalValues = new SystemIdData() { systemAiD = _systemAiD, systemBiD = _systemBiD, dirnoIdx = _dirnoRangeIdx };
        }
        #endregion
        #region Properties
        private int _systemAiD;
        /// <summary>
        /// System A ID bound property.
        /// </summary>
        public int SystemAiD
        {
            get
            {
                return _systemAiD;
            }

            set
            {
                if (IsAbSystem)
                {
                    // On an A/B system, A must be odd. An even pick is pushed one step further in
                    // the direction the user moved: from 5, choosing 6 gives 7 and choosing 4
                    // gives 3.
                    if (value % 2 == 0)                         // even numbered System A selected
                    {
                        _systemAiD = value < _systemAiD ? value - 1 : value + 1;
                    }
                    else
                    {
                        _systemAiD = value;                     // normal
                    }
                }
                else
                {
                    _systemAiD = value;
                }
                // B is re-derived on every A change, so any value set on SystemBiD directly is
                // overwritten by the next A change.
                SystemBiD = _systemAiD + 1;
                OnPropertyChanged(nameof(SystemAiD));
            }
        }

        private int _systemBiD;
        /// <summary>
        /// System B ID bound property. Setting this value will raise NotifyPropertyChanged.
        /// </summary>
        public int SystemBiD
        {
            get
            {
                return _systemBiD;
            }

            set
            {
                _systemBiD = value;
                OnPropertyChanged(nameof(SystemBiD));
            }
        }

        private int _dirnoRangeIdx;
        public int DirnoRangeIdx
        {
            get { return _dirnoRangeIdx; }
            set
            {
                _dirnoRangeIdx = value;
                OnPropertyChanged(nameof(DirnoRangeIdx));
            }
        }

        private readonly bool _isAbSystem = false;
        public bool IsAbSystem
        {
            get
            {
                return _isAbSystem;
            }
        }
        #endregion
        #region Commands
        #region OkCommand
        /// <summary>
        /// OkCommand member variable.
        /// </summary>
        private RelayCommand<object> okCommand;
        /// <summary>
        /// OkCommand property returns RelayCommand that determines behaviour when the WPF button is clicked. 
        /// </summary>
        public RelayCommand<object> OkCommand
        {
            get { return okCommand ??
                    (okCommand = new RelayCommand<object>(OkCommandExecuted, OkCommandCanExecute)); }
        }
        /// <summary>
        /// OkCommand execution behaviour. Closes the dialog and sends the message. Further processing on notification.
        /// </summary>
        /// <param name="obj">This is the current instance of the window attached to the button.</param>
        private void OkCommandExecuted(object obj)
        {
            // The edit dialog is closed before the confirmation opens, so a declined confirmation
            // discards the edit with no way back to the dialog.
            CloseWindow(obj);
            RadWindow.Confirm(new DialogParameters
            {
                Header = Strings.SystemIdViewModel_ConfirmHeader,
                Content = Strings.SystemIdViewModel_ConfirmContent,
                Owner = Application.Current.MainWindow as ContentControl,
                Closed = new EventHandler<WindowClosedEventArgs>(SetIdConfirmed),
            });
        }

        /// <summary>
        /// Send the system ids to host
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetIdConfirmed(object sender, WindowClosedEventArgs e)
        {
            // A dialog closed without a result (null) is treated the same as a refusal and nothing
            // is sent.
            if (e.DialogResult.HasValue)
            {
                if (e.DialogResult.Value)
                {
                    // Tuple order is A, B, dirno index; receivers of "SetSystemIDs" depend on this
                    // position order.
                    Tuple<int, int, int> message = new Tuple<int, int, int>(SystemAiD, 
                        SystemBiD, DirnoRangeIdx);
                    Messenger.Default.Send(message, "SetSystemIDs");
                }
            }
        }
        /// <summary>
        /// OkCommand executable status method.
        /// </summary>
        /// <param name="obj">This is the current instance of the window attached to the button.</param>
        /// <returns>bit flag indicating whether the command should be executable or not.</returns>
        private bool OkCommandCanExecute(object obj)
        {
            return ((SystemAiD != originalValues.systemAiD) ||
                (SystemBiD != originalValues.systemBiD) ||
                (DirnoRangeIdx != originalValues.dirnoIdx));
        }
        #endregion
        #region CancelCommand
        /// <summary>
        /// CancelCommand member variable.
        /// </summary>
        private RelayCommand<object> cancelCommand;
        /// <summary>
        /// CancelCommand property returns RelayCommand that determines behaviour when the WPF button is clicked.
        /// 
        /// This command has no exectable status.
        /// </summary>
        public RelayCommand<object> CancelCommand
        {
            get { return cancelCommand ??
                    (cancelCommand = new RelayCommand<object>(CancelCommandExecuted)); }
        }
        /// <summary>
        /// CancelCommand execution behaviour.
        /// </summary>
        /// <param name="obj">This is the current instance of the window attached to the button.</param>
        private static void CancelCommandExecuted(object obj)
        {
            CloseWindow(obj);
        }
        #endregion
        #endregion
        #region Helpers
        /// <summary>
        /// Closes a dialog window.
        /// </summary>
        /// <param name="obj">The current instance of the window.</param>
        private static void CloseWindow(object obj)
        {
            UIElement element = obj as UIElement;
            // Expects obj to be an element hosted inside a RadWindow; any other argument fails
            // here.
            element.GetVisualParent<RadWindow>().Close();
        }
        #endregion
    }
}
