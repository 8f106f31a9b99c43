namespace PAConfigData.Enums
{
    /// <summary>Kind of a library component (see PaComponent).</summary>
    public enum ComponentCategory
    {
        Device,
        Alarm,
        EventRule
    }
}
