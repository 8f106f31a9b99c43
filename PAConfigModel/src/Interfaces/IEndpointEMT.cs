using PAConfigModel.Models;

namespace PAConfigModel.Interfaces
{
    /// <summary>
    /// Interface for endpoint types that are EMT.
    /// </summary>
    public interface IEndpointEMT : IEndpoint
    {
        /// <summary>
        /// Display name property.
        /// </summary>
        string DisplayName { get; set; }
    }
}
