/*
 * Tree node for an audio line whose user name comes from its dynamic device properties and whose
 * output-line flag notifies bindings on every set.
 */
using PAConfigData.Enums;
using PAConfigModel.Helpers;

namespace PAConfigModel.Models
{
    public class AgaLineItem : NodeItem
    {
        private bool _isOutputLine;

        public AgaLineItem(NodeItem parent) : base(parent) { }

        public string UserName
        {
            get { return DeviceProperties.username; }
        }

        public bool IsOutputLine
        {
            get { return _isOutputLine; }
            set
            {
                _isOutputLine = value;
                RaisePropertyChanged("IsOutputLine");
            }
        }
    }
}
