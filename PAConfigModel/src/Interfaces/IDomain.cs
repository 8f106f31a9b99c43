/*
 * Config object contract adding a readable, writable Name to Description.
 */
namespace PAConfigModel.Interfaces
{
    public interface IDomain : IConfigBase
    {
        string Name { get; set; }
    }
}
