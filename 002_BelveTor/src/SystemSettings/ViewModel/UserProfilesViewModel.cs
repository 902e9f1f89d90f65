/*
 * Presents the profile's feature-by-role permission matrix and its editable class names to the
 * view, and keeps them in step with the UserProfile model. Init builds one Feature row per model
 * profile, each holding five ProfileState switches, and one ProfileName per class name. Init runs
 * at construction and again whenever the profile raises UserProfileLoaded. A switch change flows
 * from ProfileState to Feature.Role_PropertyChanged, which writes the model and raises a role
 * code, then to Feature_PropertyChanged, which applies the full-screen rule and checks that each
 * role keeps an enabled feature. Reset asks for confirmation and then has the controller restore
 * the default features.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using BelveTor.ViewModel;
using BelveTor.Converters;
using BelveTor.Languages;
using BelveTor.Model.UserProfiles;
using BelveTor.Services;
using static BelveTor.Model.Common.CommonTypes;

namespace BelveTor.SystemSettings.ViewModel
{
    public class UserProfilesViewModel : ViewModelBase
    {
        #region Fields

    	private UserProfile _UserProfile;
        private readonly ISensorController _sensorController;
        private ObservableCollection<Feature> _Features = new ObservableCollection<Feature>();
        /// <summary>
        /// Format string with one placeholder, which is filled with the affected class name. It is
        /// looked up once, when the view model is created.
        /// </summary>
        private string _localizedValidationMessage = LanguageConverter.ConvertTextKey(TextKey.PROFILE_ROLES_RECTIFIER);
        private string _validationMessage = string.Empty;

        #endregion

        #region Construction

        public UserProfilesViewModel(ISensorController sensorController)
        {
            _sensorController = sensorController;
            ResetCommand = new DelegateCommand(OnReset);
            _UserProfile = sensorController.UserProfile; 
            // This is a plain event subscription, so the profile holds a reference to this view
            // model for as long as the profile lives.
            _UserProfile.PropertyChanged += UserProfile_PropertyChanged;
            
            Init();
        }

        /// <summary>
        /// Can be called repeatedly: handlers on the previous rows and names are removed before the
        /// lists are rebuilt, so rows from an earlier load stop driving validation.
        /// </summary>
        private void Init()
        {
            foreach(var feature in Features)
            {
                feature.PropertyChanged -= Feature_PropertyChanged;
            }

            if (ProfileNames != null) // First time in will not have ProfileNames initialized
            {
                foreach (var profile in ProfileNames)
                {
                    profile.PropertyChanged -= ProfileNames_PropertyChanged;
                }
            }
           
            // The bound collection is cleared and filled through the application dispatcher, with
            // one Invoke per item, so the view sees the changes on its own thread.
            Application.Current.Dispatcher.Invoke(() => _Features.Clear());

            foreach (var profile in _UserProfile.Profiles)
            {
                var feature = new Feature(profile);
                Application.Current.Dispatcher.Invoke(() => _Features.Add(feature));
            }

            // Handlers are attached only after all rows exist, so the states set while building
            // each row trigger no validation here.
            foreach(var feature in Features)
            {
                feature.PropertyChanged += Feature_PropertyChanged;
            }

            // Each ProfileName edits UserClassNames in place by position, so the array length
            // matches the class-name count at this moment.
            ProfileNames = new ProfileName[_UserProfile.UserClassNames.Count];

            for (int i = 0; i < _UserProfile.UserClassNames.Count; ++i)
            {
                ProfileNames[i] = new ProfileName(_UserProfile.UserClassNames, i);
                ProfileNames[i].PropertyChanged += ProfileNames_PropertyChanged;
            }
            // A reload (after Apply or Reset) gives new names, so the view is told to take them.
            NotifyPropertyChanged(() => ProfileNames);
        }

        #endregion
        #region Properties

        public DelegateCommand ResetCommand { get; private set; }

        public ProfileName[] ProfileNames { get; private set; }

        public ObservableCollection<Feature> Features
        {
            get { return _Features; }
        }

        /// <summary>
        /// OK returns true and Cancel returns null. Only a boxed true continues, so Cancel or
        /// closing the dialog changes nothing.
        /// </summary>
        private void OnReset()
        {
            var vm = new AlertWindowViewModel(false);
            vm.Buttons.Clear();
            vm.Buttons.Add(TextKey.OK, true);
            vm.Buttons.Add(TextKey.CANCEL, null);
            vm.Body.Add(TextKey.DEFAULT_PROFILES_MESSAGE);
            vm.HeaderText = TextKey.DEFAULT_PROFILES;

            var result = AlertWindowViewModel.Show(vm);

            if (((result is bool) && ((bool)result)) && (_sensorController != null))
            {
                // The validation flags, the dirty flag and any pending values are cleared first,
                // and then the controller restores the default features.
                _sensorController.UserProfile.HasValidationErrors = false;
                FeatureValidationErrorFlag = false;
                _sensorController.UserProfile.IsUserDataDirty = false;
                _sensorController.UserProfile.ClearValuePending();
                _sensorController.ResetUserProfileFeatures();
            }
        }

        public UserProfile UserProfile
        {
          get { return _UserProfile; }
        }

        private void UserProfile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matched by literal name; any other property change on the profile is ignored here.
            if(e.PropertyName == "UserProfileLoaded")
            {
                Init();
            }
        }

        private bool _validationFlag;

        public bool FeatureValidationErrorFlag
        {
            get { return _validationFlag; }
            set
            {
                Set(() => FeatureValidationErrorFlag, ref _validationFlag, value);
            }
        }

        public string FeatureValidationMessage
        {
            get { return _validationMessage; }
            set
            {
                Set(() => FeatureValidationMessage, ref _validationMessage, value);
            }
        }

        /// <summary>
        /// Raised by a Feature whose property name is a role code from "1" to "4".
        /// </summary>
        private void Feature_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs first, so any rows it changes raise their own notifications and re-enter this
            // method before the checks below.
            CheckForSpecialCases(sender, e);

            // Both flags are cleared and then set again if any role fails, so after each call they
            // describe the whole matrix.
            FeatureValidationErrorFlag = false;
            _sensorController.UserProfile.HasValidationErrors = false;
            
            // A role counts as covered only when at least one feature is in plain ENABLED;
            // key-protected or restricted enabled states do not count. For example, if every row's
            // Low switch is DISABLED, lowRoleOK is false and Apply is blocked through
            // HasValidationErrors.
            bool highRoleOK = (from f in _Features select f.High.State == USER_CLASS_STATE.USER_ROLE_FEATURE_ENABLED).ToList().Any(p => p);
            bool mediumRoleOK = (from f in _Features select f.Medium.State == USER_CLASS_STATE.USER_ROLE_FEATURE_ENABLED).ToList().Any(p => p);
            bool lowRoleOK = (from f in _Features select f.Low.State == USER_CLASS_STATE.USER_ROLE_FEATURE_ENABLED).ToList().Any(p => p);
            bool patientMonitorRoleOK = (from f in _Features select f.Monitor.State == USER_CLASS_STATE.USER_ROLE_FEATURE_ENABLED).ToList().Any(p => p);
 

            if (!(highRoleOK && mediumRoleOK && lowRoleOK && patientMonitorRoleOK))
            {
                FeatureValidationErrorFlag = true;
                _sensorController.UserProfile.HasValidationErrors = true;
            }

            string propertyName = e.PropertyName;

            // The message is set only when the role that just changed is one that lacks an enabled
            // feature. When the matrix becomes valid again, only the flag is cleared and the
            // message stays.
            if ((!highRoleOK && (propertyName == Feature.HighRole)) ||
               (!mediumRoleOK && (propertyName == Feature.MediumRole)) ||
               (!lowRoleOK && (propertyName == Feature.LowRole)) ||
               (!patientMonitorRoleOK && (propertyName == Feature.MonitorRole)))
            {
                // The role code doubles as the class-name index, so a Medium change gives 2 and
                // reads UserClassNames[2]. This needs at least five class names.
                int index = Convert.ToInt32(propertyName);
                FeatureValidationMessage = string.Format(_localizedValidationMessage, 
                    _sensorController.UserProfile.UserClassNames[index]);            
            }
        }

        /// <summary>
        /// A name's own setter validates that name, and the other names are checked again here so a
        /// duplicate shows or clears on both entries. For example, renaming the third name to match
        /// the first flags the third in its setter and the first in this loop.
        /// </summary>
        private void ProfileNames_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach(var p in ProfileNames)
            {
                if(p != sender)
                {
                    p.Validate();                
                }
            }
        }

        /// <summary>
        /// Acts only when the changed row's function TextID is "FullScreenModeOnly" and its Monitor
        /// switch is the one that changed.
        /// </summary>
        private void CheckForSpecialCases(object sender, PropertyChangedEventArgs e)
        {
            var feature = sender as Feature;
            if (feature != null)
            {
                if (feature.Profile.Function.TextID == "FullScreenModeOnly")
                {
                    if (e.PropertyName == Feature.MonitorRole)
                    {
                        // The loop starts at 1 and reads the new state from row 0, not from the
                        // sender, so the first row acts as the controlling row.
                        for (int i = 1; i < this.Features.Count; i++)
                        {
                            // If it is locked off, leave it alone.  Otherwise, if feature 1 is on, restrict feature N.  Otherwise, turn feature N off.
                            if (Features[i].Monitor.State != USER_CLASS_STATE.USER_ROLE_FEATURE_DISABLED_KEY_PROTECTED)
                            {
                                // Each assignment passes through ProfileState's setter, is written
                                // to the model by that row's Role_PropertyChanged, and raises
                                // Feature_PropertyChanged again.
                                Features[i].Monitor.State = Features[0].Monitor.State == USER_CLASS_STATE.USER_ROLE_FEATURE_ENABLED ? USER_CLASS_STATE.USER_ROLE_FEATURE_ENABLED_RESTRICTED : USER_CLASS_STATE.USER_ROLE_FEATURE_DISABLED;
                            }
                        }
                    }
                }

            }
        }

        #endregion
        #region Inner classes
        /// <summary>
        /// One row of the matrix: a model Profile with localized category and feature names and one
        /// ProfileState per role, whose changes are written back into that Profile.
        /// </summary>
        public class Feature: ViewModelBase
        {
            private BelveTor.Model.UserProfiles.Profile _profile;
            /// <summary>
            /// These codes are raised as property names and are parsed as class-name indexes in
            /// Feature_PropertyChanged.
            /// </summary>
            static public string HighRole = "1";
            static public string MediumRole = "2";
            static public string LowRole = "3";
            static public string MonitorRole = "4";

            public Feature(BelveTor.Model.UserProfiles.Profile profile)
            {
                _profile = profile;
                CategoryName = LanguageConverter.ConvertTextKey(profile.Group.TextKeyName, profile.Group.TextID);
                FeatureName = LanguageConverter.ConvertTextKey(profile.Function.TextKeyName, profile.Function.TextID);

                // The states are copied before the handlers are attached, so this initial load
                // writes nothing back and raises no role code.
                Full.State = profile.FullState;
                High.State = profile.HighState;
                Medium.State = profile.MediumState;
                Low.State = profile.LowState;
                Monitor.State = profile.MonitorState;

                // Full has no handler, so its changes are not written back to the profile.
                _High.PropertyChanged += Role_PropertyChanged;
                _Medium.PropertyChanged += Role_PropertyChanged;
                _Low.PropertyChanged += Role_PropertyChanged;
                _Monitor.PropertyChanged += Role_PropertyChanged;
            }

            /// <summary>
            /// The sender is matched by reference against the current switch objects.
            /// </summary>
            private void Role_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (sender == _High)
                {
                    _profile.HighState = High.State;
                    NotifyPropertyChanged(HighRole);
                }
                else if (sender == _Medium)
                {
                    _profile.MediumState = Medium.State;
                    NotifyPropertyChanged(MediumRole);

                }
                else if (sender == _Low)
                {
                    _profile.LowState = Low.State;
                    NotifyPropertyChanged(LowRole);

                }
                else if (sender == _Monitor)
                {
                    _profile.MonitorState = Monitor.State;
                    NotifyPropertyChanged(MonitorRole);
                }
            }



            public string CategoryName { get; set; }

            public string FeatureName { get; set; }

            private ProfileState _Full = new ProfileState();
            public ProfileState Full
            {
                get { return _Full; }
                set { _Full = value; }
            }

            private ProfileState _High = new ProfileState();
            public ProfileState High
            {
                get { return _High; }
                set { _High = value; }
            }

            private ProfileState _Medium = new ProfileState();
            public ProfileState Medium
            {
                get { return _Medium; }
                set { _Medium = value; }
            }

            private ProfileState _Low = new ProfileState();
            public ProfileState Low
            {
                get { return _Low; }
                set { _Low = value; }
            }

            private ProfileState _Monitor = new ProfileState();
            public ProfileState Monitor
            {
                get { return _Monitor; }
                set { _Monitor = value; }
            }

            public BelveTor.Model.UserProfiles.Profile Profile
            {
                get { return _profile; }
            }
        }

        /// <summary>
        /// One switch in the matrix; its setter coerces values whenever
        /// UserProfileEnabledOn.FullUser is false.
        /// </summary>
        public class ProfileState : ViewModelBase
        {
            private BelveTor.Model.UserProfiles.USER_CLASS_STATE _State;

            public USER_CLASS_STATE State
            {
                get { return _State; }
                set
                {
                    // Enforce switch being checked/unchecked
                    if (!UserProfileEnabledOn.FullUser)
                    {
                        // Without FullUser, an enabled or key-protected-enabled value becomes
                        // ENABLED_KEY_PROTECTED. Every other value, including ENABLED_RESTRICTED,
                        // becomes DISABLED_KEY_PROTECTED.
                        if (value == USER_CLASS_STATE.USER_ROLE_FEATURE_ENABLED ||
                            value == USER_CLASS_STATE.USER_ROLE_FEATURE_ENABLED_KEY_PROTECTED)
                        {
                            value = USER_CLASS_STATE.USER_ROLE_FEATURE_ENABLED_KEY_PROTECTED;
                        }
                        else  // any other state
                        {
                            value = USER_CLASS_STATE.USER_ROLE_FEATURE_DISABLED_KEY_PROTECTED;
                        }
                    }
                    Set(ref _State, value);
                }
            }            
        }
        #endregion

        /// <summary>
        /// Edits one entry of the shared class-name collection by position, so changes land
        /// directly in UserProfile.UserClassNames.
        /// </summary>
        public class ProfileName : BelveTor.ViewModel.ViewModelBase
        {
            private ObservableCollection<string> _ProfileNames;

            public ProfileName(ObservableCollection<string> profileNames, int index)
            {
                _ProfileNames = profileNames;
                _Index = index;
            }

            /// <summary>
            /// The setter raises nothing for ProfileNameText itself; listeners hear of an edit
            /// through Validate setting ProfileNameValidationMessage.
            /// </summary>
            public string ProfileNameText
            {
                get
                {
                    return _ProfileNames[_Index];
                }
                set
                {
                    _ProfileNames[_Index] = value;
                    Validate();
                }
            }

            public TextKey? ProfileNameValidationMessage
            {
                get { return _profileNameValidationMessage; }
                set
                {
                    Set(() => ProfileNameValidationMessage, ref _profileNameValidationMessage, value);
                }
            }

            /// <summary>
            /// Sets the text key for the first failing rule, or null when the name is valid. The
            /// whitespace test comes first, so the last-character check never indexes an empty
            /// string.
            /// </summary>
            public void Validate()
            {
                if (String.IsNullOrWhiteSpace(ProfileNameText))
                {
                    ProfileNameValidationMessage = TextKey.PROFILE_NAME_WHITESPACE;
                }
                else if (IsDuplicateProfileName(ProfileNameText))
                {
                    ProfileNameValidationMessage = TextKey.PROFILE_NAME_DUPLICATE;
                }
                else if (ProfileNameText[ProfileNameText.Length - 1] == ' ')
                {
                    ProfileNameValidationMessage = TextKey.PROFILE_NAME_SPACE;
                }
                else
                {
                    ProfileNameValidationMessage = null;
                }
            }

            private bool IsDuplicateProfileName(string profile)
            {
                // Uses an exact, case-sensitive match. The name itself is in the list, so more
                // than one hit means a duplicate.
                var list = _ProfileNames.Where(s => s == profile).ToList();
                return list.Count > 1;
            }

            private int _Index;
            private TextKey? _profileNameValidationMessage;
        }
    }
}
