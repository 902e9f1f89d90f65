using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// The users of the sensor's user profile.
    /// </summary>
    public class UserProfilesUsersViewModel : ViewModelBase
    {
        private readonly ISensorController _sensorController;

        public UserProfilesUsersViewModel(ISensorController sensorController)
        {
            _sensorController = sensorController;
        }

        /// <summary>
        /// Whether the sensor's user profile has users to log in as.
        /// </summary>
        public bool UserProfileEnabled
        {
            get { return _sensorController.UserProfile != null && _sensorController.UserProfile.Users.Count > 0; }
        }
    }
}
