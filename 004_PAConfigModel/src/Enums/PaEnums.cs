namespace PAConfigData.Enums
{
    /// <summary>
    /// Kinds of call.
    /// </summary>
    public enum CallTypes
    {
        CALL,
        ALARM,
        MESSAGE,
        PROGRAM,
        LIVE_SPEECH,
        LOCAL_MUTE,
        RECALL,
        TICK_TONE,
        LINE_MEASUREMENT,
        GENERAL_AUDIO
    }

    /// <summary>
    /// Kinds of device group in the system tree.
    /// </summary>
    public enum DeviceGroupType
    {
        Panel,
        Kit,
        Amplifier,
        BackupAmplifier
    }

    /// <summary>
    /// The level of a fault priority.
    /// </summary>
    public enum FaultPriorityLevel
    {
    }

    /// <summary>
    /// The kind of an audio source.
    /// </summary>
    public enum PaSource
    {
    }
}
