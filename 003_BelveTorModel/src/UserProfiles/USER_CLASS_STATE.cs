namespace BelveTor.Model.UserProfiles
{
    /// <summary>
    /// What one user class (role) may do with one feature of a user profile.
    /// </summary>
    public enum USER_CLASS_STATE
    {
        USER_ROLE_FEATURE_DISABLED,
        USER_ROLE_FEATURE_ENABLED,
        USER_ROLE_FEATURE_DISABLED_KEY_PROTECTED,
        USER_ROLE_FEATURE_ENABLED_KEY_PROTECTED,
        USER_ROLE_FEATURE_ENABLED_RESTRICTED,
        DENIED,
    }
}
