/*
 * Carries a project name and the kind of change made to it. Both values are set only by the
 * constructor and are read-only outside the class.
 */
namespace PAConfigModel.Helpers
{
    public class ConfigProjectUpdatedEventArgs
    {

        public string Name { get; private set; }

        public ConfigProjectUpdateType ConfigProjectUpdateType { get; private set; }

        public ConfigProjectUpdatedEventArgs(string name, ConfigProjectUpdateType configProjectUpdateType)
        {
            Name = name;
            ConfigProjectUpdateType = configProjectUpdateType;
        }
    }
}
