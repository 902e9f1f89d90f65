using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using static BelveTor.Model.Common.ZoomLevels;

namespace BelveTor.ControlLibrary.UserControls {
    /// <summary>
    /// This object represents the gripper for an EllipseROI object.  
    /// </summary>
    public partial class GripperDragEllipseUserControl : UserControl,IGripper {


        private bool _ParentSelected;



        /// <summary>
        /// This method updates the display state of the gripper. 
        /// </summary>
        private void UpdateDisplayState() {
            // Hidden keeps the grabber's layout slot, so the control keeps its size when the
            // selection changes.
            if(this.ParentSelected == true) {
                _GripperGrabber.Visibility = Visibility.Visible;
            }
            else {
                _GripperGrabber.Visibility = Visibility.Hidden;
            }
        }

        private readonly GripperHandler _GripperHandler = new GripperHandler();


        /// <summary>
        /// This constructor initiates the visuals for GripperDragEllipseUserControl.
        /// </summary>
        public GripperDragEllipseUserControl() {
            this.InitializeComponent();
            this._GripperHandler.SetUIParent(this._GripperGrabber);
            this._GripperHandler.SetCursorParent(this);
            this._GripperHandler.CursorShape = GripperHandler.CursorShapeType.MOVE;
            this.ParentSelected = false;
            // The control and its children take no mouse hit tests, so the gripper never takes
            // input away from what lies beneath it on the canvas.
            this.IsHitTestVisible = false;
        }

        /// <summary>
        /// This property determines whether or not the parent in which contains the gripper is highlighted
        /// </summary>
        public bool ParentSelected {
            get { return _ParentSelected; }

            set {
                // Only a real change touches the grabber's visibility; setting the same value
                // again does nothing.
                if(_ParentSelected != value) {
                    _ParentSelected = value;
                    UpdateDisplayState();
                }
            }
        }

        private Rect _ViewPortRectangle;
        private TransformGroup _TransformGroup;

        /// <summary>
        /// This property sets the Tranform Group
        /// </summary>
        public TransformGroup TransformGroup {
            set { _TransformGroup = value; }
        }



        /// <summary>
        /// This method sets the colour scheme for the gripper
        /// </summary>
        /// <param name="backGroundBrush"></param>
        /// <param name="textBrush"></param>
        public void SetColorScheme(Brush backGroundBrush, Brush textBrush) {
            _GripperGrabber.Fill = backGroundBrush;
        }

        /// <summary>
        /// this propery sets the HitTestOpacity (opacity of the gripper grabber, clamped between 0 and 1)
        /// </summary>
        public double HitTestOpacity {
            set {

                // Values are clamped to the 0 to 1 range, so 1.5 gives 1 and -0.2 gives 0. NaN
                // fails both tests and is passed through unchanged.
                if(value < 0) {
                    _GripperGrabber.Opacity = 0;
                }
                else if(value > 1) {
                    _GripperGrabber.Opacity = 1;
                }
                else {
                    _GripperGrabber.Opacity = value;
                }
            }
        }

        /// <summary>
        /// Sets the zoom level
        /// </summary>
        public Entry ZoomLevel {
            set {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                // A null entry throws before the handler is touched; only the entry's scale factor
                // is passed on.
                this._GripperHandler.ZoomLevel = value.ScaleFactor;
            }
        }
       


        /// <summary>
        /// This propery retrns the visual for the gripper
        /// </summary>
        public Visual Visual {
            get { return _GripperGrabber; }
        }

        private double _VisibleArea;

        /// <summary>
        /// this method returns the current visible area of the gripper
        /// </summary>
        public double VisibleArea {
            get { return _VisibleArea; }
        }

        /// <summary>
        /// This property sets the viewport rectangle.
        /// </summary>
        public Rect ViewPortRectangle {
            set {
                // Rect compares by value, so the area is recomputed only when the viewport
                // actually moves or resizes.
                if(value != _ViewPortRectangle) {
                    _ViewPortRectangle = value;
                    UpdateVisibleArea();
                }
            }
        }



        /// <summary>
        /// This method updates the visble area of the visible/viewable area of the gripper in relation to the canvas.
        /// </summary>
        public void UpdateVisibleArea() {
            Geometry renderGeometry = _GripperGrabber.RenderedGeometry;
            // Only an ellipse geometry is measured; for any other rendered geometry the last
            // visible area is kept, which is 0 before the first measurement.
            if(renderGeometry is EllipseGeometry) {
                // The transform group is applied before the intersection, so the grabber is
                // measured in the viewport rectangle's space rather than in its own.
                renderGeometry.Transform = this._TransformGroup;
                Geometry area2 = new RectangleGeometry(_ViewPortRectangle);
                // The intersection keeps only the part inside the viewport: a grabber of area 100
                // with half of it in view gives 50, and one wholly outside gives 0.
                Geometry intersectedGeometry = Geometry.Combine(renderGeometry, area2, GeometryCombineMode.Intersect, null);
                _VisibleArea = intersectedGeometry.GetArea();

                if(area2.GetArea() < this._VisibleArea + GripperHandler.BOUNDS_VISIBILITY_TOLERANCE) {
                    //-- Not visible
                    _VisibleArea = -1;
                }
            }
        }

        /// <summary>
        /// This method disposes the gripper and the GripperHandler
        /// </summary>
        public void Dispose() {
            // Only the handler is disposed; the grabber ellipse stays part of this control.
            _GripperHandler.Dispose();
        }

        /// <summary>
        /// This property cvontains the GripperHandler that handles the mouse and manupulation events.
        /// </summary>
        public GripperHandler GripperHandler {
            get { return _GripperHandler; }
        }
    }
}
