/*
 * Wraps model items in editor view models and drives their commands as the UI would. Finish is
 * expected to send the item over Messenger.Default as an XPath and XML pair on a string token, and
 * Cancel to restore the stored values. The one test that listens for messages registers on the
 * shared static Messenger and unregisters in finally.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using PAConfig.ViewModel;
using PAConfigModel.Models;
using Telerik.Windows.Controls.Data.DataForm;
using Xunit;

namespace PAConfig.Tests.ViewModels
{
    /// <summary>
    /// An editor's Finish sends its item on the token and message type that ComponentViewModel
    /// registers for it (ComponentViewModel itself can't load under Mono: it holds WPF controls).
    /// </summary>
    public class EditorFinishTests
    {
        [Fact]
        public void PriorityMapFinishSendsTheOrderedLimitsDropsOneOutOfOrderAndCancelRestoresThem()
        {
            DispatcherHelper.Initialize();
            const string path = "/config_endpoints/endpoints/endpoint[username='__sip#1']/config/sip_trunk/priority_map";
            var editor = new PriorityMapEditorViewModel(new PriorityMapItem(null, "Priority map", path));
            var sent = new List<KeyValuePair<string, string>>();
            var listener = new object();
            // Messages arrive as key/value pairs, where the key is the item's XPath and the value
            // is its XML.
            Messenger.Default.Register<KeyValuePair<string, string>>(listener, "setSipPriorities", sent.Add);
            try
            {
                // Limits are set from non-urgent down to emergency, so each new one lies below the
                // one before: 10 < 20 < 30 < 40.
                editor.NonUrgentLimit = 40;
                editor.NormalLimit = 30;
                editor.UrgentLimit = 20;
                editor.EmergencyLimit = 10;
                editor.UrgentLimit = 35; // above normal: dropped
                Assert.True(editor.FinishCommand.CanExecute(null));
                editor.FinishCommand.Execute(null);

                // Exactly one message is expected. Its XML lists the limits from emergency to
                // non-urgent, and urgent keeps 20 because 35 was refused.
                var map = Assert.Single(sent);
                Assert.Equal(path, map.Key);
                Assert.Equal("<priority_map><emergency>10</emergency><urgent>20</urgent><normal>30</normal><non_urgent>40</non_urgent></priority_map>", map.Value);
                // After Finish the editor must report no pending changes.
                Assert.False(editor.PendingChanges);

                // Lowering two limits and cancelling brings every sent limit back.
                editor.EmergencyLimit = 5;
                editor.UrgentLimit = 8;
                editor.CancelCommand.Execute(null);
                // Cancel goes back to the values sent by the last Finish, not to the item's values
                // before editing.
                Assert.Equal(new[] { 10, 20, 30, 40 }, new[] { editor.EmergencyLimit, editor.UrgentLimit, editor.NormalLimit, editor.NonUrgentLimit });
            }
            finally
            {
                Messenger.Default.Unregister(listener);
            }
        }

        [Fact]
        public void GuiCancelRestoresTheSavedTimeoutAfterSwitchingItOff()
        {
            // The timeout starts at 120. Switching it off and then cancelling must turn it back on
            // and leave the item's timeout at 120.
            var item = new GuiItem(null, "GUI", "/config_endpoints/endpoints/endpoint[username='01100010']/config/gui") { Timeout = 120 };
            var editor = new GuiEditorViewModel(item);
            editor.TimeoutEnabled = false;
            editor.CancelCommand.Execute(null);

            Assert.True(editor.TimeoutEnabled);
            Assert.Equal(120, item.Timeout);
        }

        [Fact]
        public void DomainAddressCancelRestoresTheStoredUnicastRuleAndAddress()
        {
            var item = new DomainAddressItem(null) { XPath = "/config_endpoints/endpoints/endpoint[username='__config#A']/config/audio_network", MultiCastBaseAddress = "10.0.0.5", MultiCastRule = "multiplied_unicast" };
            var editor = new DomainAddressItemViewModel(item);
            // The setter refuses "multicast" by throwing ValidationException. A Cancel edit-ended
            // event then restores both the stored rule and the stored address.
            Assert.Throws<ValidationException>(() => editor.MultiCastRule = "multicast");
            editor.EditEndedCommand.Execute(new EditEndedEventArgs(EditAction.Cancel));

            Assert.Equal("multiplied_unicast", editor.MultiCastRule);
            Assert.Equal("10.0.0.5", editor.MultiCastBaseAddress);
        }

        [Fact]
        public void FanControllerRefusesAnOutOfRangeTemperatureAndTellsTheGridTheKeptValue()
        {
            var item = new FanControllerItem(null) { temp_alarm_high_on = 65 };
            var editor = new FanControllerViewModel(item);
            var raised = new List<string>();
            editor.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            // 90 is out of range. The item keeps 65, but PropertyChanged is still raised exactly
            // once for the property, so a bound grid rereads the kept value.
            editor.temp_alarm_high_on = 90;

            Assert.Equal(65, item.temp_alarm_high_on);
            Assert.Equal(new[] { nameof(editor.temp_alarm_high_on) }, raised);
        }

        [Fact]
        public void AgaLineDeletingOneOfTwoProgramsLeavesTheOthersNameAsTheComment()
        {
            var line = new AgaLineItem(null);
            var kept = new PaProgram("Lobby", 2, 1);
            line.AudioPrograms.Add(new PaProgram("Music", 1, 1));
            line.AudioPrograms.Add(kept);
            // With two programs the comment reads "Multiple Programs...". Deleting the selected
            // first program leaves one, and the comment must become that program's name, "Lobby".
            line.UserComment = "Multiple Programs...";
            var editor = new AgaLineViewModel(line) { SelectedAudioProgram = line.AudioPrograms[0] };
            editor.DeleteAudioProgram.Execute(null);

            Assert.Equal(new[] { kept }, line.AudioPrograms);
            Assert.Equal("Lobby", line.UserComment);
        }
    }
}
