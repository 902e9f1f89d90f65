namespace BelveTor.Model.Values
{
    public enum DataValueRequestType
    {
        Pull,
        Push,
        Execute,
    }

    /// <summary>
    /// Sends a data value's requests to the sensor and calls DataValue.CompleteRequest with the
    /// answer.
    /// </summary>
    public interface IDataValueRequestHandler
    {
        void EnqueueRequest(DataValue value, DataValueRequestType requestType);
    }
}
