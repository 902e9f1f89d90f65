/*
 * Holds one calibration point row: a real-world coordinate and an image pixel coordinate, each
 * exposed as a number and as text, plus a computed error. The text setters parse with
 * Double.TryParse, narrow to float and write through. The pixel setters also keep only values
 * between 0 and the sensor limits, so SetLimits must come first. CurrentStatus and
 * CalibrationState decide whether the display strings show values or _OmittedString. SelectRow
 * raises PointRowSelectedEvent, and RefreshData re-raises the display notifications.
 */
using System;
using BelveTor.ViewModel;
using BelveTor.Model.Common;
using BelveTor.Common.Extensions;

namespace BelveTor.SystemSettings.ViewModel
{
    public class CalibrationRWCPointViewModel : ViewModelBase
    {
        public CalibrationRWCPointViewModel()
        {
        }

        /// <summary>
        /// Stores the inclusive upper bounds used by the ImagePointPixelX and ImagePointPixelY
        /// setters. Until it is called both are 0, so only 0 passes. Pixel values already stored
        /// are not checked again.
        /// </summary>
        public void SetLimits(double maxWidth, double maxHeight)
        {
            SensorFOVMaximumWidth = maxWidth;
            SensorFOVMaximumHeight = maxHeight;
        }

        public double SensorFOVMaximumWidth { get; set; }

        public double SensorFOVMaximumHeight { get; set; }

        public String PointId { get; set; }

        /// <summary>
        /// NA makes ReadWorldPointX, ReadWorldPointY and ComputedErrorDisplayValue return
        /// _OmittedString. The setter raises no notification, so a caller that changes it should
        /// call RefreshData.
        /// </summary>
        public CalibrationPoint.PointStatus CurrentStatus { get; set; }

        public CalibrationPoint.PointStatus _sensorStatus;
        public CalibrationPoint.PointStatus SensorStatus
        {
            get
            {
                return _sensorStatus;
            }
            // Also copies the value into CurrentStatus, so a Modified mark left by the real-world
            // text setters is overwritten.
            set
            {
                _sensorStatus = value;
                this.CurrentStatus = value;
            }
        }

        /// <summary>
        /// Any value other than the enum's default makes ComputedErrorDisplayValue show
        /// _OmittedString. The setter raises no notification.
        /// </summary>
        public Model.Common.DeviceStatus.SensorCalibrationState CalibrationState { get; set; } 

        public CalibrationUserPoint _realWorldPoint = new CalibrationUserPoint(0, 0);
        public CalibrationUserPoint RealWorldPoint
        {
            get
            {
                return _realWorldPoint;
            }
            set
            {
                Set(() => RealWorldPoint, ref _realWorldPoint, value);
                // The two string views read the same field, so they are notified once Set has
                // replaced the point.
                NotifyPropertyChanged(() => ReadWorldPointX);
                NotifyPropertyChanged(() => ReadWorldPointY);
            }
        }

        public string ReadWorldPointX
        {
            get
            {
                if(CurrentStatus == CalibrationPoint.PointStatus.NA)
                {
                    return _OmittedString;
                }

                return _realWorldPoint.X.ToStringForDisplay();
            }

            set
            {
                // The status becomes Modified before parsing, so even text that fails to parse
                // changes it.
                CurrentStatus = CalibrationPoint.PointStatus.Modified;

                Double valueXAsDouble = 0;
                bool isDouble = Double.TryParse(value, out valueXAsDouble);

                if (!isDouble)
                {
                    return;
                }                  

                // The double is narrowed to float, and values beyond float range become infinity.
                // The field is written directly with no change notification.
                float valueXAsFloat = Convert.ToSingle(valueXAsDouble);
                _realWorldPoint.X = valueXAsFloat;
            }
        }

        public string ReadWorldPointY
        {
            get
            {
                if (CurrentStatus == CalibrationPoint.PointStatus.NA)
                {
                    return _OmittedString;
                }
                return _realWorldPoint.Y.ToStringForDisplay();
            }

            set
            {
                // Works like ReadWorldPointX: Modified is set first, unparsable text leaves Y
                // unchanged, and the write raises no notification.
                CurrentStatus = CalibrationPoint.PointStatus.Modified;

                Double valueYAsDouble = 0;
                bool isDouble = Double.TryParse(value, out valueYAsDouble);

                if (!isDouble)
                {
                    return;
                }    

                float valueYAsFloat = Convert.ToSingle(valueYAsDouble);
                _realWorldPoint.Y = valueYAsFloat;
            }
        }

        /// <summary>
        /// Set to true by the ImagePixelX and ImagePixelY text setters on every input, including
        /// input that fails to parse or is later dropped by the range check.
        /// </summary>
        bool _isImagePointModified = false;
        public bool IsImagePointModified {
            get
            {
                return _isImagePointModified;
            }
            set
            {
                _isImagePointModified = value;
            }
        }

        public static readonly string _NotApplicableString = "N/A";

