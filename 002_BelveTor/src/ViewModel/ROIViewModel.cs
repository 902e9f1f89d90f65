using System;
using System.ComponentModel;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.ViewModel
{
    /// <summary>
    /// A tool's rectangular region of interest as the image area draws it: the top-left corner,
    /// size and rotation in image pixels, and the zoom the view scales them by. Dragging its
    /// thumbs moves it through UpdateROILocation.
    /// </summary>
    public class ROIViewModel : ToolParameterViewModel
    {
        /// <summary>
        /// When set, a drag changes the region only on the screen and the thumbs send it to the
        /// sensor once, when the drag ends (PushValue); otherwise each drag step is sent.
        /// </summary>
        public static bool LazyUpdateROI = true;

        private readonly ROI2DValue _roiValue;
        private double _scaleFactor = 1;

        public ROIViewModel(ROI2DValue roiValue, ToolViewModel toolVM)
            : base(roiValue)
        {
            if (roiValue == null)
                throw new ArgumentNullException("roiValue");

            _roiValue = roiValue;
            ToolVM = toolVM;
            _roiValue.PropertyChanged += RoiValue_PropertyChanged;
        }

        public ToolViewModel ToolVM { get; private set; }

        private ROIRectangle Rectangle
        {
            get { return _roiValue.PendingValue ?? new ROIRectangle(); }
        }

        public double X
        {
            get { return Rectangle.Corner.X; }
        }

        public double Y
        {
            get { return Rectangle.Corner.Y; }
        }

        public double ROIWidth
        {
            get { return Rectangle.Width; }
        }

        public double ROIHeight
        {
            get { return Rectangle.Height; }
        }

        public double RotationAngle
        {
            get { return Rectangle.RotationAngle; }
        }

        /// <summary>
        /// The zoom of the image: screen pixels per image pixel.
        /// </summary>
        public double ScaleFactor
        {
            get { return _scaleFactor; }
            set { Set(ref _scaleFactor, value); }
        }

        /// <summary>
        /// Moves the region; it goes to the sensor at once unless lazyUpdate holds it for PushValue.
        /// A locked region doesn't move.
        /// </summary>
        public void UpdateROILocation(double x, double y, double width, double height, double rotationAngle, bool lazyUpdate)
        {
            if (Parameter.IsLocked)
                return;

            ROIRectangle rectangle = new ROIRectangle { Width = width, Height = height, RotationAngle = rotationAngle };
            rectangle.Corner.Set(new XYPoint(x, y));
            _roiValue.PendingValue = rectangle;

            if (!lazyUpdate)
                PushValue();
        }

        public void PushValue()
        {
            PushValueToServer();
        }

        private void RoiValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "PendingValue")
                return;
            NotifyPropertyChanged("X");
            NotifyPropertyChanged("Y");
            NotifyPropertyChanged("ROIWidth");
            NotifyPropertyChanged("ROIHeight");
            NotifyPropertyChanged("RotationAngle");
        }

        protected override void OnDispose()
        {
            _roiValue.PropertyChanged -= RoiValue_PropertyChanged;
            base.OnDispose();
        }
    }
}
