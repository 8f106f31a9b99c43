/*
 * Shared enums and named constants, including display-label and value string pairs for settings,
 * layout file names and numeric limits, with no logic of its own; each Label constant is paired
 * with the Value constant of the same prefix.
 */
using System.Diagnostics;

namespace PAConfig
{
    /// <summary>
    /// Explicit numbers pin Both to 0, so a default-initialised field of this type reads as Both.
    /// </summary>
    public enum AssignToSystemType { Both=0, ControllerA=1, ControllerB=2};

    public enum SipTrunkHostConfiguration { IpAddress, Hostname };

    public enum SequenceVerifyStatus { Unverified, VerifiedOk, VerifiedError };

    public enum ContentType { None, Dashboard, Configuration, Operation, Option, Help, User};

    public enum TreeTraversalType { TopDown, BottomUp };

    /// <summary>
    /// Levels rise from Off at 0 to Debug at 6, so two levels can be compared numerically, with a
    /// higher number meaning a more detailed level.
    /// </summary>
    public enum LogOption
    {
        Off = 0,
        Fatal = 1,
        Error = 2,
        Warning = 3,
        Message = 4,
        Verbose = 5,
        Debug = 6
    };

    public static class Constants
    {
        /// <summary>
        /// Two layout file names are kept separate, one for a default docking layout and one for
        /// the saved layout.
        /// </summary>
        public const string DefaultLayoutFileName = "DefaultDockingLayout.xml";

        public const string LayoutFileName = "RadDocking_Layout.xml";

        public const int MaxActionCalls = 198;

        /// <summary>
        /// In each pair the Label is human-readable text and the Value is a short token, so
        /// comparisons should use the Value rather than the Label.
        /// </summary>
        public const string voltage70Label = "70 Volt";
        public const string voltage70Value = "70voltage";
        public const string voltage100Label = "100 Volt";
        public const string voltage100Value = "100voltage";

        public const string clearSelectionDisabledLabel = "Never";
        public const string clearSelectionDisabledValue = "disabled";
        public const string clearSelectionAlwaysLabel = "Always";
        public const string clearSelectionAlwaysValue = "always";
        public const string clearSelectionOnActivityStartLabel = "On Activity Start";
        public const string clearSelectionOnActivityStartValue = "on_activity_start";
        public const string clearSelectionOnActivityStopLabel = "On Activity Stop";
        public const string clearSelectionOnActivityStopValue = "on_activity_stop";

        public const string inPrimaryLabel = "In Primary";
        public const string inPrimaryValue = "in_primary";
        public const string inBothLabel = "In Both";
        public const string inBothValue = "in_both";
        public const string noneLabel = "None";
        public const string noneValue = "none";

        public const string minimumLogLabel = "Minimum";
        public const string minimumLogValue = "minimum";
        public const string detailedLogLabel = "Detailed";
        public const string detailedLogValue = "detailed";

        public const string voiceLabel = "Voice";
        /// <summary>
        /// Label and Value differ here only for HD Audio; for Voice both are the same string.
        /// </summary>
        public const string voiceValue = "Voice";
        public const string hdAudioLabel = "HD Audio";
        public const string hdAudioValue = "HD-Audio";
        public const string micInputLabel = "Microphone Input";
        public const string micInputValue = "ln1";
        /// <summary>
        /// These kit values have no Label of their own and differ from the plain input values, so
        /// code that checks the input must choose the right set.
        /// </summary>
        public const string kitMicInputValue = "mic";
        public const string lineInputLabel = "Line Input";
        public const string lineInputValue = "ln2";
        public const string kitLineInputValue = "ln_in";
        public const string highImpedanceLabel = "High Impedance";
        public const string highImpedanceValue = "high_imp";
        public const string impedance600Label = "600 ohm";
        public const string impedance600Value = "600ohm";

        public const string defaultCodecLabel = "Default";
        public const string defaultCodecValue = "default";
        public const string g711uLabel = "G.711u";
        public const string g711uValue = "g711u";
        public const string g711aLabel = "G.711a";
        public const string g711aValue = "g711a";
        public const string g722Label = "G.722";
        public const string g722Value = "g722";

        /// <summary>
        /// The Value tokens for the microphone types share no text with their Labels, so a label
        /// cannot be derived from a value.
        /// </summary>
        public const string avcMicrophoneTypeAnalogLabel = "Analog Microphone (TKIS)";
        public const string avcMicrophoneTypeAnalogValue = "AVC-NODE";
        public const string avcMicrophoneTypeDigitalLabel = "Digital Electret Microphone (TCIS)";
        public const string avcMicrophoneTypeDigitalValue = "TCIS-1";

        public const string mcastRuleUnicastLabel = "Multiplied unicast";
        public const string mcastRuleUnicastValue = "multiplied_unicast";
        public const string mcastRuleMulticastLabel = "Multicast";
        public const string mcastRuleMulticastValue = "multicast";
        /// <summary>
        /// An integer limit kept beside the multicast pairs although it is not one of them.
        /// </summary>
        public const int MaxNumberOfLets = 10;

        /// <summary>
        /// Fault acknowledgement states keep the same text for display and comparison.
        /// </summary>
        public const string faultAckStateNew = "New";
        public const string faultAckStateAcknowledged = "Acknowledged";
    }
}
