namespace PAConfigModel.Models
{
    /// <summary>
    /// An external audio source of the system directory: its directory number and name.
    /// EndEdit reports "ExternalSource" so the editor stores the entry.
    /// </summary>
    public class ExternalSource : DirectoryNumberEntry
    {
        public ExternalSource() : base("ExternalSource")
        {
        }
    }
}
