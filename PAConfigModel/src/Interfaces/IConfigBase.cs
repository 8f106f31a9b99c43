/*
 * Contract for config objects exposing a readable, writable Description.
 */
namespace PAConfigModel.Interfaces
{
    public interface IConfigBase
    {
        string Description { get; set; }
    }
}
