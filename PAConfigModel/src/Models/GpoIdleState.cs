namespace PAConfigModel.Models
{
    /// <summary>
    /// Due to inconsistencies between GPO idle state options in new ExXp devices,
    /// an object that encapsulates a device's type idle state value and the internal, normalized value
    /// </summary>
    public class GpoIdleState
    {
        public GpoIdleState(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
