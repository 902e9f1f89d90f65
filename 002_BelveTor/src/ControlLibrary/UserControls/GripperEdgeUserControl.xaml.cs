/*
 * A WPF user control that draws a thin grab bar along one side of a selected item. For left,
 * right, top and bottom edges it sets an initial resizing cursor angle, and for TOP_MOVE and
 * BOTTOM_MOVE it uses the move cursor. Like the drag rectangle, it hands cursor and mouse handling
 * to a GripperHandler bound to the inner _GripperGrabber shape and to the control. EdgeType and
 * ZoomLevel both lead into UpdatePresentation, which sizes the bar from the zoom-dependent
 * thickness and picks the cursor. Either order of setting them gives the same result, but the bar
 * is not sized until an edge type other than NONE is chosen.
 */
using System.Windows.Controls;
using System.Windows.Media;
using BelveTor.Model.Common;
using System.Windows;

namespace BelveTor.ControlLibrary.UserControls
{
    public partial class GripperEdgeUserControl : UserControl, IGripper
    {
        /// <summary>
        /// The bar's thickness is the zoom entry's LineThickness times this factor.
        /// </summary>
        public static readonly double GRIPPER_THICKNESS_MULTIPLIER = 6.0;
        private readonly GripperHandler _GripperHandler = new GripperHandler();

        public GripperEdgeUserControl()
        {
            InitializeComponent();

            _GripperHandler.SetUIParent(_GripperGrabber);
            _GripperHandler.SetCursorParent(this);
            // HAND is only the starting cursor; the move edge types switch it to MOVE in
            // UpdatePresentation.
            _GripperHandler.CursorShape = GripperHandler.CursorShapeType.HAND;
            ParentSelected = false;
            IsHitTestVisible = false;
        }
        /// <summary>
        /// Left and right edges get a fixed width and the 180 cursor angle, top and bottom edges
        /// get a fixed height and the 90 angle, and the move variants get a fixed height and the
        /// move cursor. NONE changes nothing. Only one dimension is set, so the other comes from
        /// layout.
        /// </summary>
        private void UpdatePresentation()
        {
            switch (_EdgeType)
            {
                case GripperEdgeType.LEFT:
                    _GripperGrabber.Width = _EdgeThickness;
                    _GripperHandler.SetInitialResizingCursorShape(180);
                    break;
                case GripperEdgeType.TOP:
                    _GripperGrabber.Height = _EdgeThickness;
                    _GripperHandler.SetInitialResizingCursorShape(90);
                    break;
                case GripperEdgeType.RIGHT:
                    _GripperGrabber.Width = _EdgeThickness;
                    _GripperHandler.SetInitialResizingCursorShape(180);
                    break;
                case GripperEdgeType.BOTTOM:
                    _GripperGrabber.Height = _EdgeThickness;
                    _GripperHandler.SetInitialResizingCursorShape(90);
                    break;
                case GripperEdgeType.TOP_MOVE:
                    _GripperGrabber.Height = _EdgeThickness;
                    _GripperHandler.CursorShape = GripperHandler.CursorShapeType.MOVE;
                    break;
                case GripperEdgeType.BOTTOM_MOVE:
                    _GripperGrabber.Height = _EdgeThickness;
                    _GripperHandler.CursorShape = GripperHandler.CursorShapeType.MOVE;
                    break;
                default:
                    break;
            }
        }

        public enum GripperEdgeType { NONE, LEFT, TOP, RIGHT, BOTTOM, TOP_MOVE, BOTTOM_MOVE };

        private GripperEdgeType _EdgeType;
        /// <summary>
        /// The setter re-runs UpdatePresentation even when the value is unchanged.
        /// </summary>
        public GripperEdgeType EdgeType 
        { 
            get { return _EdgeType; }
            set
            {
                _EdgeType = value;
                UpdatePresentation();
            }
        }
        public GripperHandler.CursorShapeType CursorShape
        {
            set { _GripperHandler.CursorShape = value; }
        }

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
        /// Empty here, so ParentSelected is only recorded and changes no visuals.
        /// </summary>
        private void UpdateDisplayState()
        {
        }
        public void SetColorScheme(Brush backGroundBrush, Brush textBrush)
        {
            _GripperGrabber.Fill = backGroundBrush;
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
        /// This default thickness applies until a zoom level is given.
        /// </summary>
        private double _EdgeThickness = 3.0;

        /// <summary>
        /// Null is rejected. For example, LineThickness 0.5 gives 0.5 × 6 = 3.0, the same as the
        /// default, and the bar is resized at once for the current edge type.
        /// </summary>
        public Model.Common.ZoomLevels.Entry ZoomLevel
        {
            set 
            {
                if (value == null) throw new System.ArgumentNullException("value");
                _EdgeThickness = value.LineThickness * GRIPPER_THICKNESS_MULTIPLIER;
                UpdatePresentation();
            }
        }
        /// <summary>
        /// Always reports 0, and ViewPortRectangle below ignores its value, so an edge bar never
        /// computes viewport coverage.
        /// </summary>
        public double VisibleArea
        {
            get { return 0; }
        }
        public Visual Visual
        {
            get { return _GripperGrabber; }
        }

        public Rect ViewPortRectangle
        {
            set { }
        }

        #endregion

        #region IDisposable
        /// <summary>
        /// Releases the handler created with this control.
        /// </summary>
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
