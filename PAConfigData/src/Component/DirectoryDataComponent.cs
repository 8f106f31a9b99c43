using System;
using System.Xml;
using System.Xml.Serialization;

namespace PAConfigData.Component
{
    /// <summary>
    /// A library component that carries the directory data it adds (action calls, messages,
    /// programs). Name is not serialized; the library takes it from the file.
    /// </summary>
    [Serializable]
    public abstract class DirectoryDataComponent : PaComponent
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
