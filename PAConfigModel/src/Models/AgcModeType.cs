/*
 * Plain data holder pairing an AgcMode value with a display name and a description.
 */
using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    public class AgcModeType
    {
        #region Public Properties

        public string Name { get; set; }
        public AgcMode Mode { get; set; }
        public string Description { get; set; }

        #endregion Public Properties
    }
}
