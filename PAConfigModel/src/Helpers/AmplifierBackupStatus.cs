namespace PAConfigModel.Helpers
{
    /// <summary>
    /// Enum to define the state of the amplifier backup state
    /// </summary>
    public enum AmplifierBackupStatus
    {
        Unknown,
        Available,
        BackedUp
    }

    /// <summary>
    /// The two actions that can be taken on a backup amplifier.
    /// </summary>
    public enum BackupAmplifierAction
    {
        takeover,
        release
    }
}