        public float _imagePointPixelX = 0;
        public float ImagePointPixelX
        {
            get
            {
                return _imagePointPixelX;
            }
            set
            {
                // The bounds are inclusive. With SensorFOVMaximumWidth at 640, 640 is stored,
                // while 640.5 is dropped with no error and the old value stays.
                bool isValueOk = ValidateValue(value, 0, SensorFOVMaximumWidth);

                if(isValueOk == true)
                {
                    Set(() => ImagePointPixelX, ref _imagePointPixelX, value);
                    NotifyPropertyChanged(() => ImagePixelX);
                }
            }
        }

        public float _imagePointPixelY = 0;
        public float ImagePointPixelY
        {
            get
            {
                return _imagePointPixelY;
            }
            set
            {
                // Checked against SensorFOVMaximumHeight. Out-of-range values are dropped
                // silently, as for X.
                bool isValueOk = ValidateValue(value, 0, SensorFOVMaximumHeight);

                if(isValueOk == true)
                {
                    Set(() => ImagePointPixelY, ref _imagePointPixelY, value);
                    NotifyPropertyChanged(() => ImagePixelY);
                }
            }
        }

        public string ImagePixelX
        {
            get
            {
                return ImagePointPixelX.ToStringForDisplay();
            }

            set
            {
                // The flag is raised before parsing, so it is true even for text that is not a
                // number.
                this.IsImagePointModified = true;

                Double valueXAsDouble = 0;
                bool isDouble = Double.TryParse(value, out valueXAsDouble);

                if (!isDouble)
                {
                    return;
                }

                float valueXAsFloat = Convert.ToSingle(valueXAsDouble);
                // Goes through ImagePointPixelX so that the range check and the notifications
                // apply.
                ImagePointPixelX = valueXAsFloat;
            }
        }

        public string ImagePixelY
        {
            get
            {
                return ImagePointPixelY.ToStringForDisplay();
            }

            set
            {
                this.IsImagePointModified = true;

                Double valueYAsDouble = 0;
                bool isDouble = Double.TryParse(value, out valueYAsDouble);

                if (!isDouble)
                {
                    return;
                }

                float valueYAsFloat = Convert.ToSingle(valueYAsDouble);
                ImagePointPixelY = valueYAsFloat;
            }
        }       

        public bool _isErrorRelevant = false; 
        public bool IsErrorRelevant
        {
            get
            {
                return _isErrorRelevant;
            }
            set
            {
                Set(() => IsErrorRelevant, ref _isErrorRelevant, value);
                // ComputedErrorDisplayValue depends on this flag, so its text is re-raised as
                // well.
                NotifyPropertyChanged(() => ComputedErrorDisplayValue);
            }
        }

        public float _computedError = 0;
        public float ComputedError
        {
            get
            {
                return _computedError;
            }
            set
            {
                Set(() => ComputedError, ref _computedError, value);
                NotifyPropertyChanged(() => ComputedErrorDisplayValue);
            }
        }

        /// <summary>
        /// The checks run in order. If the error is not relevant the result is
        /// _NotApplicableString. Otherwise a non-default CalibrationState or NA status gives
        /// _OmittedString. Only after both is ComputedError formatted. Example: relevant, default
        /// state and Modified status shows the error value.
        /// </summary>
        public string ComputedErrorDisplayValue
        {
            get
            {
                if(IsErrorRelevant == false)
                {
                    return _NotApplicableString;
                }
                else if (CalibrationState != default(Model.Common.DeviceStatus.SensorCalibrationState) || 
                    CurrentStatus == CalibrationPoint.PointStatus.NA)
                {
                    return _OmittedString; 
                }
                else
                {
                    return ComputedError.ToStringForDisplay();
                }                    
            }
        }

        private bool ValidateValue(double value, double minLimit, double maxLimit)
        {
            bool valueOk = true;
            if(value < minLimit || value > maxLimit)
            {
                valueOk = false;
            }
            return valueOk;
        }

        public void SelectRow()
        {
            this.FirePointRowSelectedEvent();
        }

        public event EventHandler<string> PointRowSelectedEvent;

        /// <summary>
        /// Passes PointId as the event argument. With no subscribers, nothing happens.
        /// </summary>
        private void FirePointRowSelectedEvent()
        {
            if (this.PointRowSelectedEvent != null)
            {
                this.PointRowSelectedEvent(this, this.PointId);
            }
        }

		#region "Refresh Event"

        /// <summary>
        /// Needed after changes that raise no notifications of their own, such as CurrentStatus,
        /// CalibrationState or the real-world text setters.
        /// </summary>
        public void RefreshData()
        {
            NotifyPropertyChanged(() => ReadWorldPointX);
            NotifyPropertyChanged(() => ReadWorldPointY);
            NotifyPropertyChanged(() => ImagePixelX);
            NotifyPropertyChanged(() => ImagePixelY);
            NotifyPropertyChanged(() => ComputedError);
            NotifyPropertyChanged(() => ComputedErrorDisplayValue);
        }

		#endregion
    }
}
