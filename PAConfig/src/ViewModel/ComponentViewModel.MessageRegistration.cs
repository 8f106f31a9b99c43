/*
 * Wires the component view model to the application-wide MVVM Light messenger. RegisterMessages
 * subscribes this instance to many message kinds, each selected by its payload type and, in most
 * cases, a string or MessengerTokens token, and hands each payload to a matching handler method.
 * Every handler runs through DispatcherHelper.CheckBeginInvokeOnUI: messages sent on the UI thread
 * run at once, and messages from other threads are queued onto the UI dispatcher. Many item kinds
 * have a request… string message plus Set…Data or delete… messages. Nothing is received until this
 * method has run, and _id must already be set because its value at that moment is one of the
 * tokens.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using CommonServiceLocator;
using Telerik.Windows.Controls.Data.DataFilter;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using Telerik.Windows.Data;
using PACommon;
using PAConfigData.Actions;
using PAConfigData.Devices;
using PAConfigModel.Models;
using PAConfigModel.Helpers;
using PAConfigData.Alarms;
using PAConfigData.ActionCalls;
using PAConfigData.EventRules;

namespace PAConfig.ViewModel
{
    public partial class ComponentViewModel
    {
        /// <summary>
        /// Each Register call adds a subscription without checking for an existing one, so calling
        /// this method twice on the same instance makes every handler run twice per message. Every
        /// registration uses this as recipient, so a single Messenger.Default.Unregister(this)
        /// removes all of them together.
        /// </summary>
        private void RegisterMessages()
        {
            // zone actions
            Messenger.Default.Register<Zone>(this, "SetZoneProperties", zone => DispatcherHelper.CheckBeginInvokeOnUI(() => OnZonePropertiesChanged(zone)));

            // Registered without a token, so it receives only bool property-change broadcasts sent
            // without a token, from any sender. Only PropertyName and NewValue are forwarded; the
            // old value and the sender are dropped before the handler runs.
            Messenger.Default.Register<PropertyChangedMessage<bool>>(this, action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnBoolPropertyChanged(action.PropertyName, action.NewValue)));

            // Unlike the bool registration, the whole message is forwarded, so the handler can
            // also read the old value and the sender.
            Messenger.Default.Register<PropertyChangedMessage<string>>(this, action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnStringPropertyChanged(action)));

            // Delivery matches the exact type argument of the send: a Send whose type argument is
            // a subclass of ViewModelMessage does not reach this handler, because this overload
            // does not opt in to derived messages.
            Messenger.Default.Register<ViewModelMessage>(this, action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveViewModelMessage(action)));

            // The token is the value of _id read now, so only PropertyChangeMessage sends carrying
            // an equal token reach this view model. Changing _id later does not move the
            // subscription.
            Messenger.Default.Register<PropertyChangeMessage>(this, _id, action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceivePropertyData(action)));

            // addToZone, removeFromZone and updatePrimaryZone share the same KeyValuePair<string,
            // object> payload type. Only the token decides which handler runs, and a send with a
            // token matching none of them updates nothing here.
            Messenger.Default.Register<KeyValuePair<string, object>>(this, "addToZone", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveZoneMemberData(action)));

            Messenger.Default.Register<KeyValuePair<string, object>>(this, "removeFromZone", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveZoneDeleteMemberData(action)));

            Messenger.Default.Register<KeyValuePair<string, object>>(this, "updatePrimaryZone", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveUpdatePrimaryZone(action)));

            // resetZone, deleteZone and addZone share the Zone payload with SetZoneProperties
            // above, and are again told apart by token alone.
            Messenger.Default.Register<Zone>(this, "resetZone", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveResetZone(action)));

            Messenger.Default.Register<Zone>(this, "deleteZone", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveDeleteZone(action)));

            Messenger.Default.Register<Zone>(this, "addZone", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveAddZone(action)));
            // Sits in the zone group but carries a plain string. It is delivered only for sends
            // tokened requestUsername, and it goes to OnReceiveEndpointRequest.
            Messenger.Default.Register<string>(this, "requestUsername", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveEndpointRequest(action)));


            // action actions
            Messenger.Default.Register<KeyValuePair<string, object>>(this, "newAction", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveActionData(action)));

            // newAction and newOutputAction carry the same payload type and differ only in token
            // and handler.
            Messenger.Default.Register<KeyValuePair<string, object>>(this, "newOutputAction", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveOutputActionData(action)));

            Messenger.Default.Register<KeyValuePair<string, object>>(this, "updateAudioProgram", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveAudioProgramUpdate(action)));

            Messenger.Default.Register<KeyValuePair<string, object>>(this, "deleteAudioProgram", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveDeleteAudioProgram(action)));


            // endpoint actions
            Messenger.Default.Register<object>(this, "newEndpoint", action => DispatcherHelper.CheckBeginInvokeOnUI(async () => await OnReceiveNewEndpointDataAsync(action)));

            // The async lambda becomes an async void Action. CheckBeginInvokeOnUI therefore
            // returns once the handler reaches its first incomplete await, and the rest resumes on
            // the UI context. A second endpoint message can start its handler before the first
            // finishes. The payload type must be exactly object[].
            Messenger.Default.Register<object[]>(this, "newPairedEndpoints", action => DispatcherHelper.CheckBeginInvokeOnUI(async () => await OnReceiveNewPairedEndpointDataAsync(action)));

            Messenger.Default.Register<KeyValuePair<string, object>>(this, "newAgaExpansionBoardDropped", action => DispatcherHelper.CheckBeginInvokeOnUI(async () => await OnReceiveNewAgaExpansionBoardDataAsync(action)));

            Messenger.Default.Register<KeyValuePair<string, object>>(this, "newRelayExpansionBoard", action => DispatcherHelper.CheckBeginInvokeOnUI(async () => await OnReceiveNewRelayExpansionBoardDataAsync(action)));

            // Both expansion-module messages pair a NodeItem with a string. addExpansionModule and
            // replaceExpansionModule go to different handlers.
            Messenger.Default.Register<KeyValuePair<NodeItem, string>>(this, "addExpansionModule", action => DispatcherHelper.CheckBeginInvokeOnUI(async () => await OnReceiveNewExpansionModuleDataAsync(action)));

            Messenger.Default.Register<KeyValuePair<NodeItem, string>>(this, "replaceExpansionModule", action => DispatcherHelper.CheckBeginInvokeOnUI(async () => await OnReceiveSetExpansionModuleDataAsync(action)));

            // Untokened NotificationMessageAction<string> sends arrive here. Sends of the same
            // type with the RequestConfigData token go only to the tokened registration further
            // down, and a send with any other token reaches neither.
            Messenger.Default.Register<NotificationMessageAction<string>>(this, action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveStringNotificationMessage(action)));

            // The request… string messages and the Set… messages are independent subscriptions;
            // nothing in this method links a Set message to an earlier request.
            Messenger.Default.Register<string>(this, "requestAlarmSequence", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveSequenceRequest(action)));

            Messenger.Default.Register<PaAlarm>(this, "SetAlarmSequence", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveAlarmSequence(action)));

            Messenger.Default.Register<string>(this, "getInputDestinations", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveInputDestinationRequest(action)));

            Messenger.Default.Register<string>(this, "getAlwaysIncludeDestination", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveAlwaysIncludeDestinationRequest(action)));

            Messenger.Default.Register<string>(this, "getOutputDestinations", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveOutputDestinationRequest(action)));

            // getNextDirno and getNextFilenameIndex deliver only a string. Any value their
            // handlers return is discarded by the Action lambda.
            Messenger.Default.Register<string>(this, "getNextDirno", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveDirnoRequest(action)));

            Messenger.Default.Register<string>(this, "getNextFilenameIndex", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveFilenameIndexRequest(action)));

            Messenger.Default.Register<string>(this, "requestMessageParams", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveMessageRequest(action)));

            Messenger.Default.Register<string>(this, "requestChimeParams", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveChimeRequest(action)));

            // Message and chime data share the MessageAudioSource payload type and are told apart
            // only by the SetMessageData and SetChimeData tokens.
            Messenger.Default.Register<MessageAudioSource>(this, "SetMessageData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveMessageData(action)));

            Messenger.Default.Register<MessageAudioSource>(this, "SetChimeData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveChimeData(action)));

            Messenger.Default.Register<ExternalEndpoint>(this, "SetExternalEndpointData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveExternalEndpointData(action)));

            Messenger.Default.Register<ExternalSource>(this, "SetExternalSourceData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveExternalSourceData(action)));

            Messenger.Default.Register<FlowireEndpoint>(this, "SetFlowireData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveFlowireData(action)));

            Messenger.Default.Register<string>(this, "requestProgram", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveProgramRequest(action)));

            Messenger.Default.Register<AudioSource>(this, "SetProgramData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveProgramData(action)));

            Messenger.Default.Register<string>(this, "deleteDirno", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveDeleteDirno(action)));

            // Pin codes use a request, set and delete trio. The Set payload pairs a string key
            // with the PinCode item, and delete carries just a string.
            Messenger.Default.Register<string>(this, "requestPinCodes", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceivePinCodeRequest(action)));

            Messenger.Default.Register<KeyValuePair<string, PinCode>>(this, "SetPinCodeData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceivePinCodeData(action)));

            Messenger.Default.Register<string>(this, "deletePinCode", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveDeletePinCodeData(action)));

            // Lets follow the same request, set and delete pattern as pin codes, with a
            // KeyValuePair<string, Let> payload for Set.
            Messenger.Default.Register<string>(this, "requestLets", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveLetRequest(action)));

            Messenger.Default.Register<KeyValuePair<string, Let>>(this, "SetLetData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveLetData(action)));

            Messenger.Default.Register<string>(this, "deleteLet", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveDeleteLetData(action)));

            // general configuration actions
            Messenger.Default.Register<string>(this, "requestIfaces", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveIfaceRequest(action)));

            // Ifaces, Ethernet ports and power sources each pair a string request with a Set
            // message whose payload keys the item by a string.
            Messenger.Default.Register<KeyValuePair<string, Iface>>(this, "SetIfaceData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveIfaceData(action)));

            Messenger.Default.Register<string>(this, "requestEthPorts", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveEthPortRequest(action)));

            Messenger.Default.Register<KeyValuePair<string, EthPort>>(this, "SetEthPortData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveEthPortData(action)));

            Messenger.Default.Register<string>(this, "requestPowerSources", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceivePowerSourceRequest(action)));

            Messenger.Default.Register<KeyValuePair<string, PowerSource>>(this, "SetPowerSourceData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceivePowerSourceData(action)));

            // NotificationMessageAction messages carry a callback supplied by the sender. These
            // two are untokened and are separated only by their generic argument, NodeItem versus
            // InputAction.
            Messenger.Default.Register<NotificationMessageAction<NodeItem>>(this, action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveNodeItemNotificationMessage(action)));

            Messenger.Default.Register<NotificationMessageAction<InputAction>>(this, action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveInputActionNotificationMessage(action)));

            // Shares the AudioSource payload with SetProgramData; the token alone selects the
            // local mute handler.
            Messenger.Default.Register<AudioSource>(this, "SetLocalMuteData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveLocalMuteData(action)));

            Messenger.Default.Register<KeyValuePair<string, string>>(this, "SetPscIp", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceivePscIpData(action)));

            Messenger.Default.Register<MonitoringOptionsItem>(this, "saveMonitoringOptions", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveMonitoringOptionsItem(action)));

            // NTP hostnames and, below, firewall filters each use a request, delete and Set trio,
            // keyed by strings.
            Messenger.Default.Register<string>(this, "requestNtpHostnames", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveNtpHostnamesRequest(action)));

            Messenger.Default.Register<string>(this, "deleteNtpHostname", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveDeleteNtpHostnameData(action)));

            Messenger.Default.Register<KeyValuePair<string, NtpHostname>>(this, "SetNtpHostnameData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveNtpHostnameData(action)));

            Messenger.Default.Register<string>(this, "requestFirewallFilters", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveFirewallFiltersRequest(action)));

            Messenger.Default.Register<string>(this, "deleteFirewallFilter", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveDeleteFirewallFilterData(action)));

            Messenger.Default.Register<KeyValuePair<string, FirewallFilter>>(this, "SetFirewallFilterData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveFirewallFilterData(action)));

            // Each save…Settings or Set…ItemData registration takes a single item type, so both
            // the payload type and the token must match for delivery.
            Messenger.Default.Register<LedItem>(this, "saveLedSettings", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveLedItem(action)));

            Messenger.Default.Register<Mib2Item>(this, "SetMib2ItemData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveMib2ItemData(action)));

            Messenger.Default.Register<AgcItem>(this, "saveAgcSettings", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveAgcItem(action)));

            Messenger.Default.Register<NtpItem>(this, "saveNtpSettings", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveNtpItem(action)));

            Messenger.Default.Register<GpiItem>(this, "saveGpiSettings", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveGpiItem(action)));

            Messenger.Default.Register<GpoItem>(this, "saveGpoSettings", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveGpoItem(action)));

            Messenger.Default.Register<SnmpAcItem>(this, "SetSnmpAcItemData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveSnmpAcItemData(action)));

            Messenger.Default.Register<RecorderItem>(this, "saveRecorderSettings", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveRecorderItem(action)));

            // Tokens are compared with Equals, so a sender passing an equal value matches even if
            // it is a different instance from the MessengerTokens member.
            Messenger.Default.Register<string>(this, MessengerTokens.RemoveProgramFromLines, action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnreceiveRemoveProgramFromLines(action)));

            // Both sync registrations take an EndpointItem paired with a bool flag, and they go to
            // separate handlers.
            Messenger.Default.Register<KeyValuePair<EndpointItem, bool>>(this, "setSyncInputCmd", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveSetSyncInputCmd(action)));
            Messenger.Default.Register<KeyValuePair<EndpointItem, bool>>(this, "setSyncInputAudio", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveSetSyncInputAudio(action)));

            // used to clear node item selections if we drag and drop over an already selected item or the blank area of the control
            Messenger.Default.Register<string>(this, MessengerTokens.UnselectNodeItem, action => DispatcherHelper.CheckBeginInvokeOnUI(OnReceiveUnselectNodeItem));

            // A SystemConfig payload is delivered only under the SetSystemConfiguration token.
            Messenger.Default.Register<SystemConfig>(this, "SetSystemConfiguration", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveSystemConfiguration(action)));

            // Tokened counterpart of the untokened NotificationMessageAction<string> registration
            // above. Only sends with the RequestConfigData token arrive here.
            Messenger.Default.Register<NotificationMessageAction<string>>(this, "RequestConfigData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveConfigDataNotificationMessage(action)));

            // Keyed by a MessengerTokens member. The ActiveAmp payload reaches the handler only
            // when the sender uses an equal token.
            Messenger.Default.Register<ActiveAmp>(this, MessengerTokens.UpdateActiveAmp, action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveUpdateActiveAmp(action)));
            // DeleteOutputAction is registered for a GpoItem payload only; a message sent with the
            // same token but a different payload type does not reach this handler.
            Messenger.Default.Register<GpoItem>(this, MessengerTokens.DeleteOutputAction, action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveDeleteNodeItem(action)));

            // A string payload under the DeleteFlowire token. It does not collide with the other
            // string registrations, because the token differs.
            Messenger.Default.Register<string>(this, MessengerTokens.DeleteFlowire, action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveDeleteFlowire(action)));

            // SIP device and SIP trunk creation run as async void handlers on the UI context, like
            // the endpoint handlers above.
            Messenger.Default.Register<KeyValuePair<string, object>>(this, "newSipDevice", action => DispatcherHelper.CheckBeginInvokeOnUI(async () => await OnReceiveNewSipDeviceDataAsync(action)));

            Messenger.Default.Register<KeyValuePair<string, object>>(this, "newSipTrunk", action => DispatcherHelper.CheckBeginInvokeOnUI(async () => await OnReceiveNewSipTrunkDataAsync(action)));

            // Drop events pair the target NodeItem with the dropped ActionCall or EventRule. Both
            // handlers run synchronously, unlike the async creation handlers.
            Messenger.Default.Register<KeyValuePair<NodeItem, ActionCall>>(this, "ActionCallDropped", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnActionCallDropped(action)));

            Messenger.Default.Register<KeyValuePair<NodeItem, EventRule>>(this, "EventRuleDropped", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnEventRuleDropped(action)));
            // A string request under the requestDirectoryTable token.
            Messenger.Default.Register<string>(this, "requestDirectoryTable", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveRequestDirectory(action)));

            

            // A string pair under the setSipPriorities token. Other string-pair registrations here
            // use different tokens, so only this token reaches OnReceiveSetSipPriorities.
            Messenger.Default.Register<KeyValuePair<string, string>>(this, "setSipPriorities", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveSetSipPriorities(action)));

            // SetAudioLinesData and requestAudioLinesData are registered next to each other but
            // use different payload types and handlers.
            Messenger.Default.Register<KeyValuePair<string, AudioLines>>(this, "SetAudioLinesData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveSetAudioLines(action)));
            Messenger.Default.Register<string>(this, "requestAudioLinesData", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveRequestAudioLinesData(action)));

            // Calls ExpandEndpointNode directly instead of an OnReceive… handler, passing the
            // string payload unchanged.
            Messenger.Default.Register<string>(this, "loadNextEndpoint", path => DispatcherHelper.CheckBeginInvokeOnUI(() => this.ExpandEndpointNode(path)));

            // Any value FindNextTrunkId returns is discarded by this Action lambda.
            Messenger.Default.Register<string>(this, "getNextTrunkId", trunk => DispatcherHelper.CheckBeginInvokeOnUI(() => FindNextTrunkId(trunk)));

            // GuiItem settings arrive under saveGuiSettings, like the other save…Settings
            // registrations.
            Messenger.Default.Register<GuiItem>(this, "saveGuiSettings", item => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveGuiItem(item)));

            // A string pair routed by the setMissingReportingOption token.
            Messenger.Default.Register<KeyValuePair<string, string>>(this, "setMissingReportingOption", item => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveMissingReportingOption(item)));

            // ProgramSequence data is set here, and sequences are deleted by string under the
            // MessengerTokens.DeleteSequence registration below.
            Messenger.Default.Register<ProgramSequence>(this, "SetProgramSequenceData", item => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveProgramSequenceData(item)));

            Messenger.Default.Register<string>(this, MessengerTokens.DeleteSequence, action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveDeleteProgramSequence(action)));

            // The payload type must be exactly Tuple<int, int, int>. A ValueTuple, or a Tuple with
            // other element types or arity, is a different type and is not delivered.
            Messenger.Default.Register<Tuple<int, int, int>>(this, "SetSystemIDs", item => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveSystemIDs(item)));

            // AVC algorithm data is keyed by a string, as in the other Set…Data registrations.
            Messenger.Default.Register<KeyValuePair<string, AvcAlgorithm>>(this, "SetAvcAlgorithm", item => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveAvcAlgorithmData(item)));

            // The nested dictionary is part of the payload type, so the send must use exactly
            // KeyValuePair<string, Dictionary<string, string>>, not IDictionary or another
            // dictionary type.
            Messenger.Default.Register<KeyValuePair<string, Dictionary<string, string>>>(this, "SetAvcTargetReceivers", kvp => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveAvcTargetReceivers(kvp)));

            // The payload is a three-item Tuple of a LineInItem and two strings, delivered only
            // under SetLineInKid.
            Messenger.Default.Register<Tuple<LineInItem, string, string>>(this, "SetLineInKid", item => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveLineInItem(item)));

            // Audio device mode and, below, device model both use string pairs and are separated
            // only by token.
            Messenger.Default.Register<KeyValuePair<string, string>>(this, "setAudioDeviceMode", item => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveAudioDeviceMode(item)));

            // A VadItem payload under SetVadConfiguration.
            Messenger.Default.Register<VadItem>(this, "SetVadConfiguration", item => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveVadItem(item)));

            Messenger.Default.Register<KeyValuePair<string, string>>(this, "setDeviceModel", item => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveDeviceModel(item)));

            // The value half of the pair is itself a Tuple of two strings, and it must match
            // exactly for delivery.
            Messenger.Default.Register<KeyValuePair<string, Tuple<string, string>>>(this, "setAudioNetworkConfig", item => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveAudioNetworkConfig(item)));

            // NotificationMessageAction<object> with the RequestProjectSetting token. Untokened
            // sends of this type reach no handler in this method.
            Messenger.Default.Register<NotificationMessageAction<object>>(this, "RequestProjectSetting", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveProjectSettingNotificationMessage(action)));

            // A string key paired with a bool, delivered under setDoMissingDebounce.
            Messenger.Default.Register<KeyValuePair<string, bool>>(this, "setDoMissingDebounce", item => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveDoMissingDebounceData(item)));

            // Syslog mode and syslog destination share the string-pair payload and differ only by
            // token.
            Messenger.Default.Register<KeyValuePair<string, string>>(this, "setSyslogMode", item => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveSysLogMode(item)));

            Messenger.Default.Register<KeyValuePair<string, string>>(this, "setSyslogDestination", item => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveSysLogDestination(item)));
        }
    }
}
