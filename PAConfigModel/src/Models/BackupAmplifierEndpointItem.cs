/*
 * Amplifier endpoint marked as backup by its constructor, with an address and a TakenOver string.
 */
namespace PAConfigModel.Models
{
    public class BackupAmplifierEndpointItem : AmplifierEndpoint
    {
        public BackupAmplifierEndpointItem()
        {
            IsBackupAmplifier = true;
        }
      
        public string IpAddress { get; set; }
        public string TakenOver { get; set; }
        public bool ValidIpAddress
        {
            get
            {
                return !string.IsNullOrEmpty(IpAddress) && IpAddress != "0.0.0.0";
            }
        }
    }
}
