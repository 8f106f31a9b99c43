/*
 * Maps each of the twenty-four input actions to a description text. The enum fixes the actions
 * with explicit numbers 0 through 23. The GetInfo extension method switches on a value and wraps
 * the matching Strings entry in a new InputActionInfo. Callers write
 * action.GetInfo().DescriptionString, and values outside the declared range reach the default
 * branch and throw.
 */
using System;
using PAConfigData.Properties;

namespace PAConfigData
{
	public enum InputAction
	{
		/// <summary>
		/// Values are numbered explicitly and without gaps, so a cast such as (InputAction)9 yields
		/// LiveSpeech. Adding a member needs a matching case in GetInfo below, or that member will
		/// throw.
		/// </summary>
		ActivityIndicator=0,
		AdvancedProgramControl=1,
		Alarm=2,
		BackupRequest=3,
		CallEscalation=4,
		ClearAll=5,
		DisableAvc=6,
		ExternalFault=7,
		LineMeasurement=8,
		LiveSpeech=9,
		LocalMute=10,
		MessageControl=11,
		MicrophoneTest=12,
		PanelLampTest=13,
		PlayRecordedMessage=14,
		ProgramControl=15,
		RecordMessage=16,
		SystemStatus=17,
		TickTone=18,
		VolumeControl=19,
		ZoneSelection=20,
		MusicPlayRequest=21,
		MusicControl=22,
		ExtenderActivation=23
	}

	public static class InputActionClass
	{
		/// <summary>
		/// Holds the text for one action; the setter is private, so the description is fixed once
		/// the constructor has run.
		/// </summary>
		public class InputActionInfo
		{
			public string DescriptionString { get; private set; }
			public InputActionInfo(string descr)
			{
				this.DescriptionString = descr;
			}
		}
		/// <summary>
		/// Extension method, so it is called on the enum value itself. Every call builds a fresh
		/// InputActionInfo, so two calls for the same action give different objects with equal
		/// text.
		/// </summary>
		public static InputActionInfo GetInfo(this InputAction inpAct)
		{
			switch (inpAct)
			{
				case InputAction.ActivityIndicator:
					return new InputActionInfo(Strings.InputAction_ActivityIndicatorDescription);
				case InputAction.AdvancedProgramControl:
					return new InputActionInfo(Strings.InputAction_AdvancedProgramControlDescription);
				case InputAction.Alarm:
					return new InputActionInfo(Strings.InputAction_AlarmDescription);
				case InputAction.BackupRequest:
					return new InputActionInfo(Strings.InputAction_BackupRequestDescription);
				case InputAction.CallEscalation:
					return new InputActionInfo(Strings.InputAction_CallEscalationDescription);
				case InputAction.ClearAll:
					return new InputActionInfo(Strings.InputAction_ClearAllDescription);
				case InputAction.DisableAvc:
					return new InputActionInfo(Strings.InputAction_DisableAvcDescription);
				case InputAction.ExternalFault:
					return new InputActionInfo(Strings.InputAction_ExternalFaultDescription);
				case InputAction.LineMeasurement:
					return new InputActionInfo(Strings.InputAction_LineMeasurementDescription);
				case InputAction.LiveSpeech:
					return new InputActionInfo(Strings.InputAction_LiveSpeechDescription);
				case InputAction.LocalMute:
					return new InputActionInfo(Strings.InputAction_LocalMuteDescription);
				case InputAction.MessageControl:
					return new InputActionInfo(Strings.InputAction_MessageControlDescription);
				case InputAction.MicrophoneTest:
					return new InputActionInfo(Strings.InputAction_MicrophoneTestDescription);
				case InputAction.PanelLampTest:
					return new InputActionInfo(Strings.InputAction_PanelLampTestDescription);
				case InputAction.PlayRecordedMessage:
					return new InputActionInfo(Strings.InputAction_PlayRecordedMessageDescription);
				case InputAction.ProgramControl:
					return new InputActionInfo(Strings.InputAction_ProgramControlDescription);
				case InputAction.RecordMessage:
					return new InputActionInfo(Strings.InputAction_RecordMessageDescription);
				case InputAction.SystemStatus:
					return new InputActionInfo(Strings.InputAction_SystemStatusDescription);
				case InputAction.TickTone:
					return new InputActionInfo(Strings.InputAction_TickToneDescription);
				case InputAction.VolumeControl:
					return new InputActionInfo(Strings.InputAction_VolumeControlDescription);
				case InputAction.ZoneSelection:
					return new InputActionInfo(Strings.InputAction_ZoneSelectionDescription);
				case InputAction.MusicPlayRequest:
					return new InputActionInfo(Strings.InputAction_MusicPlayRequestDescription);
				case InputAction.MusicControl:
					return new InputActionInfo(Strings.InputAction_MusicControlDescription);
				case InputAction.ExtenderActivation:
					return new InputActionInfo(Strings.InputAction_ExtenderActivationDescription);
				// Reached only by values with no named member, for example (InputAction)24 or
				// (InputAction)(-1) produced by a cast; these throw NotImplementedException
				// instead of returning null.
				default:
					throw new NotImplementedException();
			}
		}
	}
}
