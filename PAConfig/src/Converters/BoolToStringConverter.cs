namespace PAConfig.Converters
{
    /// <inheritdoc />
    public class BoolToStringConverter : BoolToValueConverter<string>
    {
    }
}
