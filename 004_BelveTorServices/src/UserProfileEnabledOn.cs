using System.Linq;
using BelveTor.Model.UserProfiles;

namespace BelveTor.Services
{
    /// <summary>
    /// Whether the user of the connected sensor may do each thing: anyone may on a sensor without
    /// a user profile; on a sensor with one, the user logged in, as the profile's state of the
    /// thing's feature (its function) for the user's class says. A feature the profile doesn't
    /// list is not restricted.
    /// </summary>
    public sealed class UserProfileEnabledOn
    {
        public static readonly UserProfileEnabledOn Current = new UserProfileEnabledOn();

        private UserProfileEnabledOn()
        {
        }

        /// <summary>
        /// The user of the sensor's user profile who has logged in; null when none has.
        /// </summary>
        private static User LoggedInUser(UserProfile profile)
        {
            string name = ApplicationService.Instance.VESensorSessionService.CurrentUser;
            return string.IsNullOrEmpty(name) ? null : profile.Users.FirstOrDefault(user => user.Name == name);
        }

        /// <summary>
        /// Whether the user's class has the feature enabled; a feature the profile doesn't list is.
        /// </summary>
        private static bool ClassEnabled(UserProfile profile, User user, string feature)
        {
            Profile p = profile.Profiles.FirstOrDefault(f => f.Function.TextID == feature);
            if (p == null)
                return true;
            USER_CLASS_STATE state = new[] { p.FullState, p.HighState, p.MediumState, p.LowState, p.MonitorState }[user.IsFullUser ? 0 : user.UserClass];
            return state == USER_CLASS_STATE.USER_ROLE_FEATURE_ENABLED || state == USER_CLASS_STATE.USER_ROLE_FEATURE_ENABLED_KEY_PROTECTED;
        }

        private static bool Enabled(string feature)
        {
            UserProfile profile = ApplicationService.Instance.VESensorSessionService.UserProfile;
            User user = profile == null ? null : LoggedInUser(profile);
            return profile == null || (user != null && ClassEnabled(profile, user, feature));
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
        /// Whether the user may only watch the sensor's image full screen: on a sensor with a user
        /// profile, until someone has logged in, and then as the user's class has it.
        /// </summary>
        public bool FullScreenModeOnly
        {
            get
            {
                UserProfile profile = ApplicationService.Instance.VESensorSessionService.UserProfile;
                User user = profile == null ? null : LoggedInUser(profile);
                return profile != null && (user == null || (profile.Profiles.Any(f => f.Function.TextID == "FullScreenModeOnly") && ClassEnabled(profile, user, "FullScreenModeOnly")));
            }
        }

        public static bool ChangeSensorProperties
        {
            get { return Enabled("ChangeSensorProperties"); }
        }

        public static bool TransferInspectionsIn
        {
            get { return Enabled("TransferInspectionsIn"); }
        }

        public static bool TransferInspectionsOut
        {
            get { return Enabled("TransferInspectionsOut"); }
        }

        public static bool LoadLogsFromDevice
        {
            get { return Enabled("LoadLogsFromDevice"); }
        }

        public static bool DeleteLogsOnDevice
        {
            get { return Enabled("DeleteLogsOnDevice"); }
        }

        public static bool ModifyLoggingRules
        {
            get { return Enabled("ModifyLoggingRules"); }
        }

        public static bool ModifyInspections
        {
            get { return Enabled("ModifyInspections"); }
        }
    }
}
