namespace PAConfig.Converters
{
    /// <summary>
    /// Maps the stored missing-device reporting value to its label and back; unknown values give null.
    /// </summary>
    public class MissingReportingToStringConverter : ValueLabelConverter
    {
        public MissingReportingToStringConverter()
            : base(Constants.inPrimaryValue, Constants.inPrimaryLabel, Constants.inBothValue, Constants.inBothLabel, Constants.noneValue, Constants.noneLabel)
        {
        }
    }
}
