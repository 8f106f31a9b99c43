/*
 * Chooses the DataTemplate for an item in a device properties view by testing the item's runtime
 * type against a fixed list, each type paired with one settable template property. The templates
 * are supplied from outside through those properties. Tests run top to bottom and the first match
 * wins. A null item gets null, and an item of no listed type gets RawDataTemplate.
 */
using PAConfig.Controls;
using PAConfig.ViewModel;
using PAConfigModel.Models;
using System.Windows;
using System.Windows.Controls;

namespace PAConfig.Helpers
{
    /// <summary>
    /// Derives from the WPF DataTemplateSelector, whose SelectTemplate is called with each item to
    /// display.
    /// </summary>
    public class DevicePropertiesTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate emptyTemplate = new DataTemplate();

        /// <summary>
        /// Fallback for any non-null item whose type matches none of the tests in SelectTemplate;
        /// if it is left unset, such items get null.
        /// </summary>
        public DataTemplate RawDataTemplate { get; set; }

        /// <summary>
        /// Each of these properties answers exactly one type test in SelectTemplate. A property
        /// left unset makes its type receive a null template rather than the fallback.
        /// </summary>
        public DataTemplate EndpointDataTemplate { get; set; }
        public DataTemplate SipTrunkDataTemplate { get; set; }

        public DataTemplate SystemDataTemplate { get; set; }
        public DataTemplate FanAmplifierItemTemplate { get; set; }
        public DataTemplate FanControllerItemTemplate { get; set; }
        public DataTemplate InputActionItemTemplate { get; set; }
        public DataTemplate OutputActionItemTemplate { get; set; }
        public DataTemplate PinCodeItemTemplate { get; set; }
        public DataTemplate LetItemTemplate { get; set; }
        public DataTemplate IfaceItemTemplate { get; set; }
        public DataTemplate EthPortItemTemplate { get; set; }
        public DataTemplate PowerSourceItemTemplate { get; set; }
        public DataTemplate MonitoringOptionsItemTemplate { get; set; }
        public DataTemplate NtpServerItemTemplate { get; set; }
        public DataTemplate FirewallFilterItemTemplate { get; set; }
        public DataTemplate LedItemTemplate { get; set; }
        public DataTemplate Mib2ItemTemplate { get; set; }
        public DataTemplate VsSystemMibItemTemplate { get; set; }
        public DataTemplate AgcItemTemplate { get; set; }
        public DataTemplate NtpItemTemplate { get; set; }
        public DataTemplate GpiItemTemplate { get; set; }
        public DataTemplate GpoItemTemplate { get; set; }
        public DataTemplate SnmpAcItemTemplate { get; set; }
        public DataTemplate RecorderItemTemplate { get; set; }
        public DataTemplate SlmThresholdsItemTemplate { get; set; }
        public DataTemplate LineInDataTemplate { get; set; }
        public DataTemplate SipDeviceDataTemplate { get; set; }
        public DataTemplate ActionCallItemDataTemplate { get; set; }
        public DataTemplate PriorityMapDataTemplate { get; set; }
        public DataTemplate AudioLinesDataTemplate { get; set; }
        public DataTemplate GuiEditorDataTemplate { get; set; }
        public DataTemplate AgaLineDataTemplate { get; set; }
        public DataTemplate ZoneEditorDataTemplate { get; set; }
        public DataTemplate LineInItemDataTemplate { get; set; }
        public DataTemplate VadItemDataTemplate { get; set; }
        public DataTemplate AvcLineItemDataTemplate { get; set; }
        public DataTemplate DomainAddressItemDataTemplate { get; set; }

        /// <summary>
        /// Uses is tests, which also match derived types. When one listed type derives from
        /// another, the earlier test wins and later ones are never reached.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
            {
                // A null item gets no template, not the RawDataTemplate fallback.
                return null;
            }

            if (item is EndpointItemViewModel)
                return EndpointDataTemplate;
            
            if (item is SipTrunkItemViewModel)
                return SipTrunkDataTemplate;

            if (item is SystemItemViewModel)
                return SystemDataTemplate;

            if (item is PinCodeItemViewModel)
                return PinCodeItemTemplate;

            if (item is IfaceItemViewModel)
                return IfaceItemTemplate;

            if (item is LetItemViewModel)
                return LetItemTemplate;

            if (item is FanAmplifierItem)
                return FanAmplifierItemTemplate;

            if (item is FanControllerItem)
                return FanControllerItemTemplate;

            // GpiEditor and GpoEditor map to InputActionItemTemplate and OutputActionItemTemplate.
            // The separate GpiItemViewModel and GpoItemViewModel tests further down use
            // GpiItemTemplate and GpoItemTemplate.
            if (item is GpiEditor)
                return InputActionItemTemplate;

            if (item is GpoEditor)
                return OutputActionItemTemplate;

            if (item is EthPortItemViewModel)
                return EthPortItemTemplate;

            if (item is PowerSourceItemViewModel)
                return PowerSourceItemTemplate;

            if (item is MonitoringOptionsViewModel)
                return MonitoringOptionsItemTemplate;

            // NtpServerItemViewModel and the later NtpItemViewModel use two different templates.
            if (item is NtpServerItemViewModel)
                return NtpServerItemTemplate;

            // GuiEditorViewModel is tested here, though its template property is declared near the
            // end. The order in which the properties are declared has no effect on selection.
            if (item is GuiEditorViewModel)
                return GuiEditorDataTemplate;

            if (item is FirewallFilterItemViewModel)
                return FirewallFilterItemTemplate;

            if (item is LedItemViewModel )
                return LedItemTemplate;

            if (item is Mib2ItemViewModel)
                return Mib2ItemTemplate;

            if (item is VsSystemMibItemViewModel)
                return VsSystemMibItemTemplate;

            if (item is AgcItemViewModel)
                return AgcItemTemplate;

            if (item is NtpItemViewModel)
                return NtpItemTemplate;

            if (item is GpiItemViewModel)
                return GpiItemTemplate;

            if (item is GpoItemViewModel)
                return GpoItemTemplate;

            if (item is SnmpAcItemViewModel)
                return SnmpAcItemTemplate;

            if (item is RecorderItemViewModel)
                return RecorderItemTemplate;

            if (item is SlmThresholdsViewModel)
                return SlmThresholdsItemTemplate;

            // LineInViewModel and the later LineInItemViewModel likewise have separate templates.
            if (item is LineInViewModel)
                return LineInDataTemplate;

            if (item is SipDeviceEditorViewModel)
                return SipDeviceDataTemplate;

            if (item is ActionCallItemViewModel)
                return ActionCallItemDataTemplate;

            if (item is PriorityMapEditorViewModel)
                return PriorityMapDataTemplate;

            if (item is AudioLinesItemViewModel)
                return AudioLinesDataTemplate;

            if (item is AgaLineViewModel)
                return AgaLineDataTemplate;

            if (item is ZoneEditorViewModel)
                return ZoneEditorDataTemplate;

            if (item is LineInItemViewModel)
                return LineInItemDataTemplate;

            if (item is VadItemViewModel)
                return VadItemDataTemplate;

            if (item is AvcLineItemViewModel)
                return AvcLineItemDataTemplate;

            if (item is DomainAddressItemViewModel)
                return DomainAddressItemDataTemplate;

            // Reached only by a non-null item of none of the listed types.
            return RawDataTemplate;
        }
    }
}
