/*
 * Represents an action component as a name and a category. Its configuration string is empty
 * unless a derived class overrides it.
 */
using System;
using System.Xml.Serialization;
using PAConfigData.Component;
using PAConfigData.Enums;

namespace PAConfigData.Actions
{
    public class Action : PaComponent
    {
        private string _name;
        private ComponentCategory _category;

        public Action()
        {
        }

        [XmlIgnore]
        public override string Name { get { return _name; } set { _name = value; } }
        [XmlIgnore]
        public bool AlreadyExists { get; set; }
        [XmlIgnore]
        public override string Description { get; set; }
        public override ComponentCategory Category
        {
            get { return _category; }
            set { _category = value; }
        }
        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// The base returns an empty string; derived classes can override it to return their own
        /// text.
        /// </summary>
        public virtual string GetConfigString()
        {
            return string.Empty;
        }
    }
}
