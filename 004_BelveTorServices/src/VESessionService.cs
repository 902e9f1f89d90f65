namespace BelveTor.Services
{
    /// <summary>
    /// The session with a vision sensor (or its emulator), as the screens name it;
    /// SensorSessionService is the one that implements it.
    /// </summary>
    public interface VESessionService : SessionService
    {
    }
}
