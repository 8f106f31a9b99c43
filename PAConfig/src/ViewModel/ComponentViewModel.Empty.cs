using GalaSoft.MvvmLight;
using PAConfig.Constant;
using PAConfigModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System;
using System.ComponentModel.DataAnnotations;
using PAConfigData;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using PACommon;
using System.Windows.Controls;
using PAConfigModel.PAConfigClient.CF_SPConfig;

namespace PAConfig.ViewModel
{
	public partial class ComponentViewModel : ViewModelBase, IDisposable
	{
	}
}
