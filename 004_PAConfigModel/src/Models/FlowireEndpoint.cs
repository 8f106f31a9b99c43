using System.ComponentModel;

namespace PAConfigModel.Models
{
    /// <summary>
    /// TODO
    /// </summary>
    public class FlowireEndpoint : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
