namespace PAConfig.Converters
{
    /// <summary>
    /// Maps the stored audio device mode to its label and back; unknown values give null.
    /// </summary>
    public class AudioDeviceModeToStringConverter : ValueLabelConverter
    {
        public AudioDeviceModeToStringConverter()
            : base(Constants.voiceValue, Constants.voiceLabel, Constants.hdAudioValue, Constants.hdAudioLabel)
        {
        }
    }
}
