using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Values;

namespace BelveTor.Model.UserProfiles
{
    /// <summary>
    /// The sensor's user profile block (users and what each may do), kept in step with the
    /// sensor's user profile value. The block is UTF-8 text, one "name=value" line each:
    /// "Class=name" for the user classes in order (full, high, medium, low, monitor),
    /// "User=name|password|1 for a full user, else 0|the class of a user who isn't full (its index
    /// in the classes)", and
    /// "Feature=group|function|full|high|medium|low|monitor" with each class's USER_CLASS_STATE
    /// as a number.
    /// </summary>
    public class UserProfile : INotifyPropertyChanged
    {
        private const string CLASS = "Class";
        private const string USER = "User";
        private const string FEATURE = "Feature";

        private ByteArrayValue _ProfileValue;
        private readonly string _CurrentUserName;
        private bool _IsUserDataDirty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <param name="currentUserName">The user logged in on the sensor; null or empty when none is.</param>
        public UserProfile(ByteArrayValue profileValue, string currentUserName = null)
        {
            _ProfileValue = profileValue;
            _CurrentUserName = currentUserName;
            Load();
        }

        /// <summary>
        /// The profile block as the sensor last reported it.
        /// </summary>
        public byte[] ProfileData { get; private set; }

        /// <summary>
        /// Set while a reset of the profile's features has been sent to the sensor.
        /// </summary>
        public bool IsResetRequested { get; set; }

        public List<Profile> Profiles { get; private set; }

        /// <summary>
        /// The names of the user classes: full, high, medium, low and monitor.
        /// </summary>
        public ObservableCollection<string> UserClassNames { get; private set; }

        public List<User> Users { get; private set; }

        /// <summary>
        /// The user logged in now; null when none is.
        /// </summary>
        public User CurrentUser
        {
            get { return Users == null ? null : Users.FirstOrDefault(user => user.IsCurrentUser); }
        }

        /// <summary>
        /// Set while some user class has no feature enabled; the profile can't be saved then.
        /// </summary>
        public bool HasValidationErrors { get; set; }

        /// <summary>
        /// Set while the profile holds edits not saved to the sensor.
        /// </summary>
        public bool IsUserDataDirty
        {
            get { return _IsUserDataDirty; }
            set
            {
                _IsUserDataDirty = value;
                FirePropertyChanged("IsUserDataDirty");
            }
        }

        /// <summary>
        /// Takes the sensor's current block; the reset it answers is then done.
        /// </summary>
        public void Load()
        {
            List<byte> actual = _ProfileValue == null ? null : _ProfileValue.ActualValue;
            ProfileData = actual == null ? new byte[0] : actual.ToArray();
            IsResetRequested = false;
            Parse();
            FirePropertyChanged("UserProfileLoaded");
        }

        private void Parse()
        {
            var classNames = new ObservableCollection<string>();
            var users = new List<User>();
            var profiles = new List<Profile>();
            foreach (string line in Encoding.UTF8.GetString(ProfileData).Split('\n'))
            {
                int split = line.IndexOf('=');
                if (split <= 0)
                    continue;
                string[] fields = line.Substring(split + 1).TrimEnd('\r').Split('|');
                switch (line.Substring(0, split))
                {
                    case CLASS:
                        classNames.Add(fields[0]);
                        break;
                    case USER:
                        users.Add(new User(fields[0], fields.Length > 1 ? fields[1] : string.Empty, fields.Length > 2 && fields[2] == "1", !string.IsNullOrEmpty(_CurrentUserName) && fields[0] == _CurrentUserName) { UserClass = fields.Length > 3 ? int.Parse(fields[3], CultureInfo.InvariantCulture) : 0 });
                        break;
                    case FEATURE:
                        var profile = new Profile(new EnumerationEntry(profiles.Count, fields[0]), new EnumerationEntry(profiles.Count, fields[1]));
                        profile.FullState = State(fields, 2);
                        profile.HighState = State(fields, 3);
                        profile.MediumState = State(fields, 4);
                        profile.LowState = State(fields, 5);
                        profile.MonitorState = State(fields, 6);
                        profiles.Add(profile);
                        break;
                }
            }
            foreach (Profile profile in profiles)
                profile.Changed = () => IsUserDataDirty = true;
            classNames.CollectionChanged += (s, e) => IsUserDataDirty = true;
            UserClassNames = classNames;
            Users = users;
            Profiles = profiles;
        }

        private static USER_CLASS_STATE State(string[] fields, int index)
        {
            return index < fields.Length ? (USER_CLASS_STATE)int.Parse(fields[index], CultureInfo.InvariantCulture) : USER_CLASS_STATE.USER_ROLE_FEATURE_DISABLED;
        }

        /// <summary>
        /// Sends the profile as edited to the sensor; it is no longer dirty.
        /// </summary>
        public void SaveUserProfile()
        {
            if (_ProfileValue == null)
                return;
            var text = new StringBuilder();
            foreach (string name in UserClassNames)
                text.Append(CLASS + "=" + name + "\n");
            foreach (User user in Users)
                text.Append(USER + "=" + user.Name + "|" + user.Password + "|" + (user.IsFullUser ? "1" : "0|" + user.UserClass) + "\n");
            foreach (Profile p in Profiles)
                text.Append(string.Format(CultureInfo.InvariantCulture, FEATURE + "={0}|{1}|{2}|{3}|{4}|{5}|{6}\n", p.Group.TextID, p.Function.TextID,
                    (int)p.FullState, (int)p.HighState, (int)p.MediumState, (int)p.LowState, (int)p.MonitorState));
            _ProfileValue.PendingValue = Encoding.UTF8.GetBytes(text.ToString()).ToList();
            _ProfileValue.PushValueToServer();
            IsUserDataDirty = false;
        }

        private void FirePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Drops the edits not yet sent: the pending block goes back to the sensor's.
        /// </summary>
        public void ClearValuePending()
        {
            if (_ProfileValue != null)
            {
                _ProfileValue.PendingValue = _ProfileValue.ActualValue;
                _ProfileValue.truePending = false;
            }
        }

        /// <summary>
        /// Lets go of the sensor's value when the session ends.
        /// </summary>
        public void Cleanup()
        {
            _ProfileValue = null;
        }
    }
}
