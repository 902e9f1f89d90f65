/*
 * Hosts a WPF Polygon as a move-cursor gripper: the constructor makes the polygon this control's
 * content and turns hit testing off, and ParentSelected shows or hides it. Setting
 * ViewPortRectangle recomputes VisibleArea from the polygon's rendered geometry after applying the
 * stored TransformGroup, so TransformGroup should be set before the viewport.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using static BelveTor.Model.Common.ZoomLevels;

namespace BelveTor.ControlLibrary.UserControls {
    /// <summary>
    /// This class is used to implement a gripper, that will allow A user to edit / interact with a polygon using the mouse or dragging the poly
    /// </summary>
    public partial class GripperDragPolygonUserControl : UserControl,IGripper {

        private bool _ParentSelected;

        public static Brush IDLE_SHAPE_BRUSH = new SolidColorBrush(Color.FromRgb(0, 0, 196));
        public static Brush IDLE_SYMBOL_BRUSH = new SolidColorBrush(Color.FromRgb(0, 0, 196));
        private readonly Polygon _GripperGrabber = new Polygon();



        /// <summary>
        /// Hidden, unlike Collapsed, keeps the polygon's layout space, so its geometry stays the
        /// same while the parent is deselected.
        /// </summary>
        private void UpdateDisplayState() {
            if(this.ParentSelected == true) {
                _GripperGrabber.Visibility = Visibility.Visible;
            }
            else {
                _GripperGrabber.Visibility = Visibility.Hidden;
            }
        }

        private readonly GripperHandler _GripperHandler = new GripperHandler();

        /// <summary>
        /// This constructor sets up the gripper and related events
        /// </summary>
        public GripperDragPolygonUserControl() {
            this.InitializeComponent();
            _GripperHandler.CursorShape = GripperHandler.CursorShapeType.MOVE;
            // AddChild sets the polygon as this control's content; callers reach the same instance
            // through Polygon and Visual to give it points.
            this.AddChild(_GripperGrabber);
            // The field already defaults to false, so this assignment does not call
            // UpdateDisplayState; the polygon keeps its default visibility until ParentSelected
            // actually changes.
            this.ParentSelected = false;
            this.IsHitTestVisible = false;
        }


        /// <summary>
        /// returns true of the parent (usr control) is selected
        /// </summary>
        public bool ParentSelected {
            get { return _ParentSelected; }

            set {
                if(_ParentSelected != value) {
                    _ParentSelected = value;
                    UpdateDisplayState();
                }
            }
        }

        private Rect _ViewPortRectangle;
        private TransformGroup _TransformGroup;

        public TransformGroup TransformGroup {
            set { _TransformGroup = value; }
        }




        public void SetColorScheme(Brush backGroundBrush, Brush textBrush) {
        }

        public double HitTestOpacity {
            set {
            }
        }

        public Entry ZoomLevel {
            set {
                // Null throws ArgumentNullException.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
            }
        }



        private double _VisibleArea;

        public double VisibleArea {
            get { return _VisibleArea; }
        }

        public Rect ViewPortRectangle {
            set {
                // Rect equality compares position and size, so an unchanged viewport skips the
                // geometry work.
                if(value != _ViewPortRectangle) {
                    _ViewPortRectangle = value;
                    UpdateVisibleArea();
                }
            }
        }

        public void UpdateVisibleArea() {
            Geometry renderGeometry = _GripperGrabber.RenderedGeometry;
            // If the rendered geometry is not a PathGeometry, VisibleArea keeps its previous
            // value.
            if(renderGeometry is PathGeometry) {
                // Assigning Transform changes the rendered geometry itself, so the area is
                // measured in the viewport's coordinates.
                renderGeometry.Transform = this._TransformGroup;
                Geometry area2 = new RectangleGeometry(_ViewPortRectangle);
                Geometry intersectedGeometry = Geometry.Combine(renderGeometry, area2, GeometryCombineMode.Intersect, null);
                _VisibleArea = intersectedGeometry.GetArea();


                // This gives -1 when the intersection nearly fills the viewport: a 100 by 100
                // viewport (area 10000) with an intersection of 10000 gives -1 whenever the
                // tolerance is positive.
                if(area2.GetArea() < this._VisibleArea + GripperHandler.BOUNDS_VISIBILITY_TOLERANCE) {
                    //-- Not visible
                    _VisibleArea = -1;
                }
            }
        }


        public Visual Visual {
            get { return _GripperGrabber; }
        }


        public void Dispose() {
            _GripperHandler.Dispose();
        }

        public GripperHandler GripperHandler {
            get { return _GripperHandler; }
        }

        public Polygon Polygon
        {
            get { return _GripperGrabber; }
        }
    }
}
