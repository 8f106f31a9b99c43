/*
 * Models an event rule as a PaComponent whose Name is stored in a private struct and which raises
 * PropertyChanged whenever Name is set. The constructor fixes Category to EventRule, though the
 * setter can still change it, and Description only forwards to the base class.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using PAConfigData.Component;
using PAConfigData.Enums;

namespace PAConfigData.EventRules
{
    [Serializable]
    [XmlRoot("event_rule")]
    public class EventRule : PaComponent, ICloneable, INotifyPropertyChanged
    {
        [NonSerialized]
        private EventRuleData eventRuleData;

        public EventRule()
        {
            _category = ComponentCategory.EventRule;
            // Name starts as an empty string rather than null.
            eventRuleData = new EventRuleData
            {
                name = ""
            };
        }
        [XmlIgnore]
        public override string Name
        {
            get => eventRuleData.name;
            // Every set raises the notification, even when the new value equals the old one.
            set { eventRuleData.name = value; OnPropertyChanged("Name"); }
        }

        private struct EventRuleData
        {
            internal string name;
        }

        [ReadOnly(true)]
        [XmlIgnore]
        public string Feature { get; set; }

        [NonSerialized]
        private ComponentCategory _category;
        [Browsable(false)]
        public override ComponentCategory Category
        {
            get => _category;
            set => _category = value;
        }

        [XmlIgnore]
        [Browsable(false)]
        public override string Description
        {
            get
            {
                return base.Description;
            }

            set
            {
                base.Description = value;
            }

        }

        public object Clone()
        {
            // Shallow copy: the struct is copied by value, reference fields are shared, and
            // existing PropertyChanged subscribers carry over to the clone.
            return MemberwiseClone();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising when nothing has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
