/*
 * Shows a round gripper with at most one symbol at a time: a plus, a square, a point, a single or
 * dual triangle, a rotate arrow, or none. It keeps the GripperHandler's cursor shape in step with
 * that symbol. Every symbol switch goes through SetSymbolVisible. The triangles and the rotate
 * arrow share one transform group: a fixed 90° turn, then _RotateTransform, whose angle the ShowAs
 * and Rotate methods set. ParentSelected controls whether the grip grid is visible, ZoomLevel
 * sizes all layers together, and Dispose passes disposal on to the handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelveTor.Model.Common;

namespace BelveTor.ControlLibrary.UserControls
{
    public partial class GripperShapeUserControl : UserControl, IGripper
    {
        public enum GripperShapeType { NWSE, NESW, NS, WE }

        /// <summary>
        /// Created with the control and exposed through the GripperHandler property; the ShowAs
        /// methods update its cursor shape even when it was never attached to the UI.
        /// </summary>
        GripperHandler _GripperHandler = new GripperHandler();

        public GripperShapeUserControl()
        {
            Init(false);
        }

        public GripperShapeUserControl(bool suppressGripperHandler)
        {
            Init(suppressGripperHandler);
        }

        /// <summary>
        /// InitializeComponent has to run first because the named XAML elements used below are null
        /// until it does.
        /// </summary>
        private void Init(bool suppressGripperHandler)
        {
            InitializeComponent();

            // When suppressed, the handler is not attached to the grabber or cursor parent, but
            // later calls still set its CursorShape.
            if (!suppressGripperHandler)
            {
                _GripperHandler.SetUIParent(_GripperGrabber);
                _GripperHandler.SetCursorParent(this);
                _GripperHandler.CursorShape = GripperHandler.CursorShapeType.FINGER;
            }

            ShowAsEmpty();

            // TransformGroup applies its children in order, so the fixed 90° comes first and the
            // variable angle is added to it; for example, Rotate(30) draws the symbol turned by
            // 120° in total.
            _TransformGroup.Children.Add(new RotateTransform(90));
            _TransformGroup.Children.Add(_RotateTransform);

            // A relative origin of (0.5, 0.5) is each symbol's centre, so the symbols spin in
            // place rather than swinging around a corner.
            Point p = new Point(0.5, 0.5);
            _GripperSymbolDualTriangle.RenderTransformOrigin = p;
            // The same group instance is shared by all three symbols, so one change to
            // _RotateTransform.Angle turns all of them.
            _GripperSymbolDualTriangle.RenderTransform = _TransformGroup;
            _GripperSymbolTriangle.RenderTransformOrigin = p;
            _GripperSymbolTriangle.RenderTransform = _TransformGroup;
            _GripperSymbolRotateArrow.RenderTransform = _TransformGroup;
            _GripperSymbolRotateArrow.RenderTransformOrigin = p;

            // Takes this control and, through WPF's coercion, its children out of mouse hit
            // testing.
            IsHitTestVisible = false;

        }

        public void ShowAsEmpty()
        {
            SetSymbolVisible(null);
            _GripperHandler.CursorShape = GripperHandler.CursorShapeType.FINGER;
        }

        public void ShowAsPlus()
        {
            SetSymbolVisible(_GripperSymbolPlus);
            _GripperHandler.CursorShape = GripperHandler.CursorShapeType.NEW;
        }
        public void ShowAsSquare()
        {
            SetSymbolVisible(_GripperSymbolSquare);
            _GripperHandler.CursorShape = GripperHandler.CursorShapeType.MOVE;
        }
        public void ShowAsPoint()
        {
            SetSymbolVisible(_GripperSymbolPoint);
            _GripperHandler.CursorShape = GripperHandler.CursorShapeType.FINGER;
        }

        public void ShowAsSingleTriangle(double angleDegrees)
        {
            SetSymbolVisible(_GripperSymbolTriangle);
            _RotateTransform.Angle = angleDegrees;
            _GripperHandler.SetInitialResizingCursorShape(angleDegrees);
        }

        /// <summary>
        /// Sets only the angle and the resize cursor, without changing which symbol is visible;
        /// ShowGripperSymbols(false, ...) is what makes the dual triangle visible.
        /// </summary>
        public void ShowAsDualTriangle(double angleDegrees)
        {
            _RotateTransform.Angle = angleDegrees;
            _GripperHandler.SetInitialResizingCursorShape(angleDegrees);
        }

        public void ShowAsRotator(float angleDegrees)
        {
            // The drawn angle is offset by 65; for example, 90 becomes 25, and the group's fixed
            // 90° is then added on top.
            _RotateTransform.Angle = angleDegrees - 65;
            _GripperHandler.CursorShape = GripperHandler.CursorShapeType.ROTATE;
        }

        public void Rotate(double angleDegrees, bool revolt = false)
        {
            // The revolt flag flips only the drawing, while the handler still gets the unflipped
            // angle; for example, Rotate(45, true) draws at 225 (plus the fixed 90°), and the
            // cursor is chosen from 45.
            _RotateTransform.Angle = angleDegrees + (revolt?180:0);
            _GripperHandler.UpdateResizeCursor(angleDegrees);
        }

        private bool _ParentSelected = false;

        public bool ParentSelected
        {
            get{ return _ParentSelected; }
            set
            {
                // Reacts only to a real change, so the grid keeps its XAML visibility until the
                // first change of this value.
                if( _ParentSelected != value )
                {
                    _ParentSelected = value;
                    UpdateDisplayState();
                }
            }
        }

        private void UpdateDisplayState()
        {
            if( ParentSelected )
            {
                _GripperGrid.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden keeps the grid's layout space, unlike Collapsed.
                _GripperGrid.Visibility = Visibility.Hidden;
            }
        }

        public void ShowGripperSymbols(bool asRotator, bool setOpacity)
        {
            // It comes in that opacity is missing,... Time to reset it
            // Had problems with ROI moving off the screen and then back,... opacity was missing
            if (asRotator)
            {
                SetSymbolVisible(_GripperSymbolRotateArrow);
            }
            else
            {
                SetSymbolVisible(_GripperSymbolDualTriangle);
            }
            if (setOpacity)
            {
                _GripperBackground.Opacity = 1.0;
            }
        }

        public void HideGripperSymbols()
        {
            // Hides only these two symbols and dims the background; any other visible symbol stays
            // shown.
            _GripperSymbolRotateArrow.Visibility = Visibility.Hidden;
            _GripperSymbolDualTriangle.Visibility = Visibility.Hidden;
            _GripperBackground.Opacity = 0.3;
        }

        public void SetColorScheme(Brush backGroundBrush, Brush textBrush)
        {
            _GripperSymbolSquare.Fill = textBrush;
            _GripperSymbolPlusVertical.Fill = textBrush;
            _GripperSymbolPlusHorizontal.Fill = textBrush;
            _GripperSymbolTriangleIcon.Fill = textBrush;
            _GripperSymbolUpperTriangle.Fill = textBrush;
            _GripperSymbolLowerTriangle.Fill = textBrush;
            _GripperSymbolRotateArrow.Stroke = textBrush;

            _GripperRing.Stroke = backGroundBrush;
            _GripperBackground.Fill = backGroundBrush;
            // Dims the background back to 0.3, undoing any full opacity set earlier by
            // ShowGripperSymbols.
            _GripperBackground.Opacity = 0.3;
            _GripperRing.Opacity = 1.0;
        }

        public double HitTestOpacity
        {
            set
            {
                // Clamps the value to the range 0 to 1; for example, 1.5 becomes 1 and -0.2
                // becomes 0.
                if (value < 0)
                    _GripperGrabber.Opacity = 0;
                else if (value > 1)
                    _GripperGrabber.Opacity = 1;
                else
                    _GripperGrabber.Opacity = value;
            }
        }

        // Note: Zoom level only sets the gripper size.
        public ZoomLevels.Entry ZoomLevel
        {
            set
            {
				// Throws before any element is resized, so the four layers never end up with
				// different sizes.
				if (value == null) throw new ArgumentNullException("value");

                _GripperSymbol.Width = value.GripperSize;
                _GripperSymbol.Height = value.GripperSize;

                _GripperRing.Width = value.GripperSize;
                _GripperRing.Height = value.GripperSize;

                _GripperBackground.Width = value.GripperSize;
                _GripperBackground.Height = value.GripperSize;

                _GripperGrabber.Width = value.GripperSize;
                _GripperGrabber.Height = value.GripperSize;
            }
        }

        #region BoundsSubscription

        public double VisibleArea => 0;

        #endregion

        /// <summary>
        /// Explicit interface member that forwards to the control's own Visibility.
        /// </summary>
        Visibility IGripper.Visibility
        {
            get { return Visibility; }
            set { Visibility = value; }
        }

        public Visual Visual => _GripperGrabber;

        public Rect ViewPortRectangle
        {
            set { }
        }

        private bool _IsLocked = false;
        public bool IsLocked
        {
            set { _IsLocked = value; }
        }

        /// <summary>
        /// Hides all six symbols and makes the grabber visible; passing null leaves only the
        /// grabber, which is how ShowAsEmpty clears the symbol.
        /// </summary>
        private void SetSymbolVisible(UIElement symbol)
        {
            _GripperSymbolPlus.Visibility = Visibility.Hidden;
            _GripperSymbolSquare.Visibility = Visibility.Hidden;
            _GripperSymbolTriangle.Visibility = Visibility.Hidden;
            _GripperSymbolDualTriangle.Visibility = Visibility.Hidden;
            _GripperSymbolRotateArrow.Visibility = Visibility.Hidden;
            _GripperSymbolPoint.Visibility = Visibility.Hidden;

            _GripperGrabber.Visibility = Visibility.Visible;

            if( symbol != null )
            {
                symbol.Visibility = Visibility.Visible;
            }
        }

        public void Dispose()
        {
            _GripperHandler.Dispose();
        }

        public GripperHandler GripperHandler
        {
            get { return _GripperHandler; }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so both transforms already exist
        /// when Init adds them to the group.
        /// </summary>
        RotateTransform _RotateTransform = new RotateTransform(0);
        TransformGroup _TransformGroup = new TransformGroup();
    }
}
