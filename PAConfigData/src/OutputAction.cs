/*
 * Maps the twelve output actions, numbered 0 through 11, to description texts. The GetInfo
 * extension method wraps the matching Strings entry in a new OutputActionInfo and throws for any
 * undeclared value.
 */
using PAConfigData.Properties;
using System;

namespace PAConfigData
{
	public enum OutputAction
	{
		AudioActivity = 0,
		BackupTakeover = 1,
		FaultIndication = 2,
		FaultIndicationAdvanced = 3,
		FollowAnyAlarmTone = 4,
		FollowOneAlarmTone = 5,
		LocalMute = 6,
		VolumeOverride = 7,
		MusicActivity = 8,
		LampControl = 9,
		PttStatus = 10,
		SirenDelayStatus = 11
	}

	public static class OutputActionClass
	{
		/// <summary>
		/// The description is set only in the constructor and has a private setter, so outside code
		/// cannot change it afterwards.
		/// </summary>
		public class OutputActionInfo
		{
			public string DescriptionString { get; private set; }
			public OutputActionInfo(string descr)
			{
				this.DescriptionString = descr;
			}
		}

		/// <summary>
		/// The cases do not follow the enum numbers, since FaultIndicationAdvanced is tested before
		/// FaultIndication. That is harmless because each case matches one exact value, and each
		/// call returns a new object.
		/// </summary>
		public static OutputActionInfo GetInfo(this OutputAction opAct)
		{
			switch (opAct)
			{
				case OutputAction.AudioActivity:
					return new OutputActionInfo(Strings.OutputAction_AudioActivityDescription);
				case OutputAction.BackupTakeover:
					return new OutputActionInfo(Strings.OutputAction_BackupTakeoverDescription);
				case OutputAction.FaultIndicationAdvanced:
					return new OutputActionInfo(Strings.OutputAction_FaultIndicationAdvancedDescription);
				case OutputAction.FaultIndication:
					return new OutputActionInfo(Strings.OutputAction_FaultIndicationDescription);
				case OutputAction.FollowAnyAlarmTone:
					return new OutputActionInfo(Strings.OutputAction_FollowAnyAlarmToneDescription);
				case OutputAction.FollowOneAlarmTone:
					return new OutputActionInfo(Strings.OutputAction_FollowOneAlarmToneDescription);
				case OutputAction.LocalMute:
					return new OutputActionInfo(Strings.OutputAction_LocalMuteDescription);
				case OutputAction.VolumeOverride:
					return new OutputActionInfo(Strings.OutputAction_VolumeOverrideDescription);
				case OutputAction.MusicActivity:
					return new OutputActionInfo(Strings.OutputAction_MusicActivityDescription);
				case OutputAction.LampControl:
					return new OutputActionInfo(Strings.OutputAction_LampControlDescription);
				case OutputAction.PttStatus:
					return new OutputActionInfo(Strings.OutputAction_PttStatusDescription);
				case OutputAction.SirenDelayStatus:
					return new OutputActionInfo(Strings.OutputAction_SirenDelayStatusDescription);
				// Only values outside 0 to 11, such as (OutputAction)12 from a cast, arrive here
				// and cause NotImplementedException.
				default:
					throw new NotImplementedException();
			}
		}
	}
}
