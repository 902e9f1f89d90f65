/*
 * A WPF user control that shows a move-cursor grab rectangle over a selected item and measures how
 * much of that rectangle lies inside the current viewport. Mouse and cursor work is handed to a
 * GripperHandler, which the constructor binds to the inner _GripperGrabber shape and to the
 * control itself. Most other members pass settings on to that shape or handler. UpdateVisibleArea
 * uses whichever transform was stored last, so TransformGroup should be set before a viewport
 * change is pushed through ViewPortRectangle.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using BelveTor.Model.Common;

namespace BelveTor.ControlLibrary.UserControls
{
    /// <summary>
    /// Interaction logic for GripperDragRectangleUserControl.xaml
    /// </summary>
    public partial class GripperDragRectangleUserControl : UserControl, IGripper
    {
        /// <summary>
        /// Handles cursor and drag behaviour for the grabber shape; each instance creates its own,
        /// and Dispose releases it.
        /// </summary>
        private readonly GripperHandler _GripperHandler = new GripperHandler();
        /// <summary>
        /// Public static brushes shared by every instance; both are created with the same colour.
        /// </summary>
        public static Brush IDLE_SHAPE_BRUSH = new SolidColorBrush(Color.FromRgb(0, 0, 196));
        public static Brush IDLE_SYMBOL_BRUSH = new SolidColorBrush(Color.FromRgb(0, 0, 196));

        #region Methods
        public GripperDragRectangleUserControl()
        {
            InitializeComponent();

            // The handler needs both the shape it listens on and the element whose cursor it
            // changes; the drag rectangle uses the move cursor.
            _GripperHandler.SetUIParent(_GripperGrabber);
            _GripperHandler.SetCursorParent(this);
            _GripperHandler.CursorShape = GripperHandler.CursorShapeType.MOVE;
            ParentSelected = false;
            // The control starts out excluded from WPF hit testing.
            IsHitTestVisible = false;
        }
        #endregion

        #region Properties
        private bool _ParentSelected;
        /// <summary>
        /// Assigning the current value again does nothing, so UpdateDisplayState runs only on a
        /// real change.
        /// </summary>
        public bool ParentSelected
        {
            get { return _ParentSelected; }
            set
            {
                if (_ParentSelected != value)
                {
                    _ParentSelected = value;
                    UpdateDisplayState();
                }
            }
        }
        /// <summary>
        /// Shows the grabber only while the parent is selected; Collapsed also removes it from
        /// layout.
        /// </summary>
        private void UpdateDisplayState()
        {
            if (ParentSelected)
            {
                _GripperGrabber.Visibility = Visibility.Visible;
            }
            else
            {
                _GripperGrabber.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Only the fill of the grabber shape is changed.
        /// </summary>
        public void SetColorScheme(Brush backGroundBrush, Brush textBrush)
        {
            _GripperGrabber.Fill = backGroundBrush;
        }
        public GripperHandler.CursorShapeType CursorShape
        {
            set { _GripperHandler.CursorShape = value; }
        }
        private TransformGroup _TransformGroup;
        /// <summary>
        /// Write-only; the value is stored for the next UpdateVisibleArea and not applied to
        /// anything at once.
        /// </summary>
        public TransformGroup TransformGroup
        {
            set { _TransformGroup = value; }
        }
        /// <summary>
        /// Clamps into the 0..1 opacity range: for example, 1.5 becomes 1 and -0.2 becomes 0.
        /// </summary>
        public double HitTestOpacity
        {
            set
            {
                if (value < 0)
                {
                    _GripperGrabber.Opacity = 0;
                }
                else if (value > 1)
                {
                    _GripperGrabber.Opacity = 1;
                }
                else
                {
                    _GripperGrabber.Opacity = value;
                }
            }
        }
        /// <summary>
        /// Null is rejected; only the entry's ScaleFactor is passed on to the handler.
        /// </summary>
        public Model.Common.ZoomLevels.Entry ZoomLevel
        {
            set
            {
                if (value == null) throw new System.ArgumentNullException("value");
                _GripperHandler.ZoomLevel = value.ScaleFactor;
            }
        }
        /// <summary>
        /// Exposes the inner grabber shape, not the user control, as the visual for the IGripper
        /// contract.
        /// </summary>
        public Visual Visual
        {
            get { return _GripperGrabber; }
        }
        private double _VisibleArea;
        /// <summary>
        /// Holds the result of the last UpdateVisibleArea: the grabber's area inside the viewport,
        /// or -1 when that overlap covers the viewport.
        /// </summary>
        public double VisibleArea
        {
            get { return _VisibleArea; }
        }
        private Rect _ViewPortRectangle;
        /// <summary>
        /// Recomputes only when the rectangle actually changes.
        /// </summary>
        public Rect ViewPortRectangle
        {
            set
            {
                if (value != _ViewPortRectangle)
                {
                    _ViewPortRectangle = value;
                    UpdateVisibleArea();
                }
            }
        }
        /// <summary>
        /// Applies the stored transform to the grabber's rendered rectangle, intersects it with the
        /// viewport and keeps the area of the overlap. When the overlap comes within
        /// BOUNDS_VISIBILITY_TOLERANCE of the whole viewport area, the result becomes -1. Any
        /// geometry other than a rectangle leaves the previous value in place.
        /// </summary>
        public void UpdateVisibleArea()
        {
            Geometry this_geometry = _GripperGrabber.RenderedGeometry;
            if ((object)this_geometry is RectangleGeometry)
            {
                this_geometry.Transform = _TransformGroup;
                Geometry visible_geometry = new RectangleGeometry(_ViewPortRectangle);
                Geometry visible_area_geometry = Geometry.Combine(this_geometry, visible_geometry, GeometryCombineMode.Intersect, null);
                _VisibleArea = visible_area_geometry.GetArea();
                if (visible_geometry.GetArea() < (_VisibleArea + GripperHandler.BOUNDS_VISIBILITY_TOLERANCE))
                {
                    _VisibleArea = -1;
                }
            }
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            _GripperHandler.Dispose();
        }
        #endregion


        #region IGripper
        public GripperHandler GripperHandler
        {
            get { return _GripperHandler; }
        }
        /// <summary>
        /// The explicit implementation routes IGripper.Visibility to the control's own Visibility.
        /// </summary>
        Visibility IGripper.Visibility
        {
            get { return this.Visibility; }
            set { this.Visibility = value; }
        }
        #endregion


    }
}
