/*
 * View model for the calibration image area. It follows the first image in the sensor inspection's
 * DisplayableImages collection and exposes that image's size and bitmap, raising change
 * notifications so bound views re-read them. When the first image arrives, it picks a zoom value
 * and sets the shared ImagerResolutionScaleFactor from the sensor's maximum FOV width. It also
 * holds an annotation canvas, an FOV offset, and a manual-point list view model, which it fills
 * with the sensor's FOV limits before building point controls. Event handlers attached in the
 * constructor and in the collection handler are detached in OnDispose.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Model.Annotations;
using BelveTor.Model.Common;
using BelveTor.Model.Image;
using BelveTor.Model.Inspections;
using BelveTor.ViewModel;


namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// Manages the display for the calibration image area
    /// </summary>
    public class CalImageAreaViewModel : TransientLifetimeViewModel
    {
        // Member variables
        double _displayImageWidth = 10;
        double _displayImageHeight = 10;

        double _fovOffsetX;
        double _fovOffsetY;

        /// <summary>
        /// Starting zoom value; ResetZoomValueBaseOnFOV overwrites it when the first live image
        /// arrives.
        /// </summary>
        int _currentZoomValue = 5;

        readonly SensorContext _sensorContext;
        /// <summary>
        /// Starts at the default zoom entry; the ZoomEntry setter replaces it and rejects null.
        /// </summary>
        BelveTor.Model.Common.ZoomLevels.Entry _zoomEntry = ZoomLevels.Entries[ZoomLevels.DefaultIndex];

        Canvas _vectorAnnotationCanvas;
        BelveTor.Model.Image.DisplayImage _liveImage;
        BelveTor.Services.ISensorController _sensorController;
        /// <summary>
        /// Makes the FOV-based zoom reset run only on the first non-empty change of the image
        /// collection.
        /// </summary>
        bool _displayImageFirstTime = true;
        BelveTor.ViewModel.MainWindowViewModel _mainWindowViewModel;
        CalibrationManualPointListControlVM _manualPointListVM;

        #region TransientLifetimeViewModel


        /// <summary>
        /// Subscribes to the inspection's image collection and creates the canvas and the
        /// manual-point view model; OnDispose undoes both subscriptions.
        /// </summary>
        public CalImageAreaViewModel(SensorContext sensorContext, BelveTor.Services.ISensorController controller, BelveTor.ViewModel.MainWindowViewModel mwvm)
        {
            _sensorContext = sensorContext;

            _sensorController = controller;
            _mainWindowViewModel = mwvm;
            // OnDispose removes this with a new delegate instance, which works because delegate
            // equality compares the target and the method.
            this._sensorController.Sensor.Inspection.DisplayableImages.CollectionChanged += new NotifyCollectionChangedEventHandler(DisplayableImages_CollectionChanged);
            // Read once here, so a later change to the inspection's transform settings is not
            // picked up.
            InspectionCalibrationSettings = this._sensorController.Sensor.Inspection.TransformSettingsForInputs;
            CreateVectorAnnotationCanvas();
            ManualPointListVM = new CalibrationManualPointListControlVM();
        }

        public TransformSettings InspectionCalibrationSettings { get; set; }

        /// <summary>
        /// Returns 0 until a live image has been received, and again after the collection empties.
        /// </summary>
        public double LiveImageWidth
        {
            get
            {
                if (_liveImage == null)
                    return 0;
                return _liveImage.Width;
            }
        }

        public double LiveImageHeight
        {
            get
            {
                if (_liveImage == null)
                    return 0;
                return _liveImage.Height;
            }
        }

        public ImageSource LiveImageSource
        {
            get
            {
                // With no live image, null is returned so a bound Image element shows nothing.
                if (_liveImage == null)
                    return null;
                return _liveImage.DisplayBitmap;
            }
        }

        /// <summary>
        /// Only element 0 of the collection matters, whatever kind of change was raised; it becomes
        /// the live image and its PropertyChanged is routed to OnLiveImageUpdated.
        /// </summary>
        void DisplayableImages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ObservableCollection<DisplayImage> list = sender as ObservableCollection<DisplayImage>;
            // Regardless of any change type, only the first one in the collection is the one we're interested in

            if (list.Count > 0)
            {
                // A different image replaces the old one, so the old image is unhooked first;
                // otherwise its updates would keep raising notifications here.
                if (_liveImage != null && _liveImage != list[0])
                {
                    _liveImage.PropertyChanged -= OnLiveImageUpdated;
                    _liveImage = null;
                }
                _liveImage = list[0];
                _liveImage.PropertyChanged += OnLiveImageUpdated;
                // The zoom is reset from the sensor's maximum FOV only once, at the first image,
                // so later images keep any zoom the user has chosen since.
                if (_displayImageFirstTime)
                {
                    BelveTor.Services.Sensor currentSensor = _sensorContext.InspectionNotifier.Sensor;
                    ResetZoomValueBaseOnFOV(currentSensor.FOVMaximumWidth, currentSensor.FOVMaximumHeight);
                    _displayImageFirstTime = false;
                }
                // All three are raised because the getters read _liveImage, which may now point to
                // a different image.
                NotifyPropertyChanged("LiveImageWidth");
                NotifyPropertyChanged("LiveImageHeight");
                NotifyPropertyChanged("LiveImageSource");
            }
            else
            {
                // An empty collection drops the live image and its subscription; no notifications
                // are raised in this branch.
                if (_liveImage != null)
                {
                    _liveImage.PropertyChanged -= OnLiveImageUpdated;
                    _liveImage = null;
                }
            }
        }

        /// <summary>
        /// Any property change on the live image, whatever its name, re-raises only LiveImageSource
        /// so the displayed bitmap refreshes.
        /// </summary>
        void OnLiveImageUpdated(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("LiveImageSource");
        }

        public SensorContext SensorContext
        {
            get { return _sensorContext; }
        }

        public IEventAggregator EventAggregator
        {
            get { return _sensorContext.EventAggregator; }
        }

        public ZoomLevels.Entry ZoomEntry
        {
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _zoomEntry = value;
            }
        }

        /// <summary>
        /// Creates the vector annotation canvas if it doesn't exist yet
        /// </summary>
        public void CreateVectorAnnotationCanvas()
        {
            // Creates the canvas only once, at 10 by 10, anchored top-left with no margin, and
            // notifies the view of the new instance.
            if (_vectorAnnotationCanvas == null)
            {
                _vectorAnnotationCanvas = new Canvas();
                _vectorAnnotationCanvas.Margin = new Thickness(0, 0, 0, 0);
                _vectorAnnotationCanvas.HorizontalAlignment = HorizontalAlignment.Left;
                _vectorAnnotationCanvas.VerticalAlignment = VerticalAlignment.Top;
                _vectorAnnotationCanvas.Width = 10;
                _vectorAnnotationCanvas.Height = 10;
                NotifyPropertyChanged("VectorAnnotationCanvas");
            }
        }

        /// <summary>
        /// Read from the current sensor on each get, with 100 when there is no sensor. The setter
        /// ignores its value and only raises a notification, which makes bindings re-read the
        /// getter.
        /// </summary>
        public double MaximumFOVWidth
        {
            get
            {
                BelveTor.Services.Sensor currentSensor = _sensorContext.InspectionNotifier.Sensor;
                return currentSensor == null ? 100 : currentSensor.FOVMaximumWidth;
            }
            set
            {
                NotifyPropertyChanged("MaximumFOVWidth");
            }
        }

        public double MaximumFOVHeight
        {
            get
            {
                BelveTor.Services.Sensor currentSensor = _sensorContext.InspectionNotifier.Sensor;
                return currentSensor == null ? 100 : currentSensor.FOVMaximumHeight;
            }
            set
            {
                NotifyPropertyChanged("MaximumFOVHeight");
            }
        }

        public double DisplayImageWidth
        {
            get
            {
                return _displayImageWidth;
            }
            set
            {
                // A notification is raised only when the value actually changes;
                // DisplayImageHeight below works the same way.
                if (value != _displayImageWidth)
                {
                    _displayImageWidth = value;
                    NotifyPropertyChanged("DisplayImageWidth");
                }
            }
        }

        public double DisplayImageHeight
        {
            get
            {
                return _displayImageHeight;
            }
            set
            {
                if (value != _displayImageHeight)
                {
                    _displayImageHeight = value;
                    NotifyPropertyChanged("DisplayImageHeight");
                }
            }
        }

        /// <summary>
        /// Both offsets are stored together so that one FOVOffset notification covers a change to
        /// either.
        /// </summary>
        public void SetFOVOffset(double fovOffsetX, double fovOffsetY)
        {
            if (fovOffsetX != _fovOffsetX || fovOffsetY != _fovOffsetY)
            {
                _fovOffsetX = fovOffsetX;
                _fovOffsetY = fovOffsetY;
                NotifyPropertyChanged("FOVOffset");
            }
        }

        /// <summary>
        /// Used as a margin: the offsets shift the left and top edges, and right and bottom stay 0.
        /// </summary>
        public Thickness FOVOffset
        {
            get
            {
                return new Thickness(_fovOffsetX, _fovOffsetY, 0, 0);
            }
        }

        public int CurrentZoomValue
        {
            get
            {
                return _currentZoomValue;
            }
            set
            {
                if (value != _currentZoomValue)
                {
                    _currentZoomValue = value;
                    NotifyPropertyChanged("CurrentZoomValue");
                }
            }
        }

        /// <summary>
        /// Chooses a zoom value and the shared scale factor from the maximum FOV width only. For
        /// example, a width of 2048 falls in the 1800 branch, which sets 4 and 1.3, and the final
        /// increment makes it 5. A width of exactly 1000 fails the "&gt; 1000" test, so it gets 13
        /// and 0.6, then 14. Because ImagerResolutionScaleFactor is static, the change affects
        /// every user of ZoomLevels.
        /// </summary>
        public void ResetZoomValueBaseOnFOV(int MaxFOVWidth, int MaxFOVHeight)
        {
            if (MaxFOVWidth >= 2592)
            { CurrentZoomValue = 4; //ZoomLevels.ImagerResolutionScaleFactor increase from 1.0 to 1.3
                BelveTor.Model.Common.ZoomLevels.ImagerResolutionScaleFactor = 1.3; }
            else if (MaxFOVWidth >= 1800)
            { CurrentZoomValue = 4; //ZoomLevels.ImagerResolutionScaleFactor increase from 1.0 to 1.3
                BelveTor.Model.Common.ZoomLevels.ImagerResolutionScaleFactor = 1.3; }
            else if (MaxFOVWidth >= 1400 && MaxFOVWidth < 1800)
            {
                CurrentZoomValue = ZoomLevels.DefaultIndex;
                BelveTor.Model.Common.ZoomLevels.ImagerResolutionScaleFactor = 1;
            }
            else if (MaxFOVWidth > 1000 && MaxFOVWidth < 1400)
            { CurrentZoomValue = 8; //ZoomLevels.ImagerResolutionScaleFactor decrease from 1.0 to 0.8
                BelveTor.Model.Common.ZoomLevels.ImagerResolutionScaleFactor = 0.8; }
            else
            { CurrentZoomValue = 13; //ZoomLevels.ImagerResolutionScaleFactor decrease from 1.0 to 0.6
                BelveTor.Model.Common.ZoomLevels.ImagerResolutionScaleFactor = 0.6; }
            // This applies after every branch, so the value set above is never the final value and
            // two notifications may be raised.
            CurrentZoomValue++; // add 1 more zoom
        }

        /// <summary>
        /// Raises a canvas notification without replacing the canvas, so bindings re-read the same
        /// instance.
        /// </summary>
        public void BumpVectorAnnotationCanvas()
        {
            NotifyPropertyChanged("VectorAnnotationCanvas");
        }

        public Canvas VectorAnnotationCanvas
        {
            get
            {
                return _vectorAnnotationCanvas;
            }
        }
        
        public int CalibrationId { get; set; }

        /// <summary>
        /// Disposes the manual-point view model and detaches both handlers so the sensor's
        /// collection and the live image no longer point at this instance.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            if (ManualPointListVM != null)
                ManualPointListVM.Dispose();
            this._sensorController.Sensor.Inspection.DisplayableImages.CollectionChanged -= new NotifyCollectionChangedEventHandler(DisplayableImages_CollectionChanged);
            if (_liveImage != null)
                _liveImage.PropertyChanged -= OnLiveImageUpdated;            

        }
        #endregion
        #region refactor_Manual_points

        /// <summary>
        /// Needs a current sensor, because its FOV maximums are dereferenced without a null check.
        /// They are copied to the child view model before it builds its controls, and the grid's
        /// calibration slot becomes CalibrationId.
        /// </summary>
        public void CreateManualPointPickerControls(CalibrationRWCPointGridViewModel pointGridVM)
        {
            CalibrationId = pointGridVM.CalibrationSlot;
            BelveTor.Services.Sensor currentSensor = _sensorContext.InspectionNotifier.Sensor;
            ManualPointListVM.SensorFOVMaximumHeight = currentSensor.FOVMaximumHeight;
            ManualPointListVM.SensorFOVMaximumWidth = currentSensor.FOVMaximumWidth;
            ManualPointListVM.CreateManualPointPickerControls(pointGridVM);
        }

        /// <summary>
        /// Forwards the edit flag to the manual-point list, which controls whether its points can
        /// be changed.
        /// </summary>
        public void ChangeEditMode(bool isEditClicked)
        {
            ManualPointListVM.AllowEdit = isEditClicked;
        }

        public CalibrationManualPointListControlVM ManualPointListVM
        {
            get
            { return _manualPointListVM; }
            set
            { _manualPointListVM = value; }
        }

        #endregion
    }
}
