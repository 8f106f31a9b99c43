using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Gurock.SmartInspect;
using PACommon;
using PAConfigData.ActionCalls;
using PAConfigData.Actions;
using PAConfigData.Alarms;
using PAConfigData.Component;
using PAConfigData.Devices;
using PAConfigData.Interfaces;
using PAConfigData.Messages;
using PAConfigData.Programs;

namespace PAConfigData.Providers
{
    /// <summary>
    /// The component library: the devices, input and output actions, alarms, messages, programs,
    /// action calls and external connections that can be dropped on the configuration. Each is
    /// one XML file in its folder below the installed Components folder
    /// (CommonApplicationData\Daltelix Syririx\Exigo\&lt;main version&gt;\Components); a
    /// component's name is its file name. Every call reads the files again; a file that cannot be
    /// read is logged and left out.
    /// </summary>
    public class ComponentsProvider<T> where T : PaComponent
    {
        public static ComponentsProvider<T> Instance { get; } = new ComponentsProvider<T>();

        public ComponentsProvider()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"Daltelix Syririx\Exigo", CommonFunctions.GetEMTMainVersion(), "Components"))
        {
        }

        public ComponentsProvider(string componentsFolder)
        {
            ComponentsFolder = componentsFolder;
        }

        public string ComponentsFolder { get; }

        public Collection<PaDevice> GetDevices() => Deserialize<PaDevice>("Devices");

        public Collection<PaAlarm> GetAlarms() => Deserialize<PaAlarm>("Alarms");

        public Collection<Message> GetMessages() => Deserialize<Message>("Messages");

        public Collection<AudioProgram> GetAudioPrograms() => Deserialize<AudioProgram>("Programs");

        public Collection<ActionCall> GetActionCalls() => Deserialize<ActionCall>("ActionCalls");

        /// <summary>
        /// The input actions; each file is the action element (named as the setup action) with
        /// the settings the editor offers and their defaults.
        /// </summary>
        public Collection<InputAction> GetInputActions() => Read("InputActions", (name, root) =>
        {
            var action = InputAction.FromConfig(root);
            action.Name = name;
            action.SetDescription();
            return action;
        });

        /// <summary>
        /// The output actions; each file is a gpo_function element with the settings the editor
        /// offers and their defaults.
        /// </summary>
        public Collection<OutputAction> GetOutputActions() => Read("OutputActions", (name, root) =>
        {
            var action = OutputAction.FromConfig(root);
            action.Name = name;
            action.SetDescription();
            return action;
        });

        /// <summary>
        /// The external connections: external fault sources and Flowires.
        /// </summary>
        public Collection<IPaComponent> GetExternals()
        {
            var externals = new Collection<IPaComponent>();
            foreach (var folder in new[] { "ExternalFaultSources", "Flowires" })
            {
                foreach (var component in Read(folder, (name, root) => new PaComponent { Name = name, Description = folder }))
                {
                    externals.Add(component);
                }
            }
            return externals;
        }

        public List<string> GetAlarmsList() => GetAlarms().Select(a => a.Name).ToList();

        public List<string> GetZonesList() => Names("Zones");

        public List<string> GetSystemsList() => Names("Systems");

        public List<string> GetUserDefinedList() => Names("UserDefined");

        private Collection<TItem> Deserialize<TItem>(string folder) where TItem : PaComponent
        {
            var serializer = new XmlSerializer(typeof(TItem));
            return Read(folder, (name, root) =>
            {
                using (var reader = root.CreateReader())
                {
                    var item = (TItem)serializer.Deserialize(reader);
                    item.Name = name;
                    return item;
                }
            });
        }

        private Collection<TItem> Read<TItem>(string folder, Func<string, XElement, TItem> create)
        {
            var items = new Collection<TItem>();
            foreach (var file in Files(folder))
            {
                try
                {
                    items.Add(create(Path.GetFileNameWithoutExtension(file), XElement.Load(file)));
                }
                catch (Exception ex)
                {
                    SiAuto.Main.LogException("Component " + file, ex);
                }
            }
            return items;
        }

        private List<string> Names(string folder)
        {
            return Files(folder).Select(Path.GetFileNameWithoutExtension).ToList();
        }

        private IEnumerable<string> Files(string folder)
        {
            var path = Path.Combine(ComponentsFolder, folder);
            return Directory.Exists(path) ? Directory.GetFiles(path, "*.xml").OrderBy(f => f, StringComparer.OrdinalIgnoreCase) : Enumerable.Empty<string>();
        }
    }
}
