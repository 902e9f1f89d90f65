namespace BelveTor.Model.Values
{
    /// <summary>
    /// Where a data value's actual value came from. Unknown also marks a request the sensor
    /// refused.
    /// </summary>
    public enum DataValueState
    {
        Uninitialized,
        Default,
        ServerProvidedValue,
        Unknown,
    }
}
