/*
 * Device endpoint with amplifier-specific fields: backup flag, registration system and subtype.
 */
namespace PAConfigModel.Models
{
    public class AmplifierEndpoint : DeviceEndpoint
    {
        public bool IsBackupAmplifier { get; set; }
        public string RegistrationSystem { get; set; }
        public string AmpSubtype { get; set; }
    }
}
