/*
 * Holds a Region and Zone string pair. The parameterless constructor starts both as empty strings,
 * and the other one stores its arguments unchanged, null included.
 */
namespace PAConfigModel.Models
{
    public class NtpZone
    {
        public string Region { get; set; }
        public string Zone { get; set; }

        public NtpZone()
        {
            Region = string.Empty;
            Zone = string.Empty;
        }
        public NtpZone(string region, string zone)
        {
            Region = region;
            Zone = zone;
        }
    }
}
