/*
 * Holds three system strings, SysName, SysLocation and SysContact, in a private struct and runs
 * IEditableObject transactions over them. BeginEdit copies the live struct into a backup,
 * CancelEdit copies the backup fields back, and EndEdit drops the backup. An inTxn flag keeps the
 * first snapshot when BeginEdit is called again, and makes Cancel or End without a Begin do
 * nothing. Setters write straight into the live struct and notify on every set. Cleanup cancels
 * any open edit before the base cleanup runs.
 */
using GalaSoft.MvvmLight;
using PAConfigData;
using System.ComponentModel.DataAnnotations;


namespace PAConfigModel.Models
{
    public class Mib2Item : NodeItem, System.ComponentModel.IEditableObject
    {
        public Mib2Item(NodeItem parent) : base(parent) 
        { 
            // All three strings start as "" rather than null, so the getters return empty text
            // until a value is set.
            mibData = new Mib2Data();
            mibData.sysName = "";
            mibData.sysLocation = "";
            mibData.sysContact = "";
        }

        public override void Cleanup()
        {
            // Cancelling first rolls back any edit begun but not ended, so the values left after
            // cleanup are the last committed ones.
            this.CancelEdit();
            base.Cleanup();
        }
        #region Constructors

        /// <summary>
        /// Because this is a struct, one assignment copies all three fields. That is what lets
        /// BeginEdit take its snapshot in one step.
        /// </summary>
        private struct Mib2Data
        {
            internal string sysName;
            internal string sysLocation;
            internal string sysContact;
        }


        #endregion

        #region Properties
        /// <summary>
        /// Sets and gets the sysName property.
        /// </summary>
        [Display(Name = "sysName")]
        public string SysName
        {
            get
            {
                return this.mibData.sysName;
            }

            set
            {
                // There is no equality guard, so a notification is raised even when the same text
                // is assigned again.
                this.mibData.sysName = value;
                RaisePropertyChanged(Mib2Item.sysNamePropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the sysLocation property.
        /// </summary>
        [Display(Name = "sysLocation", Prompt = "Leave empty to use global setting")]
        public string SysLocation
        {
            get
            {
                return this.mibData.sysLocation;
            }

            set
            {
                this.mibData.sysLocation = value;
                RaisePropertyChanged(Mib2Item.sysLocationPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the sysContact property.
        /// </summary>
        [Display(Name = "sysContact")]
        public string SysContact
        {
            get
            {
                return this.mibData.sysContact;
            }

            set
            {
                this.mibData.sysContact = value;
                RaisePropertyChanged(Mib2Item.sysContactPropertyName);
            }
        }

        #endregion

        #region IEditableObject Support
        private const string sysNamePropertyName = "SysName";
        private const string sysLocationPropertyName = "SysLocation";
        private const string sysContactPropertyName = "SysContact";
        Mib2Data mibData;
        Mib2Data backupData;
        bool inTxn = false;
        #endregion //IEditableObject Support

        #region IEditableObject Methods

        public void BeginEdit()
        {
            if (!this.inTxn)
            {
                // This is a struct copy, so later writes through the setters change mibData only.
                // A second BeginEdit while inTxn is true keeps the first snapshot.
                this.backupData = this.mibData;
                this.inTxn = true;
            }
        }

        public void CancelEdit()
        {
            if (this.inTxn)
            {
                // The fields are restored directly, bypassing the setters, so no per-property
                // notification is raised here.
                this.mibData.sysName = this.backupData.sysName;
                this.mibData.sysLocation = this.backupData.sysLocation;
                this.mibData.sysContact = this.backupData.sysContact;
                this.inTxn = false;
            }
        }

        public void EndEdit()
        {
            if (this.inTxn)
            {
                // Committing only discards the snapshot, because the setters already wrote the
                // edited values into mibData.
                this.backupData = new Mib2Data();
                this.inTxn = false;
                RaisePropertyChanged(nameof(Mib2Item));
            }
        }

        #endregion //IEditableObject Methods

    }
}
