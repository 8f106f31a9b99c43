/*
 * Code-behind for the system settings view, which works against a SystemItemViewModel as its data
 * context. Each list's Loaded handler selects the first entry of the matching collection on the
 * view model. It then sets one of the view model's pending-changes flags to false. Mouse-wheel
 * input on the panel bar is routed by hand to the enclosing scroll viewer.
 */
using System.Windows;
using System.Windows.Controls;
using PAConfig.ViewModel;
using Telerik.Windows.Controls;
using System.Collections.Generic;
using PAConfigModel.Models;
using PAConfigData.Alarms;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for SystemItemView.xaml
    /// </summary>
    public partial class SystemItemView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SystemItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Same pattern as the other list handlers: pick the first item, then clear a flag. The
        /// clear runs after the selection, so whatever the selection does to the flag, the handler
        /// leaves it false.
        /// </summary>
        private void AlarmList_Loaded(object sender, RoutedEventArgs e)
        {
            // With no data context there is nothing to select or reset, so the handler does
            // nothing.
            if (DataContext == null)
                return;

            // select the first alarm in list
            var alarms = (DataContext as SystemItemViewModel).AlarmSource;

            // AlarmSource is not null-checked, so it must exist when the list loads. SelectItems
            // takes a collection, so the first item is wrapped in a one-element list. An empty
            // source still gets its flag cleared.
            if (alarms.Count > 0)
                this.alarmList.SelectionHelper.SelectItems(new List<PaAlarm>() { alarms[0] });

            (DataContext as SystemItemViewModel).PendingAlarmChanges = false;
        }

        /// <summary>
        /// This handler clears PendingAlarmChanges, the same flag the alarm handler clears.
        /// </summary>
        private void MessageList_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
                return;

            // select the first message in list
            var messages = (DataContext as SystemItemViewModel).MessageSource;

            if (messages.Count > 0)
                this.messageList.SelectionHelper.SelectItems(new List<MessageAudioSource>() { messages[0] });

            (DataContext as SystemItemViewModel).PendingAlarmChanges = false;
        }

        /// <summary>
        /// Like the message handler, this one clears PendingAlarmChanges rather than a flag of its
        /// own.
        /// </summary>
        private void ProgramList_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
                return;

            // select the first program in list
            var programs = (DataContext as SystemItemViewModel).ProgramSource;

            if (programs.Count > 0)
                this.programList.SelectionHelper.SelectItems(new List<AudioSource>() { programs[0] });

            (DataContext as SystemItemViewModel).PendingAlarmChanges = false;
        }

        /// <summary>
        /// LocalMuteSource must be non-null here, because only the count is checked.
        /// </summary>
        private void LocalMuteList_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
                return;

            // select the first mute in list
            var mutes = (DataContext as SystemItemViewModel).LocalMuteSource;

            if (mutes.Count > 0)
                this.localMuteList.SelectionHelper.SelectItems(new List<AudioSource>() { mutes[0] });

            (DataContext as SystemItemViewModel).PendingLocalMuteChanges = false;
        }

        private void ChimeList_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
                return;

            // select the first chime in list
            var chimes = (DataContext as SystemItemViewModel).ChimeSource;

            // Unlike the alarm, message, program and mute handlers, this one accepts a null
            // ChimeSource and then only clears the flag.
            if ((chimes != null) && (chimes.Count > 0))
                this.chimeList.SelectionHelper.SelectItems(new List<MessageAudioSource>() { chimes[0] });

            (DataContext as SystemItemViewModel).PendingChimeChanges = false;
        }

        private void ExternalDeviceList_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
                return;


            // select the first external device in list
            var devices = (DataContext as SystemItemViewModel).ExternalDeviceSource;

            // A null or empty ExternalDeviceSource skips the selection but still clears
            // PendingExternalDeviceChanges.
            if ((devices != null) && (devices.Count > 0))
                this.externalDeviceList.SelectionHelper.SelectItems(new List<ExternalEndpoint>() { devices[0] });

            (DataContext as SystemItemViewModel).PendingExternalDeviceChanges = false;
        }

        private void FlowireList_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
                return;

            // select the first Flowire device in list
            var devices = (DataContext as SystemItemViewModel).FlowireSource;

            if ((devices != null) && (devices.Count > 0))
                this.flowireList.SelectionHelper.SelectItems(new List<FlowireEndpoint>() { devices[0] });

            (DataContext as SystemItemViewModel).PendingFlowireChanges = false;
        }

        private void ExternalSourceList_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
                return;


            // select the first external source in list
            var sources = (DataContext as SystemItemViewModel).ExternalSourcesSource;

            if ((sources != null) && (sources.Count > 0))
                this.externalSourceList.SelectionHelper.SelectItems(new List<ExternalSource>() { sources[0] });

            (DataContext as SystemItemViewModel).PendingExternalSourceChanges = false;
        }

        /// <summary>
        /// Passing true as the last argument makes the handler run even for wheel events that an
        /// inner control has already marked handled.
        /// </summary>
        private void SystemScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            SystemPanelBar.AddHandler(
              MouseWheelEvent,
              new RoutedEventHandler(SystemPanelMouseWheelHandler),
              true
            );
        }

        private void SystemPanelMouseWheelHandler(object sender, RoutedEventArgs e)
        {
            // The cast holds because this handler is only registered for MouseWheelEvent.
            var p = ((System.Windows.Input.MouseWheelEventArgs)e).Delta;
            var v = SystemScrollViewer.VerticalOffset;
            // Delta is positive for wheel-up. A delta of 120 at offset 300 asks for offset 180, so
            // the content scrolls up by the delta.
            SystemScrollViewer.ScrollToVerticalOffset(v - p);
        }
    }
}
