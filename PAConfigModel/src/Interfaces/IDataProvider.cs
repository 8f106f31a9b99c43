namespace PAConfigModel.Interfaces
{
    /// <summary>
    /// A mutable source list that a view can add to, remove from and clear.
    /// </summary>
    public interface IDataProvider
    {
        /// <summary>
        /// Add a data object to the source list.
        /// </summary>
        /// <param name="dataObject"></param>
        void AddDataObject(object dataObject);

        /// <summary>
        /// Remove a object from the source list.
        /// </summary>
        /// <param name="dataObject"></param>
        void DeleteDataObject(object dataObject);

        /// <summary>
        /// Clear the source list.
        /// </summary>
        void Reset();
    }
}
