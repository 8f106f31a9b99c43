/*
 * Edits one AgcItem for a WPF settings view and keeps a saved copy so edits can be committed or
 * rolled back. The constructor clones the item into originalValues, wraps each fixed lookup table
 * in a CollectionViewSource, then maps the item's stored codes to the matching entries without
 * raising notifications. Each Selected* setter writes the chosen entry's Key, or the mode name,
 * straight into the live item, so the item always holds the pending edit. FinishCommand runs only
 * while the live item differs from the saved copy; it replaces that copy and sends a clone out.
 * CancelCommand pushes the saved values back through the same setters.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using PAConfigData.Enums;
using PAConfigModel.Models;
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace PAConfig.ViewModel
{
  public class AgcItemViewModel : ViewModelBase
  {
    /// <summary>
    /// The object handed to the constructor, not a copy: every setter writes into it, so the
    /// caller's item already holds unsaved edits.
    /// </summary>
    private AgcItem agcItem;
    /// <summary>
    /// Snapshot taken at construction and after each Finish. Cancel restores from it,
    /// CanExecuteFinishCommand compares against it with Equals, and SelectedAgcMode falls back to
    /// its Mode.
    /// </summary>
    private AgcItem originalValues;

    private CollectionViewSource modes;
    private AgcModeType selectedAgcMode;

    /// <summary>
    /// Each remaining CollectionViewSource wraps a fixed dictionary and is paired with the entry
    /// currently chosen from it. The pair's Key is the code stored in agcItem and its Value is the
    /// label.
    /// </summary>
    private CollectionViewSource attackTimes;
    private KeyValuePair<uint, string> selectedAttackTime;

    private CollectionViewSource decayTimes;
    private KeyValuePair<uint, string> selectedDecayTime;

    private CollectionViewSource hysteresisValues;
    private KeyValuePair<uint, string> selectedHysteresis;

    private CollectionViewSource gainHysteresisValues;
    private KeyValuePair<uint, string> selectedGainHysteresis;

    private CollectionViewSource noiseDebounceValues;
    private KeyValuePair<uint, string> selectedNoiseDebounce;

    private CollectionViewSource signalDebounceValues;
    private KeyValuePair<uint, string> selectedSignalDebounce;

    private CollectionViewSource noiseThresholdValues;
    private KeyValuePair<uint, string> selectedNoiseThreshold;

    private CollectionViewSource targetLevelValues;
    private KeyValuePair<uint, string> selectedTargetLevel;

    /// <summary>
    /// Updated only as a side effect of CanExecuteFinishCommand, so it reflects the last time that
    /// check ran; CanExecuteCancelCommand reads it as is.
    /// </summary>
    private bool pendingChanges;
    private bool showManualSettings;

    /// <summary>
    /// The lookup sources must exist before SetInitialParameters, because every *Selection method
    /// iterates them. The clone is taken first, so the saved copy matches the item as passed in.
    /// </summary>
    public AgcItemViewModel(AgcItem agcItem)
    {
      this.agcItem = agcItem;
      originalValues = (AgcItem)this.agcItem.Clone();

      SetCollectionViewSources();
      SetInitialParameters(this.agcItem);
    }

    /// <summary>
    /// Unsaved edits are rolled back before base cleanup. The rollback only happens if
    /// PendingChanges was true at the last Finish check.
    /// </summary>
    public override void Cleanup()
    {
      ExecuteCancelCommand();

      base.Cleanup();
    }

    public CollectionViewSource Modes
    {
      get
      {
        return modes;
      }
    }

    public AgcModeType SelectedAgcMode
    {
      get
      {
        return selectedAgcMode;
      }
      set
      {
        selectedAgcMode = value;
        // The item stores the mode as the enum name, so AgcModeSelection matches it back by
        // ToString. No selection (a stored mode that matches no entry) restores the saved mode.
        agcItem.Mode = selectedAgcMode?.Mode.ToString() ?? originalValues.Mode;

        // Only manual reveals the manual settings; a null selection or any other mode hides them.
        if (selectedAgcMode?.Mode == AgcMode.manual)
        {
          ShowManualSettings = true;
        }
        else
        {
          ShowManualSettings = false;
        }

        RaisePropertyChanged(nameof(SelectedAgcMode));
      }
    }

    public CollectionViewSource AttackTimes
    {
      get
      {
        return attackTimes;
      }
    }

    public KeyValuePair<uint, string> SelectedAttackTime
    {
      get
      {
        return selectedAttackTime;
      }
      set
      {
        selectedAttackTime = value;
        // A default pair, as returned when a code is not in the table, writes Key 0 into the item.
        agcItem.AttackTime = selectedAttackTime.Key;
        RaisePropertyChanged(nameof(SelectedAttackTime));
      }
    }

    public CollectionViewSource DecayTimes
    {
      get
      {
        return decayTimes;
      }
    }

    public KeyValuePair<uint, string> SelectedDecayTime
    {
      get
      {
        return selectedDecayTime;
      }
      set
      {
        selectedDecayTime = value;
        agcItem.DecayTime = selectedDecayTime.Key;
        RaisePropertyChanged(nameof(SelectedDecayTime));
      }
    }

    public CollectionViewSource HysteresisValues
    {
      get
      {
        return hysteresisValues;
      }
    }

    public KeyValuePair<uint, string> SelectedHysteresis
    {
      get
      {
        return selectedHysteresis;
      }
      set
      {
        selectedHysteresis = value;
        agcItem.Hysteresis = selectedHysteresis.Key;
        RaisePropertyChanged(nameof(SelectedHysteresis));
      }
    }

    public CollectionViewSource GainHysteresisValues
    {
      get
      {
        return gainHysteresisValues;
      }
    }

    public KeyValuePair<uint, string> SelectedGainHysteresis
    {
      get
      {
        return selectedGainHysteresis;
      }
      set
      {
        selectedGainHysteresis = value;
        agcItem.GainHysteresis = selectedGainHysteresis.Key;
        RaisePropertyChanged(nameof(SelectedGainHysteresis));
      }
    }

    /// <summary>
    /// The view works in half the stored units. For example, a stored 13 reads as 6 by integer
    /// division, and writing 6 stores 12.
    /// </summary>
    public uint MaxPga
    {
      get
      {
        return agcItem.MaxPga / 2;
      }
      set
      {
        agcItem.MaxPga = value * 2;
        RaisePropertyChanged(nameof(MaxPga));
      }
    }

    public CollectionViewSource NoiseDebounceValues 
    { 
      get
      {
        return noiseDebounceValues;
      }
    }

    public KeyValuePair<uint, string> SelectedNoiseDebounce
    {
      get
      {
        return selectedNoiseDebounce;
      }
      set
      {
        selectedNoiseDebounce = value;
        agcItem.NoiseDebounce = selectedNoiseDebounce.Key;
        RaisePropertyChanged(nameof(SelectedNoiseDebounce));
      }
    }

    public CollectionViewSource SignalDebounceValues
    {
      get
      {
        return signalDebounceValues;
      }
    }

    public KeyValuePair<uint, string> SelectedSignalDebounce
    {
      get
      {
        return selectedSignalDebounce;
      }
      set
      {
        selectedSignalDebounce = value;
        agcItem.SignalDebounce = selectedSignalDebounce.Key;
        RaisePropertyChanged(nameof(SelectedSignalDebounce));
      }
    }

    public CollectionViewSource NoiseThresholdValues
    {
      get
      {
        return noiseThresholdValues;
      }
    }

    public KeyValuePair<uint, string> SelectedNoiseThreshold
    {
      get
      {
        return selectedNoiseThreshold;
      }
      set
      {
        selectedNoiseThreshold = value;
        agcItem.NoiseThreshold = selectedNoiseThreshold.Key;
        RaisePropertyChanged(nameof(SelectedNoiseThreshold));
      }
    }

    public CollectionViewSource TargetLevelValues
    {
      get
      {
        return targetLevelValues;
      }
    }

    public KeyValuePair<uint, string> SelectedTargetLevel
    {
      get
      {
        return selectedTargetLevel;
      }
      set
      {
        selectedTargetLevel = value;
        agcItem.TargetLevel = selectedTargetLevel.Key;
        RaisePropertyChanged(nameof(SelectedTargetLevel));
      }
    }

    /// <summary>
    /// Joins the item's RootHeader and Header with a slash, for example "Zone1" and "AGC" give
    /// "Zone1/AGC".
    /// </summary>
    public string RootHeader
    {
      get
      {
        return agcItem.RootHeader + "/" + agcItem.Header;
      }
    }

    public bool PendingChanges
    {
      get
      {
        return pendingChanges;
      }
      set
      {
        // Returning early avoids a notification when nothing changed. The final false argument
        // tells MVVM Light not to broadcast a PropertyChangedMessage through the Messenger.
        if (pendingChanges == value)
        {
          return;
        }

        var oldValue = pendingChanges;
        pendingChanges = value;
        RaisePropertyChanged(nameof(PendingChanges), oldValue, pendingChanges, false);
      }
    }

    public bool ShowManualSettings
    {
      get
      {
        return showManualSettings;
      }
      set
      {
        // Raises PropertyChanged on every set, even when the value is unchanged.
        showManualSettings = value;
        RaisePropertyChanged(nameof(ShowManualSettings));
      }
    }

    /// <summary>
    /// Each *Selection method casts Source back with "as ICollection&lt;...&gt;". This works
    /// because List&lt;AgcModeType&gt; and Dictionary&lt;uint, string&gt; implement those
    /// collection interfaces.
    /// </summary>
    private void SetCollectionViewSources()
    {
      modes = new CollectionViewSource { Source = GetModes() };
      attackTimes = new CollectionViewSource { Source = GetAttackTimes() };
      decayTimes = new CollectionViewSource { Source = GetDecayTimes() };
      hysteresisValues = new CollectionViewSource { Source = GetHysteresisValues() };
      gainHysteresisValues = new CollectionViewSource { Source = GetGainHysteresisValues() };
      noiseDebounceValues = new CollectionViewSource { Source = GetNoiseDebounceValues() };
      signalDebounceValues = new CollectionViewSource { Source = GetSignalDebounceValues() };
      noiseThresholdValues = new CollectionViewSource { Source = GetNoiseThresholdValues() };
      targetLevelValues = new CollectionViewSource { Source = GetTargetLevelValues() };
    }

    /// <summary>
    /// Assigns backing fields rather than properties, so construction raises no notifications and
    /// writes nothing back into the item. A code missing from its table leaves a default pair in
    /// the field while the item keeps that code.
    /// </summary>
    private void SetInitialParameters(AgcItem agc)
    {
      // Null when the stored mode string is empty or matches no entry; the manual settings are then
      // hidden.
      selectedAgcMode = AgcModeSelection(agc.Mode);
      selectedAttackTime = AttackTimeSelection(agc.AttackTime);
      selectedDecayTime = DecayTimeSelection(agc.DecayTime);
      selectedHysteresis = HysteresisSelection(agc.Hysteresis);
      selectedGainHysteresis = GainHysteresisSelection(agc.GainHysteresis);
      selectedNoiseDebounce = NoiseDebounceSelection(agc.NoiseDebounce);
      selectedSignalDebounce = SignalDebounceSelection(agc.SignalDebounce);
      selectedNoiseThreshold = NoiseThresholdSelection(agc.NoiseThreshold);
      selectedTargetLevel = TargetLevelSelection(agc.TargetLevel);

      // determine if manual settings are displayed
      if (selectedAgcMode?.Mode == AgcMode.manual)
      {
        showManualSettings = true;
      }
      else
      {
        showManualSettings = false;
      }
    }

    /// <summary>
    /// Unlike SetInitialParameters, this goes through the public setters, so the view is notified
    /// and each value is written back into agcItem. MaxPga has no lookup table and is restored
    /// separately by the caller.
    /// </summary>
    private void ParametersSelection(AgcItem agc)
    {
      // Set the selection index of all pull downs to the original values
      SelectedAgcMode = AgcModeSelection(agc.Mode);
      SelectedAttackTime = AttackTimeSelection(agc.AttackTime);
      SelectedDecayTime = DecayTimeSelection(agc.DecayTime);
      SelectedHysteresis = HysteresisSelection(agc.Hysteresis);
      SelectedGainHysteresis = GainHysteresisSelection(agc.GainHysteresis);
      SelectedNoiseDebounce = NoiseDebounceSelection(agc.NoiseDebounce);
      SelectedSignalDebounce = SignalDebounceSelection(agc.SignalDebounce);
      SelectedNoiseThreshold = NoiseThresholdSelection(agc.NoiseThreshold);
      SelectedTargetLevel = TargetLevelSelection(agc.TargetLevel);
    }

    

    /// <summary>
    /// The comparison is ordinal and case-sensitive against the enum name. For example, "Manual"
    /// selects nothing while "manual" selects the manual entry.
    /// </summary>
    private AgcModeType AgcModeSelection(string agcMode)
    {
      if (!String.IsNullOrEmpty(agcMode))
      {
        foreach (AgcModeType current in modes.Source as ICollection<AgcModeType>)
        {
          if (current.Mode.ToString().Equals(agcMode))
          {
            return current;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Linear scan by code. If nothing matches, the result is default(KeyValuePair&lt;uint,
    /// string&gt;), with Key 0 and a null Value. The other *Selection methods below follow the same
    /// rule.
    /// </summary>
    private KeyValuePair<uint, string> AttackTimeSelection(uint attackTime)
    {
      foreach (KeyValuePair<uint, string> current in attackTimes.Source as ICollection<KeyValuePair<uint, string>>)
      {
        if (current.Key == attackTime)
        {
          return current;
        }
      }

      return new KeyValuePair<uint, string>();
    }

    private KeyValuePair<uint, string> DecayTimeSelection(uint decayTime)
    {
      foreach (KeyValuePair<uint, string> current in decayTimes.Source as ICollection<KeyValuePair<uint, string>>)
      {
        if (current.Key == decayTime)
        {
          return current;
        }
      }

      return new KeyValuePair<uint, string>();
    }

    private KeyValuePair<uint, string> HysteresisSelection(uint hysteresisValue)
    {
      foreach (KeyValuePair<uint, string> current in hysteresisValues.Source as ICollection<KeyValuePair<uint, string>>)
      {
        if (current.Key == hysteresisValue)
        {
          return current;
        }
      }

      return new KeyValuePair<uint, string>();
    }

    private KeyValuePair<uint, string> GainHysteresisSelection(uint gainHysteresisValue)
    {
      foreach (KeyValuePair<uint, string> current in gainHysteresisValues.Source as ICollection<KeyValuePair<uint, string>>)
      {
        if (current.Key == gainHysteresisValue)
        {
          return current;
        }
      }

      return new KeyValuePair<uint, string>();
    }

    private KeyValuePair<uint, string> NoiseDebounceSelection(uint noiseDebounceValue)
    {
      foreach (KeyValuePair<uint, string> current in noiseDebounceValues.Source as ICollection<KeyValuePair<uint, string>>)
      {
        if (current.Key == noiseDebounceValue)
        {
          return current;
        }
      }

      return new KeyValuePair<uint, string>();
    }

    private KeyValuePair<uint, string> SignalDebounceSelection(uint signalDebounceValue)
    {
      foreach (KeyValuePair<uint, string> current in signalDebounceValues.Source as ICollection<KeyValuePair<uint, string>>)
      {
        if (current.Key == signalDebounceValue)
        {
          return current;
        }
      }

      return new KeyValuePair<uint, string>();
    }

    private KeyValuePair<uint, string> NoiseThresholdSelection(uint noiseThresholdValue)
    {
      foreach (KeyValuePair<uint, string> current in noiseThresholdValues.Source as ICollection<KeyValuePair<uint, string>>)
      {
        if (current.Key == noiseThresholdValue)
        {
          return current;
        }
      }

      return new KeyValuePair<uint, string>();
    }

    private KeyValuePair<uint, string> TargetLevelSelection(uint targetLevelValue)
    {
      foreach (KeyValuePair<uint, string> current in targetLevelValues.Source as ICollection<KeyValuePair<uint, string>>)
      {
        if (current.Key == targetLevelValue)
        {
          return current;
        }
      }

      return new KeyValuePair<uint, string>();
    }

    /// <summary>
    /// Four entries. The enum name of Mode is what gets stored in the item, and Name is the label
    /// shown.
    /// </summary>
    private static List<AgcModeType> GetModes()
    {
      return new List<AgcModeType>()
      {
        new AgcModeType { Name = "Disabled", Mode = AgcMode.disabled, Description = "AGC disabled" },
        new AgcModeType { Name = "Quiet Area", Mode = AgcMode.quiet, Description = "Select the predefined parameter set for quiet environment" },
        new AgcModeType { Name = "Noisy Area", Mode = AgcMode.noisy, Description = "Select the predefined parameter set for noisy environment" },
        new AgcModeType { Name = "Manual Control", Mode = AgcMode.manual, Description = "Manually set AGC parameters" }
      };
    }

    /// <summary>
    /// Code n is labelled 2 + 4n ms for n from 0 to 31, for example 5 gives 22 ms.
    /// </summary>
    private static Dictionary<uint, string> GetAttackTimes()
    {
      return new Dictionary<uint, string>()
      {
        { 0, "2 ms" },
        { 1, "6 ms" },
        { 2, "10 ms" },
        { 3, "14 ms" },
        { 4, "18 ms" },
        { 5, "22 ms" },
        { 6, "26 ms" },
        { 7, "30 ms" },
        { 8, "34 ms" },
        { 9, "38 ms" },
        { 10,"42 ms" },
        { 11,"46 ms" },
        { 12,"50 ms" },
        { 13,"54 ms" },
        { 14,"58 ms" },
        { 15,"62 ms" },
        { 16,"66 ms" },
        { 17,"70 ms" },
        { 18,"74 ms" },
        { 19,"78 ms" },
        { 20,"82 ms" },
        { 21,"86 ms" },
        { 22,"90 ms" },
        { 23,"94 ms" },
        { 24,"98 ms" },
        { 25,"102 ms" },
        { 26,"106 ms" },
        { 27,"110 ms" },
        { 28,"114 ms" },
        { 29,"118 ms" },
        { 30,"122 ms" },
        { 31,"126 ms" }
      };
    }

    /// <summary>
    /// Code n is labelled 32 + 64n ms, for example 3 gives 224 ms and 31 gives 2016 ms.
    /// </summary>
    private static Dictionary<uint, string> GetDecayTimes()
    {
      return new Dictionary<uint, string>()
      {
        { 0, "32 ms" },
        { 1, "96 ms" },
        { 2, "160 ms" },
        { 3, "224 ms" },
        { 4, "288 ms" },
        { 5, "352 ms" },
        { 6, "416 ms" },
        { 7, "480 ms" },
        { 8, "544 ms" },
        { 9, "608 ms" },
        { 10,"672 ms" },
        { 11,"736 ms" },
        { 12,"800 ms" },
        { 13,"864 ms" },
        { 14,"928 ms" },
        { 15,"992 ms" },
        { 16,"1056 ms" },
        { 17,"1120 ms" },
        { 18,"1184 ms" },
        { 19,"1248 ms" },
        { 20,"1312 ms" },
        { 21,"1376 ms" },
        { 22,"1440 ms" },
        { 23,"1504 ms" },
        { 24,"1568 ms" },
        { 25,"1632 ms" },
        { 26,"1696 ms" },
        { 27,"1760 ms" },
        { 28,"1824 ms" },
        { 29,"1888 ms" },
        { 30,"1952 ms" },
        { 31,"2016 ms" }
      };
    }

    /// <summary>
    /// Here the highest code, 3, is "Disabled", whereas in the gain hysteresis table code 0 is.
    /// </summary>
    private static Dictionary<uint, string> GetHysteresisValues()
    {
      return new Dictionary<uint, string>()
      {
        { 0, "1 dB" },
        { 1, "2 dB" },
        { 2, "4 dB" },
        { 3, "Disabled" }
      };
    }

    private static Dictionary<uint, string> GetGainHysteresisValues()
    {
      return new Dictionary<uint, string>()
      {
        { 0, "Disabled" },
        { 1, "+/-0.5 dB" },
        { 2, "+/-1 dB" },
        { 3, "+/-1.5 dB" }
      };
    }

    /// <summary>
    /// Labels double from 0.25 ms at code 1 to 512 ms at code 12, then grow roughly linearly up to
    /// 5376 ms at code 31.
    /// </summary>
    private static Dictionary<uint, string> GetNoiseDebounceValues()
    {
      return new Dictionary<uint, string>()
      {
        { 0,  "0 ms" },
        { 1,  "0.25 ms" },
        { 2,  "0.5 ms" },
        { 3,  "1 ms" },
        { 4,  "2 ms" },
        { 5,  "4 ms" },
        { 6,  "8 ms" },
        { 7,  "16 ms" },
        { 8,  "32 ms" },
        { 9,  "64 ms" },
        { 10, "128 ms" },
        { 11, "256 ms" },
        { 12, "512 ms" },
        { 13, "768 ms" },
        { 14, "1024 ms" },
        { 15, "1280 ms" },
        { 16, "1536 ms" },
        { 17, "1792 ms" },
        { 18, "2048 ms" },
        { 19, "2304 ms" },
        { 20, "2560 ms" },
        { 21, "2816 ms" },
        { 22, "3072 ms" },
        { 23, "3328 ms" },
        { 24, "3584 ms" },
        { 25, "3840 ms" },
        { 26, "4096 ms" },
        { 27, "4352 ms" },
        { 28, "4608 ms" },
        { 29, "4868 ms" },
        { 30, "5120 ms" },
        { 31, "5376 ms" }
      };
    }

    /// <summary>
    /// Sixteen codes: labels double up to 256 ms at code 11, then rise in 128 ms steps to 768 ms at
    /// code 15.
    /// </summary>
    private static Dictionary<uint, string> GetSignalDebounceValues()
    {
      return new Dictionary<uint, string>()
      {
        { 0,  "0 ms" },
        { 1,  "0.25 ms" },
        { 2,  "0.5 ms" },
        { 3,  "1 ms" },
        { 4,  "2 ms" },
        { 5,  "4 ms" },
        { 6,  "8 ms" },
        { 7,  "16 ms" },
        { 8,  "32 ms" },
        { 9,  "64 ms" },
        { 10, "128 ms" },
        { 11, "256 ms" },
        { 12, "384 ms" },
        { 13, "512 ms" },
        { 14, "640 ms" },
        { 15, "768 ms" }
      };
    }

    /// <summary>
    /// Code 0 is 0 dB; codes 1 to 31 are labelled -28 - 2n dB, for example 1 gives -30 dB and 31
    /// gives -90 dB.
    /// </summary>
    private static Dictionary<uint, string> GetNoiseThresholdValues()
    {
      return new Dictionary<uint, string>()
      {
        { 0,  "0 dB" },
        { 1,  "-30 dB" },
        { 2,  "-32 dB" },
        { 3,  "-34 dB" },
        { 4,  "-36 dB" },
        { 5,  "-38 dB" },
        { 6,  "-40 dB" },
        { 7,  "-42 dB" },
        { 8,  "-44 dB" },
        { 9,  "-46 dB" },
        { 10, "-48 dB" },
        { 11, "-50 dB" },
        { 12, "-52 dB" },
        { 13, "-54 dB" },
        { 14, "-56 dB" },
        { 15, "-58 dB" },
        { 16, "-60 dB" },
        { 17, "-62 dB" },
        { 18, "-64 dB" },
        { 19, "-66 dB" },
        { 20, "-68 dB" },
        { 21, "-70 dB" },
        { 22, "-72 dB" },
        { 23, "-74 dB" },
        { 24, "-76 dB" },
        { 25, "-78 dB" },
        { 26, "-80 dB" },
        { 27, "-82 dB" },
        { 28, "-84 dB" },
        { 29, "-86 dB" },
        { 30, "-88 dB" },
        { 31, "-90 dB" }
      };
    }

    /// <summary>
    /// Eight codes with uneven spacing, so labels cannot be computed from the code.
    /// </summary>
    private static Dictionary<uint, string> GetTargetLevelValues()
    {
      return new Dictionary<uint, string>()
      {
        { 0, "-5.5 dBFS" },
        { 1, "-8 dBFS" },
        { 2, "-10 dBFS" },
        { 3, "-12 dBFS" },
        { 4, "-14 dBFS" },
        { 5, "-17 dBFS" },
        { 6, "-20 dBFS" },
        { 7, "-24 dBFS" }
      };
    }

    private RelayCommand _finishCommand;

    
    /// <summary>
    /// Created on first access. CanExecuteFinishCommand doubles as the refresh point for
    /// PendingChanges.
    /// </summary>
    public RelayCommand FinishCommand
    {
      get
      {
        return _finishCommand
            ?? (_finishCommand = new RelayCommand(ExecuteFinishCommand, CanExecuteFinishCommand, false));
      }
    }

    
    /// <summary>
    /// Re-checks CanExecute so a direct call with nothing changed does nothing. PendingChanges is
    /// not cleared here; it drops to false the next time the can-execute check runs. The message
    /// carries a separate clone so receivers share neither the live item nor the saved copy.
    /// </summary>
    private void ExecuteFinishCommand()
    {
      if( !FinishCommand.CanExecute( null ) )
      {
        return;
      }

      // Save the currently selected parameters as the new original values
      originalValues = (AgcItem)agcItem.Clone();

      Gurock.SmartInspect.SiAuto.Main.LogObject(Gurock.SmartInspect.Level.Debug, "Saving AGC settings", agcItem);

      // send the updated configuration settings to the attached PAs
      Messenger.Default.Send(( AgcItem )agcItem.Clone(), "saveAgcSettings");
    }

    
    /// <summary>
    /// Returns false for a null item. Otherwise the answer depends on AgcItem.Equals between the
    /// live item and the saved copy, and it is stored into PendingChanges as well as returned.
    /// </summary>
    private bool CanExecuteFinishCommand()
    {
      if(agcItem == null)
      {
        return false;
      }
      else
      {
        PendingChanges = !agcItem.Equals(originalValues);
        return PendingChanges;
      }
    }

    private RelayCommand _cancelCommand;
    
    public RelayCommand CancelCommand
    {
      get
      {
        return _cancelCommand
            ?? (_cancelCommand = new RelayCommand(ExecuteCancelCommand, CanExecuteCancelCommand, false));
      }
    }

    /// <summary>
    /// Guarded by PendingChanges as last computed. ParametersSelection rewrites every mapped field.
    /// </summary>
    private void ExecuteCancelCommand()
    {
      if( !CancelCommand.CanExecute( null ) )
      {
        return;        
      }

      // Reset to the last saved settings
      ParametersSelection(originalValues);
      // The setter doubles this again, so a saved odd value is restored rounded down to even. For
      // example, 13 becomes 6 and then 12.
      MaxPga = originalValues.MaxPga / 2;
    }
    
    private bool CanExecuteCancelCommand()
    {
      return PendingChanges;
    }
  }
}
