/*
 * Amplifier endpoint marked as non-backup by its constructor, adding an enabled flag, a backup
 * status, a BackupAmplifier string and a priority string.
 */
using PAConfigModel.Helpers;

namespace PAConfigModel.Models
{
    public class AmplifierEndpointItem : AmplifierEndpoint
    {                
        public AmplifierEndpointItem()
        {
            IsBackupAmplifier = false;
        }

        public bool Enabled { get; set; }
        public AmplifierBackupStatus BackupStatus { get; set; }
        public string BackupAmplifier { get; set; }
        public string Priority { get; set; }
    }
}
