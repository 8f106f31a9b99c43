namespace PAConfigData.Enums
{
    /// <summary>
    /// Values are set explicitly to 0 and 1 because they are stored or sent as numbers.
    /// </summary>
    public enum AccessLevel
    {
        // Level 1 access allows editing of configuration
        level1 = 0,

        // Level 2 access allows adjusting operational settings such as mic open time and output gain
        level2 = 1,

        Full = 2
    }

    public enum SnmpAccessLevel
    {
        Disabled,
        Read,
        SnmpWrite
    }

    public enum AccessoryType
    {
        none,
        mic_ptt
    }

    public enum DomainValues
    {
        domain_A,
        domain_B,
        domain_A_and_B
    }

    public enum HwBypassMode
    {
        always_on,
        idle_no_conn,
        no_conn,
        always_off
    }

    public enum FirewallInterface
    {
        eth0,
        none,
        Any
    }

    public enum IPProtocol
    {
        tcp,
        udp,
        Any
    }

    public enum LedMode
    {
        local,
        master,
        sensor
    }

    public enum MonitoringMode
    {
        off,
        continuous,
        manual
    }

    /// <summary>
    /// NormalContent is 0 although it is listed second, so it is the default; the order of the
    /// members is not the order of their values.
    /// </summary>
    public enum ContentState
    {
        SmallContent = 1,
        NormalContent = 0,
        LargeContent = 2,

        // The names the views use; FluidContentStateConverter pairs them with the fluid control's
        // sizes in this order.
        Maximized = SmallContent,
        Minimized = NormalContent,
        Hidden = LargeContent
    }

    public enum FaultAckLevel
    {
        New,
        Acknowledged
    }

    /// <summary>
    /// The members are in alphabetical order rather than by severity, so comparing their numeric
    /// values does not rank faults.
    /// </summary>
    public enum FaultLevel
    {
        Alert,
        Critical,
        Emergency,
        Error,
        Warning
    }
    /// <summary>
    /// Ordered from most to least severe, with none last, so a lower value means a more severe
    /// fault.
    /// </summary>
    public enum FaultPriority
    {
        emerg,
        alert,
        crit,
        err,
        warning,
        notice,
        info,
        debug,
        none,

        // Priorities of system message types that are no fault level
        mixedPriorities,
        noFaultPriority,
        NoWarning,
        normalCall,
        silencedByPriority
    }
    public enum AlarmActivation
    {
        unknown,
        Start,
        Stop,
        Toggle
    }
    public enum OnAlarmCancel
    {
        unknown,
        cancel_start,
        cancel_stop,
        cancel
    }
    public enum FaultSourceState
    {
        Active,
        Gone
    }

    public enum ActionType
    {
        Unknown,
        InputAction,
        OutputAction
    }

    public enum ActionTrigger
    {
        Unknown,
        Open,
        Close,
        Change,
        Press,
        Release
    }

    /// <summary>
    /// The @ prefix lets the reserved word new serve as a member name; the name of the member is
    /// still "new".
    /// </summary>
    public enum SrcState
    {
        active,
        gone,
        unknown,
        all,
        @new,
        Acked
    }

    /// <summary>
    /// Unknown is 0, and the other levels go up from Background to Emergency.
    /// </summary>
    public enum PriorityLevel
    {
        Unknown,
        Background,
        Normal,
        Emergency
    }

    /// <summary>
    /// The type of error
    /// </summary>
    public enum ErrorType
    {
        /// <summary> Fault error type </summary>
        Fault,

        /// <summary> Warning error type </summary>
        Warning
    }
    public enum AvcRemoteSelectionStrategy
    {
        highest,
        average,
        average_mid
    }
    public enum AvcAdjustType
    {
        positive,
        negative
    }

    public enum AgcMode
    {
        disabled,
        quiet,
        noisy,
        manual
    }
}
