using PAConfigData.Enums;

namespace PAConfigModel
{
    /// <summary>
    /// Data the view models share about the reference components.
    /// </summary>
    public static class SharedData
    {
        /// <summary>
        /// The reference components that stand for location sound players, whose default VAD
        /// settings are searched apart from the others in the grouped tree. The tree has none of
        /// its own kind yet.
        /// </summary>
        public static readonly ReferenceComponentType[] LocationSoundPlayerComponentTypes = { };
    }
}
