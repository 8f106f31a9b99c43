using System;
using System.Xml;
using System.Xml.Serialization;
using PAConfigData.Component;

namespace PAConfigData.Messages
{
    /// <summary>
    /// A recorded message of the component library (XML root "message") with its directory data.
    /// Name is not serialized; the library takes it from the file.
    /// </summary>
    [Serializable, XmlRoot("message")]
    public class Message : PaComponent
    {
        [XmlIgnore]
        public override string Name { get; set; }

        [XmlAnyElement("directorydata")]
        public XmlNode DirectoryData { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
