using System;
using PAConfigData.Component;

namespace PAConfigData.ActionCalls
{
    /// <summary>
    /// TODO
    /// </summary>
    [Serializable]
    public class ActionCall : PaComponent
    {
    }
}
