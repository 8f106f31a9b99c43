using System;
using System.Security;
using System.Text;
using PAConfigData.Providers;

namespace PAConfigModel.Models
{
    /// <summary>
    /// This class holds/represents an "active_amp" item and it's related attributes or items
    /// </summary>
    public class ActiveAmp : ICloneable
    {
        /// <summary>
        /// Xpath used to get and adress the Active Amplifiers
        /// </summary>
        public string XPath { get; }

        /// <summary>
        /// Creates a new instance of Amp zone item
        /// </summary>
        /// <param name="xpath"></param>
        public ActiveAmp(string xpath)
        {
            this.XPath = xpath;
        }

        /// <summary>
        /// KID for the active Amplifier. This is the value of an item in the selected zone.
        /// </summary>
        public string Kid { get; set; }

        /// <summary>
        /// Active Amp Backup Username
        /// </summary>
        public string BackupAmpUsername { get; set; }

        /// <summary>
        /// Active Amp Backup GPO
        /// </summary>
        public string BackupAmpGpo { get; set; }

        /// <summary>
        /// Active Amp Username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Active Amp Display name
        /// </summary>
        public string Display { get; set; }

        /// <summary>
        /// Active Amp Priority
        /// </summary>
        public int? Priority { get; set; }

        /// <summary>
        /// Builds the XML string for Active Amplifier, based on the common XPath and KID for the specific Amplifier
        /// </summary>
        public string GetConfigString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<active_amp>");
            // The kid element is always written, empty when Kid is null; the other elements are
            // optional.
            sb.Append(string.Format("<kid>{0}</kid>", SecurityElement.Escape(Kid)));
            // Text values are XML-escaped before insertion, so characters such as < or & are
            // written as entities.
            if (!string.IsNullOrEmpty(this.Username)) sb.Append($"<username>{SecurityElement.Escape(Username)}</username>");
            if (!string.IsNullOrEmpty(this.Display)) sb.Append($"<display>{SecurityElement.Escape(Display)}</display>");
            if (this.Priority != null) sb.Append($"<priority>{Priority}</priority>");
            // The backup elements use a null check rather than an empty check, so an empty string
            // still writes an empty element.
            if (this.BackupAmpUsername != null) sb.Append($"<backup_amp_username>{SecurityElement.Escape(BackupAmpUsername)}</backup_amp_username>");
            if (this.BackupAmpGpo != null) sb.Append($"<backup_amp_gpo>{SecurityElement.Escape(BackupAmpGpo)}</backup_amp_gpo>");
            sb.Append("</active_amp>");
            return sb.ToString();
        }

        /// <summary>
        /// Clone this instance
        /// </summary>
        public object Clone()
        {
            // Shallow copy: XPath and all properties are copied by value, and strings are
            // immutable, so the clone is independent.
            return MemberwiseClone();
        }
    }
}
