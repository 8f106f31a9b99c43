namespace PAConfigModel.Interfaces
{
    /// <summary>
    /// Generic interface for line types.
    /// </summary>
    public interface IEndpoint
    {
        /// <summary>
        /// The unique identifier for the line.
        /// </summary>
        string Username { get; set; }
    }
}
