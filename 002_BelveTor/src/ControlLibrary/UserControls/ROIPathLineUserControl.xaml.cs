/*
 * Displays an editable line region of interest as three parallel segments, a middle line plus top
 * and bottom lines offset by the line's width, with grippers for the endpoints, the width and
 * moving the whole shape. Gripper input arrives in OnGripperEvent. A grab snapshots the line, and
 * each drag rebuilds a candidate from that snapshot plus the cursor delta. _PathRules validates
 * the candidate, it is stored in _WorkingValue, and SynchronizetoWorkingValue lays the parts out
 * again. Selection, hover, visibility, zoom and pass/fail setters all feed UpdateSelectionState
 * and UpdatePresentationColors. An optional XYStatusListValue positions a cursor marker along the
 * line, and Dispose detaches the handlers that the constructor and ConfigureUIElements attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Values;
using BelveTor.SensorScreen.ViewModel;
using Application = System.Windows.Application;

namespace BelveTor.ControlLibrary.UserControls
{
    public partial class ROIPathLineUserControl : IROIVisualElement
    {

        /// <summary>
        /// Static, so every instance shares this list; OnGripperEvent clears it and adds only the
        /// current event type, so after each call it holds exactly one entry.
        /// </summary>
        private static List<GripperEventType> _GripperEventTypes = new List<GripperEventType>();
        /// <summary>
        /// Filled by Copy in the constructor and UpdateValue; its Validate methods constrain every
        /// dragged start point, end point, width and whole-line move before the result reaches
        /// _WorkingValue.
        /// </summary>
        private readonly ROIPathRules _PathRules = new ROIPathRules();
        /// <summary>
        /// Every registered gripper plus the moniker; subscription, visibility, colour, zoom,
        /// hit-test opacity and cursor parent are all applied through this group.
        /// </summary>
        private GripperGroup _Grippers = new GripperGroup();
        private UIElement _GripperCursorParent;
        /// <summary>
        /// Holds the four start/end upper/lower grippers only when the middle line is shown;
        /// otherwise it stays empty and UpdateOuterGrippersVisibility has nothing to act on.
        /// </summary>
        private GripperGroup _OuterGrippers = new GripperGroup();
        private GripperGroup _MiddleLineGrippers = new GripperGroup();
        /// <summary>
        /// Copy of the line taken at CURSOR_GRABBED; drag deltas are applied to this copy rather
        /// than to the live value, so they are cumulative from the grab point. While it is null,
        /// drag and release events are ignored.
        /// </summary>
        private ROILine _GripperStartingLine;
        /// <summary>
        /// Updated in place through Set, so the object returned by WorkingValue stays the same
        /// instance for the control's lifetime.
        /// </summary>
        private ROILine _WorkingValue = new ROILine();
        private string _ToolName = "";
        /// <summary>
        /// May be null, in which case the plot cursor marker is always collapsed and no change
        /// handler is attached.
        /// </summary>
        private readonly XYStatusListValue _XYStatusListValue;

        private bool _ToolPassFailState;
        private bool _IsToolSelected;
        private bool _IsROISelected;
        /// <summary>
        /// True only while the SELECTED cursor event is being raised during a grab, so
        /// IsROISelected ignores writes made by listeners of that event.
        /// </summary>
        private bool _IsROIBeingSelected;
        private bool _IsBold;
        private bool _IsHidden;
        /// <summary>
        /// Hover flag; it is only changed while global visibility is SHOW_ALL_VISIBLE, and it is
        /// cleared whenever the tool or ROI is deselected.
        /// </summary>
        private bool _IsCursorOver;
        /// <summary>
        /// When set, drag and release edits are ignored, gripper symbols are never shown or hidden,
        /// and selection reveals only the moniker and the top and bottom edge grippers.
        /// </summary>
        private bool _IsLocked;


        private Visibility _MonikerVisibility;

        protected GlobalVisibilityType _GlobalVisibility;

        /// <summary>
        /// Starts at the default zoom entry until ZoomEntry supplies another; all sizes in
        /// SynchronizetoWorkingValue and UpdatePlotCursorIndicator derive from it.
        /// </summary>
        private ZoomLevels.Entry _ZoomLevel = ZoomLevels.Entries[ZoomLevels.DefaultIndex];


        public ROIPathLineUserControl(ROIPathRules initialRules, ROILine initialValue, XYStatusListValue xyStatusListValue, bool isLocked, bool hideMiddleLine)
        {
            // Must run before anything else because every named part used below is created here.
            InitializeComponent();

            if (initialValue == null)
            {
                throw new ArgumentNullException("initialValue");
            }


            // Rules and value are copied into this control's own instances, so later changes to
            // the caller's objects do not reach it until UpdateValue is called.
            _IsLocked = isLocked;
            _PathRules.Copy(initialRules);
            _WorkingValue.Set(initialValue);
            _XYStatusListValue = xyStatusListValue;
            if (_XYStatusListValue != null)
            {
                // Dispose removes this handler; without that call the status list keeps this
                // control reachable.
                _XYStatusListValue.PropertyChanged += OnXYStatusListValuePropertyChanged;
            }

            // Must precede the calls below: they act through gripper groups that are empty until
            // ConfigureUIElements fills them.
            ConfigureUIElements(hideMiddleLine);
            SynchronizetoWorkingValue();
            UpdatePresentationColors();
            UpdateSelectionState();
            UpdateMoniker();
            UpdatePlotCursorIndicator();
            // Depends on the width and gripper size just applied, so it comes last.
            UpdateOuterGrippersVisibility();
        }


        /// <summary>
        /// Sets the keyboard focus to the specified element.
        /// </summary>
        public void SetKeyboardFocusableElement(IInputElement element)
        {
            // Only acts when the DataContext is an ImageAreaViewModel; with any other DataContext
            // the element is neither made focusable nor focused.
            var vm = DataContext as ImageAreaViewModel;
            if (vm != null)
            {
                // The view model flag is set before focusing, so it is already true when focus
                // events raised by Keyboard.Focus reach it.
                vm.JustGotKeybordFocus = true;
                element.Focusable = true;
                Keyboard.Focus(element);
            }
        }

        public bool IsFocusForKeyboard()
        {
            // True when focus is on this control or any element inside it, such as the moniker.
            return IsKeyboardFocusWithin;
        }


        /// <summary>
        /// Detaches the status list handler, drops every external subscriber of both events and
        /// unsubscribes the gripper handler; the control itself stays in the visual tree.
        /// </summary>
        public void Dispose()
        {
            if (_XYStatusListValue != null)
            {
                _XYStatusListValue.PropertyChanged -= OnXYStatusListValuePropertyChanged;
            }

            // Assigning null to the event fields from inside the class removes all subscribers at
            // once.
            PropertyChanged = null;
            CursorEvent = null;
            _Grippers.Unsubscribe(OnGripperEvent);
        }


        public event EventHandler<ROIElementEventArgs> CursorEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Determines whether this instance is visible within the specified (ImageDisplay relative) visible region.
        /// </summary>
        /// <param name="visibleRegion">The visible region.</param>
        /// <returns>
        ///   Always <c>true</c>.
        /// </returns>
        public bool IsVisibleWithinRegion(Rect visibleRegion)
        {
            // No culling is done, so callers always treat this shape as visible regardless of the
            // region.
            return true;
        }

        /// <summary>
        /// Intentionally left as a no-op for this shape: nothing is counter-rotated.
        /// </summary>
        public void CounterRotate(double angle)
        {
        }

        /// <summary>
        /// Write-only. A null value throws; an equal value is ignored, so the moniker text is
        /// rewritten only on a real change.
        /// </summary>
        public string ToolName
        {
            set
            {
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
        /// Selects the passed or failed brush used for every line segment; unchanged values skip
        /// the brush refresh.
        /// </summary>
        public bool ToolPassFailState
        {
            set
            {
                if (_ToolPassFailState != value)
                {
                    _ToolPassFailState = value;
                    UpdatePresentationColors();
                }
            }
        }

        #region IROIVisualElement Members


        public Visibility ShapeVisibility
        {
            get { return Visibility; }
            // Applies to the whole control and to every registered gripper, including the moniker,
            // in one step.
            set
            {
                Visibility = value;
                _Grippers.SetVisibilityAllGrippers(value);
            }
        }

        public Visibility MonikerVisibility
        {
            get
            {
                return _MonikerVisibility;
            }

            // Always calls UpdateMoniker, even when the value is unchanged.
            set
            {
                _MonikerVisibility = value;
                UpdateMoniker();
            }
        }

        public bool AddIconIsVisible
        {
            get { return _Moniker.AddIconIsVisible; }
            set { _Moniker.AddIconIsVisible = value; }
        }

        /// <summary>
        /// Visible only in SHOW_ALL_VISIBLE mode, or in SHOW_ONLY_SELECTED mode when this tool is
        /// selected; every other mode collapses the control. _IsHidden is not read here but in
        /// UpdateSelectionState, which runs only on the visible branch.
        /// </summary>
        public void UpdateVisibility()
        {
            if (_GlobalVisibility == GlobalVisibilityType.SHOW_ALL_VISIBLE
                || (_GlobalVisibility == GlobalVisibilityType.SHOW_ONLY_SELECTED && IsToolSelected)) //If We're displaying all of the ROIs or if this is the selected one
            {
                ShapeVisibility = Visibility.Visible;
                UpdatePresentationColors();
                UpdateSelectionState();
            }
            else //If nothing is visible and we're not in Display All mode, then display nothing! ie: no ROIs are visible this is "Blank" mode in the world of Vision_Manager
                ShapeVisibility = Visibility.Collapsed;

        }

        public bool IsToolSelected
        {
            get { return _IsToolSelected; }
            set
            {
                if (_IsToolSelected != value)
                {
                    _IsToolSelected = value;
                    // Deselecting clears the hover flag and sets the status list cursor index to
                    // -1, which is outside the range UpdatePlotCursorIndicator accepts, so the
                    // marker collapses on its next update.
                    if (!_IsToolSelected)
                    {
                        _IsCursorOver = false;
                        if (_XYStatusListValue != null)
                        {
                            _XYStatusListValue.CursorIndex = -1;
                        }
                    }
                    // Runs before the notification, so listeners see the new visibility already
                    // applied.
                    UpdateVisibility();
                    FirePropertyChanged("IsToolSelected");
                }
            }
        }

        public bool IsROISelected
        {
            get { return _IsROISelected; }
            set
            {
                // Writes are ignored while _IsROIBeingSelected is true; this covers only the
                // SELECTED event raised in the CURSOR_GRABBED branch.
                if (_IsROIBeingSelected)
                {
                    //It's true that it's in the middle of being selected BUT we need to leave this unchanged so 
                    //that it keeps it's Tab Stop "status quo" until the event back for the selection reaches the
                    //image manager and sets the images tab stops accordingly so we'll leave now before it gets
                    //to the rest of the setter and changes things!
                    return;
                }
                if (_IsROISelected != value)
                {
                    _IsROISelected = value;
                    // Same hover and cursor index reset as IsToolSelected, applied when the ROI
                    // alone is deselected.
                    if (!_IsROISelected)
                    {
                        _IsCursorOver = false;
                        if (_XYStatusListValue != null)
                        {
                            _XYStatusListValue.CursorIndex = -1;
                        }
                    }
                    UpdatePresentationColors();
                    UpdateSelectionState();
                    FirePropertyChanged("IsROISelected");
                }
            }
        }

        /// <summary>
        /// Only stores the flag and notifies listeners; nothing in this control changes its drawing
        /// because of it.
        /// </summary>
        public bool IsBold
        {
            get { return _IsBold; }
            set
            {
                if (_IsBold != value)
                {
                    _IsBold = value;
                    FirePropertyChanged("IsBold");
                }
            }
        }

        /// <summary>
        /// Write-only and always refreshes, even when the value is unchanged; its effect on the
        /// line grid shows up through UpdateSelectionState.
        /// </summary>
        public bool IsHidden
        {
            set
            {
                _IsHidden = value;
                UpdateVisibility();
            }
        }

        public GlobalVisibilityType GlobalVisibility
        {
            set
            {
                _GlobalVisibility = value;
                UpdateVisibility();
            }
        }

        /// <summary>
        /// A null entry is ignored. Otherwise layout, line thickness and the cursor marker are
        /// recomputed for the new sizes.
        /// </summary>
        public ZoomLevels.Entry ZoomEntry
        {
            set
            {
                if (value != null)
                {
                    _ZoomLevel = value;
                    SynchronizetoWorkingValue();
                    UpdateSelectionState();
                    UpdatePlotCursorIndicator();
                }
            }
        }

        public UIElement UIElement
        {
            get { return this; }
        }

        #endregion

        /// <summary>
        /// Replaces value and rules and relays out, but raises no PropertyChanged or CursorEvent
        /// and does not call UpdateOuterGrippersVisibility.
        /// </summary>
        public void UpdateValue(ROILine newValue, ROIPathRules newRules)
        {
            _WorkingValue.Set(newValue);
            _PathRules.Copy(newRules);
            SynchronizetoWorkingValue();
            UpdatePlotCursorIndicator();
        }

        public ROILine WorkingValue
        {
            get { return _WorkingValue; }
        }

        private void ConfigureUIElements(bool hideMiddleLine)
        {
            // These ten grippers are always registered, whether or not the middle line is shown.
            _Grippers.Add(_LineGripperNW);
            _Grippers.Add(_LineGripperNE);
            _Grippers.Add(_LineGripperSW);
            _Grippers.Add(_LineGripperSE);
            _Grippers.Add(_LineGripperTop);
            _Grippers.Add(_LineGripperBottom);
            _Grippers.Add(_LineGripperStartUpper);
            _Grippers.Add(_LineGripperStartLower);
            _Grippers.Add(_LineGripperEndUpper);
            _Grippers.Add(_LineGripperEndLower);

            // With the middle line hidden, its parts are collapsed and never added to any group,
            // so later group-wide visibility calls cannot show them again; _OuterGrippers also
            // stays empty.
            if (hideMiddleLine)
            {
                _LineMiddleGrid.Visibility = Visibility.Collapsed;
                _LineGripperStart.Visibility = Visibility.Collapsed;
                _LineGripperEnd.Visibility = Visibility.Collapsed;
                _LineGripperInsideDragArea.Visibility = Visibility.Collapsed;
            }
            else
            {
                _Grippers.Add(_LineGripperStart);
                _Grippers.Add(_LineGripperEnd);
                _Grippers.Add(_LineGripperInsideDragArea);

                _MiddleLineGrippers.Add(_LineGripperStart);
                _MiddleLineGrippers.Add(_LineGripperEnd);
                _MiddleLineGrippers.Add(_LineGripperInsideDragArea);

                _OuterGrippers.Add(_LineGripperStartUpper);
                _OuterGrippers.Add(_LineGripperStartLower);
                _OuterGrippers.Add(_LineGripperEndUpper);
                _OuterGrippers.Add(_LineGripperEndLower);
            }
            // The moniker is registered like a gripper, so dragging its handlers moves the whole
            // line in OnGripperEvent.
            _Grippers.Add(_Moniker);

            _LineGripperStartUpper.ShowAsEmpty();
            _LineGripperStartLower.ShowAsEmpty();
            _LineGripperEndUpper.ShowAsEmpty();
            _LineGripperEndLower.ShowAsEmpty();
            _LineGripperStart.ShowAsEmpty();
            _LineGripperEnd.ShowAsEmpty();

            // These initial orientations are replaced by 270 and 90 degree triangles in the first
            // SynchronizetoWorkingValue call.
            _LineGripperNW.ShowAsSingleTriangle(0);
            _LineGripperNE.ShowAsSingleTriangle(0);
            _LineGripperSW.ShowAsSingleTriangle(180);
            _LineGripperSE.ShowAsSingleTriangle(180);
            _LineGripperTop.EdgeType = GripperEdgeUserControl.GripperEdgeType.TOP_MOVE;
            _LineGripperBottom.EdgeType = GripperEdgeUserControl.GripperEdgeType.BOTTOM_MOVE;

            // Subscribed after all additions so every registered gripper routes to OnGripperEvent;
            // Dispose reverses this with Unsubscribe.
            _Grippers.Subscribe(OnGripperEvent);
            _Moniker.ShowMeaning(_PathRules.Meaning);
            _Moniker.ShowPathType(ROIShapeType.LINE);
            _Moniker.SetTitle(_ToolName);

            // Applied to every registered gripper, including the moniker.
            _Grippers.SetHitTestOpacityAllGrippers(0.0);
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            // The new parent is read from the visual tree. When the control is removed the parent
            // is null, and the grippers keep their previous cursor parent.
            _GripperCursorParent = VisualTreeHelper.GetParent(this) as UIElement;
            if (_GripperCursorParent != null)
            {
                SetCursorGrippersParent(_GripperCursorParent);
            }
            base.OnVisualParentChanged(oldParent);
        }

        /// <summary>
        /// Multiplies the scale factors of this visual and each ancestor. A transform that also
        /// rotates, skews, translates or scales X and Y differently is skipped entirely, not partly
        /// counted. Example: a parent scaled by 2 and a grandparent scaled by 1.5 give 3.
        /// </summary>
        private double GetTotalTransformScale()
        {
            double scale = 1.0d;
            DependencyObject current = (DependencyObject)this;

            do
            {
                Visual currentAsVisual = current as Visual;
                if (currentAsVisual != null)
                {
                    System.Windows.Media.Transform t = VisualTreeHelper.GetTransform(currentAsVisual);
                    if (t != null)
                    {
                        Matrix matrix = t.Value;
                        //Detect the presence of anything other than just scaling
                        if (matrix.M12 == 0d && matrix.M21 == 0d && matrix.OffsetX == 0d && matrix.OffsetY == 0d && matrix.M11 == matrix.M22)
                        {
                            scale *= matrix.M11;
                        }
                    }
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);

            return scale;
        }

        /// <summary>
        /// Projects the drag onto the line's perpendicular and changes the width by twice that
        /// amount, since both edges move symmetrically. Example: line angle 0 and drag (0, 5) give
        /// atan2 of 90 degrees, sin 1 and projection 5, so width 10 becomes 20. A drag of (5, 0)
        /// along the line gives sin 0 and leaves 10 unchanged.
        /// </summary>
        private uint GetIntegerLineWidth(uint startingWidth, double dragDeltaX, double dragDeltaY, double lineAngleDegrees)
        {
            double newWidth = 0;

            double dragDeltaSquared = Math.Pow(dragDeltaX, 2) + Math.Pow(dragDeltaY, 2);
            double angleDegrees = 0;
            double dragDelta = 0;

            // Drags within one unit of the grab point return the starting width unchanged, without
            // passing through ValidateWidth.
            if (dragDeltaSquared <= 1)
            {
                return startingWidth;
            }

            double dragDeltaLength = Math.Sqrt(dragDeltaSquared);

            angleDegrees = (180 * Math.Atan2(dragDeltaY, dragDeltaX) / Math.PI);
            angleDegrees = angleDegrees - lineAngleDegrees;

            dragDelta = dragDeltaLength * Math.Sin(angleDegrees * Math.PI / 180);

            newWidth = startingWidth + (2 * dragDelta);

            // Clamped before the conversion, so a large shrinking drag cannot produce a negative
            // value for Convert.ToUInt32; the conversion then rounds to the nearest integer.
            if (newWidth < 1)
            {
                newWidth = 1;
            }

            return _PathRules.ValidateWidth(Convert.ToUInt32(newWidth));
        }

        protected void FirePropertyChanged(string propertyName)
        {
            // The delegate is read once into a local, so an unsubscribe between the null check and
            // the call cannot null it.
            var evt = PropertyChanged;
            if (evt != null)
            {
                evt(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void FireCursorEvent(ROIElementEventType eventType)
        {

            var evt = CursorEvent;
            if (evt != null)
            {
                evt(this, new ROIElementEventArgs(eventType));
            }
        }

        private void OnXYStatusListValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two property names refresh the marker; other changes on the status list
            // are ignored.
            if (e.PropertyName == "ActualValue" || e.PropertyName == "CursorIndex")
            {
                UpdatePlotCursorIndicator();
            }
        }

        private void SetCursorGrippersParent(UIElement parentUILement)
        {
            // OnVisualParentChanged filters null before calling, so this throw only guards other
            // callers.
            if (parentUILement == null)
            {
                throw new ArgumentNullException("parentUIElement");
            }
            _Grippers.SetCursorParent(parentUILement);
        }

        private void UpdateOuterGrippersVisibility()
        {
            // Example: with GripperSize 8 the outer grippers show only when the width exceeds 10.
            if (_WorkingValue.Width > 1.25*_ZoomLevel.GripperSize)
            {
                _OuterGrippers.SetVisibilityAllGrippers(Visibility.Visible);
            }
            else
            {
                _OuterGrippers.SetVisibilityAllGrippers(Visibility.Collapsed);
            }
        }

        private void UpdateSelectionState()
        {
            // Selected or hovered shapes get selected opacity. Unlocked, every gripper is shown;
            // locked, only the moniker and the top and bottom edges are made visible, and the
            // other grippers keep whatever visibility they had.
            if (_IsROISelected || _IsCursorOver)
            {
                _LineGrid.Visibility = Visibility.Visible;
                _LineGrid.Opacity = ROIConstants.ROI_OPACITY_SELECTED;

                if (_IsLocked)
                {
                    _Moniker.Visibility = Visibility.Visible;
                    _LineGripperTop.Visibility = Visibility.Visible;
                    _LineGripperBottom.Visibility = Visibility.Visible;
                }
                else
                {
                    _Grippers.SetVisibilityAllGrippers(Visibility.Visible);
                }
            }
            else if (_IsToolSelected || !_IsHidden)
            {
                _LineGrid.Visibility = Visibility.Visible;
                _LineGrid.Opacity = ROIConstants.ROI_OPACITY_UNSELECTED;
                _Grippers.SetVisibilityAllGrippers(Visibility.Hidden);
                _Moniker.Visibility = Visibility.Visible;
            }
            else
            {
                // The only branch that hides the line grid; all grippers, including the moniker,
                // are collapsed.
                _LineGrid.Visibility = Visibility.Hidden;
                _Grippers.SetVisibilityAllGrippers(Visibility.Collapsed);
            }

            // Segment thickness grows by the selected scale factor only for tool selection, not
            // for ROI selection or hover.
            double extraThickness = _IsToolSelected ? (ROIConstants.ROI_THICKNESS_SCALE_SELECTED * _ZoomLevel.LineThickness) : _ZoomLevel.LineThickness;
            _LineTopSegment.Height = extraThickness;
            _LineMiddleSegment.Height = extraThickness;
            _LineBottomSegment.Height = extraThickness;
        }

        private void SynchronizetoWorkingValue()
        {
            // Integer division rounds odd widths down, so width 7 draws as 6 and the top and
            // bottom segments sit at whole offsets.
            uint evenWidth = 2 * (WorkingValue.Width / 2);
            double length = WorkingValue.GetSafeLineLength();
            double lineAngleDegrees = WorkingValue.GetLineAngleDegrees();
            double arrowWidth = 2 * _ZoomLevel.LineThickness;
            double arrowLength = 3 * _ZoomLevel.LineThickness;
            double arrowDoubleLength = 2 * arrowLength;

            // Corner gripper inset is one eighth of the length but never less than 20: length 400
            // gives 50, and length 100 gives 20.
            double innerGripperSpacing = length / 8d > 20d ? length / 8d : 20d;
            double gripperDimension = _ZoomLevel.GripperSize + _ZoomLevel.LineThickness;

            // The grid is built unrotated along X. This rotation turns it by the line angle about
            // the point where the middle line starts, arrowWidth + GripperSize from the left edge.
            RotateTransform ROILocationRotateTransform = new RotateTransform(lineAngleDegrees, arrowWidth + _ZoomLevel.GripperSize, 0);
            // Places that start point on WorkingValue.Start. Example: GripperSize 8, LineThickness
            // 2 (arrowWidth 4), Start (100, 50) and Width 10 give a translation of (88, 37).
            TranslateTransform ROILocationTranslateTransform = new TranslateTransform(WorkingValue.Start.X - arrowWidth - _ZoomLevel.GripperSize, WorkingValue.Start.Y - WorkingValue.Width / 2 - _ZoomLevel.GripperSize);
            TransformGroup ROILocationTransformGroup = new TransformGroup();
            ROILocationTransformGroup.Children.Add(ROILocationRotateTransform);
            ROILocationTransformGroup.Children.Add(ROILocationTranslateTransform);

            // Example: length 100, GripperSize 8 and LineThickness 2 give width 100 + 16 + 4 + 12
            // = 132; width 10 gives height 10 + 16 = 26.
            _LineGrid.Width = length + _ZoomLevel.GripperSize * 2 + arrowWidth + arrowDoubleLength;
            _LineGrid.Height = evenWidth + _ZoomLevel.GripperSize * 2;
            _LineGrid.RenderTransform = ROILocationTransformGroup;
            _LineGrid.RenderTransformOrigin = new Point(0, 0.5);


            // Gripper sizes follow the zoom before their margins are set below.
            _Grippers.SetZoomLevel(_ZoomLevel);




            //Setup the middle
            _LineMiddleBox.Width = arrowWidth;
            _LineMiddleBox.Height = arrowWidth;


            _LineMiddleArrow.Width = arrowDoubleLength;
            _LineMiddleArrow.Height = arrowLength;

            _LineMiddleSegment.Margin = new Thickness(arrowWidth, 0, arrowDoubleLength, 0);

            _LineMiddleGrid.Margin = new Thickness(_ZoomLevel.GripperSize, 0, _ZoomLevel.GripperSize, 0);

            //Setup the top
            _LineTopBox.Width = arrowWidth;
            _LineTopBox.Height = arrowWidth;


            _LineTopArrow.Width = arrowDoubleLength;
            _LineTopArrow.Height = arrowLength;

            _LineTopSegment.Margin = new Thickness(arrowWidth, 0, arrowDoubleLength, 0);

            // The top line is pulled up by the even width plus half a line thickness; the bottom
            // line mirrors this through its bottom margin.
            _LineTopGrid.Margin = new Thickness(_ZoomLevel.GripperSize, -(evenWidth + _ZoomLevel.LineThickness * 0.5), _ZoomLevel.GripperSize, 0);

            //Setup the bottom
            _LineBottomBox.Width = arrowWidth;
            _LineBottomBox.Height = arrowWidth;


            _LineBottomArrow.Width = arrowDoubleLength;
            _LineBottomArrow.Height = arrowLength;

            _LineBottomSegment.Margin = new Thickness(arrowWidth, 0, arrowDoubleLength, 0);

            _LineBottomGrid.Margin = new Thickness(_ZoomLevel.GripperSize, 0, _ZoomLevel.GripperSize, -(evenWidth + _ZoomLevel.LineThickness * 0.5));

            //Reposition the moniker
            _Moniker.Y = -_ZoomLevel.LineThickness + _ZoomLevel.GripperSize;
            // Centres the moniker horizontally over the drawn line, offset by the left gripper
            // margin.
            _Moniker.X = (_WorkingValue.GetSafeLineLength() + arrowWidth + arrowLength) / 2 + _ZoomLevel.GripperSize;

            _LineGripperStartUpper.Margin = new Thickness(0, evenWidth, 0, 0);
            _LineGripperEndUpper.Margin = new Thickness(0, evenWidth, 0, 0);

            _LineGripperStartLower.Margin = new Thickness(0, 0, 0, evenWidth);
            _LineGripperEndLower.Margin = new Thickness(0, 0, 0, evenWidth);

            //Reposition the gravity well dots
            _LineGripperNW.Margin = new Thickness(innerGripperSpacing, -(evenWidth + gripperDimension), 0, 0);
            _LineGripperNE.Margin = new Thickness(0, -(evenWidth + gripperDimension), innerGripperSpacing, 0);
            _LineGripperSW.Margin = new Thickness(innerGripperSpacing, 0, 0, -(evenWidth + gripperDimension));
            _LineGripperSE.Margin = new Thickness(0, 0, innerGripperSpacing, -(evenWidth + gripperDimension));

            _LineGripperTop.Margin = new Thickness(0, -(evenWidth + _ZoomLevel.LineThickness * 0.5), 0, 0);
            _LineGripperBottom.Margin = new Thickness(0, 0, 0, -(evenWidth + _ZoomLevel.LineThickness * 0.5));

            // The middle drag area is twice the edge gripper's thickness, so the whole line can be
            // grabbed near its centre.
            _LineGripperInsideDragArea.Height = _ZoomLevel.LineThickness * GripperEdgeUserControl.GRIPPER_THICKNESS_MULTIPLIER * 2.0;

            _LineCursorMarker.Height = _ZoomLevel.GripperSize;
            _LineCursorMarker.Width = _ZoomLevel.LineThickness;

            // Corner glyphs switch between dual and single triangles depending on whether the
            // width is above the rules' minimum; this runs on every relayout, so the glyphs follow
            // each drag.
            if (_WorkingValue.Width > _PathRules.MinimumWidth)
            {
                _LineGripperNW.ShowAsDualTriangle(270);
                _LineGripperNE.ShowAsDualTriangle(270);
                _LineGripperSW.ShowAsDualTriangle(90);
                _LineGripperSE.ShowAsDualTriangle(90);
            }
            else
            {
                _LineGripperNW.ShowAsSingleTriangle(270);
                _LineGripperNE.ShowAsSingleTriangle(270);
                _LineGripperSW.ShowAsSingleTriangle(90);
                _LineGripperSE.ShowAsSingleTriangle(90);
            }
        }

        private void UpdatePresentationColors()
        {
            Brush textBrush = ROIConstants.ROI_TOOL_TEXT_BRUSH;
            // Every line part uses the pass/fail brush; the selected brush reaches only the
            // grippers, through SetColorScheme.
            Brush passFailBrush = _ToolPassFailState ? ROIConstants.ROI_TOOL_PASSED_BRUSH : ROIConstants.ROI_TOOL_FAILED_BRUSH;
            Brush lineBrush = _IsToolSelected ? ROIConstants.ROI_TOOL_SELECTED_BRUSH : passFailBrush;

            _LineMiddleSegment.Fill = passFailBrush;
            _LineMiddleBox.Fill = passFailBrush;
            _LineMiddleArrowHead.Fill = passFailBrush;

            _LineTopSegment.Fill = passFailBrush;
            _LineTopBox.Fill = passFailBrush;
            _LineTopArrowHead.Fill = passFailBrush;

            _LineBottomSegment.Fill = passFailBrush;
            _LineBottomBox.Fill = passFailBrush;
            _LineBottomArrowHead.Fill = passFailBrush;

            // The plot cursor marker always uses the teach brush, independent of pass/fail state.
            _LineCursorMarker.Fill = ROIConstants.ROI_TOOL_TEACH_BRUSH;

            _Grippers.SetColorScheme(lineBrush, textBrush);
        }

        private void UpdateMoniker()
        {

            // Writes the name straight into the moniker's text block; the constructor's SetTitle
            // call ran while the name was still empty.
            _Moniker._MonikerTextBlock.Text = _ToolName;
            _Moniker.Visibility = _MonikerVisibility;
        }

        private void UpdatePlotCursorIndicator()
        {
            if (_XYStatusListValue != null)
            {
                // The marker is shown only for a non-empty list with an index inside it; -1, as
                // set on deselection, collapses it.
                if (_XYStatusListValue.ActualValue.Count > 0 && _XYStatusListValue.CursorIndex >= 0 && _XYStatusListValue.CursorIndex < _XYStatusListValue.ActualValue.Count)
                {
                    double arrowWidth = 2 * _ZoomLevel.LineThickness;
                    // Measured from the grid's left edge to where the middle line starts. Example:
                    // GripperSize 8 and LineThickness 2 with point x 30 give a left margin of 42.
                    double xOffset = _ZoomLevel.GripperSize + arrowWidth;
                    xOffset = xOffset + _XYStatusListValue.ActualValue[_XYStatusListValue.CursorIndex].x;

                    _LineCursorGrid.Margin = new Thickness(xOffset, 0, 0, 0);
                    _LineCursorGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    _LineCursorGrid.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                _LineCursorGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void OnGripperEvent(object sender, GripperEventArgs args)
        {
            // Overwrites the shared static list, so each instance's call replaces the previous
            // entry.
            _GripperEventTypes.Clear();
            _GripperEventTypes.Add(args.EventType);
            switch (args.EventType)
            {
                // Hover is only tracked in SHOW_ALL_VISIBLE mode, and the selection state is
                // refreshed only when not already selected, since a selected shape is already
                // shown fully.
                case GripperEventType.CURSOR_OVER:
                    ((GripperHandler)sender).UpdateResizeCursor(_WorkingValue.GetLineAngleDegrees());
                    if (_GlobalVisibility == GlobalVisibilityType.SHOW_ALL_VISIBLE)
                    {
                        _IsCursorOver = true;
                        if (!_IsROISelected)
                        {
                            UpdateSelectionState();
                        }
                    }
                    ShowGripperSymbols(false);
                    break;

                case GripperEventType.LOST_FOCUS:

                    if (_GlobalVisibility == GlobalVisibilityType.SHOW_ALL_VISIBLE)
                    {
                        _IsCursorOver = false;
                        if (!_IsROISelected)
                        {
                            UpdateSelectionState();
                        }
                    }
                    HideGripperSymbols();
                    break;

                case GripperEventType.CURSOR_EXIT:
                    if (_GlobalVisibility == GlobalVisibilityType.SHOW_ALL_VISIBLE)
                    {
                        _IsCursorOver = false;
                        if (!_IsROISelected && _GlobalVisibility == GlobalVisibilityType.SHOW_ALL_VISIBLE)
                        {
                            UpdateSelectionState();
                        }
                    }
                    // Symbols stay visible while the moniker holds keyboard focus, so leaving with
                    // the mouse does not hide them during keyboard editing.
                    if (!_Moniker.IsKeyboardFocusWithin)
                    {
                        HideGripperSymbols();
                    }

                    break;

                // Order matters. IsROISelected is set before _IsROIBeingSelected is raised, so
                // this write takes effect; the flag then blocks listener writes during SELECTED.
                // The snapshot is taken afterwards, so any change listeners make to the value is
                // included.
                case GripperEventType.CURSOR_GRABBED:
                    ((GripperHandler)sender).UpdateResizeCursor(_WorkingValue.GetLineAngleDegrees());

                    IsROISelected = true;
                    SetKeyboardFocusableElement(_Moniker);

                    _IsROIBeingSelected = true;
                    FireCursorEvent(ROIElementEventType.SELECTED);
                    _IsROIBeingSelected = false;
                    _GripperStartingLine = new ROILine(_WorkingValue);
                    ShowGripperSymbols(true);
                    break;
                case GripperEventType.CURSOR_DRAGGING:
                case GripperEventType.CURSOR_RELEASED:
                    // Locked shapes and drags without a preceding grab change nothing; in the
                    // locked case the snapshot is not cleared on release.
                    if (_IsLocked || _GripperStartingLine == null)
                    {
                        break;
                    }
                    bool sendEvent = args.EventType == GripperEventType.CURSOR_RELEASED;

                    // Start-side grippers move only the start point, which is validated against
                    // the unchanged end.
                    if (sender == _LineGripperStart.GripperHandler || sender == _LineGripperStartUpper.GripperHandler || sender == _LineGripperStartLower.GripperHandler)
                    {
                        //dragged start point
                        ROILine draggedStartPointLine = new ROILine();
                        draggedStartPointLine.Start.X = _GripperStartingLine.Start.X + args.CursorDeltaX;
                        draggedStartPointLine.Start.Y = _GripperStartingLine.Start.Y + args.CursorDeltaY;
                        draggedStartPointLine.End.X = _GripperStartingLine.End.X;
                        draggedStartPointLine.End.Y = _GripperStartingLine.End.Y;
                        draggedStartPointLine.Width = _GripperStartingLine.Width;

                        draggedStartPointLine.Start.Set(_PathRules.ValidateStartPoint(draggedStartPointLine.Start, draggedStartPointLine.End));

                        _WorkingValue.Set(draggedStartPointLine);
                    }
                    else if (sender == _LineGripperEnd.GripperHandler || sender == _LineGripperEndUpper.GripperHandler || sender == _LineGripperEndLower.GripperHandler)
                    {
                        //dragged end point
                        ROILine draggedEndPointLine = new ROILine();
                        draggedEndPointLine.Start.X = _GripperStartingLine.Start.X;
                        draggedEndPointLine.Start.Y = _GripperStartingLine.Start.Y;
                        draggedEndPointLine.End.X = _GripperStartingLine.End.X + args.CursorDeltaX;
                        draggedEndPointLine.End.Y = _GripperStartingLine.End.Y + args.CursorDeltaY;
                        draggedEndPointLine.Width = _GripperStartingLine.Width;

                        draggedEndPointLine.End.Set(_PathRules.ValidateEndPoint(draggedEndPointLine.Start, draggedEndPointLine.End));

                        _WorkingValue.Set(draggedEndPointLine);
                    }
                    else if (sender == _LineGripperNW.GripperHandler || sender == _LineGripperNE.GripperHandler)
                    {
                        //dragged ne corner
                        ROILine draggedNeCornerLine = new ROILine();
                        draggedNeCornerLine.Start.X = _GripperStartingLine.Start.X;
                        draggedNeCornerLine.Start.Y = _GripperStartingLine.Start.Y;
                        draggedNeCornerLine.End.X = _GripperStartingLine.End.X;
                        draggedNeCornerLine.End.Y = _GripperStartingLine.End.Y;
                        draggedNeCornerLine.Width = GetIntegerLineWidth(_GripperStartingLine.Width, -args.CursorDeltaX, -args.CursorDeltaY, draggedNeCornerLine.GetLineAngleDegrees());

                        _WorkingValue.Set(draggedNeCornerLine);
                        UpdateOuterGrippersVisibility();
                    }
                    else if (sender == _LineGripperSW.GripperHandler || sender == _LineGripperSE.GripperHandler)
                    {
                        //dragged se corner
                        ROILine draggedSeCornerLine = new ROILine();
                        draggedSeCornerLine.Start.X = _GripperStartingLine.Start.X;
                        draggedSeCornerLine.Start.Y = _GripperStartingLine.Start.Y;
                        draggedSeCornerLine.End.X = _GripperStartingLine.End.X;
                        draggedSeCornerLine.End.Y = _GripperStartingLine.End.Y;
                        draggedSeCornerLine.Width = GetIntegerLineWidth(_GripperStartingLine.Width, args.CursorDeltaX, args.CursorDeltaY, draggedSeCornerLine.GetLineAngleDegrees());

                        _WorkingValue.Set(draggedSeCornerLine);
                        UpdateOuterGrippersVisibility();
                    }
                    else if (sender == _LineGripperInsideDragArea.GripperHandler || sender == _LineGripperTop.GripperHandler || sender == _LineGripperBottom.GripperHandler ||
                             sender == _Moniker.GripperHandler || sender == _Moniker.GripperHandlerShapeType || sender == _Moniker.GripperHandlerAddRemoveIcon)
                    {
                        //dragged whole line
                        ROILine draggedLine = new ROILine();
                        draggedLine.Start.X = _GripperStartingLine.Start.X + args.CursorDeltaX;
                        draggedLine.Start.Y = _GripperStartingLine.Start.Y + args.CursorDeltaY;
                        draggedLine.End.X = _GripperStartingLine.End.X + args.CursorDeltaX;
                        draggedLine.End.Y = _GripperStartingLine.End.Y + args.CursorDeltaY;
                        draggedLine.Width = _GripperStartingLine.Width;

                        ROILine validatedLine = _PathRules.ValidateMoveShape(draggedLine);

                        _WorkingValue.Set(validatedLine);
                    }

                    // Runs for every sender. A sender not matched above leaves the value unchanged
                    // but still relays out and raises WorkingValue.
                    SynchronizetoWorkingValue();
                    FirePropertyChanged("WorkingValue");
                    // Only the release sends EDITED and clears the snapshot, so intermediate drags
                    // update the view and WorkingValue listeners without reporting an edit.
                    if (sendEvent)
                    {
                        FireCursorEvent(ROIElementEventType.EDITED);
                        _GripperStartingLine = null;
                    }
                    break;
                case GripperEventType.CURSOR_CLICKED:
                    if (sender == _Moniker.GripperHandlerPreviousShape)
                    {
                        // Shape cycling is offered only when the rules allow more than one path
                        // type.
                        if (_PathRules.AllowedPaths.Count > 1)
                        {
                            FireCursorEvent(ROIElementEventType.PREVIOUS_SHAPE_SELECTED);
                        }
                    }
                    else if (sender == _Moniker.GripperHandlerNextShape)
                    {
                        if (_PathRules.AllowedPaths.Count > 1)
                        {
                            FireCursorEvent(ROIElementEventType.NEXT_SHAPE_SELECTED);
                        }
                    }
                    else if (sender == _Moniker.GripperHandlerAddRemoveIcon)
                    {
                        FireCursorEvent(ROIElementEventType.ADD_REMOVE_SHAPE_SELECTED);
                    }
                    // Any click ends a pending drag, so a later drag event without a new grab is
                    // ignored.
                    _GripperStartingLine = null;
                    break;
                case GripperEventType.CURSOR_ENTER:
                    break;
            }
        }


        private void ShowGripperSymbols(bool setOpacity)
        {
            // Covers the endpoint, outer and corner grippers, but not the top, bottom or inside
            // drag area. setOpacity is true only when called from a grab.
            if (!_IsLocked)
            {
                _LineGripperNW.ShowGripperSymbols(false, setOpacity);
                _LineGripperSW.ShowGripperSymbols(false, setOpacity);
                _LineGripperNE.ShowGripperSymbols(false, setOpacity);
                _LineGripperSE.ShowGripperSymbols(false, setOpacity);
                _LineGripperStartUpper.ShowGripperSymbols(false, setOpacity);
                _LineGripperStartLower.ShowGripperSymbols(false, setOpacity);
                _LineGripperStart.ShowGripperSymbols(false, setOpacity);
                _LineGripperEndUpper.ShowGripperSymbols(false, setOpacity);
                _LineGripperEndLower.ShowGripperSymbols(false, setOpacity);
                _LineGripperEnd.ShowGripperSymbols(false, setOpacity);
            }
        }

        private void HideGripperSymbols()
        {
            // Skipped when locked, matching ShowGripperSymbols, so locked shapes never toggle
            // these symbols.
            if (!_IsLocked)
            {
                _LineGripperNW.HideGripperSymbols();
                _LineGripperSW.HideGripperSymbols();
                _LineGripperNE.HideGripperSymbols();
                _LineGripperSE.HideGripperSymbols();
                _LineGripperStartUpper.HideGripperSymbols();
                _LineGripperStartLower.HideGripperSymbols();
                _LineGripperStart.HideGripperSymbols();
                _LineGripperEndUpper.HideGripperSymbols();
                _LineGripperEndLower.HideGripperSymbols();
                _LineGripperEnd.HideGripperSymbols();
            }
        }
    }
}
