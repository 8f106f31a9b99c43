/*
 * Keeps a Flowire endpoint's directory number and name in a struct that Backup, Restore and
 * DropBackup copy as a whole to roll back an edit. The delayed missing report flag is a separate
 * field, and RequestDelayMissingReportCallBack sets it from the stored text.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using PAConfigModel.Interfaces;

namespace PAConfigModel.Models
{
    /// <summary>
    /// A Flowire endpoint: its directory number and name, and whether its missing report is delayed (do_missing_debounce).
    /// EndEdit reports "Flowire" so the editor stores the entry.
    /// </summary>
    public class FlowireEndpoint : EditableEntry
    {
        struct EndpointData
        {
            internal string username;
            internal string displayName;
        }
        private EndpointData endpointData;
        private EndpointData backupData;

        /// <summary>
        /// Both texts start empty rather than null, so bound editors never see null.
        /// </summary>
        public FlowireEndpoint() : base("Flowire")
        {
            endpointData = new EndpointData { username = "", displayName = "" };
        }

        [Display(Name = "Dirno"), Required]
        public string Username
        {
            get => endpointData.username;
            set
            {
                endpointData.username = value;
                OnPropertyChanged(nameof(Username));
            }
        }

        [Display(Name = "Name"), Required]
        public string DisplayName
        {
            get => endpointData.displayName;
            set
            {
                endpointData.displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// This flag is kept outside endpointData, so Backup and Restore do not cover it.
        /// </summary>
        private bool doMissingDebounce;

        [Display(Name = "Delay Missing Report")]
        public bool DoMissingDebounce
        {
            get => doMissingDebounce;
            set
            {
                doMissingDebounce = value;
                OnPropertyChanged(nameof(DoMissingDebounce));
            }
        }

        /// <summary>
        /// Takes the stored do_missing_debounce value; anything but a boolean text counts as
        /// false.
        /// </summary>
        public void RequestDelayMissingReportCallBack(string receivedData)
        {
            // bool.TryParse ignores case and surrounding spaces, so "True" and " true " give true,
            // while "1", "yes", an empty string or null give false.
            DoMissingDebounce = bool.TryParse(receivedData, out var value) && value;
        }

        protected override void Backup() => backupData = endpointData;

        /// <summary>
        /// Copies the saved copy back, then reassigns both properties so each raises
        /// PropertyChanged for the view.
        /// </summary>
        protected override void Restore()
        {
            endpointData = backupData;
            Username = endpointData.username;
            DisplayName = endpointData.displayName;
        }

        protected override void DropBackup() => backupData = new EndpointData();
    }
}
