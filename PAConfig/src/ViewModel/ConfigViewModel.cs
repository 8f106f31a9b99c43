/*
 * Wraps a ComponentViewModel built from a project, its path and a database file, and exposes it as
 * Configuration for binding. The system name and comment set here are kept locally and also pushed
 * into that inner view model, then change notifications are raised. AssignToSystemType lists
 * targets: both controllers, or controller A or B alone.
 */
using System.Xml.Serialization;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using PAConfigData;
using PAConfigData.ConfigDataModel;
using PAConfigData.Helpers;
using PAConfigData.Interfaces.SystemChannel;
using PAConfigData.Model;
using PAConfigGUI.PortWizzard;
using System.Windows;
using GalaSoft.MvvmLight.Ioc;
using PAConfigData.Controller;
using PAConfigData.Company;
using PAConfigData.ConfigDataModel.CtrlSettings;
using PAConfigData.Interfaces;
using PAConfigGUI.Source.Messages.Config;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.TreeView;
using PAConfigData.Controller.Activity;
using PAConfigData.Controller.Icd.DeviceTelegram;
using PAConfigData.Controller.Icd.DeviceTelegram.Adapter;
using PAConfigData.Controller.Icd.GlobalPorts;
using PAConfigData.Controller.Icd.NvMemory;
using PAConfigData.Controller.Icd.SafetyLogic;
using PAConfigData.Controller.Icd.SystemPorts;
using PAConfigData.ErrorAnalysis;
using PAConfigData.Interfaces.SamUserInterface;
using PAConfigData.Model.Icd;
using PAConfigData.Model.Icd.DeviceTelegram;
using PAConfigData.Model.Icd.GlobalPorts;
using PAConfigData.Model.Icd.NvMemory;
using PAConfigData.Model.Icd.SafetyLogic;
using PAConfigData.Model.Icd.SystemPort;
using PAConfigGUI.Source.Bootstrapper;
using PACommon;
using PAConfigGUI.Source.Classes;
using PAConfigGUI.Source.Messages.ApplicationEvent;
using PAConfigGUI.Source.Messages.ProjectModification;
using PAConfigGUI.CommunicationCtrlBase;
using System.Windows.Controls;
using PAConfigGUI.SharedComponents;
using PAConfigGUI.SharedResource.Enumerations;
using PAConfigGUI.SharedResource.Helpers;
using PAConfigGUI.SharedResource.XmlModels;
using Vms;

namespace PAConfig.ViewModel
{
   public enum AssignToSystemType
   {
      Both,
      ControllerA,
      ControllerB
   }

   public class ConfigViewModel : ViewModelBase
   {
      /// <summary>
      /// Declared as ViewModelBase but only ever assigned a ComponentViewModel, in the constructor;
      /// the casts in the setters rely on that.
      /// </summary>
      private ViewModelBase _configuration;

      private string _systemName;

      private string _systemComment;

      /// <summary>
      /// Arguments go straight to the inner view model; SystemName and SystemComment stay null
      /// until first set.
      /// </summary>
      public ConfigViewModel(IProject project, string projectPath, string databaseFile)
      {
         _configuration = new ComponentViewModel(project, projectPath, databaseFile);
      }

      public ViewModelBase Configuration
      {
         get { return _configuration; }
      }

      public string SystemName
      {
         // Returns the value last set through this property, not one read back from the inner view
         // model.
         get { return _systemName; }
         set
         {
            // Stored first, then forwarded, then announced, so a listener reacting to the
            // notification sees both copies already updated.
            _systemName = value;
            ((ComponentViewModel)_configuration).SystemName  = _systemName;
            RaisePropertyChanged("SystemName");
         }
      }

      public string SystemComment
      {
         get { return _systemComment; }
         set
         {
            // Same order as SystemName: keep locally, forward to the inner view model, then
            // notify.
            _systemComment = value;
            ((ComponentViewModel)_configuration).SystemComment = _systemComment;
            RaisePropertyChanged("SystemComment");
         }
      }
   }
}
