/*
 * Coordinates the user profile settings tab around the controller's shared UserProfile. It builds
 * the role and user child view models and mirrors the profile's dirty flag as HasChanges. Apply is
 * enabled only when every user name and profile name passes the checks in IsApplyEnabled. It also
 * hooks the close-interrupt manager so that leaving with unsaved edits adds a warning, and it
 * warns when the tab is hidden while edits are pending. Both subscriptions are weak, so neither
 * the profile nor the manager keeps this view model alive.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BelveTor.Common.WeakEvents;
using BelveTor.Languages;
using BelveTor.Model.CloseInterrupt;
using BelveTor.Model.UserProfiles;
using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SystemSettings.ViewModel
{
    //ViewModel for User Profiles Tab
    public class UserProfilesTabViewModel : ViewModelBase
    {
        public UserProfilesTabViewModel(ISensorController sensorController)
        {
            // A null controller throws. A controller without a UserProfile instead leaves every
            // field and child view model null, so members such as HasChanges and
            // SelectedUserProfilesTabIndex need a profile to be present at construction.
            if (sensorController == null)
            {
                throw new ArgumentNullException("SensorController");
            }
            if (sensorController.UserProfile != null)
            {
                _sensorController = sensorController;
                _userProfile = sensorController.UserProfile;
                UserProfilesVM = new UserProfilesViewModel(sensorController);
                UserProfilesUsersVM = new UserProfilesUsersViewModel(sensorController);
                // The profile's IsUserDataDirty notification is re-raised as HasChanges, so
                // bindings to HasChanges refresh.
                _userProfile.PropertyChangedWeakSubscribe(this,
                    (t, s, e) =>
                    {
                        if (e.PropertyName == nameof(_userProfile.IsUserDataDirty))
                        {
                            NotifyPropertyChanged(() => HasChanges);
                        }
                    });

                WeakEventManager<CloseInterruptManager, CloseRequestedEventArgs>.AddHandler(
                    CloseInterruptManager.ConnectionInstance, "CloseRequested", (s, e) =>
                {
                    if (HasChanges)
                    {
                        // Several listeners may handle the same close request, so the warning is
                        // added only when no warning with this message is already in the list.
                        // ClearDirtyFlag is handed to the warning as its callback.
                        if (e.Warnings.Count(w => w.Message == TextKey.SYSTEM_PROFILE_NOT_SAVED_MESSAGE) == 0)
                        {
                            e.Warnings.Add(new CloseWarning(TextKey.SYSTEM_PROFILE_NOT_SAVED_MESSAGE, true, ClearDirtyFlag));
                        }
                    }
                });
            }
        }

        #region Fields

        private readonly ISensorController _sensorController;
        private readonly UserProfile _userProfile;
        private int _selectedUserProfilesTabIndex;

        #endregion

        #region Properties

        //ViewModel for User Profiles Tab
        public UserProfilesViewModel UserProfilesVM { get; private set; }

        //Viewmodel for User Profile Users Tab
        public UserProfilesUsersViewModel UserProfilesUsersVM { get; private set; }

        //Command to Apply(save) current data
        public DelegateCommand ApplyChangesCommand
        {
            get
            {
                // A new command is built on each read, and its can-execute test is IsApplyEnabled.
                // After saving, HasChanges is raised so the view reads the dirty flag again.
                return new DelegateCommand(
                    param =>
                    {
                        _sensorController.UserProfile?.SaveUserProfile();
                        NotifyPropertyChanged(() => HasChanges);
                    },
                    param => IsApplyEnabled);
            }
        }

        public int SelectedUserProfilesTabIndex
        {
            // While UserProfileEnabled is false on the users view model, the first tab is
            // reported. The stored index is kept and comes back once UserProfileEnabled is true
            // again.
            get { return UserProfilesUsersVM.UserProfileEnabled ? _selectedUserProfilesTabIndex : 0; }
            set { Set(() => SelectedUserProfilesTabIndex, ref _selectedUserProfilesTabIndex, value); }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// The checks run in a fixed order and the first failure disables Apply. The blank-name
        /// checks come before the trailing-space checks because indexing the last character would
        /// throw on a null or empty name.
        /// </summary>
        private bool IsApplyEnabled
        {
            get
            {
                if (!HasChanges)
                {
                    //notihng is dirty so disable Apply
                    return false;
                }
                // User names are compared ignoring case, so "Admin" and "admin" count as a
                // duplicate. Profile names below use the default case-sensitive comparison, where
                // those two would not.
                var groupsByName = _userProfile.Users.GroupBy(user => user.Name, StringComparer.OrdinalIgnoreCase);
                var dupeNameGroup = groupsByName.Where(g => g.Count() > 1);
                var dupeNames = dupeNameGroup.Any();
                if (dupeNames)
                {
                    //Duplicate names so disable Apply
                    return false;
                }

                var allNamed = _userProfile.Users.All(user => !String.IsNullOrWhiteSpace(user.Name));
                if (!allNamed)
                {
                    //not all names user names are assigned
                    return false;
                }

                var allEndNameValid = _userProfile.Users.All(user => user.Name[user.Name.Length - 1] != ' ');
                if (!allEndNameValid)
                {
                    //at least one name doesn't end correctly
                    return false;
                }

                var groupsByProfileName = _userProfile.UserClassNames.GroupBy(profile => profile);
                var dupeProfileNameGroup = groupsByProfileName.Where(g => g.Count() > 1);
                var dupeProfileNames = dupeProfileNameGroup.Any();
                if (dupeProfileNames)
                {
                    //Duplicate profile names so disabled apply
                    return false;
                }

                var allNamedProfiles = _userProfile.UserClassNames.All(profile => !String.IsNullOrWhiteSpace(profile));
                if (!allNamedProfiles)
                {
                    //not all profiles Names were assigned
                    return false;
                }

                var allEndProfileValid = _userProfile.UserClassNames.All(profile => profile[profile.Length - 1] != ' ');
                if (!allEndProfileValid)
                {
                    // At least one profile name doesn't end correctly
                    return false;
                }

                // UserProfilesViewModel sets this flag when some role is left without an enabled
                // feature.
                if (_userProfile.HasValidationErrors)
                {
                    // there is a error from the feature validation
                    return false;
                }

                return true;
            }
        }

        #endregion

        #region New Region

        public DelegateCommand<UserControl> CheckVisibilityCommand
        {
            get
            {
                return new DelegateCommand<UserControl>(control =>
                {
                    if (!HasChanges) return; //nothing changed don't care 
                    if (control.IsVisible) return; //care but the panel is visible no need for message

                    //Task will wait until the tab control has finished visual transition.
                    // Otherwise the user doesn't see the pop up display.
                    Task.Delay(1).ContinueWith(
                        t => AlertWindowViewModel.Show(
                            new AlertWindowViewModel(false)
                            {
                                BodyText = TextKey.PROFILE_CHANGES_NOT_APPLIED_MESSAGE
                            })
                    );
                });
            }
        }

        #endregion

        #region IChangeTrackingData

        /// <summary>
        /// Reads and writes pass straight through to the profile. The setter raises nothing itself,
        /// so the view hears of a change only if the profile raises IsUserDataDirty, which the
        /// constructor's handler turns into HasChanges.
        /// </summary>
        public bool HasChanges
        {
            get { return _userProfile.IsUserDataDirty; }
            set
            {
                _userProfile.IsUserDataDirty = value;
            }
        }

        /// <summary>
        /// Clears the profile's dirty flag without saving; the close warning receives this method
        /// as its callback.
        /// </summary>
        public void ClearDirtyFlag()
        {
            HasChanges = false;
        }
        #endregion
    }
}
