namespace PAConfigModel.Helpers
{
    /// <summary>
    /// Enum used to define the type of config project update being performed.
    /// </summary>
    public enum ConfigProjectUpdateType
    {
        Unknown,
        Updated,
        Added,
        Deleted,
        Renamed,
        Imported
    }
}
