/*
 * Turns mouse and keyboard input on one UI element into GripperEvent notifications and picks the
 * cursor shown over that element. SetUIParent attaches the mouse handlers. SetCursorParent
 * attaches the keyboard and focus handlers and supplies the element whose coordinate space every
 * reported point uses, so both should be set before input arrives. A left press captures the mouse
 * and records a grab point; captured moves report their offset from it, and the release reports a
 * drag end or a click. Arrow keys replay the same grab, drag and release sequence with a step set
 * by ZoomLevel, and resize cursors follow the summed rotation angles.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using BelveTor.Helpers;

namespace BelveTor.ControlLibrary.UserControls
{
    public class GripperHandler
    {
        /// <summary>
        /// FINGER and SELECT share the value 0, so a switch case for FINGER also matches SELECT.
        /// HAND has no initializer and therefore takes 8, one past NEW.
        /// </summary>
        public enum CursorShapeType
        {
            FINGER = 0,
            MOVE = 1,

            SELECT = 0,
            RESIZE_NWSE = 2,
            RESIZE_NESW = 3,
            RESIZE_NS = 4,
            RESIZE_WE = 5,
            ROTATE = 6,
            NEW = 7,
            HAND,

        }

        /// <summary>
        /// A pair of angle ranges in degrees: the half-open interval [min, max) and the same
        /// interval shifted by 180, so a direction and its opposite map to the same double-headed
        /// resize cursor.
        /// </summary>
        private struct Sector
        {
            private double _Min;
            private double _Max;
            private bool _Origin;

            public Sector(double min_angle_grad, double max_angle_grad, bool origin = false)
            {
                _Min = min_angle_grad;
                _Max = max_angle_grad;
                _Origin = origin;
            }

            private double Min { get { return _Min; } }
            private double Max { get { return _Max; } }

            public bool IsInside(double angle_grad)
            {
                // Example: a sector built from 22.5 and 67.5 accepts 45 and 225, but rejects 67.5
                // and 247.5 because both upper bounds are exclusive.
                if ((angle_grad >= _Min && angle_grad < _Max) || (angle_grad >= (_Min + 180) && angle_grad < (_Max + 180)))
                {
                    return true;
                }

                return false;
            }
        }

        //define sectors from edge length / angle to cursor shapes
        private static Sector _NWSESector = new Sector(22.5, 67.5);
        private static Sector _NSSector = new Sector(67.5, 112.5);
        private static Sector _NESWSector = new Sector(112.5, 157.5);
        private static Sector _WESector = new Sector(67.5, 112.5);

        //constant values
        public static int BOUNDS_VISIBILITY_TOLERANCE = 10;
        public static readonly Brush IDLE_SHAPE_BRUSH = new SolidColorBrush(Color.FromRgb(0, 0, 196));
        public static readonly Brush IDLE_SYMBOL_BRUSH = new SolidColorBrush(Color.FromRgb(0, 0, 196));
        /// <summary>
        /// These cursors are loaded once from resource streams when the class is first used, and
        /// GetCursor hands the same objects to every instance.
        /// </summary>
        private static readonly System.Windows.Input.Cursor _HandMovementCursor = GetCursor("Images/Hand.cur");
        private static readonly System.Windows.Input.Cursor _RotationCursor = GetCursor("Images/Rotation.cur");
        private static readonly System.Windows.Input.Cursor _NewCursor = GetCursor("Images/New.cur");
        private static System.Windows.Input.Cursor GetCursor(string relativePath)
        {
            return new Cursor(Resource.GetStream(relativePath));
        }

        //member variables
        private UIElement _UIParent;
        /// <summary>
        /// Element whose coordinate space every reported cursor point uses; it also supplies the
        /// keyboard and focus events.
        /// </summary>
        private UIElement _CursorParent;
        /// <summary>
        /// Position in _CursorParent coordinates of the last left press; drag deltas are measured
        /// from here, not from the previous move.
        /// </summary>
        private Point _CursorGrabPoint = new Point(0, 0);
        /// <summary>
        /// Set by any captured mouse move; at release it decides between reporting a drag end and
        /// reporting a click.
        /// </summary>
        private bool _CursorDragging;
        private CursorShapeType _CursorShape;
        /// <summary>
        /// Own rotation last passed to UpdateResizeCursor; it is added to _ParentRotationAngle and
        /// _InitialResizingCursorAngle when the resize shape is recomputed.
        /// </summary>
        private double _RotationAngle;
        private double _ParentRotationAngle;
        /// <summary>
        /// When false, left presses are not captured, so moves are reported only as CURSOR_OVER and
        /// releases raise nothing.
        /// </summary>
        private bool _HandleCursorGrabs = true;
        /// <summary>
        /// Step used for each arrow key press, set through ZoomLevel; starts at 5.
        /// </summary>
        private int _keyPressedMoveLength = 5;
        /// <summary>
        /// Angle given to SetInitialResizingCursorShape, before any rotation is added.
        /// </summary>
        private double _InitialResizingCursorAngle;
        /// <summary>
        /// Set by an arrow KeyDown handled here and cleared by the matching KeyUp, so an arrow
        /// KeyUp with no such press before it raises no release.
        /// </summary>
        private bool _keyPressed;

        public event System.EventHandler<GripperEventArgs> GripperEvent;

        // constructors
        public GripperHandler()
        {
        }

        /// <summary>
        /// The finalizer runs the same detach as Dispose.
        /// </summary>
        ~GripperHandler()
        {
            Dispose();
        }

        // public methods
        public void Dispose()
        {
            // Unsubscribing with newly created delegates works because delegate removal matches on
            // target and method, not on the delegate instance.
            if (null != _UIParent)
            {
                _UIParent.MouseEnter -= new System.Windows.Input.MouseEventHandler(OnMouseEnter);
                _UIParent.MouseLeave -= new System.Windows.Input.MouseEventHandler(OnMouseLeave);
                _UIParent.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(OnMouseLeftButtonDown);
                _UIParent.MouseMove -= new System.Windows.Input.MouseEventHandler(OnMouseMove);
                _UIParent.MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(OnMouseLeftButtonUp);
                // do NOT throw away the Screen's cursor resource since this may be shared with
                // other instantiations of GripperHandler
                _UIParent = null;
            }

            if (null != _CursorParent)
            {
                _CursorParent.KeyDown -= new System.Windows.Input.KeyEventHandler(_CursorParent_KeyDown);
                _CursorParent.KeyUp -= new System.Windows.Input.KeyEventHandler(_CursorParent_KeyUp);
                _CursorParent.LostKeyboardFocus -= new System.Windows.Input.KeyboardFocusChangedEventHandler(_CursorParent_LostKeyboardFocus);
                _CursorParent.LostFocus -= new RoutedEventHandler(_CursorParent_LostFocus);


            }

            // Clearing the event drops all subscribers, so no handler is called after disposal.
            GripperEvent = null;
        }

        /// <summary>
        /// Attaches the five mouse handlers that drive capture, dragging and cursor updates. A null
        /// argument throws ArgumentNullException.
        /// </summary>
        public void SetUIParent(UIElement uiParent)
        {
            if (null == uiParent)
            {
                throw new ArgumentNullException("uiParent");
            }

            _UIParent = uiParent;
            _UIParent.MouseEnter += new System.Windows.Input.MouseEventHandler(OnMouseEnter);
            _UIParent.MouseLeave += new System.Windows.Input.MouseEventHandler(OnMouseLeave);
            _UIParent.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnMouseLeftButtonDown);
            _UIParent.MouseMove += new System.Windows.Input.MouseEventHandler(OnMouseMove);
            _UIParent.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(OnMouseLeftButtonUp);
        }

        /// <summary>
        /// Write-only; the value is added into the resize angle the next time CursorShape is read.
        /// </summary>
        public double ParentRotationAngle
        {
            set
            {
                _ParentRotationAngle = value;
            }
        }

        /// <summary>
        /// A null argument throws. The element is also the reference for every mouse position, so
        /// it should be set before the first mouse event.
        /// </summary>
        public void SetCursorParent(UIElement cursorParent)
        {
            if (null == cursorParent)
            {
                throw new ArgumentNullException("cursorParent");
            }

            _CursorParent = cursorParent;
            _CursorParent.KeyDown += new System.Windows.Input.KeyEventHandler(_CursorParent_KeyDown);
            _CursorParent.KeyUp += new System.Windows.Input.KeyEventHandler(_CursorParent_KeyUp);
            _CursorParent.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(_CursorParent_LostKeyboardFocus);
            _CursorParent.LostFocus += new RoutedEventHandler(_CursorParent_LostFocus);

        }

        /// <summary>
        /// A logical focus loss and a keyboard focus loss both raise LOST_FOCUS, so a subscriber
        /// may see the event twice for one focus change.
        /// </summary>
        private void _CursorParent_LostFocus(object sender, RoutedEventArgs e)
        {
            FireGripperEvent(GripperEventType.LOST_FOCUS);
        }

        private void _CursorParent_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            FireGripperEvent(GripperEventType.LOST_FOCUS);
        }

        // Use keyboard keys to move selected shape
        private void _CursorParent_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only an arrow release that follows an arrow press handled here ends the keyboard
            // move.
            if (_keyPressed)
            {
                if (System.Windows.Input.Key.Up == e.Key || System.Windows.Input.Key.Down == e.Key || System.Windows.Input.Key.Left == e.Key || System.Windows.Input.Key.Right == e.Key)
                {
                    _keyPressed = false;
                    switch (e.Key)
                    {
                        case System.Windows.Input.Key.Right:
                            // The release repeats the step of the drag: Right at step 3 reports
                            // (+3, 0). Up reports a negative Y and Down a positive Y, since screen
                            // Y grows downward.
                            FireGripperEvent(GripperEventType.CURSOR_RELEASED, _keyPressedMoveLength, 0);
                            break;
                        case System.Windows.Input.Key.Left:
                            FireGripperEvent(GripperEventType.CURSOR_RELEASED, -_keyPressedMoveLength, 0);
                            break;
                        case System.Windows.Input.Key.Up:
                            FireGripperEvent(GripperEventType.CURSOR_RELEASED, 0, -_keyPressedMoveLength);
                            break;
                        case System.Windows.Input.Key.Down:
                            FireGripperEvent(GripperEventType.CURSOR_RELEASED, 0, _keyPressedMoveLength);
                            break;
                    }
                    e.Handled = true;
                }
            }
        }

        private void _CursorParent_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Key presses whose sender is one of these two control types are left unhandled and
            // move nothing.
            if (sender is GripperDragPolygonUserControl || sender is ROIBeadUserControl)
            {
                e.Handled = false;
                return;
            }

            if (System.Windows.Input.Key.Up == e.Key || System.Windows.Input.Key.Down == e.Key || System.Windows.Input.Key.Left == e.Key || System.Windows.Input.Key.Right == e.Key)
            {
                _keyPressed = true;
                // Each arrow press simulates a full grab at the fixed point (100, 100) followed by
                // one drag step, so subscribers can reuse the mouse drag path. With key
                // auto-repeat, every repeat sends another grab-and-drag pair.
                FireGripperEvent(GripperEventType.CURSOR_GRABBED, new Point(100, 100), 0, 0);

                switch (e.Key)
                {
                    case System.Windows.Input.Key.Right:
                        FireGripperEvent(GripperEventType.CURSOR_DRAGGING, _keyPressedMoveLength, 0);
                        break;
                    case System.Windows.Input.Key.Left:
                        FireGripperEvent(GripperEventType.CURSOR_DRAGGING, -_keyPressedMoveLength, 0);
                        break;
                    case System.Windows.Input.Key.Up:
                        FireGripperEvent(GripperEventType.CURSOR_DRAGGING, 0, -_keyPressedMoveLength);
                        break;
                    case System.Windows.Input.Key.Down:
                        FireGripperEvent(GripperEventType.CURSOR_DRAGGING, 0, _keyPressedMoveLength);
                        break;

                }
                // Marking the event handled keeps later handlers on the route from processing the
                // same arrow key.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Refreshes the cursor only when the current shape is a resize shape, the UI parent is a
        /// FrameworkElement, and the angle differs from the stored one. The cursor is requested as
        /// over and grabbed.
        /// </summary>
        public void UpdateResizeCursor(double rotationAngle)
        {
            if (!IsResizeCursor(_CursorShape))
            {
                return;
            }

            if (!(_UIParent is FrameworkElement))
            {
                return;
            }

            // The comparison is exact, so any different double value, however small the
            // difference, triggers a new cursor lookup.
            if (_RotationAngle != rotationAngle)
            {
                _RotationAngle = rotationAngle;
                (_UIParent as FrameworkElement).Cursor = GetCursor(CursorShape, true, true);
            }
        }

        /// <summary>
        /// Returns without change when the UI parent is not a FrameworkElement, because only that
        /// type exposes a Cursor property.
        /// </summary>
        private void UpdateCursor(bool isOverGripper, bool isGripperGrabbed)
        {
            if (!(_UIParent is FrameworkElement))
            {
                return;
            }

            (_UIParent as FrameworkElement).Cursor = GetCursor(CursorShape, isOverGripper, isGripperGrabbed);
        }

        /// <summary>
        /// Off the gripper the result is the standard arrow. On it, the grabbed and idle switches
        /// map each shape to the same cursor, and a value outside the listed cases also falls back
        /// to the arrow.
        /// </summary>
        public static System.Windows.Input.Cursor GetCursor(GripperHandler.CursorShapeType cursorType, bool isOverGripper, bool isGripperGrabbed)
        {
            System.Windows.Input.Cursor cursor = System.Windows.Input.Cursors.Arrow;

            if (isOverGripper)
            {
                if (isGripperGrabbed)
                {
                    switch (cursorType)
                    {
                        // Also taken for SELECT, which shares the value 0.
                        case GripperHandler.CursorShapeType.FINGER:
                            cursor = System.Windows.Input.Cursors.Hand;
                            break;
                        case GripperHandler.CursorShapeType.MOVE:
                            cursor = System.Windows.Input.Cursors.SizeAll;
                            break;
                        case GripperHandler.CursorShapeType.RESIZE_NS:
                            cursor = System.Windows.Input.Cursors.SizeNS;
                            break;
                        case GripperHandler.CursorShapeType.RESIZE_WE:
                            cursor = System.Windows.Input.Cursors.SizeWE;
                            break;
                        case GripperHandler.CursorShapeType.RESIZE_NESW:
                            cursor = System.Windows.Input.Cursors.SizeNESW;
                            break;
                        case GripperHandler.CursorShapeType.RESIZE_NWSE:
                            cursor = System.Windows.Input.Cursors.SizeNWSE;
                            break;
                        case CursorShapeType.ROTATE:
                            cursor = _RotationCursor;
                            break;
                        case CursorShapeType.NEW:
                            cursor = _NewCursor;
                            break;
                        case CursorShapeType.HAND:
                            cursor = _HandMovementCursor;
                            break;
                    }
                }
                else
                {
                    switch (cursorType)
                    {
                        case GripperHandler.CursorShapeType.FINGER:
                            cursor = System.Windows.Input.Cursors.Hand;
                            break;
                        case GripperHandler.CursorShapeType.MOVE:
                            cursor = System.Windows.Input.Cursors.SizeAll;
                            break;
                        case GripperHandler.CursorShapeType.RESIZE_NESW:
                            cursor = System.Windows.Input.Cursors.SizeNESW;
                            break;
                        case GripperHandler.CursorShapeType.RESIZE_NS:
                            cursor = System.Windows.Input.Cursors.SizeNS;
                            break;
                        case GripperHandler.CursorShapeType.RESIZE_NWSE:
                            cursor = System.Windows.Input.Cursors.SizeNWSE;
                            break;
                        case GripperHandler.CursorShapeType.RESIZE_WE:
                            cursor = System.Windows.Input.Cursors.SizeWE;
                            break;
                        case CursorShapeType.ROTATE:
                            cursor = _RotationCursor;
                            break;
                        case CursorShapeType.NEW:
                            cursor = _NewCursor;
                            break;
                        case CursorShapeType.HAND:
                            cursor = _HandMovementCursor;
                            break;
                    }
                }
            }

            return cursor;
        }

        private void OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            UpdateCursor(true, false);
            // Entering reports the position in cursor parent coordinates with a zero delta.
            FireGripperEvent(GripperEventType.CURSOR_ENTER, e.GetPosition(_CursorParent), 0, 0);
        }

        private void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            UpdateCursor(false, false);
            FireGripperEvent(GripperEventType.CURSOR_EXIT);
        }

        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_HandleCursorGrabs)
            {

                // Capture keeps move and up events coming to this element even when the pointer
                // leaves it during a drag. OnMouseMove and OnMouseLeftButtonUp test this state
                // through IsMouseCaptured.
                _UIParent.CaptureMouse();
                _CursorGrabPoint = e.GetPosition(_CursorParent);
                UpdateCursor(true, true);
                // Reset before the event so that a press with no movement ends as a click.
                _CursorDragging = false;
                FireGripperEvent(GripperEventType.CURSOR_GRABBED, _CursorGrabPoint, 0, 0);
                e.Handled = true;
            }
        }

        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_UIParent.IsMouseCaptured)
            {
                Point cursorPoint = e.GetPosition(_CursorParent);
                // Deltas are total offsets from the grab point: a grab at (10, 20) followed by a
                // move to (15, 18) gives (5, -2).
                double cursorDeltaX = cursorPoint.X - _CursorGrabPoint.X;
                double cursorDeltaY = cursorPoint.Y - _CursorGrabPoint.Y;

                _CursorDragging = true;
                FireGripperEvent(GripperEventType.CURSOR_DRAGGING, cursorPoint, cursorDeltaX, cursorDeltaY);
            }
            else
            {
                Point cursorPoint = e.GetPosition(_CursorParent);
                // Without capture the pointer is only hovering, so just its position is reported.
                FireGripperEvent(GripperEventType.CURSOR_OVER, cursorPoint, 0, 0);
            }
        }

        private void OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_UIParent.IsMouseCaptured)
            {
                Point cursorPoint = e.GetPosition(_CursorParent);
                double cursorDeltaX = cursorPoint.X - _CursorGrabPoint.X;
                double cursorDeltaY = cursorPoint.Y - _CursorGrabPoint.Y;

                UpdateCursor(true, false);
                // Any captured move in between, even one with a zero delta, turns the release into
                // CURSOR_RELEASED; otherwise it is CURSOR_CLICKED.
                if (_CursorDragging)
                {

                    FireGripperEvent(GripperEventType.CURSOR_RELEASED, cursorPoint, cursorDeltaX, cursorDeltaY);
                }
                else
                {
                    FireGripperEvent(GripperEventType.CURSOR_CLICKED, cursorPoint, cursorDeltaX, cursorDeltaY);

                }
                _CursorDragging = false;
                e.Handled = true;
                // Capture is released last, so the release or click event is raised while the
                // element still holds the mouse.
                _UIParent.ReleaseMouseCapture();
            }
        }

        private void FireGripperEvent(GripperEventType eventType)
        {
            // Copying the delegate first means that a handler removed between the null test and
            // the call cannot cause a null invocation.
            System.EventHandler<GripperEventArgs> GripperEvents = GripperEvent;

            if (null != GripperEvents)
            {
                GripperEvents(this, new GripperEventArgs(eventType));
            }
        }

        private void FireGripperEvent(GripperEventType eventType, Point newCursorPoint, double cursorDeltaX, double cursorDeltaY)
        {
            System.EventHandler<GripperEventArgs> GripperEvents = GripperEvent;

            if (null != GripperEvents)
            {
                GripperEvents(this, new GripperEventArgs(eventType, newCursorPoint, cursorDeltaX, cursorDeltaY));
            }
        }
        private void FireGripperEvent(GripperEventType eventType, double cursorDeltaX, double cursorDeltaY)
        {
            System.EventHandler<GripperEventArgs> GripperEvents = GripperEvent;

            if (null != GripperEvents)
            {
                GripperEvents(this, new GripperEventArgs(eventType, cursorDeltaX, cursorDeltaY));
            }
        }

        // accessors
        public bool HandleCursorGrabs
        {
            get
            {
                return _HandleCursorGrabs;
            }

            set
            {
                _HandleCursorGrabs = value;
            }
        }

        /// <summary>
        /// Stores the base angle and immediately picks the matching resize shape. Holding a resize
        /// shape is what makes later CursorShape reads and UpdateResizeCursor rotate the cursor.
        /// </summary>
        public void SetInitialResizingCursorShape(double angle_degree)
        {
            _InitialResizingCursorAngle = angle_degree;
            _CursorShape = GetResizingCursorShape(angle_degree);
        }

        /// <summary>
        /// Negative angles get one 360 added, then the sectors are tried in order. Example: -30
        /// becomes 330, which lies in the NESW sector's shifted range [292.5, 337.5) and gives
        /// RESIZE_NESW. 45 gives RESIZE_NWSE, while 0, 350 or 400 match none of the three tested
        /// sectors and give RESIZE_WE.
        /// </summary>
        public static CursorShapeType GetResizingCursorShape(double angle_degree)
        {
            if (angle_degree < 0)
            {
                angle_degree += 360;
            }

            CursorShapeType Shape;

            if (_NWSESector.IsInside(angle_degree))
            {
                Shape = CursorShapeType.RESIZE_NWSE;
            }
            else if (_NSSector.IsInside(angle_degree))
            {
                Shape = CursorShapeType.RESIZE_NS;
            }
            else if (_NESWSector.IsInside(angle_degree))
            {
                Shape = CursorShapeType.RESIZE_NESW;
            }
            else
            {
                Shape = CursorShapeType.RESIZE_WE;
            }

            return Shape;
        }

        public CursorShapeType CursorShape
        {
            get
            {
                // A resize shape is recomputed and stored on each read. Example: an initial 90
                // (RESIZE_NS) plus a rotation of 45 gives 135, which reads back as RESIZE_NESW.
                // Other shapes are returned unchanged.
                if (IsResizeCursor(_CursorShape))
                {
                    _CursorShape = GetResizingCursorShape(_InitialResizingCursorAngle + _ParentRotationAngle + _RotationAngle);
                }

                return _CursorShape;
            }

            // A resize shape set here stays a resize shape, but the next read replaces it with the
            // one computed from the stored angles.
            set
            {
                _CursorShape = value;
            }
        }

        /// <summary>
        /// True for the four resize shapes only; FINGER, SELECT, MOVE, ROTATE, NEW and HAND return
        /// false.
        /// </summary>
        private bool IsResizeCursor(CursorShapeType cursorShape)
        {
            if ((CursorShapeType.RESIZE_NS == cursorShape) ||
                (CursorShapeType.RESIZE_WE == cursorShape) ||
                (CursorShapeType.RESIZE_NWSE == cursorShape) ||
                (CursorShapeType.RESIZE_NESW == cursorShape))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps zoom to the arrow key step: up to 1.0 gives 5, above 1.0 up to 5.0 gives 3, and
        /// anything larger gives 1, so 2.0 yields 3. NaN fails both comparisons and gives 1.
        /// </summary>
        public double ZoomLevel
        {
            set
            {
                double zoomLevel = value;
                if (zoomLevel <= 1.0) { _keyPressedMoveLength = 5; return; }
                if (zoomLevel <= 5.0) { _keyPressedMoveLength = 3; return; }
                _keyPressedMoveLength = 1;
            }
        }
    }
}
