using PAConfigData.Enums;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// Values the view models share. The component types of location sound players are searched
    /// apart from the others; ReferenceComponentType names none of them, so the list is empty.
    /// </summary>
    static class SharedData
    {
        public static readonly ReferenceComponentType[] LocationSoundPlayerComponentTypes = { };
    }
}
