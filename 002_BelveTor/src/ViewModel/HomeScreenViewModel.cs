/*
 * Supplies the home screen's bindings. It builds the sensor, emulator and preference child view
 * models from the shared event aggregator and main window view model, and exposes version and
 * build details. It subscribes to the session service's property changes so that the
 * login-dependent flags refresh when the current user changes. OnDispose unsubscribes before
 * disposing the children.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Common;
using BelveTor.Model;
using BelveTor.SensorNeighborhood.ViewModel;
using BelveTor.Services;

namespace BelveTor.ViewModel
{
    public class HomeScreenViewModel : TransientLifetimeViewModel
    {
        private readonly IEventAggregator _aggregator;
        private readonly MainWindowViewModel _mainWindowViewModel;

        public SensorNeighborhoodViewModel SensorNeighborhoodVM { get; private set; }

        public Emulator.ViewModel.EmulatorNeighborhoodViewModel EmulatorNeighborhoodVM { get; private set; }
        public UserPreferencesViewModel UserPreferences { get; private set; }

        /// <summary>
        /// The session subscription made here keeps this instance referenced by the session service
        /// until OnDispose removes the handler.
        /// </summary>
        public HomeScreenViewModel(IEventAggregator aggregator, MainWindowViewModel mainWindowViewModel)
        {
            _aggregator = aggregator;
            _mainWindowViewModel = mainWindowViewModel;
            SensorNeighborhoodVM = new SensorNeighborhoodViewModel(_aggregator, mainWindowViewModel);
            EmulatorNeighborhoodVM = new Emulator.ViewModel.EmulatorNeighborhoodViewModel(_aggregator, _mainWindowViewModel);
            UserPreferences = new UserPreferencesViewModel();
            ((SessionService)ApplicationService.Instance.VESensorSessionService).PropertyChanged += SensorSession_PropertyChanged;
        }

        private void SensorSession_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only CurrentUser changes matter here, and both flags derive from the logged-in
            // state, so they are re-announced together.
            if (e.PropertyName == nameof(SessionService.CurrentUser))
            {
                NotifyPropertyChanged(() => IsUserLoggedIn);
                NotifyPropertyChanged(() => ChangeSensorPropertiesAllowed);
            }
        }

        /// <summary>
        /// Unsubscribes first, so that no session change reaches a view model whose children are
        /// being disposed.
        /// </summary>
        protected override void OnDispose()
        {
            ((SessionService)ApplicationService.Instance.VESensorSessionService).PropertyChanged -= SensorSession_PropertyChanged;
            UserPreferences?.Dispose();
            SensorNeighborhoodVM?.Dispose();
            EmulatorNeighborhoodVM?.Dispose();
            base.OnDispose();
        }

        public string VersionNumber => Versions.GetFormatted();

        public string ReleaseLabel => Versions.RELEASE_LABEL;

        /// <summary>
        /// Caches the build date after the first read, so the entry assembly file is opened only
        /// once.
        /// </summary>
        private DateTime? _BuildDate;
        public DateTime BuildDate
        {
            get
            {
                if (_BuildDate.HasValue)
                {
                    return _BuildDate.Value;
                }

                string filePath = Assembly.GetEntryAssembly().Location;
                const int c_PeHeaderOffset = 60;
                const int c_LinkerTimestampOffset = 8;
                // Only the first 2048 bytes are read, so the PE header must start within them for
                // the offsets below to stay inside the buffer.
                var b = new byte[2048];
                Stream s = null;

                try
                {
                    s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    s.Read(b, 0, 2048);
                }
                finally
                {
                    if (s != null)
                    {
                        s.Close();
                    }
                }

                // Offset 60 of the DOS header holds the position of the PE signature. The linker
                // timestamp sits 8 bytes past it, after the 4-byte signature and the 2-byte
                // machine and section-count fields.
                int i = BitConverter.ToInt32(b, c_PeHeaderOffset);
                int secondsSince1970 = BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
                DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // The stamp counts seconds from the UTC epoch, so a value of 3600 gives one hour
                // past it before the conversion to local time.
                dt = dt.AddSeconds(secondsSince1970);
                dt = dt.ToLocalTime();
                _BuildDate = dt;
                return dt;
            }
        }

        public string BuildNumber => Versions.BUILD_NUMBER;

        /// <summary>
        /// This is also false when the application service, the session service or the profile is
        /// null.
        /// </summary>
        public bool IsUserLoggedIn => ApplicationService.Instance?.VESensorSessionService?.UserProfile?.CurrentUser != null;

        /// <summary>
        /// A user who is not logged in may always change sensor properties. A logged-in user needs
        /// the profile flag, so a logged-in user whose ChangeSensorProperties is false gets false.
        /// </summary>
        public bool ChangeSensorPropertiesAllowed
            => !IsUserLoggedIn || UserProfileEnabledOn.ChangeSensorProperties;
    }
}
