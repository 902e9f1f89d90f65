namespace BelveTor.Enums
{
    /// <summary>
    /// Page numbers of the main window's tabs and of the system settings tabs; each value is the
    /// tab's index in its tab control.
    /// </summary>
    public static class GlobalEnums
    {
        /// <summary>
        /// The main window's tabs: home 0, the connected sensor's screen 1 (PREFERENCE_PAGE_ID for a
        /// VE sensor and DIAGNOSTICS_PAGE_ID for another both mean it), inspection management 2,
        /// inspection log 3, system settings 4.
        /// </summary>
        public enum MainTabPageID
        {
            HOME_PAGE_ID = 0,
            PREFERENCE_PAGE_ID = 1,
            DIAGNOSTICS_PAGE_ID = 1,
            SYSTEM_SETTINGS_PAGE_ID = 4,
        }

        /// <summary>
        /// The system settings tabs (SystemSettingsView): sensor information 0, discrete I/O 1,
        /// image export 2, industrial protocols 3, serial 4, units (calibration and precision) 5,
        /// data export 6, input string 7, user profiles 8, system debug log 9.
        /// </summary>
        public enum SystemSettingsPageID
        {
            SCALED_UNITS = 5,
        }
    }
}
