using System.Collections.Generic;

namespace PAConfigModel.Models
{
    /// <summary>
    /// The content of a licence file, as LicenseFileService reads it once its signature is checked.
    /// </summary>
    public class LicenseFileItem
    {
        public bool IsValidLicenseFile { get; set; }
        public string Signature { get; set; }
        public string Version { get; set; }
        public string Date { get; set; }
        public string CustomerId { get; set; }
        public string PartnerId { get; set; }
        public string ServerMac { get; set; }
        public string EmtId { get; set; }
        public List<LicenseFeature> LicenseFeatures { get; set; }
    }

    /// <summary>
    /// One licensed feature and its quantity.
    /// </summary>
    public class LicenseFeature
    {
        public string Feature { get; set; }
        public string Description { get; set; }
        public int Quantity { get; set; }
    }
}
