/*
 * Exposes the shared component provider's devices, actions, programs, messages, alarms, externals,
 * action calls and name lists as read-only properties for data binding. Each property asks the
 * provider the first time it is read and then keeps the result in a private field, so later reads
 * return the same reference without querying again. Devices and input actions are also offered as
 * grouped, sorted collection views for list displays.
 */
using System.ComponentModel;
using System.Windows.Data;
using PAConfigData.Interfaces;
using GalaSoft.MvvmLight;
using PAConfigData.Actions;
using PAConfigData.Alarms;
using PAConfigData.Component;
using PAConfigData.Devices;
using PAConfigData.Messages;
using PAConfigData.Programs;
using PAConfigData.Providers;
using System.Collections.Generic;
using PAConfigData.ActionCalls;
using System.Collections.ObjectModel;

namespace PAConfig.ViewModel
{
    public class ComponentLibraryViewModel : ViewModelBase
    {
        /// <summary>
        /// Taken from the provider's singleton Instance, so every instance of this view model reads
        /// from the same source.
        /// </summary>
        private readonly ComponentsProvider<PaComponent> _componentsProvider;
        /// <summary>
        /// Each of these fields starts null and is filled the first time its property is read; a
        /// null result from the provider leaves it null, so the next read queries the provider
        /// again.
        /// </summary>
        private List<string> _alarmsList;
        private List<string> _zonesList;
        private List<string> _systemsList;
        private List<string> _userDefinedList;
        private Collection<OutputAction> _outputActions;
        private Collection<InputAction> _inputActions;
        private Collection<AudioProgram> _audioPrograms;
        private Collection<Message> _messages;
        private Collection<PaAlarm> _alarms;
        private Collection<PaDevice> _devices;
        private ListCollectionView _deviceView;
        private ListCollectionView _inputActionView;
        private Collection<ActionCall> _actionCalls;
        private Collection<IPaComponent> _externals;

        public ComponentLibraryViewModel()
        {
            _componentsProvider = ComponentsProvider<PaComponent>.Instance;
        }

        /// <summary>
        /// Built once on first read. It groups devices by DeviceGroup, then sorts within each group
        /// by SortOrder and then by Name. For example, two devices in one group that both have
        /// SortOrder 1 are listed alphabetically.
        /// </summary>
        public ListCollectionView DeviceCollectionView
        {
            get
            {
                return _deviceView ?? (_deviceView = new ListCollectionView(_componentsProvider.GetDevices())
                {
                    GroupDescriptions = {new PropertyGroupDescription(nameof(PaDevice.DeviceGroup))},
                    SortDescriptions =
                    {
                        new SortDescription(nameof(PaDevice.SortOrder), ListSortDirection.Ascending),
                        new SortDescription(nameof(PaComponent.Name), ListSortDirection.Ascending)
                    }
                });
            }
        }

        /// <summary>
        /// Built once on first read, grouping input actions by InputActionGroup and sorting each
        /// group by UserComment in ascending order.
        /// </summary>
        public ListCollectionView InputActionCollectionView
        {
            get
            {
                return _inputActionView ?? (_inputActionView = new ListCollectionView(_componentsProvider.GetInputActions())
                {
                    GroupDescriptions = {new PropertyGroupDescription(nameof(InputAction.InputActionGroup))},
                    SortDescriptions = {new SortDescription(nameof(InputAction.UserComment), ListSortDirection.Ascending)}
                });
            }
        }

        /// <summary>
        /// After the first read these lazy properties hand back the cached collection, so later
        /// reads reflect the provider only through that same reference.
        /// </summary>
        public IEnumerable<PaDevice> Devices => _devices ?? (_devices = _componentsProvider.GetDevices());

        public IEnumerable<InputAction> InputActions => _inputActions ?? (_inputActions = _componentsProvider.GetInputActions());

        public IEnumerable<OutputAction> OutputActions => _outputActions ?? (_outputActions = _componentsProvider.GetOutputActions());

        public IEnumerable<AudioProgram> AudioPrograms => _audioPrograms ?? (_audioPrograms = _componentsProvider.GetAudioPrograms());

        public IEnumerable<Message> Messages => _messages ?? (_messages = _componentsProvider.GetMessages());

        public List<string> AlarmsList => _alarmsList ?? (_alarmsList = _componentsProvider.GetAlarmsList());

        public IEnumerable<PaAlarm> Alarms => _alarms ?? (_alarms = _componentsProvider.GetAlarms());

        public IEnumerable<IPaComponent> Externals => _externals ?? (_externals = _componentsProvider.GetExternals());

        public List<string> ZonesList => _zonesList ?? (_zonesList = _componentsProvider.GetZonesList());

        public List<string> SystemsList => _systemsList ?? (_systemsList = _componentsProvider.GetSystemsList());

        public List<string> UserDefinedList => _userDefinedList ?? (_userDefinedList = _componentsProvider.GetUserDefinedList());

        public IEnumerable<ActionCall> ActionCalls => _actionCalls ?? (_actionCalls = _componentsProvider.GetActionCalls());
    }
}
