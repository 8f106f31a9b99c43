/*
 * Declares one read-write string property, DataBase, and nothing else.
 */
namespace PAConfigData.Interfaces
{
    /// <summary>Implemented by DataRepository.</summary>
    public interface IDataRepository
    {
        string DataBase { get; set; }
    }
}
