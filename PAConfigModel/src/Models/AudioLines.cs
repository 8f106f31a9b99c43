/*
 * Holds four audio line settings (line voltage, use-system-setting flag, one-channel mode, lines
 * enabled) and raises PropertyChanged only when a value actually changes. All four sit in one
 * struct, so BeginEdit can snapshot them with a single value copy. CancelEdit writes the snapshot
 * back through the setters, and EndEdit compares against it before dropping it. The visibility and
 * update flags sit outside the struct, so edits neither save nor restore them.
 */
using PAConfigData.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace PAConfigModel.Models
{
    public class AudioLines : INotifyPropertyChanged, IEditableObject, ICloneable
    {
        /// <summary>
        /// A value type, so assigning it copies every field; the edit snapshot relies on that copy.
        /// </summary>
        struct AudioLinesData
        {
            internal string lineVoltage;
            internal bool fromProfile;
            internal Boolean oneChannelMode;
            internal Boolean linesEnabled;

        }

        AudioLinesData audioLinesData;
        AudioLinesData backupData;
        Boolean inTxn;

        public const string LineVoltagePropertyName = "LineVoltage";
        public const string FromProfilePropertyName = "FromProfile";
        public const string OneChannelModePropertyName = "OneChannelMode";

        /// <summary>
        /// A null one_channel_mode becomes false and sets OneChannelModeVisible to false. A null
        /// lines_enabled becomes true, so (v, false, null, null) gives LinesEnabled true.
        /// </summary>
        public AudioLines(String line_voltage, Boolean from_profile, Boolean? one_channel_mode, Boolean? lines_enabled)
        {
            audioLinesData.lineVoltage = line_voltage;
            audioLinesData.fromProfile = from_profile;
            audioLinesData.oneChannelMode = one_channel_mode.GetValueOrDefault();
            audioLinesData.linesEnabled = lines_enabled.GetValueOrDefault(true);

            OneChannelModeVisible = one_channel_mode.HasValue;
        }      

		public String LineVoltage
		{
			get
			{
                return audioLinesData.lineVoltage;
			}
			set
			{
                // Equal values return early here and in the other setters, so setting the same
                // value raises no event.
                if (audioLinesData.lineVoltage == value)
                    return;

                audioLinesData.lineVoltage = value;
                OnPropertyChanged(LineVoltagePropertyName);
            }
		}

        [Display(Name = "Use System Setting")]
        public Boolean FromProfile
        {
            get
            {
                return audioLinesData.fromProfile;
            }
            set
            {
                if (audioLinesData.fromProfile == value)
                    return;

                audioLinesData.fromProfile = value;
                OnPropertyChanged(FromProfilePropertyName);
            }
        }

        public Boolean OneChannelMode
        {
            get
            {
                return audioLinesData.oneChannelMode;
            }
            set
            {
                if (audioLinesData.oneChannelMode == value)
                    return;

                audioLinesData.oneChannelMode = value;
                OnPropertyChanged(OneChannelModePropertyName);
            }
        }

        public Boolean LinesEnabled
        {
            get { return audioLinesData.linesEnabled; }
            set 
            { 
                if(audioLinesData.linesEnabled == value) 
                    return;
                    
                audioLinesData.linesEnabled = value;
                OnPropertyChanged("LinesEnabled"); 
            }
        }

        /// <summary>
        /// Plain auto-properties that raise no PropertyChanged and are not saved or restored by the
        /// edit methods.
        /// </summary>
        public Boolean OneChannelModeVisible { get; set; }

        public Boolean OutputsEnabledVisible { get; set; }

        public Boolean OneChannelModeUpdated { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region IEditableObject

        public void BeginEdit()
        {
            // A second BeginEdit during an open edit is ignored, so the first snapshot is kept.
            if (!inTxn)
            {
                backupData = audioLinesData;
                inTxn = true;
            }
        }

        public void CancelEdit()
        {
            if (inTxn)
            {
                // Restores through the setters, so only values that differ from the snapshot raise
                // PropertyChanged.
                LineVoltage = backupData.lineVoltage;
                FromProfile = backupData.fromProfile;
                OneChannelMode = backupData.oneChannelMode;
                LinesEnabled = backupData.linesEnabled;
                inTxn = false;
            }
        }

        public void EndEdit()
        {
            if (inTxn)
            {
                // Compares against the snapshot from BeginEdit, so turning the mode on and back
                // off within one edit leaves this false.
                OneChannelModeUpdated = OneChannelMode != backupData.oneChannelMode;
                backupData = new AudioLinesData();
                inTxn = false;

                // Raised once on commit under the name AudioLines, which matches no property of
                // this class.
                OnPropertyChanged("AudioLines");
            }
        }

        #endregion

        public Object Clone()
        {
            // A shallow copy: both structs and inTxn are copied by value, and the clone starts
            // with the same PropertyChanged subscribers.
            return this.MemberwiseClone();
        }

    }
}
