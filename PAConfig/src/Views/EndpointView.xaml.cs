/*
 * Hides or shows the rows of a Telerik RadPropertyGrid that edits endpoint settings, and gives
 * some rows custom editors. As the grid auto-generates a row for each view-model property, one
 * handler reads flags on the cached EndpointItemViewModel. From those flags it cancels the row, or
 * swaps in an editor built at run time from a XAML string. A control-output or priority key such
 * as "CO2" or "PRI5" is spliced into element names and binding paths. The view model is captured
 * in Root_Loaded, and until then the generation handler leaves every row as generated. A second
 * loaded handler collapses the log settings group when the endpoint has syslog configuration.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using PAConfig.ViewModel;
using Telerik.Windows.Controls.Data.PropertyGrid;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for EndpointView.xaml
    /// </summary>
    public partial class EndpointView : UserControl
    {
        /// <summary>
        /// Cached view model, read by the property-generation handler for every row. It is assigned
        /// only in Root_Loaded with an as-cast, so it stays null when DataContext holds any other
        /// type.
        /// </summary>
        private EndpointItemViewModel _dataContext;

        public EndpointView()
        {
            InitializeComponent();    
        }

        /// <summary>
        /// Runs once per property while the grid builds its rows. Setting e.Cancel drops the row
        /// from the grid. Assigning EditorTemplate replaces the generated editor for that row only.
        /// Rows that match no branch keep their generated definition unchanged.
        /// </summary>
        private void RadPropertyGrid_AutoGeneratingPropertyDefinition(object sender, AutoGeneratingPropertyDefinitionEventArgs e)
        {
            // Without a view model no rule can be evaluated, so every row stays visible with its
            // generated editor. This includes the logging rows that are otherwise always hidden.
            if (_dataContext == null)
            {
                return;
            }

            // Rows are matched in one else-if chain, by display name or by group-name prefix, so
            // only the first matching branch applies. A display-name test placed earlier in the
            // chain takes precedence over the group tests below it.
            if (e.PropertyDefinition.DisplayName.Equals("Parallel Wired Audio Inputs"))
            {
                // Shown only when paired configuration is displayed and SyncInputAudio has a
                // value. A null nullable hides the row even while pairing is on.
                if (!_dataContext.DisplayABPairedConfig || !_dataContext.SyncInputAudio.HasValue)
                {
                    e.Cancel = true;
                }
            }
            else if (e.PropertyDefinition.DisplayName.Equals("Parallel Wired Control Inputs"))
            {
                // Same rule as the audio row, but keyed on SyncInputCmd having a value.
                if (!_dataContext.DisplayABPairedConfig || !_dataContext.SyncInputCmd.HasValue)
                {
                    e.Cancel = true;
                }
            }
            else if (e.PropertyDefinition.DisplayName.Equals("AVC Receiver"))
            {
                // Hidden whenever AvcReceiver is null, whatever the other flags say.
                if (!_dataContext.AvcReceiver.HasValue)
                {
                    e.Cancel = true;
                }
            }
            else if (e.PropertyDefinition.DisplayName.Equals("Pulse Fault Relay"))
            {
                // Shown only for an endpoint whose IsEscEndpoint flag is true.
                if (!_dataContext.IsEscEndpoint)
                {
                    e.Cancel = true;
                }
            }

            else if (e.PropertyDefinition.GroupName?.StartsWith("Backed up Amplifier")??false)
            {
                // The ?-. with ?? false turns a missing group name into a non-match, so GroupName
                // is non-null inside this branch. This family needs IsBackupAmplifier and
                // IsLowCostEna both true. The "Backup Amplifier" family below needs IsLowCostEna
                // false, so a view model shows at most one of the two families.
                if (!_dataContext.IsBackupAmplifier || !_dataContext.IsLowCostEna)
                {
                    e.Cancel = true;
                }
                else if ( e.PropertyDefinition.GroupName.EndsWith("Amplifier Priority 1"))
                {
                    // EndsWith compares the whole suffix, so a group ending "Amplifier Priority
                    // 11" fails the "Amplifier Priority 1" test. Its last 20 characters are
                    // "mplifier Priority 11", so it falls through to its own branch. In each
                    // priority group the "Amplifier" row gets an amplifier combo and the "Control
                    // Output" row gets a control-output combo, both keyed "PRI" plus the number.
                    // Other rows keep their generated editor.
                    if ( e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriBackupTemplate("PRI1");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Control Output"))
                    {
                        // The control-output combo for a priority is enabled by that priority's
                        // own amplifier property, so it stays disabled until an amplifier is
                        // chosen at that level.
                        e.PropertyDefinition.EditorTemplate = CreatePriCtrlOutputTemplate("PRI1");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Amplifier Priority 2"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        // For PRI2, LowerPriorityAmp yields "PRI1". The amplifier combo at
                        // priority 2 is therefore enabled only while PRI1 holds a value.
                        e.PropertyDefinition.EditorTemplate = CreatePriBackupTemplate("PRI2");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Control Output"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriCtrlOutputTemplate("PRI2");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Amplifier Priority 3"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriBackupTemplate("PRI3");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Control Output"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriCtrlOutputTemplate("PRI3");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Amplifier Priority 4"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriBackupTemplate("PRI4");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Control Output"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriCtrlOutputTemplate("PRI4");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Amplifier Priority 5"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriBackupTemplate("PRI5");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Control Output"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriCtrlOutputTemplate("PRI5");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Amplifier Priority 6"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriBackupTemplate("PRI6");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Control Output"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriCtrlOutputTemplate("PRI6");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Amplifier Priority 7"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriBackupTemplate("PRI7");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Control Output"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriCtrlOutputTemplate("PRI7");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Amplifier Priority 8"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriBackupTemplate("PRI8");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Control Output"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriCtrlOutputTemplate("PRI8");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Amplifier Priority 9"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriBackupTemplate("PRI9");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Control Output"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriCtrlOutputTemplate("PRI9");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Amplifier Priority 10"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriBackupTemplate("PRI10");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Control Output"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriCtrlOutputTemplate("PRI10");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Amplifier Priority 11"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriBackupTemplate("PRI11");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Control Output"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriCtrlOutputTemplate("PRI11");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Amplifier Priority 12"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriBackupTemplate("PRI12");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Control Output"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriCtrlOutputTemplate("PRI12");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Amplifier Priority 13"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriBackupTemplate("PRI13");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Control Output"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriCtrlOutputTemplate("PRI13");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Amplifier Priority 14"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriBackupTemplate("PRI14");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Control Output"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriCtrlOutputTemplate("PRI14");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Amplifier Priority 15"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriBackupTemplate("PRI15");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Control Output"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriCtrlOutputTemplate("PRI15");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Amplifier Priority 16"))
                {
                    // Sixteen priority numbers are recognised. A group ending in any other number,
                    // such as 17, matches none of these suffix tests and keeps the generated
                    // editors for its rows.
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriBackupTemplate("PRI16");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Control Output"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreatePriCtrlOutputTemplate("PRI16");
                    }
                }
            }

            else if (e.PropertyDefinition.GroupName?.StartsWith("Backup Amplifier") ?? false)
            {
                // Shown only for a backup amplifier when IsLowCostEna is false. Each of the six
                // control-output groups, CO1 to CO6, gets an amplifier combo and a priority
                // editor. Both are bound to properties named from the key: for CO4 these are CO4
                // and CO4Priority.
                if (!_dataContext.IsBackupAmplifier || _dataContext.IsLowCostEna)
                {
                    e.Cancel = true;
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Control Output 1"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreateCoBackupTemplate("CO1");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Priority"))
                    {
                        // The priority editor's panel is disabled while CO1 is null, so a priority
                        // can be set only after an amplifier is picked for that output.
                        e.PropertyDefinition.EditorTemplate = CreateCoPriorityTemplate("CO1");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Control Output 2"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreateCoBackupTemplate("CO2");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Priority"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreateCoPriorityTemplate("CO2");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Control Output 3"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreateCoBackupTemplate("CO3");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Priority"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreateCoPriorityTemplate("CO3");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Control Output 4"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreateCoBackupTemplate("CO4");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Priority"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreateCoPriorityTemplate("CO4");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Control Output 5"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreateCoBackupTemplate("CO5");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Priority"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreateCoPriorityTemplate("CO5");
                    }
                }
                else if (e.PropertyDefinition.GroupName.EndsWith("Control Output 6"))
                {
                    if (e.PropertyDefinition.DisplayName.Equals("Amplifier"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreateCoBackupTemplate("CO6");
                    }
                    else if (e.PropertyDefinition.DisplayName.Equals("Priority"))
                    {
                        e.PropertyDefinition.EditorTemplate = CreateCoPriorityTemplate("CO6");
                    }
                }

            }

            else if (e.PropertyDefinition.DisplayName.Equals("Missing Reporting"))
            {
                // Hidden unless reporting configuration is displayed. When shown, the row gets a
                // combo of labels in place of its generated editor.
                if (!_dataContext.DisplayABReportingConfig)
                {
                    e.Cancel = true;
                }
                else
                {
                    e.PropertyDefinition.EditorTemplate = CreateMissingReportingTemplate();
                }
            }
            else if (e.PropertyDefinition.DisplayName.Equals("Audio Device Mode"))
            {
                // Both conditions are needed: the display flag must be on and AudioDeviceMode must
                // be neither null nor "". Otherwise the row is cancelled.
                if (_dataContext.DisplayAudioDeviceMode && !String.IsNullOrEmpty(_dataContext.AudioDeviceMode))
                {
                    e.PropertyDefinition.EditorTemplate = CreateAudioDeviceModeTemplate();
                }
                else
                {
                    e.Cancel = true;
                }
            }

            else if (e.PropertyDefinition.DisplayName.Equals("Display Name"))
            {
                ((Binding)e.PropertyDefinition.Binding).ValidatesOnExceptions = true;
            }

            else if (e.PropertyDefinition.DisplayName.Equals("MasterVolume"))
            {
                // Matched by the raw generated name "MasterVolume", then renamed, described and
                // moved into the Basic group. The match runs before the rename, so the test has to
                // use the generated name. Without HasVolumeControl the row is removed.
                if(!_dataContext.HasVolumeControl)
                {
                    e.Cancel = true;
                }
                else
                {
                    // The slider range in the template, -28 to 0, matches the limits stated in the
                    // description set just below.
                    e.PropertyDefinition.EditorTemplate = CreateVolMasterTemplate();
                    e.PropertyDefinition.DisplayName = "Master volume";
                    e.PropertyDefinition.Description = "Master volume in decibels\nMinimum=-28, Maximum=0";
                    e.PropertyDefinition.GroupName = "Basic";
                    e.PropertyDefinition.OrderIndex = 127;
                }
            }

            else if (e.PropertyDefinition.DisplayName.Equals("Local Application Logging"))
            {
                // Both logging rows are removed for every endpoint once a view model has been
                // captured, whatever its flags.
                e.Cancel = true;
            }

            else if (e.PropertyDefinition.DisplayName.Equals("Log to Remote Destination"))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Builds the master-volume editor. A slider is bound two-way to MasterVolume, and a
        /// numeric up-down is bound two-way to the slider's Value by element name. Both controls
        /// share one value, and only the slider writes to the view model. A range of -28 to 0 with
        /// TickFrequency 4 and snapping gives eight positions: -28, -24, -20, -16, -12, -8, -4 and
        /// 0.
        /// </summary>
        private static DataTemplate CreateVolMasterTemplate()
        {
            StringBuilder xaml = new StringBuilder();
            xaml.Append("<DataTemplate ");
            xaml.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            xaml.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            xaml.Append("xmlns:telerik='http://schemas.telerik.com/2008/xaml/presentation'>");
            // LastChildFill lets the slider, the last child, take the width left after the 55-wide
            // up-down is docked on the right.
            xaml.Append("<DockPanel HorizontalAlignment='Stretch' LastChildFill='True' >");
            xaml.Append("<telerik:RadNumericUpDown x:Name='VolMasterUpDown' ");
            xaml.Append("DockPanel.Dock='Right' ");
            xaml.Append("Width='55' ");
            xaml.Append("Value='{Binding Value, ElementName=VolMasterSlider, Mode=TwoWay}' ");
            xaml.Append("IsInteger='True' ");
            xaml.Append("IsEnabled='True' ");
            // With IsEditable false the value can't be typed, so changes come from the spin
            // buttons in steps of 4 or from the slider.
            xaml.Append("IsEditable='False' ");
            xaml.Append("HorizontalContentAlignment='Left' ");
            xaml.Append("Minimum='-28' ");
            xaml.Append("Maximum='0' ");
            xaml.Append("SmallChange='4' ");
            xaml.Append("LargeChange='4' >");
            xaml.Append("</telerik:RadNumericUpDown>");
            xaml.Append("<telerik:RadSlider x:Name='VolMasterSlider' ");
            xaml.Append("DockPanel.Dock='Left' ");
            // Asks Telerik's AutoBindBehavior to update the slider's Value binding once the slider
            // has loaded.
            xaml.Append("telerik:AutoBindBehavior.UpdateBindingOnElementLoaded='Value' ");
            xaml.Append("Value='{Binding Path=MasterVolume, Mode=TwoWay}' ");
            xaml.Append("Minimum='-28' ");
            xaml.Append("Maximum='0' ");
            xaml.Append("TickFrequency='4' ");
            xaml.Append("TickPlacement='BottomRight' ");
            xaml.Append("IsSnapToTickEnabled='True' ");
            xaml.Append("SmallChange='4' ");
            xaml.Append("LargeChange='4' >");
            xaml.Append("</telerik:RadSlider>");

            xaml.Append("</DockPanel>");
            xaml.Append("</DataTemplate>");

            // The markup is parsed only here at run time, so a typo in any appended string
            // surfaces as a XAML parse exception when the row is generated. Each call returns a
            // new template instance.
            return (DataTemplate)XamlReader.Parse(xaml.ToString());
        }

        /// <summary>
        /// Builds the amplifier combo for a backup control-output key such as "CO2". Doubled braces
        /// in the format strings emit literal braces, so ItemsSource becomes {Binding
        /// AmplifierListCO2.View} and SelectedItem becomes {Binding CO2, Mode=TwoWay}. The key also
        /// suffixes the element names, giving AmpComboCO2.
        /// </summary>
        private static DataTemplate CreateCoBackupTemplate(string boundCo)
        {
            StringBuilder xaml = new StringBuilder();
            xaml.Append("<DataTemplate ");
            xaml.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            xaml.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            xaml.Append("xmlns:System='clr-namespace:System;assembly=mscorlib' ");
            xaml.Append("xmlns:telerik='http://schemas.telerik.com/2008/xaml/presentation'>");

            string stackPanelIns = String.Format("<StackPanel Orientation='Horizontal' Name='AmplifierSetter{0}'>", boundCo);
            xaml.Append(stackPanelIns);

            string comboBoxIns = String.Format("<telerik:RadComboBox x:Name='AmpCombo{0}' ", boundCo);
            xaml.Append(comboBoxIns);
            string comboBoxIns2 = String.Format("ItemsSource='{{Binding AmplifierList{0}.View}}' Width='310' ", boundCo);
            xaml.Append(comboBoxIns2);
            string comboBoxIns3 = String.Format("SelectedItem='{{Binding {0}, Mode=TwoWay}}' ", boundCo);
            xaml.Append(comboBoxIns3);
            // IsSynchronizedWithCurrentItem False keeps the combo's selection independent of the
            // collection view's current item. The Clear button lets the user empty the selection
            // and so write back no amplifier.
            xaml.Append("ClearSelectionButtonVisibility='Visible' IsSynchronizedWithCurrentItem='False' ClearSelectionButtonContent='Clear'>");
            xaml.Append("<telerik:RadComboBox.ItemTemplate>");
            xaml.Append("<DataTemplate>");
            // Each amplifier in the list is shown by its DisplayName.
            xaml.Append("<TextBlock Text='{Binding DisplayName}' />");
            xaml.Append("</DataTemplate>");
            xaml.Append("</telerik:RadComboBox.ItemTemplate>");
            xaml.Append("</telerik:RadComboBox>");
            xaml.Append("</StackPanel>");
            xaml.Append("</DataTemplate>");

            return (DataTemplate)XamlReader.Parse(xaml.ToString());
        }


        /// <summary>
        /// Builds the priority editor for a control-output key. A slider from 1 to 6 is bound
        /// two-way to the key plus "Priority", so CO3 gives CO3Priority. A numeric up-down is bound
        /// to the slider's Value by element name. Both sit in a panel whose IsEnabled follows the
        /// key's own amplifier property.
        /// </summary>
        private static DataTemplate CreateCoPriorityTemplate(string boundCo)
        {
            StringBuilder xaml = new StringBuilder();
            xaml.Append("<DataTemplate ");
            xaml.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            xaml.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            xaml.Append("xmlns:System='clr-namespace:System;assembly=mscorlib' ");
            xaml.Append("xmlns:converters='clr-namespace:PAConfig.Converters;assembly=ExigoManagementTool' ");
            xaml.Append("xmlns:telerik='http://schemas.telerik.com/2008/xaml/presentation'>");

            xaml.Append("<DataTemplate.Resources>");
            xaml.Append("<converters:NullToVisibilityConverter x:Key='NullToVisibilityConverter' />");
            xaml.Append("</DataTemplate.Resources>");
            
            // TargetNullValue=False disables the whole panel while the output's amplifier property
            // is null.
            string stackPanelIns = String.Format("<StackPanel Orientation='Horizontal' Name='PrioritySetter{0}' IsEnabled='{{Binding {0}, Mode=TwoWay, TargetNullValue=False}}'>", boundCo);
            xaml.Append(stackPanelIns);

            string sliderIns = String.Format("<telerik:RadSlider x:Name='PrioritySelector{0}' Value='{{Binding {0}Priority, Mode=TwoWay}}' ", boundCo);
            xaml.Append(sliderIns);
            // Snapping is off, so the slider can rest between ticks. The numeric box shows the
            // shared value with NumberDecimalDigits 0, and UpdateValueEvent PropertyChanged pushes
            // its changes to the slider as they happen.
            string sliderIns2 = "Orientation='Horizontal' Maximum='6' Minimum='1' TickFrequency='1' TickPlacement='BottomRight' IsSnapToTickEnabled='False' Width='260'/>";
            xaml.Append(sliderIns2);

            string numericIns3 = String.Format("<telerik:RadNumericUpDown x:Name='PriorityNumeric{0}' Value='{{Binding Value,ElementName=PrioritySelector{0}, Mode=TwoWay}}' ", boundCo);
            xaml.Append(numericIns3);
            string numericIns4 = "NumberDecimalDigits='0' Maximum='6' Minimum='1' Width='50' UpdateValueEvent='PropertyChanged' />";
            xaml.Append(numericIns4);
            xaml.Append("</StackPanel>");
            xaml.Append("</DataTemplate>");

            return (DataTemplate)XamlReader.Parse(xaml.ToString());
        }

        /// <summary>
        /// Builds the amplifier combo for a priority key such as "PRI3". It matches
        /// CreateCoBackupTemplate, bound to PRI3 with items from AmplifierListPRI3.View. Its panel
        /// is enabled only while the slot one number lower, "PRI2" as computed by LowerPriorityAmp,
        /// is non-null.
        /// </summary>
        private static DataTemplate CreatePriBackupTemplate(string boundCo)
        {
            StringBuilder xaml = new StringBuilder();
            xaml.Append("<DataTemplate ");
            xaml.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            xaml.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            xaml.Append("xmlns:System='clr-namespace:System;assembly=mscorlib' ");
            xaml.Append("xmlns:telerik='http://schemas.telerik.com/2008/xaml/presentation'>");

            // {0} names the panel after this key and {1} binds IsEnabled to the preceding slot.
            // TargetNullValue False disables the panel while that slot is null.
            string stackPanelIns = String.Format("<StackPanel Orientation='Horizontal' Name='AmplifierSetter{0}' IsEnabled='{{Binding {1}, Mode=TwoWay, TargetNullValue=False}}'>", boundCo, LowerPriorityAmp(boundCo));
            xaml.Append(stackPanelIns);

            string comboBoxIns = String.Format("<telerik:RadComboBox x:Name='AmpCombo{0}' ", boundCo);
            xaml.Append(comboBoxIns);
            string comboBoxIns2 = String.Format("ItemsSource='{{Binding AmplifierList{0}.View}}' Width='310' ", boundCo);
            xaml.Append(comboBoxIns2);
            string comboBoxIns3 = String.Format("SelectedItem='{{Binding {0}, Mode=TwoWay}}' ", boundCo);
            xaml.Append(comboBoxIns3);
            xaml.Append("ClearSelectionButtonVisibility='Visible' IsSynchronizedWithCurrentItem='False' ClearSelectionButtonContent='Clear'>");
            xaml.Append("<telerik:RadComboBox.ItemTemplate>");
            xaml.Append("<DataTemplate>");
            xaml.Append("<TextBlock Text='{Binding DisplayName}' />");
            xaml.Append("</DataTemplate>");
            xaml.Append("</telerik:RadComboBox.ItemTemplate>");
            xaml.Append("</telerik:RadComboBox>");
            xaml.Append("</StackPanel>");
            xaml.Append("</DataTemplate>");

            return (DataTemplate)XamlReader.Parse(xaml.ToString());
        }

        /// <summary>
        /// Builds the control-output combo for a priority key. Items come from CtrlOutputList plus
        /// the key plus .View, and the selection is bound two-way to the key plus "CO", so PRI4
        /// gives PRI4CO. The panel follows the key's own amplifier property, so no output can be
        /// chosen until that priority has an amplifier.
        /// </summary>
        private static DataTemplate CreatePriCtrlOutputTemplate(string boundCo)
        {
            StringBuilder xaml = new StringBuilder();
            xaml.Append("<DataTemplate ");
            xaml.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            xaml.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            xaml.Append("xmlns:System='clr-namespace:System;assembly=mscorlib' ");
            xaml.Append("xmlns:converters='clr-namespace:PAConfig.Converters;assembly=ExigoManagementTool' ");
            xaml.Append("xmlns:telerik='http://schemas.telerik.com/2008/xaml/presentation'>");

            xaml.Append("<DataTemplate.Resources>");
            xaml.Append("<converters:NullToVisibilityConverter x:Key='NullToVisibilityConverter' />");
            xaml.Append("</DataTemplate.Resources>");

            string stackPanelIns = String.Format("<StackPanel Orientation='Horizontal' Name='CtrlOutputSetter{0}' IsEnabled='{{Binding {0}, Mode=TwoWay, TargetNullValue=False}}'>", boundCo);
            xaml.Append(stackPanelIns);

            string comboBoxIns = String.Format("<telerik:RadComboBox x:Name='CtrlOutputCombo{0}' ", boundCo);
            xaml.Append(comboBoxIns);
            string comboBoxIns2 = String.Format("ItemsSource='{{Binding CtrlOutputList{0}.View}}' Width='310' ", boundCo);
            xaml.Append(comboBoxIns2);
            string comboBoxIns3 = String.Format("SelectedItem='{{Binding {0}CO, Mode=TwoWay}}' ", boundCo);
            xaml.Append(comboBoxIns3);
            // No item template is set, so each item is shown by WPF's default content rendering
            // rather than by a DisplayName binding.
            xaml.Append("ClearSelectionButtonVisibility='Visible' IsSynchronizedWithCurrentItem='False'>");
            xaml.Append("</telerik:RadComboBox>");
            xaml.Append("</StackPanel>");
            xaml.Append("</DataTemplate>");

            return (DataTemplate)XamlReader.Parse(xaml.ToString());
        }

        /// <summary>
        /// The combo's items come from an ObjectDataProvider that calls the static
        /// GetMissingReportingLabels method on CommonFunctions. SelectedItem binds to
        /// MissingReporting through MissingReportingToStringConverter. The converter therefore has
        /// to map the property value to one of those label items and back, or no selection is
        /// shown.
        /// </summary>
        private static DataTemplate CreateMissingReportingTemplate()
        {
            StringBuilder xaml = new StringBuilder();
            xaml.Append("<DataTemplate ");
            xaml.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            xaml.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            xaml.Append("xmlns:System='clr-namespace:System;assembly=mscorlib' ");
            // These clr-namespace mappings name their assemblies, so XamlReader.Parse resolves
            // CommonFunctions and the converter from those assemblies at parse time. Renaming
            // either assembly or namespace breaks the template when the row is generated.
            xaml.Append("xmlns:paCommon='clr-namespace:PACommon;assembly=PACommon' ");
            xaml.Append("xmlns:converters='clr-namespace:PAConfig.Converters;assembly=ExigoManagementTool' ");
            xaml.Append("xmlns:telerik='http://schemas.telerik.com/2008/xaml/presentation'>");

            xaml.Append("<DataTemplate.Resources>");
            xaml.Append("<ObjectDataProvider MethodName='GetMissingReportingLabels' ObjectType='{x:Type paCommon:CommonFunctions}' x:Key='missingReportingLabels'/>");
            xaml.Append("<converters:MissingReportingToStringConverter x:Key='missingReportingToStringConverter'/>");
            xaml.Append("</DataTemplate.Resources>");

            xaml.Append("<telerik:RadComboBox x:Name='MissingReportingCombo' ");
            xaml.Append("ItemsSource='{Binding Source={StaticResource missingReportingLabels}}' ");
            xaml.Append("SelectedItem='{Binding Path=MissingReporting, Mode=TwoWay, Converter={StaticResource missingReportingToStringConverter}}'>");
            xaml.Append("</telerik:RadComboBox>");
            xaml.Append("</DataTemplate>");

            return (DataTemplate)XamlReader.Parse(xaml.ToString());
        }

        /// <summary>
        /// Same pattern as the missing-reporting editor, using GetAudioDeviceModeLabels and
        /// AudioDeviceModeToStringConverter and bound to AudioDeviceMode. The generation handler
        /// uses it only when that mode is a non-empty string.
        /// </summary>
        private static DataTemplate CreateAudioDeviceModeTemplate()
        {
            StringBuilder xaml = new StringBuilder();
            xaml.Append("<DataTemplate ");
            xaml.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            xaml.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            xaml.Append("xmlns:System='clr-namespace:System;assembly=mscorlib' ");
            xaml.Append("xmlns:paCommon='clr-namespace:PACommon;assembly=PACommon' ");
            xaml.Append("xmlns:converters='clr-namespace:PAConfig.Converters;assembly=ExigoManagementTool' ");
            xaml.Append("xmlns:telerik='http://schemas.telerik.com/2008/xaml/presentation'>");

            xaml.Append("<DataTemplate.Resources>");
            xaml.Append("<ObjectDataProvider MethodName='GetAudioDeviceModeLabels' ObjectType='{x:Type paCommon:CommonFunctions}' x:Key='audioDeviceModeLabels'/>");
            xaml.Append("<converters:AudioDeviceModeToStringConverter x:Key='audioDeviceModeToStringConverter'/>");
            xaml.Append("</DataTemplate.Resources>");

            xaml.Append("<telerik:RadComboBox x:Name='AudioDeviceModeCombo' ");
            xaml.Append("ItemsSource='{Binding Source={StaticResource audioDeviceModeLabels}}' ");
            xaml.Append("SelectedItem='{Binding Path=AudioDeviceMode, Mode=TwoWay, Converter={StaticResource audioDeviceModeToStringConverter}}'>");
            xaml.Append("</telerik:RadComboBox>");
            xaml.Append("</DataTemplate>");

            return (DataTemplate)XamlReader.Parse(xaml.ToString());
        }

        private static DataTemplate CreateSyslogTemplate()
        {
            StringBuilder xaml = new StringBuilder();
            xaml.Append("<DataTemplate ");
            xaml.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            xaml.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            xaml.Append("xmlns:System='clr-namespace:System;assembly=mscorlib' ");
            xaml.Append("xmlns:paCommon='clr-namespace:PACommon;assembly=PACommon' ");
            xaml.Append("xmlns:converters='clr-namespace:PAConfig.Converters;assembly=ExigoManagementTool' ");
            xaml.Append("xmlns:telerik='http://schemas.telerik.com/2008/xaml/presentation'>");

            xaml.Append("<DataTemplate.Resources>");
            xaml.Append("<ObjectDataProvider MethodName='GetSyslogModeLabels' ObjectType='{x:Type paCommon:CommonFunctions}' x:Key='syslogModeLabels'/>");
            xaml.Append("<converters:SyslogModeToStringConverter x:Key='syslogModeToStringConverter'/>");
            xaml.Append("</DataTemplate.Resources>");

            xaml.Append("<telerik:RadComboBox x:Name='SyslogModeCombo' ");
            xaml.Append("ItemsSource='{Binding Source={StaticResource syslogModeLabels}}' ");
            xaml.Append("SelectedItem='{Binding Path=SyslogMode, Mode=TwoWay, Converter={StaticResource syslogModeToStringConverter}}'>");
            xaml.Append("</telerik:RadComboBox>");
            xaml.Append("</DataTemplate>");

            return (DataTemplate)XamlReader.Parse(xaml.ToString());
        }

        /// <summary>
        /// Captures the view model that the generation handler reads. A row generated before this
        /// runs keeps its default visibility and editor.
        /// </summary>
        private void Root_Loaded(object sender, RoutedEventArgs e)
        {
            _dataContext = DataContext as EndpointItemViewModel;
        }

        /// <summary>
        /// Acts only when a view model was captured and HasSyslogConfig is true. The collapse is
        /// queued on the dispatcher at DataBind priority instead of running inline. It therefore
        /// executes after this handler returns, once work already queued at higher priority has
        /// run.
        /// </summary>
        private void RadPropertyGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (_dataContext != null && _dataContext.HasSyslogConfig)
            {
                this.Dispatcher.BeginInvoke
                (
                    DispatcherPriority.DataBind,
                    (Action)(() =>
                    {
                        // CollapseGroup finds the group by its name string, so this text must
                        // match the group name shown in the grid exactly.
                        endpointPropertyGrid.CollapseGroup("Application Log Settings");
                    })
                );
            }
        }

        /// <summary>
        /// Derives the preceding priority key that enables a priority's amplifier combo. For
        /// example, "PRI10" is stripped to "10", decremented to 9 and returned as "PRI9". Input
        /// without the "PRI" prefix returns an empty string. A remainder that isn't an integer
        /// makes int.Parse throw a FormatException.
        /// </summary>
        private static string LowerPriorityAmp(string selectedPriorityAmp)
        {
            if (!selectedPriorityAmp.StartsWith("PRI"))
            {
                return "";
            }
            selectedPriorityAmp = selectedPriorityAmp.Replace("PRI", "");
            int priNum = int.Parse(selectedPriorityAmp);
            priNum--;
            return "PRI" + priNum.ToString();
        }

    }
}
