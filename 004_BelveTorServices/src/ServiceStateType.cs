namespace BelveTor.Services
{
    public enum ServiceStateType
    {
        SERVICE_STOPPED,
        SERVICE_STARTING,
        SERVICE_RUNNING,
        SERVICE_SHUTTING_DOWN,
        SERVICE_ABORTED,
    }
}
