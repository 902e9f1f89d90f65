/*
 * Holds the calibration summary for a selected calibration: the scaling multiplier and the minimum
 * and maximum error. Each has a display string that shows a value, _NotApplicableString or
 * _OmittedString. SetErrorsToDash, SetErrorsToNotApplicable and UpdateCalibrationErrors choose the
 * mode. Each sets AreErrorsRelevant and CanValuesBeDetermined, copies values from a
 * CalibrationRWCPointGridViewModel where one is given, sets units and description, and finishes
 * with RefreshProperties. That last call is needed because the display strings are computed and no
 * setter notifies them.
 */
using System.ComponentModel;
using BelveTor.Languages;
using BelveTor.ViewModel;
using BelveTor.Model.Common;
using BelveTor.Common.Extensions;
using BelveTor.Converters;

namespace BelveTor.SystemSettings.ViewModel
{
    public class CalibrationSummaryViewModel : ViewModelBase
    {
        public CalibrationSummaryViewModel()
        {
            
        }

        public static readonly string _NotApplicableString = "N/A";

        static public readonly string _OpenBracket = "(";
        static public readonly string _Comma = " , ";
        static public readonly string _ClosedBracket = ")";

        private string _calibrationStatusDescription = "Calibration is successful";
        public string CalibrationStatusDescription
        {
            get
            {
                return _calibrationStatusDescription;
            }
            set
            {
                Set(() => CalibrationStatusDescription, ref _calibrationStatusDescription, value);
            }
        }

        /// <summary>
        /// Starts at 0 and is replaced only by the two methods that take a grid view model. An
        /// equal value returns early without calling Set.
        /// </summary>
        float _scaledModeMultiplier = 0;
        public float Multiplier
        {
            get
            {
                return _scaledModeMultiplier;
            }
            set
            {
                if (value == _scaledModeMultiplier)
                {
                    return;
                }
                else
                {
                    Set(() => Multiplier, ref _scaledModeMultiplier, value);
                }
            }
        }

        /// <summary>
        /// Depends only on _canValuesBeDetermined, not on AreErrorsRelevant. So in the
        /// not-applicable mode the multiplier is still shown while the errors read
        /// _NotApplicableString.
        /// </summary>
        public string MultiplierDisplayValue
        {
            get
            {
                if(_canValuesBeDetermined == false)
                {
                    return _OmittedString;
                }
                else
                {
                    return Multiplier.ToStringForDisplay();
                }                
            }
        }

        public bool _areErrorsRelevant = false;
        public bool AreErrorsRelevant
        {
            get
            {
                return _areErrorsRelevant;
            }
            set
            {
                Set(() => AreErrorsRelevant, ref _areErrorsRelevant, value);
            }
        }

        public bool _canValuesBeDetermined = false;
        public bool CanValuesBeDetermined
        {
            get
            {
                return _canValuesBeDetermined;
            }
            set
            {
                Set(() => CanValuesBeDetermined, ref _canValuesBeDetermined, value);
            }
        }

        string _unitsTextKey;
        public string UnitsTextKey
        {
            get
            {
                return _unitsTextKey;
            }
            set
            {
                Set(() => UnitsTextKey, ref _unitsTextKey, value);
            }
        }

        float _calibrationMinError = 0;
        public float CalibrationMinError
        {
            get
            {
                return _calibrationMinError;
            }

            set
            {
                Set(() => CalibrationMinError, ref _calibrationMinError, value);
            }
        }

        /// <summary>
        /// AreErrorsRelevant is checked first. Relevant and determinable shows the value. Relevant
        /// but not determinable shows _OmittedString. Not relevant shows _NotApplicableString
        /// whatever the other flag is.
        /// </summary>
        public string CalibrationMinErrorDisplayValue
        {
            get
            {
                if(AreErrorsRelevant == false)
                {
                    return _NotApplicableString; 
                }
                else if (_canValuesBeDetermined == false)
                {
                    return _OmittedString; 
                }
                else
                {
                    return CalibrationMinError.ToStringForDisplay();
                }
            }
        }

        float _calibrationMaxError = 0;
        public float CalibrationMaxError
        {
            get
            {
                return _calibrationMaxError;
            }

            set
            {
                Set(() => CalibrationMaxError, ref _calibrationMaxError, value);
            }
        }

