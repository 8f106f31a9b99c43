/*
 * Endpoint contract with a settable user name and a read-only description.
 */
using PAConfigData.Enums;

namespace PAConfigData.Interfaces
{
    public interface IEndpoint
    {
        string UserName { get; set; }
        string Description { get; }
    }
}
