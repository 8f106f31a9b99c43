namespace PAConfigModel.Models
{
    /// <summary>
    /// A line input impedance: the name the editor shows and the value the configuration holds
    /// (high_imp, 600ohm).
    /// </summary>
    public class Impedance : FeatureType
    {
        public Impedance(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
