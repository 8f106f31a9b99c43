/*
 * Mutable pair of a name string and a value string.
 */
namespace PAConfigModel.Models
{
    public class OnBusyOperator
    {
        public string Name
        {
            get;
            set;
        }
        public string Value
        {
            get;
            set;
        }
    }
}
