/*
 * Adds nothing to ComponentViewModel here, and defines a plain holder pairing a ZapRepository with
 * two strings.
 */
using GalaSoft.MvvmLight;
using PAConfigModel;
using System;
using Telerik.Windows.Data;
using Gurock.SmartInspect;
using System.Timers;
using PACommon;

namespace PAConfig.ViewModel
{
	public partial class ComponentViewModel : ViewModelBase, IDisposable
	{
	}

	/// <summary>
	/// Only public fields, without a constructor, so each field stays null until set.
	/// </summary>
	class WorkerParameters
	{
		public PAConfigData.ZapRepository zap;
		public string SystemId;
		public string Credentials;
	}
}
