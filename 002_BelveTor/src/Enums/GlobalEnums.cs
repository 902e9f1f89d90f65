namespace BelveTor.Enums
{
    /// <summary>
    /// Page numbers of the main window's tabs and of the system settings tabs; each value is the
    /// tab's index in its tab control.
    /// </summary>
    public static class GlobalEnums
    {
        public enum MainTabPageID
        {
            HOME_PAGE_ID = 0,
            SYSTEM_SETTINGS_PAGE_ID = 5,
            DIAGNOSTICS_PAGE_ID,
            PREFERENCE_PAGE_ID,
        }

        public enum SystemSettingsPageID
        {
            SCALED_UNITS = 5,
        }
    }
}
