/*
 * Pairs a display name with an OnAlarmCancel value; both can be set freely.
 */
using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    public class OnAlarmAction
    {
        public string Name
        {
            get;
            set;
        }
        public OnAlarmCancel Action
        {
            get;
            set;
        }
    }
}
