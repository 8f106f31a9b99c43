using System;
using PAConfigData.Enums;
using PAConfigData.Interfaces;

namespace PAConfigData.Component
{
    /// <summary>
    /// Base of the library components (devices, alarms, event rules, actions); each overrides Name
    /// and Category, and may override Description.
    /// </summary>
    [Serializable]
    public class PaComponent : IPaComponent
    {
        public virtual string Name { get; set; }
        public virtual string Description { get; set; }
        public virtual ComponentCategory Category { get; set; }
    }
}
