using PAConfigModel.Models;

namespace PAConfigModel.Interfaces
{
    /// <summary>
    /// Interface to be inherited by all Products added to the configuration tool.
    /// Made so product configs can make calls to access utilities located within Config Tool.
    /// </summary>
    public interface IProduct
    {
        void onViewExpand(NodeItem item);
        void onNew(NodeItem item);
    }
}
