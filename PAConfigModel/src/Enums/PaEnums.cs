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
    /// The kind of an audio source. The names are the ones an output action's source filter
    /// stores in the configuration; all means no filter.
    /// </summary>
    public enum PaSource
    {
        all,
        source_line,
        source_output,
        source_alarm,
        source_msg,
        source_program,
        source_chime,
        source_tickt,
        source_linemonitor,
        local_mute,
        ExtSource
    }

    /// <summary>
    /// Kinds of group: zones, and the source groups that hold a program sequence
    /// (sequence_&lt;number&gt;).
    /// </summary>
    public enum GroupType
    {
        Zone,
        Source
    }

    /// <summary>
    /// Reference components (profiles) that tree nodes stand for.
    /// </summary>
    public enum ReferenceComponentType
    {
        DefaultVadSettings
    }
}
