using System;
using PAConfigData.Component;

namespace PAConfigData.Messages
{
    /// <summary>
    /// TODO
    /// </summary>
    [Serializable]
    public class Message : PaComponent
    {
    }
}
