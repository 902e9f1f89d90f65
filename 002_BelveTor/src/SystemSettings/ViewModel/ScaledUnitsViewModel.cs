/*
 * Lets the user edit the sensor's calibration transform (disabled, RWC or scaled units, with a
 * unit and a pixel-to-user value pair) on a working copy, then apply it to the sensor controller
 * in one step. The constructor builds translated mode and unit lists from the controller, copies
 * the controller's current settings into _localSettings, and mirrors them into fields the view
 * binds to. Most setters write their edit into the working copy and set _canApplyChanges. That
 * flag drives the pending-changes message, the apply command, a warning on close and an alert when
 * the view is hidden. When the session service reports new calibration settings, everything is
 * reloaded and unapplied edits are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using log4net;
using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Languages;
using BelveTor.Model.CloseInterrupt;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SystemSettings.ViewModel
{
    public class ScaledUnitsViewModel : ViewModelBase
    {
        #region Private Members

        private Services.ISensorController _sensorController;

        /// <summary>
        /// Working copy that all edits go into; the controller only receives it in OnApplyChanges.
        /// </summary>
        private TransformSettings _localSettings = new TransformSettings();

        /// <summary>
        /// Wrappers around the controller's available modes and units, so bound lists can show
        /// translated text; filled once in the constructor.
        /// </summary>
        private IList<UnitsMode> _TranslatedModes = new List<UnitsMode>();
        private IList<UnitsUnit> _TranslatedUnits = new List<UnitsUnit>();

        private TextKey _unitsTextKey = TextKey.GUI_UNITS_UNSPECIFIED;

        /// <summary>
        /// Mirrors of the working copy's scaled-mode values, set directly in PopulateLocalSettings
        /// without notifications and updated by the bound setters.
        /// </summary>
        private float _scaledModeValuePixels;
        private float _scaledModeValueUser;
        private float _scaledModeMultiplier;
        /// <summary>
        /// Pending-edit flag: true after a user edit, cleared on apply, on reverting to the saved
        /// mode, on choosing RWC and on every reload.
        /// </summary>
        private bool _canApplyChanges;
        //these bool properties are used to control warning message and scaledunits textbox visibility
        private bool _IsScaledUnits;
        private bool _IsRWC;

        /// <summary>
        /// Null when the controller's current mode or unit has no entry in the translated lists,
        /// since FirstOrDefault finds no match.
        /// </summary>
        private UnitsMode _currentTranslatedMode;
        private UnitsUnit _currentTranslatedUnit;

        Languages.TextKey _messaageTextKey = TextKey.GUI_SCALED_UNITS_CHANGE_UNITS;

        private DelegateCommand _CheckVisibilityCommand;
        private bool _IsVisible = false;

        #endregion Private Members

        #region De/Constructors

        /// <summary>
        /// The translated lists must exist before PopulateLocalSettings, because it looks the
        /// current mode and unit up in them.
        /// </summary>
        public ScaledUnitsViewModel(Services.ISensorController controller)
        {
            _sensorController = controller;

            PopulateAvailableCalibrationList();
            PopulateLocalSettings();

            // Attached after the first PopulateLocalSettings, so the initial copy into
            // _localSettings happens before this handler is attached.
            _localSettings.PropertyChanged += LocalSettings_PropertyChanged;
            ApplyChangesCommand = new DelegateCommand(OnApplyChanges, CanApplyChanges);
            ((SessionService)ApplicationService.Instance.VESensorSessionService).PropertyChanged += CalibrationSettings_PropertyChanged;

            //listener to shutdown event
            BelveTor.Model.CloseInterrupt.CloseInterruptManager.ConnectionInstance.CloseRequestedWeakSubscribe(this, (t, s, e) => t.ConnectionCloseBlocker_CloseRequested(s, e));
        }

        /// <summary>
        /// Removes the two event handlers added in the constructor; the close-request subscription
        /// is not removed here.
        /// </summary>
        public void Dispose()
        {
            if (_localSettings != null)
            {
                _localSettings.PropertyChanged -= LocalSettings_PropertyChanged;
            }
            if (ApplicationService.Instance != null && ApplicationService.Instance.VESensorSessionService != null)
            {
                ((SessionService)ApplicationService.Instance.VESensorSessionService).PropertyChanged -= CalibrationSettings_PropertyChanged;
            }
            base.Dispose();
        }

        #endregion De/Constructors

        #region Public Methods

        /// <summary>
        /// Adds an unapplied-changes warning to the close request whenever edits are pending, even
        /// if the multiplier is out of range.
        /// </summary>
        void ConnectionCloseBlocker_CloseRequested(object sender, CloseRequestedEventArgs e)
        {
            if (_canApplyChanges)
            {
                e.Warnings.Add(new CloseWarning(TextKey.MESSAGE_UNAPPLIED_CHANGES, true, null));
            }
        }

        public DelegateCommand CheckVisibilityCommand
        {
            get
            {
                if (_CheckVisibilityCommand == null)
                {
                    // Created on first access; the parameter is expected to be the view's
                    // UIElement, and any other value leaves IsVisible unchanged.
                    _CheckVisibilityCommand = new DelegateCommand(param =>
                    {
                        UIElement element = param as UIElement;
                        if (element == null)
                            return;
                        IsVisible = element.IsVisible;
                    });
                }
                return _CheckVisibilityCommand;
            }
        }

        /// <summary>
        /// Set only through CheckVisibilityCommand; the body runs only when the value actually
        /// changes.
        /// </summary>
        private bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                if (Set(() => IsVisible, ref _IsVisible, value))
                {
                    // Hiding the view while an applicable edit is pending shows a "changes not
                    // applied" alert; the edit itself stays in the working copy.
                    if (!IsVisible && CanApplyChanges())
                    {
                        // The alert is shown in a continuation after a 1 ms delay instead of
                        // directly inside the setter.
                        System.Threading.Tasks.Task.Delay(1).ContinueWith(t =>
                        {
                            BelveTor.ViewModel.AlertWindowViewModel.Show(new BelveTor.ViewModel.AlertWindowViewModel(false) { BodyText = Languages.TextKey.MESSAGE_CHANGES_NOT_APPLIED });
                        });
                    }
                    else if(_IsVisible)
                    {
                        CanApplyChanges();
                    }
                }
            }
        }

        #endregion Public Methods

        #region Private Members

        /// <summary>
        /// Wraps each controller mode and unit in order; for a mode named ScaledUnits the text key
        /// is "GUI_TRANSFORMMODE_ScaledUnits" with "ScaledUnits" as fallback.
        /// </summary>
        private void PopulateAvailableCalibrationList()
        {
            foreach (BelveTor.Model.Common.TransformModeType type in _sensorController.AvailableCalibrationModes)
            {
                var translatedMode = new UnitsMode()
                {
                    Type = type,
                    TextKeyName = string.Format("GUI_TRANSFORMMODE_{0}", type),
                    TextFallbackValue = type.ToString()
                };
                _TranslatedModes.Add(translatedMode);
            }
            foreach (BelveTor.Model.Common.UnitsType unit in _sensorController.AvailableCalibrationUnits)
            {
                var translatedUnit = new UnitsUnit()
                {
                    Type = unit
                };
                _TranslatedUnits.Add(translatedUnit);
            }
        }

        /// <summary>
        /// Discards local edits: copies the controller's settings into the working copy, refreshes
        /// every mirrored field, and sets the RWC and scaled-units flags.
        /// </summary>
        private void PopulateLocalSettings()
        {
            _localSettings.CopyFrom(_sensorController.CalibrationSettings);

            //pick up local values from sensor controller
            _currentTranslatedMode = _TranslatedModes.FirstOrDefault(e => e.Type == _localSettings.TransformMode);
            _currentTranslatedUnit = _TranslatedUnits.FirstOrDefault(e => e.Type == _localSettings.UnitsSpatial);
            _unitsTextKey = GetUnitsTextKey(_localSettings.UnitsSpatial);
            _scaledModeMultiplier = _localSettings.ScaledModeMultiplier;
            _scaledModeValuePixels = _localSettings.ScaledModeValuePixels;
            _scaledModeValueUser = _localSettings.ScaledModeValueUser;

            OnTransformModeChanges(_localSettings.TransformMode);
            // Cleared last, after OnTransformModeChanges, so a reload never leaves edits marked as
            // pending.
            _canApplyChanges = false;

        }

        /// <summary>
        /// Multiplier has a private setter and changes only here, when the working copy reports a
        /// new ScaledModeMultiplier.
        /// </summary>
        private void LocalSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ScaledModeMultiplier")
                Multiplier = _localSettings.ScaledModeMultiplier;
        }


        /// <summary>
        /// Mirrored fields were set without notifications in PopulateLocalSettings, so each bound
        /// property is announced here; "CurrentTranlatedMode" matches the property's spelling.
        /// </summary>
        private void CalibrationSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CalibrationSettings")
            {
                PopulateLocalSettings();
                NotifyPropertyChanged("ShowApplyChangesMessage");
                NotifyPropertyChanged("IsShowMessage");
                NotifyPropertyChanged("CurrentTranlatedMode");
                NotifyPropertyChanged("CurrentTranslatedUnit");
                NotifyPropertyChanged("UnitsTextKey");
                NotifyPropertyChanged("Multiplier");
                NotifyPropertyChanged("ValuePixels");
                NotifyPropertyChanged("ValueUser");
            }
        }

        /// <summary>
        /// Sets only the view flags and message key; the settings are changed in OnSetMode. RWC
        /// keeps the current message key, and values not listed here change nothing.
        /// </summary>
        private void OnTransformModeChanges(BelveTor.Model.Common.TransformModeType mode)
        {
            switch (mode)
            {
                case TransformModeType.Disabled:
                    //disable RWC
                    IsRWC = false;
                    IsScaledUnits = false;
                    MessageTextKey = TextKey.GUI_SCALED_UNITS_CHANGE_MODE_TO_GET_RECALC;
                    break;
                case TransformModeType.RWC:
                    //enable RWC
                    IsRWC = true;
                    IsScaledUnits = false;
                    break;
                case TransformModeType.ScaledUnits:
                    //disable RWC
                    IsRWC = false;
                    IsScaledUnits = true;
                    MessageTextKey = TextKey.GUI_SCALED_UNITS_CHANGE_UNITS;
                    break;
            }
        }

        /// <summary>
        /// Apply is allowed only with a pending edit and a multiplier inside the range checked by
        /// MultiplierValidationMessage.
        /// </summary>
        private bool CanApplyChanges()
        {
            if (_canApplyChanges)
                return !MultiplierValidationMessage.HasValue;
            else
                return false;
        }

        /// <summary>
        /// Hands the working copy to the controller and clears the pending flag; the guard makes a
        /// repeated execute a no-op.
        /// </summary>
        private void OnApplyChanges()
        {
            if (!_canApplyChanges)
                return;


            _sensorController.CalibrationSettings = _localSettings;
            _canApplyChanges = false;

            NotifyPropertyChanged("ShowApplyChangesMessage");
        }

        /// <summary>
        /// Writes a mode choice into the given settings. RWC and any other mode leave them
        /// untouched, and scaled units is written only when both values are nonzero.
        /// </summary>
        private void OnSetMode(TransformSettings settings, TransformModeType mode)
        {
            switch (mode)
            {
                case TransformModeType.Disabled:
                    settings.SetDisabled();
                    break;
                case TransformModeType.ScaledUnits:
                    if (_scaledModeValuePixels != 0 && _scaledModeValueUser != 0)
                        settings.SetScaledUnitsMode(_scaledModeValuePixels, _scaledModeValueUser, _currentTranslatedUnit.Type);
                    break;
            }
        }

        #endregion Private Members

        #region Public Static Methods

        /// <summary>
        /// Maps a unit type to its label text key; unlisted types fall back to
        /// GUI_UNITS_UNSPECIFIED.
        /// </summary>
        public static TextKey GetUnitsTextKey(BelveTor.Model.Common.UnitsType type)
        {
            switch (type)
            {
                case UnitsType.Angle:
                    return Languages.TextKey.GUI_UNITS_ANGLE;
                case UnitsType.Current:
                    return Languages.TextKey.GUI_UNITS_CURRENT;
                case UnitsType.Graph:
                    return Languages.TextKey.GUI_UNITS_GRAPH;
                case UnitsType.InverseLength:
                    return Languages.TextKey.GUI_UNITS_INVERSE_LENGHT;
                case UnitsType.Length:
                    return Languages.TextKey.GUI_UNITS_LENGTH;
                case UnitsType.Magnetic:
                    return Languages.TextKey.GUI_UNITS_MAGNETIC;
                case UnitsType.Ratio:
                    return Languages.TextKey.GUI_UNITS_RATIO;
                case UnitsType.Time:
                    return Languages.TextKey.GUI_UNITS_TIME;
                default:
                    return Languages.TextKey.GUI_UNITS_UNSPECIFIED;
            }
        }

        #endregion Public Static Methods

        #region Public Properties

        /// <summary>
        /// Raw controller lists; the bound, translated views are TranslatedModes and
        /// TranslatedUnits.
        /// </summary>
        public IList<BelveTor.Model.Common.TransformModeType> Modes
        {
            get { return _sensorController.AvailableCalibrationModes; }
        }

        /// <summary>
        /// Has three outcomes. Choosing the controller's saved mode writes it into the working copy
        /// and clears the pending flag. Choosing RWC changes only the view flags and also clears
        /// the flag. Any other mode writes to the working copy and marks an edit.
        /// </summary>
        public UnitsMode CurrentTranlatedMode
        {
            get { return _currentTranslatedMode; }
            set
            {
                // Compares references, so only reselecting the same list entry returns early.
                if (value == _currentTranslatedMode)
                    return;

                //revert to saved mode. warn user changes will be lost
                if (value.Type == _sensorController.CalibrationSettings.TransformMode)
                {
                    _currentTranslatedMode = value;
                    OnSetMode(_localSettings, _currentTranslatedMode.Type);
                    OnTransformModeChanges(value.Type);
                    _canApplyChanges = false;

                    NotifyPropertyChanged("ShowApplyChangesMessage");
                    NotifyPropertyChanged("IsShowMessage");
                }
                //change to RWC show message. RWC is always on.
                else if (value.Type == TransformModeType.RWC)
                {
                    // The working copy is not touched here, so after leaving RWC the local
                    // settings still hold the last written mode.
                    _currentTranslatedMode = value;
                    OnTransformModeChanges(value.Type);
                    NotifyPropertyChanged("IsShowMessage");

                    _canApplyChanges = false;

                    NotifyPropertyChanged("ShowApplyChangesMessage");
                }
                else
                {
                    // Choosing Disabled while the saved mode is ScaledUnits takes this branch:
                    // SetDisabled is written and Apply becomes available.
                    _currentTranslatedMode = value;
                    OnSetMode(_localSettings, _currentTranslatedMode.Type);
                    _canApplyChanges = true;

                    OnTransformModeChanges(_currentTranslatedMode.Type);
                    NotifyPropertyChanged("CurrentTranlatedMode");
                    NotifyPropertyChanged("ShowApplyChangesMessage");
                    NotifyPropertyChanged("IsShowMessage");
                }

            }
        }

        public IList<BelveTor.Model.Common.UnitsType> Units
        {
            get { return _sensorController.AvailableCalibrationUnits; }
        }

        /// <summary>
        /// Like ValuePixels and ValueUser, this re-pushes scaled values only when both are nonzero,
        /// but marks an edit even when they are not.
        /// </summary>
        public UnitsUnit CurrentTranslatedUnit
        {
            get { return _currentTranslatedUnit; }
            set
            {
                if (value == _currentTranslatedUnit)
                    return;
                _currentTranslatedUnit = value;
                //update local values
                if (_scaledModeValuePixels != 0 && _scaledModeValueUser != 0)
                    _localSettings.SetScaledUnitsMode(_scaledModeValuePixels, _scaledModeValueUser, _currentTranslatedUnit.Type);

                // A unit change uses a different confirmation text than a value change, and the
                // last edit decides which one is shown.
                _canApplyChanges = true;
                MessageTextKey = TextKey.GUI_SCALED_UNITS_ITEMS_CHANGE_CONFIRMATION;
                _unitsTextKey = GetUnitsTextKey(_currentTranslatedUnit.Type);

                NotifyPropertyChanged("IsShowMessage");
                NotifyPropertyChanged("CurrentTranslatedUnit");
                NotifyPropertyChanged("UnitsTextKey");
                NotifyPropertyChanged("ShowApplyChangesMessage");
            }
        }

        public TextKey UnitsTextKey
        {
            get { return _unitsTextKey; }
        }

        /// <summary>
        /// For example, pixels 200 and user 50 are pushed to the working copy. If user is then set
        /// to 0, the working copy keeps the earlier values while the edit is still flagged.
        /// </summary>
        public float ValuePixels
        {
            get { return _scaledModeValuePixels; }
            set
            {
                if (value == _scaledModeValuePixels)
                    return;

                _scaledModeValuePixels = value;
                //update local values
                if (_scaledModeValuePixels != 0 && _scaledModeValueUser != 0)
                    _localSettings.SetScaledUnitsMode(_scaledModeValuePixels, _scaledModeValueUser, _currentTranslatedUnit.Type);
                // Marking an edit does not call RaiseCanExecuteChanged; only the Multiplier setter
                // does.
                _canApplyChanges = true;
                MessageTextKey = TextKey.GUI_SCALED_UNITS_VALUES_CHANGE_CONFIRMATION;

                NotifyPropertyChanged("IsShowMessage");
                NotifyPropertyChanged("ValuePixels");
                NotifyPropertyChanged("ShowApplyChangesMessage");
            }
        }

        /// <summary>
        /// Works like ValuePixels with the roles swapped; the same nonzero guard applies to both
        /// values.
        /// </summary>
        public float ValueUser
        {
            get { return _scaledModeValueUser; }
            set
            {
                if (value == _scaledModeValueUser)
                    return;

                _scaledModeValueUser = value;
                //update local values
                if (_scaledModeValuePixels != 0 && _scaledModeValueUser != 0)
                    _localSettings.SetScaledUnitsMode(_scaledModeValuePixels, _scaledModeValueUser, _currentTranslatedUnit.Type);
                _canApplyChanges = true;
                MessageTextKey = TextKey.GUI_SCALED_UNITS_VALUES_CHANGE_CONFIRMATION;

                NotifyPropertyChanged("IsShowMessage");
                NotifyPropertyChanged("ValueUser");
                NotifyPropertyChanged("ShowApplyChangesMessage");
            }
        }

        /// <summary>
        /// Raises the validation message and re-queries ApplyChangesCommand, so an out-of-range
        /// multiplier disables Apply.
        /// </summary>
        public float Multiplier
        {
            get { return _scaledModeMultiplier; }
            private set
            {
                if (value == _scaledModeMultiplier)
                    return;
                _scaledModeMultiplier = value;

                NotifyPropertyChanged("Multiplier");
                NotifyPropertyChanged("MultiplierValidationMessage");
                ApplyChangesCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Allowed range is 0.001 to 10 inclusive: 2.5 gives null, while 0.0005 or 12 gives the
        /// validation key.
        /// </summary>
        public virtual TextKey? MultiplierValidationMessage
        {
            get
            {
                if (Multiplier > 10 || Multiplier < 0.001)
                {
                    return Languages.TextKey.GUI_SCALED_UNITS_MULTIPLIER_VALIDATION_MESSAGE;
                }

                return null;
            }
        }

        /// <summary>
        /// Bound to the visibility of the scaled-units entry fields and warning; set only in
        /// OnTransformModeChanges.
        /// </summary>
        public bool IsScaledUnits
        {
            get { return _IsScaledUnits; }
            set
            {
                Set(() => IsScaledUnits, ref _IsScaledUnits, value);
            }
        }

        public bool IsRWC
        {
            get { return _IsRWC; }
            set
            {
                Set(() => IsRWC, ref _IsRWC, value);
            }
        }

        /// <summary>
        /// IsShowMessage and ShowApplyChangesMessage both mirror _canApplyChanges and are notified
        /// together after each change to it.
        /// </summary>
        public bool IsShowMessage
        {
            get
            {
                return _canApplyChanges;
            }
        }

        public bool ShowApplyChangesMessage
        {
            get { return _canApplyChanges; }
        }

        /// <summary>
        /// Key of the pending-change text; set by mode, unit and value edits, so the latest edit
        /// chooses the wording.
        /// </summary>
        public TextKey MessageTextKey
        {
            get { return _messaageTextKey; }
            set
            {
                Set(() => MessageTextKey, ref _messaageTextKey, value);
            }
        }

        /// <summary>
        /// Same instances for the object's lifetime, so reference comparison in the setters works
        /// against these entries.
        /// </summary>
        public IList<UnitsMode> TranslatedModes
        {
            get { return _TranslatedModes; }

        }

        public IList<UnitsUnit> TranslatedUnits
        {
            get { return _TranslatedUnits; }
        }

        public DelegateCommand ApplyChangesCommand { get; private set; }

        /// <summary>
        /// Passed through from the controller unchanged.
        /// </summary>
        public bool IsEmulator
        {
            get { return _sensorController.IsEmulator; }
        }

        #endregion Public Properties
    }

    /// <summary>
    /// Language resource for one transform mode, so a mode can be shown as translated text with its
    /// enum name as fallback.
    /// </summary>
    public class UnitsMode : BelveTor.Model.Values.ILanguageResource
    {
        public BelveTor.Model.Common.TransformModeType Type { get; set; }

        public string TextKeyName { get; set; }

        public string TextFallbackValue { get; set; }

        /// <summary>
        /// Lists and combo boxes that call ToString show the translated name instead of the type
        /// name.
        /// </summary>
        public override string ToString()
        {
            return BelveTor.Converters.LanguageConverter.ConvertResource(this);
        }
    }
}
