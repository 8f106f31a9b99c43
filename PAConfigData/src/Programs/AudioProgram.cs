using System;
using System.Xml.Serialization;
using PAConfigData.Component;

namespace PAConfigData.Programs
{
    /// <summary>
    /// An audio program (XML root "program"): a component of the library that is dropped on an
    /// audio line, or a program of the system with its directory number (Feature, 95...) and the
    /// endpoint that plays it. Name is not serialized; the library takes it from the file.
    /// </summary>
    [Serializable, XmlRoot("program")]
    public class AudioProgram : DirectoryDataComponent
    {
        [XmlElement("feature")]
        public string Feature { get; set; }

        [XmlElement("endpoint")]
        public string Endpoint { get; set; }
    }
}
