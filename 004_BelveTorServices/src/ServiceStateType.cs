namespace BelveTor.Services
{
    public enum ServiceStateType
    {
        SERVICE_STOPPED,
        SERVICE_STARTING,
        SERVICE_RUNNING,
        SERVICE_SHUTTING_DOWN,
        SERVICE_ABORTED,

        // The names the screens use for the same states.
        Starting = SERVICE_STARTING,
        Started = SERVICE_RUNNING,
        Available = SERVICE_RUNNING,
        Stopping = SERVICE_SHUTTING_DOWN,
        Disconnecting = SERVICE_SHUTTING_DOWN,
    }
}
