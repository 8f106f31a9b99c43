/*
 * Plain data holder pairing an AlarmActivation trigger value with a display name.
 */
using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    public class AlarmActivator
    {
        #region Public Properties

        public string Name { get; set; }
        public AlarmActivation Trigger { get; set; }

        #endregion Public Properties
    }
}
