using System.Collections.Generic;
using System.Xml.Serialization;
using PAConfigModel.Interfaces;

namespace PAConfigModel.Models
{
    /// <summary>
    /// A collection of Endpoints. This can also be used without wrapping domain element,
    /// will just have empty properties...
    /// </summary>
    public class Domain : IDomain
    {
        public List<IEndpoint> Endpoints
        {
            get;
            set;
        }

        [XmlElement(ElementName = "device_description")]
        public string Description
        {
            get;
            set;
        }

        [XmlElement(ElementName = "name")]
        public string Name
        {
            get;
            set;
        }
    }
}
