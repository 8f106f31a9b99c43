namespace PAConfig.Converters
{
    /// <summary>
    /// Maps the stored syslog mode to its label and back; unknown values give null.
    /// </summary>
    public class SyslogModeToStringConverter : ValueLabelConverter
    {
        public SyslogModeToStringConverter()
            : base(Constants.minimumLogValue, Constants.minimumLogLabel, Constants.detailedLogValue, Constants.detailedLogLabel)
        {
        }
    }
}
