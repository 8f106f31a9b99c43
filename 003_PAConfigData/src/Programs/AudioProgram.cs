using System;
using PAConfigData.Component;

namespace PAConfigData.Programs
{
    /// <summary>
    /// TODO
    /// </summary>
    [Serializable]
    public class AudioProgram : PaComponent
    {
    }
}
