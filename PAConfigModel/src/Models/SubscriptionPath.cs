namespace PAConfigModel.Models
{
    /// <summary>
    /// A ZAP subscription path that an output action follows (faults or warnings), with the name
    /// the editor shows for it.
    /// </summary>
    public class SubscriptionPath : FeatureType
    {
        public SubscriptionPath(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
