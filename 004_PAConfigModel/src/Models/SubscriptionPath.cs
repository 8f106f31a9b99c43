namespace PAConfigModel.Models
{
    /// <summary>
    /// A ZAP subscription path that an output action follows (faults or warnings), with the name
    /// the editor shows for it.
    /// </summary>
    public class SubscriptionPath
    {
        public SubscriptionPath(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
