namespace BelveTor.Model.UserProfiles
{
    /// <summary>
    /// One user of a sensor's user profile: the name, the password, whether the user has the full
    /// (administrator) role and whether it is the user logged in now.
    /// </summary>
    public class User
    {
        public User(string name, string password, bool isFullUser, bool isCurrentUser)
        {
            Name = name;
            Password = password;
            IsFullUser = isFullUser;
            IsCurrentUser = isCurrentUser;
        }

        public string Name { get; private set; }

        public string Password { get; private set; }

        public bool IsFullUser { get; private set; }

        public bool IsCurrentUser { get; private set; }

        /// <summary>
        /// The user's class, as its index in the profile's classes (full, high, medium, low,
        /// monitor); a full user's is the full class.
        /// </summary>
        public int UserClass { get; set; }

        /// <summary>
        /// Whether the password given is this user's; no password and an empty one are the same.
        /// </summary>
        public bool ValidatePassword(string password)
        {
            return (Password ?? string.Empty) == (password ?? string.Empty);
        }

        /// <summary>
        /// Takes the new password; returns whether it was changed.
        /// </summary>
        public bool ChangePassword(string newPassword)
        {
            Password = newPassword ?? string.Empty;
            return true;
        }
    }
}
