using System;
using System.Xml.Serialization;
using PAConfigData.Component;

namespace PAConfigData.Messages
{
    /// <summary>
    /// A recorded message of the component library (XML root "message") with its directory data.
    /// Name is not serialized; the library takes it from the file.
    /// </summary>
    [Serializable, XmlRoot("message")]
    public class Message : DirectoryDataComponent
    {
    }
}
