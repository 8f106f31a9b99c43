/*
 * Pairs a display name with an ActionTrigger value for key trigger choices.
 */
using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    public class KeyTrigger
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
