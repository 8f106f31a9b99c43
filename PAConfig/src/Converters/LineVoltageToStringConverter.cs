namespace PAConfig.Converters
{
    /// <summary>
    /// Maps the stored line voltage to its label and back; unknown values give null.
    /// </summary>
    public class LineVoltageToStringConverter : ValueLabelConverter
    {
        public LineVoltageToStringConverter()
            : base(Constants.voltage70Value, Constants.voltage70Label, Constants.voltage100Value, Constants.voltage100Label)
        {
        }
    }
}
