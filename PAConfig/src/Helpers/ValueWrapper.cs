namespace PAConfig.Helpers
{
    /// <summary>
    /// A value held by reference, so that a dialog can hand a choice back to the code that
    /// created it.
    /// </summary>
    public class ValueWrapper<T>
    {
        public ValueWrapper(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
