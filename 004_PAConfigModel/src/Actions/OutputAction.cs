namespace PAConfigData.Actions
{
    /// <summary>
    /// An action that drives an output (GPO): its idle and fail states, switching delay and
    /// analogue limits.
    /// </summary>
    public class OutputAction : Action
    {
        public string Username { get; set; }

        public string UserComment { get; set; }

        public string IdleState { get; set; }

        public string FailMode { get; set; }

        public uint? GpoDelay { get; set; }

        public int? LimitHigh { get; set; }

        public int? LimitLow { get; set; }
    }
}
