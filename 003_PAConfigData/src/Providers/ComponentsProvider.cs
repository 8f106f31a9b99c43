using System.Collections.Generic;
using System.Collections.ObjectModel;
using PAConfigData.Component;

namespace PAConfigData.Providers
{
    /// <summary>
    /// TODO
    /// </summary>
    public class ComponentsProvider<T> where T : PaComponent
    {
        public static ComponentsProvider<T> Instance { get; } = new ComponentsProvider<T>();
    }
}
