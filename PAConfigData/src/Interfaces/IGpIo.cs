/*
 * IGpi and IGpo each expose only a settable ushort Id (0 to 65535).
 */
namespace PAConfigData.Interfaces
{
    public interface IGpi
    {
        ushort Id { get; set; }
    }

    public interface IGpo
    {
        ushort Id { get; set; }
    }
}
