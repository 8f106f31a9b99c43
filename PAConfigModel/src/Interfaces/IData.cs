/*
 * Contract for a holder exposing one readable, writable value of type T.
 */
namespace PAConfigModel.Interfaces
{
    public interface IData<T>
    {
        T Data { get; set; }
    }
}
