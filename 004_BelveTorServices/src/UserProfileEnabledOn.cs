using System.Linq;

namespace BelveTor.Services
{
    /// <summary>
    /// Whether the user of the connected sensor may do each thing: anyone may on a sensor without
    /// user profiles; on a sensor with them, a user who has logged in.
    /// </summary>
    public sealed class UserProfileEnabledOn
    {
        public static readonly UserProfileEnabledOn Current = new UserProfileEnabledOn();

        private UserProfileEnabledOn()
        {
        }

        private static bool Enabled
        {
            get
            {
                SensorSessionService session = ApplicationService.Instance.VESensorSessionService;
                return session.UserProfile == null || !string.IsNullOrEmpty(session.CurrentUser);
            }
        }

        /// <summary>
        /// Whether the user may change the user profiles: anyone on a sensor without them; on a
        /// sensor with them, a full (administrator) user who has logged in.
        /// </summary>
        public static bool FullUser
        {
            get
            {
                SensorSessionService session = ApplicationService.Instance.VESensorSessionService;
                return session.UserProfile == null || session.UserProfile.Users.Any(user => user.IsFullUser && user.Name == session.CurrentUser);
            }
        }

        /// <summary>
        /// Whether the user may only watch the sensor's image full screen: on a sensor with user
        /// profiles, until someone has logged in.
        /// </summary>
        public bool FullScreenModeOnly
        {
            get { return !Enabled; }
        }

        public static bool ChangeSensorProperties
        {
            get { return Enabled; }
        }

        public static bool TransferInspectionsIn
        {
            get { return Enabled; }
        }

        public static bool TransferInspectionsOut
        {
            get { return Enabled; }
        }

        public static bool LoadLogsFromDevice
        {
            get { return Enabled; }
        }

        public static bool DeleteLogsOnDevice
        {
            get { return Enabled; }
        }

        public static bool ModifyLoggingRules
        {
            get { return Enabled; }
        }

        public static bool ModifyInspections
        {
            get { return Enabled; }
        }
    }
}
