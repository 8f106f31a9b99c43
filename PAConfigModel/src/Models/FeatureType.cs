/*
 * Holds a name and a string value, both freely settable.
 */
namespace PAConfigModel.Models
{
    public class FeatureType
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
