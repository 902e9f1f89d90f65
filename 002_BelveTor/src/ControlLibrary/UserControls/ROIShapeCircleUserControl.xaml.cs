/*
 * Draws a circular ROI and lets the user move and resize it with four edge grippers, an inner drag
 * area and a moniker label. Every gripper event goes to one handler: a grab snapshots the current
 * circle, each drag or release builds a candidate from that snapshot plus the cursor delta, clamps
 * it to the shape rules and publishes it through WorkingValue, which updates the transforms and
 * grid size. Selection flags, pass/fail state, global visibility and zoom feed UpdateVisibility,
 * UpdateSelectionState and UpdatePresentationColors, which recompute opacity, stroke, colours and
 * gripper visibility from all flags at once. Dispose detaches the gripper handlers and clears both
 * events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Values;
using BelveTor.SensorScreen.ViewModel;

namespace BelveTor.ControlLibrary.UserControls
{
    /// <summary>
    /// Interaction logic for ROIShapeCircleUserControl.xaml
    /// </summary>
    public partial class ROIShapeCircleUserControl : UserControl, IROIShapeElement, IROIVisualElement, IDisposable, INotifyPropertyChanged
    {
        #region Private Data Member Fields 

        /// <summary>
        /// Shared by every instance; holds only the most recent gripper event.
        /// </summary>
        private static List<GripperEventType> _GripperEventTypes = new List<GripperEventType>();

        /// <summary>
        /// Filled by the constructor through Copy rather than by keeping the caller's instance;
        /// every clamp and visual rule below reads it.
        /// </summary>
        private readonly ROIShapeRules _ShapeRules = new ROIShapeRules();

        /// <summary>
        /// Refreshed whenever the control gets a new visual parent and handed to every gripper
        /// handler as its cursor parent.
        /// </summary>
        private UIElement _GripperCursorParent = null;
        private Point _GripperStartingCursor = new Point(0.0, 0.0);
        /// <summary>
        /// Set on CURSOR_GRABBED and cleared on release or click; while it is null,
        /// UpdateWorkingValue ignores drag events.
        /// </summary>
        private ROICircle _GripperStartingCircle = null;

        /// <summary>
        /// Holds the four side grippers, the drag area and the moniker, so visibility, hit-test
        /// opacity, zoom and colours can be set on all of them in one call.
        /// </summary>
        private GripperGroup _Grippers = new GripperGroup();
        /// <summary>
        /// Only ever changed in place through Set, so a caller holding the object returned by the
        /// WorkingValue getter sees later edits.
        /// </summary>
        private ROICircle _WorkingValue = new ROICircle();
        private string _ToolName = "";
        private bool _ToolPassFailState = false;

        private bool _IsToolSelected = false;
        private bool _IsROISelected = false;
        private bool _IsROIBeingSelected = false;
        private bool _IsHidden = false;
        private bool _IsBold = false;
        private bool _IsCursorOver = false;
        private bool _IsLocked = false;
        private Visibility _MonikerVisibility = Visibility.Visible;

        /// <summary>
        /// Remembers which arrow style the side grippers show, so SynchronizetoWorkingValue redraws
        /// them only when the style changes; starting at RESIZE_NONE forces the first draw.
        /// </summary>
        private GripperResizeState _GripperResizeState = GripperResizeState.RESIZE_NONE;

        protected GlobalVisibilityType _GlobalVisibility = GlobalVisibilityType.VISIBLE_IN_DEFAULT_STATE;

        /// <summary>
        /// Starts at the default zoom entry so stroke and gripper sizes are valid before ZoomEntry
        /// is ever set.
        /// </summary>
        private ZoomLevels.Entry _ZoomLevel = ZoomLevels.Entries[ZoomLevels.DefaultIndex];

        private TranslateTransform _TranslateTransform = new TranslateTransform();
        private RotateTransform _RotateTransform = new RotateTransform();
        /// <summary>
        /// Holds translate then rotate; ConfigureUIElements gives this same group to both the shape
        /// grid and the inner drag area.
        /// </summary>
        private TransformGroup _TransformGroup = new TransformGroup();

        #endregion // Private Data Member Fields 

        #region Owned Types

        /// <summary>
        /// Arrow style of the side grippers: none drawn yet, both directions, inward only at
        /// maximum size, outward only at minimum size.
        /// </summary>
        private enum GripperResizeState
        {
            RESIZE_NONE,
            RESIZE_BOTH,
            RESIZE_IN,
            RESIZE_OUT
        }

        #endregion Owned Types

        #region Constructors and Related Methods

        public ROIShapeCircleUserControl(ROIShapeRules initialShapeRules,
                                         ROICircle initialValue,
                                         bool isLocked)
        {
            InitializeComponent();

            if (initialShapeRules == null)
            {
                throw new ArgumentNullException("shapeRules");
            }

            if (initialValue == null)
            {
                throw new ArgumentNullException("initialValue");
            }

            // Rules and value are stored before any display setup because every update call below
            // reads them.
            _ShapeRules.Copy(initialShapeRules);
            _WorkingValue.Set(initialValue);
            _IsLocked = isLocked;

            //setup the display
            this.ConfigureUIElements();
            // Runs after ConfigureUIElements, whose transforms it fills in; the calls after it set
            // colours, selection visuals and moniker text from the initial flags.
            this.SynchronizetoWorkingValue();
            this.UpdatePresentationColors();
            this.UpdateSelectionState();
            this.UpdateMoniker();
        }

        public void SetKeyboardFocusableElement(IInputElement element)
        {
            // Only acts when the DataContext is an ImageAreaViewModel; otherwise the element is
            // neither made focusable nor focused.
            var vm = DataContext as ImageAreaViewModel;

            if (vm != null)
            {
                // The view model is flagged before focus moves, so it is already set when the
                // focus change happens.
                vm.JustGotKeybordFocus = true;
                element.Focusable = true;
                Keyboard.Focus(element);
            }

        }

        public bool IsFocusForKeyboard()
        {
            // True while focus is on this control or any element inside it, such as the drag area
            // after a grab.
            return IsKeyboardFocusWithin;
        }
        public void Dispose()
        {
            // Setting the events to null drops every outside subscriber; the nine gripper
            // subscriptions made in ConfigureUIElements are removed one by one below.
            PropertyChanged = null;

            CursorEvent = null;

            _GripperInsideDragArea.GripperHandler.GripperEvent -= OnGripperEvent;
            _GripperLeft.GripperHandler.GripperEvent -= OnGripperEvent;
            _GripperTop.GripperHandler.GripperEvent -= OnGripperEvent;
            _GripperRight.GripperHandler.GripperEvent -= OnGripperEvent;
            _GripperBottom.GripperHandler.GripperEvent -= OnGripperEvent;
            _Moniker.GripperHandler.GripperEvent -= OnGripperEvent;
            _Moniker.GripperHandlerPreviousShape.GripperEvent -= OnGripperEvent;
            _Moniker.GripperHandlerNextShape.GripperEvent -= OnGripperEvent;
            _Moniker.GripperHandlerAddRemoveIcon.GripperEvent -= OnGripperEvent;
        }

        #endregion Constructors and Related Methods

        #region Protected Methods

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            // Called on every reparenting; when the control is removed the parent is null and the
            // handlers keep their previous cursor parent.
            _GripperCursorParent = VisualTreeHelper.GetParent(this) as UIElement;
            if (_GripperCursorParent != null)
            {
                SetCursorGrippersParent(_GripperCursorParent);
            }

            base.OnVisualParentChanged(oldParent);
        }

        protected void FirePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                // Raised synchronously; CallerMemberName fills the name when omitted, though the
                // callers here pass it explicitly.
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void FireCursorEvent(ROIElementEventType eventType)
        {
            EventHandler<ROIElementEventArgs> handler = CursorEvent;

            if (handler != null)
            {
                handler(this, new ROIElementEventArgs(eventType));
            }
        }

        #endregion Protected Methods

        #region Public events

        /// <summary>
        /// CursorEvent
        /// </summary>
        public event EventHandler<ROIElementEventArgs> CursorEvent;

        /// <summary>
        /// PropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// IsVisibleWithinRegion
        /// </summary>
        public Boolean IsVisibleWithinRegion(Rect visibleRegion)
        {
            return true;
        }

        #endregion Public events

        #region IROIElement Members

        public void CounterRotate(double angle)
        {
        }
        /// <summary>
        /// ToolName
        /// </summary>
        public string ToolName
        {
            set
            {
                // Null is rejected with an exception; an unchanged name skips the moniker update.
                if (value == null)
                {
                    throw new Exception("ToolName value is null");
                }

                if (_ToolName != value)
                {
                    _ToolName = value;
                    UpdateMoniker();
                }
            }
        }

        /// <summary>
        /// ToolPassFailState
        /// </summary>
        public Boolean ToolPassFailState
        {
            set
            {
                // Only a change recolours; the outline shows pass or fail unless the meaning is
                // MASTER.
                if (_ToolPassFailState != value)
                {
                    _ToolPassFailState = value;
                    UpdatePresentationColors();
                }
            }
        }

        /// <summary>
        /// Visibility
        /// </summary>
        public Visibility ShapeVisibility
        {
            get { return Visibility; }
            set
            {
                // Sets the control's own Visibility and mirrors it to every grouped gripper, the
                // moniker included.
                Visibility = value;
                _Grippers.SetVisibilityAllGrippers(value);
            }
        }

        /// <summary>
        /// MonikerVisibility
        /// </summary>
        public Visibility MonikerVisibility
        {
            get { return _MonikerVisibility; }
            set
            {
                // Applied at once through UpdateMoniker, but UpdateSelectionState can set the
                // moniker visible again for locked or TEACH_MATCH shapes.
                _MonikerVisibility = value;
                UpdateMoniker();
            }
        }

        /// <summary>
        /// AddIconIsVisible
        /// </summary>
        public Boolean AddIconIsVisible
        {
            get
            {
                return _Moniker.AddIconIsVisible;
            }
            set
            {
                _Moniker.AddIconIsVisible = value;
            }
        }

        /// <summary>
        /// RemoveIconIsVisible
        /// </summary>
        public Boolean RemoveIconIsVisible
        {
            get
            {
                return _Moniker.RemoveIconIsVisible;
            }
            set
            {
                _Moniker.RemoveIconIsVisible = value;
            }
        }

        /// <summary>
        /// Visibility
        /// </summary>
        public void UpdateVisibility()
        {
            // Visible for VISIBLE_AT_ALL_TIMES, or for VISIBLE_IN_DEFAULT_STATE while the tool is
            // selected; anything else collapses the control, e.g. default state with
            // IsToolSelected false. Colours and selection visuals are refreshed only on the
            // visible path.
            if ((_GlobalVisibility == GlobalVisibilityType.VISIBLE_AT_ALL_TIMES) ||
                ((_GlobalVisibility == GlobalVisibilityType.VISIBLE_IN_DEFAULT_STATE) &&
                _IsToolSelected))
            {
                ShapeVisibility = Visibility.Visible;
                UpdatePresentationColors();
                UpdateSelectionState();
            }
            else
            {
                ShapeVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// IsToolSelected
        /// </summary>
        public Boolean IsToolSelected
        {
            get
            {
                return _IsToolSelected;
            }
            set
            {
                if (_IsToolSelected != value)
                {
                    _IsToolSelected = value;

                    // Deselecting the tool also clears hover, so a shape left under the cursor
                    // does not stay highlighted; visibility is recomputed before listeners are
                    // told.
                    if (_IsToolSelected == false)
                    {
                        _IsCursorOver = false;
                    }

                    UpdateVisibility();
                    FirePropertyChanged("IsToolSelected");
                }
            }
        }

        /// <summary>
        /// IsROISelected
        /// </summary>
        public Boolean IsROISelected
        {
            get
            {
                return _IsROISelected;
            }
            set
            {
                //ignore the new value callback we are responsible for in CursorEvent IsROISelected = true imlemenetation
                if (_IsROIBeingSelected)
                {
                    return;
                }

                if (_IsROISelected != value)
                {
                    _IsROISelected = value;

                    // Deselecting drops hover too, so UpdateSelectionState falls back to the
                    // unselected look.
                    if (_IsROISelected == false)
                    {
                        _IsCursorOver = false;
                    }

                    UpdatePresentationColors();
                    UpdateSelectionState();

                    FirePropertyChanged("IsROISelected");
                }
            }
        }

        /// <summary>
        /// IsBold
        /// </summary>
        public Boolean IsBold
        {
            get
            {
                return _IsBold;
            }
            set
            {
                if (_IsBold != value)
                {
                    // Only stores the flag and raises PropertyChanged; no visual is updated here.
                    _IsBold = value;

                    FirePropertyChanged("IsBold");
                }
            }
        }

        /// <summary>
        /// IsHidden
        /// </summary>
        public Boolean IsHidden
        {
            set
            {
                // UpdateSelectionState reads this flag only when the ROI is neither selected nor
                // hovered and the tool is not selected.
                _IsHidden = value;
                UpdateVisibility();
            }
        }

        /// <summary>
        /// GlobalVisibility
        /// </summary>
        public GlobalVisibilityType GlobalVisibility
        {
            set
            {
                _GlobalVisibility = value;
                UpdateVisibility();
            }
        }

        /// <summary>
        /// ZoomEntry
        /// </summary>
        public ZoomLevels.Entry ZoomEntry
        {
            set
            {
                _ZoomLevel = value;

                // Side grippers are pushed out by gripper size plus line thickness, e.g.
                // GripperSize 8 and LineThickness 2 give a margin of -10 on that side.
                Double lineThickNess = _ZoomLevel.GripperSize + _ZoomLevel.LineThickness;

                _ROIShapeEdge.StrokeThickness = value.LineThickness;
                // Negative margins of one stroke width let the edge extend outward around the
                // grid.
                _ROIShapeEdge.Margin = new Thickness(-value.LineThickness, -value.LineThickness, -value.LineThickness, -value.LineThickness);
                _Grippers.SetZoomLevel(value);

                _GripperLeft.Margin = new Thickness(-lineThickNess, 0.0, 0.0, 0.0);
                _GripperTop.Margin = new Thickness(0.0, -lineThickNess, 0.0, 0.0);
                _GripperRight.Margin = new Thickness(0.0, 0.0, -lineThickNess, 0.0);
                _GripperBottom.Margin = new Thickness(0.0, 0.0, 0.0, -lineThickNess);
                _Moniker.Y = -_ZoomLevel.LineThickness;

                // Runs last because UpdateSelectionState may replace the StrokeThickness just set
                // with the scaled selected thickness.
                UpdateSelectionState();
            }
        }

        /// <summary>
        /// UIElement
        /// </summary>
        public UIElement UIElement
        {
            get
            {
                // Returns the control itself, so a host adds this control directly to its own
                // children.
                return this;
            }
        }

        /// <summary>
        /// WorkingValue
        /// </summary>
        public ROIShape WorkingValue
        {
            get
            {
                return _WorkingValue;
            }
            set
            {
                // Non-circle values and values equal to the current one are ignored; only a real
                // change is copied in, redrawn and announced.
                ROICircle parmV = value as ROICircle;

                if (parmV != null && _WorkingValue.Equals(parmV) == false)
                {
                    _WorkingValue.Set(parmV);

                    SynchronizetoWorkingValue();

                    FirePropertyChanged("WorkingValue");
                }

            }
        }
        #endregion IROIElement Members

        #region Private Methods

        /// <summary>
        /// ConfigureUIElements
        /// </summary>
        private void ConfigureUIElements()
        {
            //setup grippers
            _Grippers.Add(_GripperLeft);
            // The moniker joins the group as well, so group-wide visibility and colour calls reach
            // it.
            _Grippers.Add(_GripperTop);
            _Grippers.Add(_GripperRight);
            _Grippers.Add(_GripperBottom);
            _Grippers.Add(_GripperInsideDragArea);
            _Grippers.Add(_Moniker);

            // All nine handlers share OnGripperEvent, which tells them apart by comparing the
            // sender.
            _GripperInsideDragArea.GripperHandler.GripperEvent += OnGripperEvent;
            _GripperLeft.GripperHandler.GripperEvent += OnGripperEvent;
            _GripperTop.GripperHandler.GripperEvent += OnGripperEvent;
            _GripperRight.GripperHandler.GripperEvent += OnGripperEvent;
            _GripperBottom.GripperHandler.GripperEvent += OnGripperEvent;
            _Moniker.GripperHandler.GripperEvent += OnGripperEvent;
            _Moniker.GripperHandlerPreviousShape.GripperEvent += OnGripperEvent;
            _Moniker.GripperHandlerNextShape.GripperEvent += OnGripperEvent;
            _Moniker.GripperHandlerAddRemoveIcon.GripperEvent += OnGripperEvent;

            //setup moniker
            if (_ShapeRules.Meaning == ROIMeaningType.MASK_BINARY)
            {
                // Binary masks get a dashed edge and a fill; UpdateSelectionState later shows the
                // fill only while the tool is selected.
                _MaskFill.Visibility = Visibility.Visible;
                _MaskFill.Opacity = ROIConstants.MASK_OPACITY_SELECTED;
                _ROIShapeEdge.StrokeDashArray = ROIConstants.ROI_MASK_STROKE_DASH;
            }
            else
            {
                _MaskFill.Visibility = Visibility.Collapsed;
            }

            _Moniker.ShowMeaning(_ShapeRules.Meaning);
            _Moniker.SetTitle(_ToolName);
            // The shape selector appears only for unlocked ROIs with more than one allowed shape;
            // the same count gates the previous/next clicks in OnGripperEvent.
            _Moniker.ShapeSelectorIsVisible = ((_IsLocked == false) && ((_ShapeRules.AllowedShapes.Count > 1)));
            _Grippers.SetHitTestOpacityAllGrippers(0.0);

            if (_IsLocked)
            {
                //roi is locked, cannot be moved
                _GripperInsideDragArea.GripperHandler.CursorShape = GripperHandler.CursorShapeType.FINGER;
                // Locked ROIs get a finger cursor on the drag area and moniker; OnGripperEvent
                // also ignores their drags.
                _Moniker.GripperHandler.CursorShape = GripperHandler.CursorShapeType.FINGER;
            }

            //setup transforms
            _TransformGroup.Children.Add(_TranslateTransform);
            // Translate first: Center.X and Center.Y already include Left and Top, so rotating
            // about them turns the grid about its own middle.
            _TransformGroup.Children.Add(_RotateTransform);
            _ROIShapeGrid.RenderTransform = _TransformGroup;
            _GripperInsideDragArea.TransformGroup = _TransformGroup;
        }

        /// <summary>
        /// SetCursorParent
        /// </summary>
        private void SetCursorGrippersParent(UIElement parentUILement)
        {
            if (parentUILement == null)
            {
                throw new ArgumentNullException("parentUIElement");
            }

            _GripperInsideDragArea.GripperHandler.SetCursorParent(parentUILement);
            _GripperLeft.GripperHandler.SetCursorParent(parentUILement);
            _GripperTop.GripperHandler.SetCursorParent(parentUILement);
            _GripperRight.GripperHandler.SetCursorParent(parentUILement);
            _GripperBottom.GripperHandler.SetCursorParent(parentUILement);
            _Moniker.GripperHandler.SetCursorParent(parentUILement);
            _Moniker.GripperHandlerPreviousShape.SetCursorParent(parentUILement);
            _Moniker.GripperHandlerNextShape.SetCursorParent(parentUILement);
            _Moniker.GripperHandlerAddRemoveIcon.SetCursorParent(parentUILement);
        }

        /// <summary>
        /// Set the Graphic State of the ROI
        /// </summary>
        private void UpdateSelectionState()
        {
            // Three tiers: selected or hovered shows the grid at selected opacity with all
            // grippers, or with only the drag area and moniker when locked; otherwise a selected
            // tool or an unhidden ROI shows it dimmer with grippers hidden, or collapsed when
            // locked; otherwise grid and grippers collapse.
            if (_IsROISelected || _IsCursorOver)
            {
                //show as selected
                _ROIShapeGrid.Visibility = Visibility.Visible;
                _ROIShapeGrid.Opacity = ROIConstants.ROI_OPACITY_SELECTED;
                if (_IsLocked)
                {
                    _Moniker.Visibility = Visibility.Visible;
                    _GripperInsideDragArea.Visibility = Visibility.Visible;
                }
                else
                {
                    _Grippers.SetVisibilityAllGrippers(Visibility.Visible);
                }
            }
            else if (_IsToolSelected || (!_IsHidden))
            {
                //show as unselected
                _ROIShapeGrid.Visibility = Visibility.Visible;
                _ROIShapeGrid.Opacity = ROIConstants.ROI_OPACITY_UNSELECTED;
                if (_IsLocked)
                {
                    _Grippers.SetVisibilityAllGrippers(Visibility.Collapsed);
                    _GripperInsideDragArea.Visibility = Visibility.Collapsed;
                }
                else
                {
                    _Grippers.SetVisibilityAllGrippers(Visibility.Hidden);
                }

                // TEACH_MATCH keeps its moniker visible in the unselected tier.
                if (_ShapeRules.Meaning == ROIMeaningType.TEACH_MATCH)
                {
                    //monikers visible in unselected for match template
                    _Moniker.Visibility = Visibility.Visible;
                }
            }
            else
            {
                //hide completly
                _ROIShapeGrid.Visibility = Visibility.Collapsed;
                _Grippers.SetVisibilityAllGrippers(Visibility.Collapsed);
            }

            //show/hide stroke(line) width
            if (_ShapeRules.Meaning == ROIMeaningType.MASK_BINARY || !_IsToolSelected)
            {
                // The thicker stroke, LineThickness times ROI_THICKNESS_SCALE_SELECTED, is used
                // only when the tool is selected and the ROI is not a binary mask.
                _ROIShapeEdge.StrokeThickness = _ZoomLevel.LineThickness;
            }
            else
            {
                _ROIShapeEdge.StrokeThickness = ROIConstants.ROI_THICKNESS_SCALE_SELECTED * _ZoomLevel.LineThickness;
            }

            //show/hide mask fill
            if (_ShapeRules.Meaning == ROIMeaningType.MASK_BINARY && _IsToolSelected)
            {
                _MaskFill.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed, so the fill keeps its place in layout.
                _MaskFill.Visibility = Visibility.Hidden;
            }

            //show/hide based on type of ROI
            if (_ShapeRules.Meaning == ROIMeaningType.MASTER)
            {
                // MASTER is checked last and overrides the tiers above: without a selected tool
                // the grid is hidden and grippers collapsed even if the ROI is selected or
                // hovered.
                if (IsToolSelected)
                {
                    _ROIShapeGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    _ROIShapeGrid.Visibility = Visibility.Hidden;
                    _Grippers.SetVisibilityAllGrippers(Visibility.Collapsed);
                }
            }
        }

        /// <summary>
        /// UpdateWorkingValue
        /// </summary>
        private void UpdateWorkingValue(Double dx, Double dy, Double dr, Boolean cursorReleased = false)
        {
            // Drags without a grab are ignored, since deltas are measured from the grab-time
            // circle and not accumulated.
            if (_GripperStartingCircle == null)
            {
                return;
            }

            // Works in left-top and radius terms: the variable width holds the radius, so the
            // diameter is 2 * width.
            ROICircle newValue = new ROICircle(_GripperStartingCircle);
            Double posX = newValue.Left + dx;
            Double posY = newValue.Top + dy;
            Double width = newValue.Radius + dr;

            //----------------------------------------
            //Adjust POSITION and SIZE for LIMITATIONS
            //----------------------------------------

            if (posX < _ShapeRules.MinimumX)
            {
                posX = _ShapeRules.MinimumX;
            }

            if (posY < _ShapeRules.MinimumY)
            {
                posY = _ShapeRules.MinimumY;
            }

            // Position is clamped with the unclamped radius; e.g. grab at Left 10, Radius 20,
            // MaximumX 100 and dx 80 give posX 90, clamped to 100 - 40 = 60.
            if (posX > (_ShapeRules.MaximumX - 2 * width))
            {
                posX = (_ShapeRules.MaximumX - 2 * width);
            }

            if (posY > (_ShapeRules.MaximumY - 2 * width))
            {
                posY = (_ShapeRules.MaximumY - 2 * width);
            }

            //Adjust SIZE for LIMITATIONS
            Boolean isResized = false;

            // Radius limits are half the width limits, e.g. MinimumWidth 10 gives a smallest
            // radius of 5.
            if (width < _ShapeRules.MinimumWidth / 2.0)
            {
                width = _ShapeRules.MinimumWidth / 2.0;
                isResized = true;
            }

            if (width > _ShapeRules.MaximumWidth / 2.0)
            {
                width = _ShapeRules.MaximumWidth / 2.0;
                isResized = true;
            }

            //Adjust POSITION for LIMITATIONS, if SIZE changed
            if (isResized)
            {
                // When the radius was clamped, position is rebuilt from the grab-time corner by
                // the clamped radius change times each axis's share of dr. Example with the left
                // gripper: Radius 20, minimum radius 5, drag 40 gives dr -20, radius 5, deltaWidth
                // 15, posX Left + 30 and posY Top + 15, so the right edge stays at Left + 40.
                Double deltaWidth = newValue.Radius - width;
                posY = newValue.Top + Math.Abs(dy / dr) * deltaWidth;
                posX = newValue.Left + Math.Abs(dx / dr) * deltaWidth;
            }

            //Set Corrected Radius and Position (as left-top).
            //Left-Top must be that.
            newValue.Center.X = posX + width;
            // The centre comes from the corrected corner plus the radius; ValidateX and ValidateY
            // below may move it again and have the last say.
            newValue.Center.Y = posY + width;
            newValue.Radius = width;

            //Set Corrected Center value        
            XYPoint p = new XYPoint();

            p.X = _ShapeRules.ValidateX(newValue.Center.X);
            p.Y = _ShapeRules.ValidateY(newValue.Center.Y);
            newValue.Center.Set(p);

            //publish the new value
            WorkingValue = newValue;

            // When the cursor is released the dynamic visible area is recalculated, so that a newly drawn ROI
            // is taken into account even though it cannot be dragged again right after drawing.
            if (cursorReleased)
            {
                // VALUE_CHANGED is raised only on release; drag steps reach listeners only through
                // PropertyChanged from the WorkingValue setter.
                FireCursorEvent(ROIElementEventType.VALUE_CHANGED);
                _GripperInsideDragArea.UpdateVisibleArea();
            }
        }

        /// <summary>
        /// SynchronizetoWorkingValue
        /// </summary>
        private void SynchronizetoWorkingValue()
        {
            // Left and Top place the grid; rotation is about the circle's centre, so RotationAngle
            // spins it in place.
            _TranslateTransform.X = _WorkingValue.Left;
            _TranslateTransform.Y = _WorkingValue.Top;
            _RotateTransform.CenterX = _WorkingValue.Center.X;
            _RotateTransform.CenterY = _WorkingValue.Center.Y;
            _RotateTransform.Angle = _WorkingValue.RotationAngle;

            // The grid is a square two radii wide.
            _ROIShapeGrid.Width = 2.0 * _WorkingValue.Radius;
            _ROIShapeGrid.Height = 2.0 * _WorkingValue.Radius;

            //show so the correct triangle orientation will be displayed for sizing gripper
            if ((2.0 * _WorkingValue.Radius <= _ShapeRules.MinimumWidth) ||
                (2.0 * _WorkingValue.Radius <= _ShapeRules.MinimumHeight))
            {
                //show grippers with pointers that are outside
                if (_GripperResizeState != GripperResizeState.RESIZE_OUT)
                {
                    // At or below the minimum diameter by either the width or height rule the
                    // grippers switch to outward arrows; each side's angle here is the reverse of
                    // the maximum branch.
                    _GripperLeft.ShowAsSingleTriangle(180.0);
                    _GripperTop.ShowAsSingleTriangle(270.0);
                    _GripperRight.ShowAsSingleTriangle(0.0);
                    _GripperBottom.ShowAsSingleTriangle(90.0);
                    _GripperResizeState = GripperResizeState.RESIZE_OUT;
                }
            }
            else if ((2.0 * _WorkingValue.Radius >= _ShapeRules.MaximumWidth) ||
                     (2.0 * _WorkingValue.Radius >= _ShapeRules.MaximumHeight))
            {
                //show grippers with pointers that are inside
                if (_GripperResizeState != GripperResizeState.RESIZE_IN)
                {
                    // At or above the maximum the arrows point inward; the minimum test runs
                    // first, so a size meeting both limits shows the outward style.
                    _GripperLeft.ShowAsSingleTriangle(0.0);
                    _GripperTop.ShowAsSingleTriangle(90.0);
                    _GripperBottom.ShowAsSingleTriangle(270.0);
                    _GripperRight.ShowAsSingleTriangle(180.0);
                    _GripperResizeState = GripperResizeState.RESIZE_IN;
                }
            }
            else
            {
                //show grippers with pointers that are expanding and contracting
                if (_GripperResizeState != GripperResizeState.RESIZE_BOTH)
                {
                    // Between the limits both arrow directions are shown.
                    _GripperLeft.ShowAsDualTriangle(180.0);
                    _GripperTop.ShowAsDualTriangle(270.0);
                    _GripperRight.ShowAsDualTriangle(0.0);
                    _GripperBottom.ShowAsDualTriangle(90.0);
                    _GripperResizeState = GripperResizeState.RESIZE_BOTH;
                }
            }

            //move moniker so it is always centered    
            _Moniker.X = _WorkingValue.Radius;
        }

        /// <summary>
        /// UpdatePresentationColors
        /// </summary>     
        private void UpdatePresentationColors()
        {
            // MASTER ROIs use the teach brush whatever the pass/fail state; tool selection only
            // changes the moniker and gripper highlight, never the edge stroke.
            Brush defaultBrush = ROIConstants.ROI_TOOL_TEXT_BRUSH;
            Brush outlineBrush;

            if (_ShapeRules.Meaning == ROIMeaningType.MASTER)
            {
                outlineBrush = ROIConstants.ROI_TOOL_TEACH_BRUSH;
            }
            else
            {
                outlineBrush = _ToolPassFailState ? ROIConstants.ROI_TOOL_PASSED_BRUSH : ROIConstants.ROI_TOOL_FAILED_BRUSH;
            }

            Brush highlightBrush = _IsToolSelected ? ROIConstants.ROI_TOOL_SELECTED_BRUSH : outlineBrush;

            _ROIShapeEdge.Stroke = outlineBrush;
            _Moniker.SetColorScheme(highlightBrush, defaultBrush);
            _Grippers.SetColorScheme(highlightBrush, defaultBrush);
        }

        /// <summary>
        /// UpdateMoniker
        /// </summary>
        private void UpdateMoniker()
        {
            // Writes straight into the moniker's text block; ConfigureUIElements uses SetTitle
            // once, but later name changes arrive only through here.
            _Moniker._MonikerTextBlock.Text = _ToolName;
            _Moniker.Visibility = _MonikerVisibility;
        }

        /// <summary>
        /// OnGripperEvent
        /// </summary>
        private void OnGripperEvent(object sender, GripperEventArgs args)
        {
            Boolean cursorReleased = false;
            _GripperEventTypes.Clear();
            _GripperEventTypes.Add(args.EventType);
            switch (args.EventType)
            {
                // Hover sets the flag and redraws only when the ROI is not selected, since a
                // selected ROI already has the selected look.
                case GripperEventType.CURSOR_OVER:
                    //update the cursor type so a resizing is shown
                    ((GripperHandler)sender).UpdateResizeCursor(_WorkingValue.RotationAngle);

                    _IsCursorOver = true;

                    if (_IsROISelected == false)
                    {
                        UpdateSelectionState();
                    }

                    // Symbols are shown without the opacity change used at grab time.
                    ShowGripperSymbols(false);
                    break;

                case GripperEventType.LOST_FOCUS:
                    _IsCursorOver = false;

                    if (_IsROISelected == false)
                    {
                        UpdateSelectionState();
                    }

                    HideGripperSymbols();
                    break;

                case GripperEventType.CURSOR_EXIT:
                    _IsCursorOver = false;

                    if (_IsROISelected == false)
                    {
                        UpdateSelectionState();
                    }

                    // Symbols stay on exit while the drag area has keyboard focus; the LOST_FOCUS
                    // case hides them once focus leaves.
                    if (!_GripperInsideDragArea.IsKeyboardFocusWithin)
                        HideGripperSymbols();
                    break;

                case GripperEventType.CURSOR_GRABBED:
                    //update the cursor type so a resizing is shown
                    ((GripperHandler)sender).UpdateResizeCursor(_WorkingValue.RotationAngle);

                    // Order: select, take keyboard focus, raise ROI_SELECTED under the re-entry
                    // guard, and only then snapshot, so the snapshot includes any value listeners
                    // set during ROI_SELECTED.
                    IsROISelected = true;

                    SetKeyboardFocusableElement(_GripperInsideDragArea);

                    _IsROIBeingSelected = true;
                    FireCursorEvent(ROIElementEventType.ROI_SELECTED);
                    _IsROIBeingSelected = false;

                    // The snapshot is a separate object, so later edits to _WorkingValue leave the
                    // drag origin intact.
                    _GripperStartingCircle = new ROICircle();
                    _GripperStartingCircle.Set(_WorkingValue);

                    _GripperStartingCursor.X = args.CursorPoint.X;
                    _GripperStartingCursor.Y = args.CursorPoint.Y;

                    ShowGripperSymbols(true);
                    break;

                case GripperEventType.CURSOR_DRAGGING:
                case GripperEventType.CURSOR_RELEASED:
                    if (!_IsLocked)
                    {
                        cursorReleased = (args.EventType == GripperEventType.CURSOR_RELEASED);

                        // Each side gripper maps one cursor axis to position and radius so the
                        // opposite edge stays put; e.g. the left gripper moved -10 gives dx -10,
                        // dy -5, dr +5: Left drops 10, Top drops 5, the diameter grows 10 and the
                        // right edge is unchanged.
                        if (sender == _GripperLeft.GripperHandler)
                        {
                            UpdateWorkingValue(args.CursorDeltaX, args.CursorDeltaX / 2, -args.CursorDeltaX / 2, cursorReleased);
                        }
                        else if (sender == _GripperTop.GripperHandler)
                        {
                            UpdateWorkingValue(args.CursorDeltaY / 2, args.CursorDeltaY, -args.CursorDeltaY / 2, cursorReleased);
                        }
                        else if (sender == _GripperRight.GripperHandler)
                        {
                            // Right and bottom grippers keep Left or Top fixed; the other axis
                            // shifts by minus half the change, keeping the centre on the same
                            // line.
                            UpdateWorkingValue(0.0, -args.CursorDeltaX / 2, args.CursorDeltaX / 2, cursorReleased);
                        }
                        else if (sender == _GripperBottom.GripperHandler)
                        {
                            UpdateWorkingValue(-args.CursorDeltaY / 2, 0.0, args.CursorDeltaY / 2, cursorReleased);
                        }
                        else if ((sender == _GripperInsideDragArea.GripperHandler) ||
                                 (sender == _Moniker.GripperHandler) ||
                                 (sender == _Moniker.GripperHandlerPreviousShape) ||
                                 (sender == _Moniker.GripperHandlerNextShape) ||
                                 (sender == _Moniker.GripperHandlerAddRemoveIcon))
                        {
                            // The drag area and every moniker handler move the circle with dr 0,
                            // so it is never resized.
                            UpdateWorkingValue(args.CursorDeltaX, args.CursorDeltaY, 0.0, cursorReleased);
                        }

                        if (cursorReleased)
                        {
                            // Release drops the snapshot; further drag events do nothing until the
                            // next grab.
                            _GripperStartingCircle = null;
                            _GripperStartingCursor.X = 0.0;
                            _GripperStartingCursor.Y = 0.0;
                        }
                    }
                    break;

                // Shape buttons fire only when more than one shape is allowed, add/remove fires
                // unconditionally, and any click clears a pending drag snapshot.
                case GripperEventType.CURSOR_CLICKED:
                    if (sender == _Moniker.GripperHandlerPreviousShape)
                    {
                        if (_ShapeRules.AllowedShapes.Count > 1)
                        {
                            FireCursorEvent(ROIElementEventType.PREVIOUS_SHAPE_TYPE);
                        }
                    }
                    else if (sender == _Moniker.GripperHandlerNextShape)
                    {
                        if (_ShapeRules.AllowedShapes.Count > 1)
                        {
                            FireCursorEvent(ROIElementEventType.NEXT_SHAPE_TYPE);
                        }
                    }
                    else if (sender == _Moniker.GripperHandlerAddRemoveIcon)
                    {
                        FireCursorEvent(ROIElementEventType.ADD_REMOVE_TOOL_TYPE);
                    }

                    _GripperStartingCircle = null;
                    _GripperStartingCursor.X = 0.0;
                    _GripperStartingCursor.Y = 0.0;
                    break;

                case GripperEventType.CURSOR_ENTER:
                    break;
            }
        }

        private void ShowGripperSymbols(Boolean setOpacity)
        {
            // Locked ROIs never show resize symbols; HideGripperSymbols has the same guard.
            if (!_IsLocked)
            {
                _GripperLeft.ShowGripperSymbols(false, setOpacity);
                _GripperTop.ShowGripperSymbols(false, setOpacity);
                _GripperRight.ShowGripperSymbols(false, setOpacity);
                _GripperBottom.ShowGripperSymbols(false, setOpacity);
            }
        }

        private void HideGripperSymbols()
        {
            if (!_IsLocked)
            {
                _GripperLeft.HideGripperSymbols();
                _GripperTop.HideGripperSymbols();
                _GripperRight.HideGripperSymbols();
                _GripperBottom.HideGripperSymbols();
            }
        }
        #endregion Private Methods
    }
}