        /// <summary>
        /// Uses the same order of checks as the minimum error display.
        /// </summary>
        public string CalibrationMaxErrorDisplayValue
        {
            get
            {
                if (AreErrorsRelevant == false)
                {
                    return _NotApplicableString; 
                }
                else if (_canValuesBeDetermined == false)
                {
                    return _OmittedString; 
                }
                else
                {
                    return CalibrationMaxError.ToStringForDisplay();
                }
            }
        }

        bool _showUnits = true;
        public bool ShowUnits
        {
            get
            {
                return _showUnits;
            }
            set
            {
                Set(() => ShowUnits, ref _showUnits, value);
            }
        }


        bool _showScalingUnits = true;
        public bool ShowScalingUnits
        {
            get
            {
                return _showScalingUnits;
            }
            set
            {
                Set(() => ShowScalingUnits, ref _showScalingUnits, value);
            }
        }

        string _calibrationErrorDescription;
        public string CalibrationErrorDescription
        {
            get
            {
                return _calibrationErrorDescription;
            }
            set
            {
                Set(() => CalibrationErrorDescription, ref _calibrationErrorDescription, value);
            }
        }

        /// <summary>
        /// Relevant but not determinable, so all three display strings become _OmittedString.
        /// Multiplier and the stored errors keep their values, while units and description are
        /// cleared.
        /// </summary>
        public void SetErrorsToDash()
        {
            this.AreErrorsRelevant = true;
            this.CanValuesBeDetermined = false;
            this.UnitsTextKey = string.Empty;
            this.ShowUnits = false;
            this.ShowScalingUnits = false;
            this.CalibrationErrorDescription = string.Empty;
            this.RefreshProperties();
        }

        /// <summary>
        /// Expects a non-null view model, because its PointList is read without a check. Only the
        /// multiplier is copied and the errors show _NotApplicableString. Scaling units stay
        /// visible while error units are hidden, and the description comes from the stg_96 text
        /// key.
        /// </summary>
        public void SetErrorsToNotApplicable(CalibrationRWCPointGridViewModel selectedCalibrationInstanceVM)
        {
            this.AreErrorsRelevant = false;
            this.CanValuesBeDetermined = true;
            Multiplier = selectedCalibrationInstanceVM.PointList.Calibration_ScalingMultiplier;
            // UnitsTextKey receives the result of ConvertTextKey for the grid's UnitTextKey, not
            // the key itself.
            this.UnitsTextKey = BelveTor.Converters.LanguageConverter.ConvertTextKey(selectedCalibrationInstanceVM.UnitTextKey);
            this.ShowUnits = false;
            this.ShowScalingUnits = true;
            this.CalibrationErrorDescription = LanguageConverter.ConvertTextKey(TextKey.stg_96);
            this.RefreshProperties();
        }

        /// <summary>
        /// A null argument leaves every flag and value unchanged and raises no notification.
        /// </summary>
        public void UpdateCalibrationErrors(CalibrationRWCPointGridViewModel selectedCalibrationInstanceVM)
        {
            if (selectedCalibrationInstanceVM != null)
            {
                this.AreErrorsRelevant = true;
                this.CanValuesBeDetermined = true;
                Multiplier = selectedCalibrationInstanceVM.PointList.Calibration_ScalingMultiplier;

                // The errors are copied only here, so the error strings show the values read at
                // the last call of this method.
                CalibrationMinError = selectedCalibrationInstanceVM.PointList.Calibration_Error_Min;
                CalibrationMaxError = selectedCalibrationInstanceVM.PointList.Calibration_Error_Max;

                UnitsTextKey = BelveTor.Converters.LanguageConverter.ConvertTextKey(selectedCalibrationInstanceVM.UnitTextKey);
                this.ShowUnits = true;
                this.ShowScalingUnits = true;
                this.CalibrationErrorDescription = string.Empty;
                this.RefreshProperties();
            }
        }

        /// <summary>
        /// Computes nothing itself. Re-raising the notifications makes bound views read the display
        /// strings again through ToStringForDisplay.
        /// </summary>
        public void PrecisionChanged()
        {
            this.RefreshProperties();
        }

        /// <summary>
        /// Covers only the computed strings. The stored properties notify through their own
        /// setters.
        /// </summary>
        private void RefreshProperties()
        {
            NotifyPropertyChanged(() => MultiplierDisplayValue);
            NotifyPropertyChanged(() => CalibrationMinErrorDisplayValue);
            NotifyPropertyChanged(() => CalibrationMaxErrorDisplayValue);
        }
    }
}
