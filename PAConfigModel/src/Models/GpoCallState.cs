/*
 * Immutable name and value pair for a GPO call state; ToString returns Name, so lists show it
 * while Value is kept alongside.
 */
namespace PAConfigModel.Models
{
    public class GpoCallState
    {
        public GpoCallState(string name, string value)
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
