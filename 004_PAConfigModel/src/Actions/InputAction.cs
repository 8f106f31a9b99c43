namespace PAConfigData.Actions
{
    /// <summary>
    /// An action that an input (key, control input, VAD, event) starts. SetupAction is the action's
    /// configuration key, for example "lamp_test".
    /// </summary>
    public class InputAction : Action
    {
        public string SetupAction { get; set; }

        public string UserComment { get; set; }

        /// <summary>
        /// "start", "stop" or "toggle" for actions that are switched on and off; null for the
        /// others.
        /// </summary>
        public string Activation { get; set; }

        /// <summary>
        /// Only actions that take an activation can sit on keys and inputs, which start them on
        /// press and stop them on release.
        /// </summary>
        public bool ActionHasActivation()
        {
            return Activation != null;
        }
    }
}
