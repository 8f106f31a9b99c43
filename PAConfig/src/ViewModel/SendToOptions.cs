/*
 * Represents one selectable send target for the transfer view, pairing a SendToOption value with a
 * display title and a selection flag that notifies bound views when it changes.
 */
using GalaSoft.MvvmLight;
using PACommon;

namespace PAConfig.ViewModel
{
    public class SendToOptions : ViewModelBase
    {
        public SendToOption Option { get; set; }

        public string Title { get; set; }

        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }
    }
}
