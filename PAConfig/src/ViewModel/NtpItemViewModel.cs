using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using PACommon;
using PAConfigModel.Models;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// Editor of a device's time settings (NtpItemView): on or off, region and zone. Each change is
    /// written to the item and sent on "saveNtpSettings", where the component view model stores
    /// the item's configuration string.
    /// </summary>
    public class NtpItemViewModel : ViewModelBase
    {
        private readonly NtpItem _ntpItem;

        public NtpItemViewModel(NtpItem ntpItem)
        {
            _ntpItem = ntpItem;
        }

        public string RootHeader => _ntpItem.ConfigurationViewHeader;

        public IEnumerable<string> Regions => CommonFunctions.GetNtpRegions();

        public bool Enabled
        {
            get { return _ntpItem.Enabled; }
            set
            {
                if (_ntpItem.Enabled == value) return;
                _ntpItem.Enabled = value;
                Save(nameof(Enabled));
            }
        }

        public string Region
        {
            get { return _ntpItem.Region; }
            set
            {
                if (_ntpItem.Region == value) return;
                _ntpItem.Region = value;
                Save(nameof(Region));
            }
        }

        public string Zone
        {
            get { return _ntpItem.Zone; }
            set
            {
                if (_ntpItem.Zone == value) return;
                _ntpItem.Zone = value;
                Save(nameof(Zone));
            }
        }

        private void Save(string propertyName)
        {
            RaisePropertyChanged(propertyName);
            Messenger.Default.Send(_ntpItem, "saveNtpSettings");
        }
    }
}
