using System;
using System.Xml.Serialization;
using PAConfigData.Component;

namespace PAConfigData.ActionCalls
{
    /// <summary>
    /// An action call of the component library (XML root "action_call"): dropped on the system, it
    /// adds action directory numbers (feature action) that inputs can call. Name is not
    /// serialized; the library takes it from the file.
    /// </summary>
    [Serializable, XmlRoot("action_call")]
    public class ActionCall : DirectoryDataComponent
    {
    }
}
