namespace PAConfigData.Actions
{
    /// <summary>
    /// The kinds of map action that the GPI action editor (GpiEditor) shows parameters for,
    /// matched against the current action's Id.
    /// </summary>
    public enum RadMapActions
    {
        User,
        ModifyId,
        Zone,
        Group
    }

    /// <summary>
    /// The user actions among them that the editor shows parameters for.
    /// </summary>
    public enum RadMapUserActions
    {
        Alarm,
        ChangeSource
    }
}
