using System.Windows.Media;

namespace PAConfig.Converters
{
    /// <inheritdoc />
    public class BoolToBrushConverter : BoolToValueConverter<Brush>
    {
    }
}
