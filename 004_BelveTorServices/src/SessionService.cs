using System.ComponentModel;

namespace BelveTor.Services
{
    /// <summary>
    /// The session with a device as the screens see it: its state, the descriptor it was started
    /// on and the user logged in. SensorSessionService is the one that implements it.
    /// </summary>
    public interface SessionService : ISensorController, INotifyPropertyChanged
    {
        ServiceStateType ServiceState { get; }

        BaseSensorDescriptor ActiveDescriptor { get; }

        string CurrentUser { get; }
    }
}
