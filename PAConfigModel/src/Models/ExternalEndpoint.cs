using PAConfigModel.Interfaces;

namespace PAConfigModel.Models
{
    /// <summary>
    /// An external device (external fault source) of the system directory: its directory number and name.
    /// EndEdit reports "ExternalEndpoint" so the editor stores the entry.
    /// </summary>
    public class ExternalEndpoint : DirectoryNumberEntry, IEndpointEMT
    {
        public ExternalEndpoint() : base("ExternalEndpoint")
        {
        }
    }
}
