/*
 * Pairs a display name with an ActionTrigger value for GPI trigger choices.
 */
using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    public class GpiTrigger
    {
        public string Name
        {
            get;
            set;
        }
        public ActionTrigger Trigger
        {
            get;
            set;
        }
    }
}
