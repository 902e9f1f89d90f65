/*
 * Shows a region of interest as a rectangle in WPF and lets the user move, resize and, when the
 * rules allow, rotate it with grippers placed around it. The constructor copies the shape rules,
 * subscribes to every gripper handler and aligns the transforms with the starting value. Each
 * gripper event arrives at OnGripperEvent. A grab saves a copy of the rectangle and the cursor
 * point. Each drag or release rebuilds the rectangle from that copy through UpdateWorkingValue or
 * UpdateWorkingAngle, keeps it inside the rules, stores it in _WorkingValue, calls
 * SynchronizetoWorkingValue to move the visuals and raises a WorkingValue property change.
 */
namespace BelveTor.ControlLibrary.UserControls
{
  using System;
  using System.Windows;
  using System.Windows.Media;
  using System.Collections.Generic;
  using BelveTor.Model.Dictionary;
  using BelveTor.Model.Common;
  using BelveTor.Model.Values;

  /// <summary>
  /// Interaction logic for ROIShapeRectangleUserControl.xaml.
  /// </summary>
  public partial class ROIShapeRectangleUserControl : ROIBaseUserControl
  {
    #region Fields
    /// <summary>
    /// Static, so one list is shared by every instance. Each OnGripperEvent call clears it and adds
    /// the current event type, so after a handler runs it holds exactly one entry.
    /// </summary>
    private static List<GripperEventType> _GripperEventTypes = new List<GripperEventType>();

    // The _GripperCursorParent is the UI element that won't scale, but translate through the main view.
    private UIElement _GripperCursorParent = null;

    // The _GripperStartingRectangle is used to keep track of the original size of the ROI shape rectangle,
    // before a gripper resizes it. It is also used to hold the the ROI shape rectangle's 
    // starting angle during a rotation operation.
    private ROIRectangle _GripperStartingRectangle = null;

    // The _GripperStartingCursor is used to keep track of the original position of the cursor
    // when a gripper grabs.
    private Point _GripperStartingCursor = new Point(0, 0);
    #endregion

    #region Properties
    /// <summary>
    /// Holds the translate transform followed by the rotate transform. The same group instance is
    /// handed to the inside drag area in ConfigureUIElements.
    /// </summary>
    public TransformGroup TransformGroup
    {
      get { return this._TransformGroup; }
    }
    #endregion

    #region Constructors
    public ROIShapeRectangleUserControl
    (
      ROIShapeRules initialShapeRules,
      ROIRectangle initialValue,
	    bool isLocked
    )
    {
      // Must run before anything below, because the named XAML elements and grippers only exist
      // once it has run.
      this.InitializeComponent();

      if (initialShapeRules == null)
      {
        throw new ArgumentNullException("shapeRules");
      }

      if (initialValue == null)
      {
        throw new ArgumentNullException("initialValue");
      }

      // The field is readonly, so the rules are copied into the existing instance instead of being
      // replaced.
      this._ShapeRules.Copy(initialShapeRules);

      // Rotation is enabled only when the allowed rotation range is not empty. For example,
      // minimum and maximum both 0 means not rotatable, and the NE and SW grippers then resize
      // instead of rotate.
      if (this._ShapeRules.MaximumRotationDegrees == this._ShapeRules.MinimumRotationDegrees)
      {
        base._IsRotatable = false;
      }
      else
      {
        base._IsRotatable = true;
      }

      // Order matters: a TransformGroup applies its children in sequence, so the rectangle is
      // moved to Corner first and then rotated about the CenterX/CenterY set in
      // SynchronizetoWorkingValue.
      this._TransformGroup.Children.Add(this._TranslateTransform);
      this._TransformGroup.Children.Add(this._RotateTransform);

      this._ROIShapeGrid.RenderTransform = this._TransformGroup;

      // The anchor turns by the same angle as the rectangle. OnGripperEvent uses it to convert
      // cursor deltas between screen axes and the rectangle's own width and height axes.
      this.TransRotationAnchor.RenderTransform = this._RotationAnchorTransform;

      this._WorkingValue.Set(initialValue);

      // Set before ConfigureUIElements, which picks cursors, edge types and shape selector
      // visibility from the lock state.
      base._IsLocked = isLocked;

      this.ConfigureUIElements();

      // Runs last, so the transforms and gripper glyphs match the starting value before first
      // render.
      this.SynchronizetoWorkingValue();
    }
    #endregion

    #region UIElement Overrides
    public override void Dispose()
    {
      base.Dispose();

      this.UpdateSelectionState();
      this.UpdateMoniker();

      // Detaches the same thirteen handlers that ConfigureUIElements subscribed.
      this._GripperEdgeTop.GripperHandler.GripperEvent -= this.OnGripperEvent;
      this._GripperEdgeBottom.GripperHandler.GripperEvent -= this.OnGripperEvent;
      this._GripperEdgeLeft.GripperHandler.GripperEvent -= this.OnGripperEvent;
      this._GripperEdgeRight.GripperHandler.GripperEvent -= this.OnGripperEvent;
      this._GripperInsideDragArea.GripperHandler.GripperEvent -= this.OnGripperEvent;
      this._GripperNW.GripperHandler.GripperEvent -= this.OnGripperEvent;
      this._GripperNE.GripperHandler.GripperEvent -= this.OnGripperEvent;
      this._GripperSW.GripperHandler.GripperEvent -= this.OnGripperEvent;
      this._GripperSE.GripperHandler.GripperEvent -= this.OnGripperEvent;
      this._Moniker.GripperHandler.GripperEvent -= this.OnGripperEvent;
      this._Moniker.GripperHandlerPreviousShape.GripperEvent -= this.OnGripperEvent;
      this._Moniker.GripperHandlerNextShape.GripperEvent -= this.OnGripperEvent;
      this._Moniker.GripperHandlerAddRemoveIcon.GripperEvent -= this.OnGripperEvent;
    }

    protected override void OnVisualParentChanged(DependencyObject oldParent)
    {
      // Re-read on every parent change. If the control was removed from the tree the result is
      // null, and the grippers keep their previous cursor parent.
      this._GripperCursorParent = VisualTreeHelper.GetParent(this) as UIElement;

      if (this._GripperCursorParent != null)
      {
        /* We use the parent to get mouse cursor messages because the CursorDrag
         * messages can become uncoupled from the element. If the GripperHandler
         * instances get their mouse coordinates from the handler's parent element,
         * then CursorDrag messages always come. */
        this.SetCursorGrippersParent(this._GripperCursorParent);
      }

      base.OnVisualParentChanged(oldParent);
    }
    #endregion

    #region Shape Control
    public override void CounterRotate(double angle)
    {
    }
    #endregion

    #region Properties
    /// <summary>
    /// Get or set whether the AddIcon is visible.
    /// </summary>
    public override bool AddIconIsVisible
  {
    get
    { 
      // Forwards to the moniker, which owns the icon.
      return this._Moniker.AddIconIsVisible; 
    }
  
  set
    { 
      this._Moniker.AddIconIsVisible = value; 
    }
  }

  /// <summary>
    /// Get or set whether the RemoveIcon is visible.
    /// </summary>
    public bool RemoveIconIsVisible
  {
    get
    { 
      return this._Moniker.RemoveIconIsVisible; 
    }
  
  set
    { 
      this._Moniker.RemoveIconIsVisible = value; 
    }
  }

  /// <summary>
    /// Use to set the size for the UI elements that are contained by this control.
    /// </summary>
    public override ZoomLevels.Entry ZoomEntry
    {
      set
      {
        // Stored before the layout below because UpdateSelectionState reads
        // _ZoomLevel.LineThickness to set the stroke width.
        this._ZoomLevel = value;

        // Corner grippers overhang the rectangle by this amount. For example, GripperSize 12 and
        // LineThickness 2 give 10 units outward on both outer sides.
        double iconCursorAreaWidth = value.GripperSize - value.LineThickness;
        // Half the line width plus half the thickened edge-gripper width. With LineThickness 2
        // this is 1 + GRIPPER_THICKNESS_MULTIPLIER, which centres each edge gripper on the stroke.
        double gripperCursorThicknessOffset = (value.LineThickness * 0.5) + (value.LineThickness * GripperEdgeUserControl.GRIPPER_THICKNESS_MULTIPLIER * 0.5);

        this._ROIShapeEdge.StrokeThickness = value.LineThickness;
        // The negative margin pushes the outline outward by one line width, so the stroke sits
        // outside the grid's area.
        this._ROIShapeEdge.Margin = new Thickness(-value.LineThickness, -value.LineThickness, -value.LineThickness, -value.LineThickness);

        this._Grippers.SetZoomLevel(value);

        this._GripperEdgeLeft.Margin = new Thickness(-gripperCursorThicknessOffset, 0, 0, 0);
        this._GripperEdgeTop.Margin = new Thickness(0, -gripperCursorThicknessOffset, 0, 0);
        this._GripperEdgeRight.Margin = new Thickness(0, 0, -gripperCursorThicknessOffset, 0);
        this._GripperEdgeBottom.Margin = new Thickness(0, 0, 0, -gripperCursorThicknessOffset);
        this._GripperNW.Margin = new Thickness(-iconCursorAreaWidth, -iconCursorAreaWidth, 0, 0);
	      this._GripperNE.Margin = new Thickness(0, -iconCursorAreaWidth, -iconCursorAreaWidth, 0);
	      this._GripperSW.Margin = new Thickness(-iconCursorAreaWidth, 0, 0, -iconCursorAreaWidth);
	      this._GripperSE.Margin = new Thickness(0, 0, -iconCursorAreaWidth, -iconCursorAreaWidth);

        // Lifts the moniker one line width above the top edge.
        this._Moniker.Y = -value.LineThickness;

        // Reapplies visibility and also overwrites the StrokeThickness set above with the
        // thickness for the current selection.
        this.UpdateSelectionState();
      }
    }

    /// <summary>
    /// Use to get / set the ROIRectangle value during manipulation.
    /// </summary>
    public BelveTor.Model.Common.ROIShape WorkingValue
    {
      get
      {
        // Returns the live field instance, not a copy. Changing it directly skips
        // SynchronizetoWorkingValue and the property change.
        return this._WorkingValue;
      }

      set
      {
        // Values that are null or not an ROIRectangle are ignored without error.
        ROIRectangle value2ROIRectangle = value as ROIRectangle;

        // An equal value causes no re-sync and no PropertyChanged, so repeated identical drags
        // stay quiet.
        if ((value2ROIRectangle != null) && (!this._WorkingValue.Equals(value2ROIRectangle)))
        {
          this._WorkingValue.Set(value2ROIRectangle);
          this.SynchronizetoWorkingValue();
          this.FirePropertyChanged("WorkingValue");
        }
      }
    }
    #endregion

    #region Voodoo
    private void ConfigureUIElements()
    {
      // Ten entries, the moniker included, so the collection-wide visibility, zoom and colour
      // calls below reach it as well.
      this._Grippers.Add(this._GripperEdgeTop);
      this._Grippers.Add(this._GripperEdgeBottom);
      this._Grippers.Add(this._GripperEdgeLeft);
      this._Grippers.Add(this._GripperEdgeRight);
      this._Grippers.Add(this._GripperNW);
      this._Grippers.Add(this._GripperNE);
      this._Grippers.Add(this._GripperSW);
      this._Grippers.Add(this._GripperSE);
      this._Grippers.Add(this._GripperInsideDragArea);
      this._Grippers.Add(this._Moniker);

      this._GripperEdgeTop.GripperHandler.GripperEvent += this.OnGripperEvent;
      this._GripperEdgeBottom.GripperHandler.GripperEvent += this.OnGripperEvent;
      this._GripperEdgeLeft.GripperHandler.GripperEvent += this.OnGripperEvent;
      this._GripperEdgeRight.GripperHandler.GripperEvent += this.OnGripperEvent;
      this._GripperInsideDragArea.GripperHandler.GripperEvent += this.OnGripperEvent;
      this._GripperNW.GripperHandler.GripperEvent += this.OnGripperEvent;
      this._GripperNE.GripperHandler.GripperEvent += this.OnGripperEvent;
      this._GripperSW.GripperHandler.GripperEvent += this.OnGripperEvent;
      this._GripperSE.GripperHandler.GripperEvent += this.OnGripperEvent;
      this._Moniker.GripperHandler.GripperEvent += this.OnGripperEvent;
      this._Moniker.GripperHandlerPreviousShape.GripperEvent += this.OnGripperEvent;
      this._Moniker.GripperHandlerNextShape.GripperEvent += this.OnGripperEvent;
      this._Moniker.GripperHandlerAddRemoveIcon.GripperEvent += this.OnGripperEvent;



      // A locked ROI can only be selected: its drag area and moniker get a finger cursor and the
      // edges get no EdgeType. Drag handling in OnGripperEvent stops early when locked.
      if (this._IsLocked)
      {
        this._GripperInsideDragArea.GripperHandler.CursorShape = GripperHandler.CursorShapeType.FINGER;
        this._Moniker.GripperHandler.CursorShape = GripperHandler.CursorShapeType.FINGER;
      }
      else
      {
        this._GripperEdgeTop.EdgeType = GripperEdgeUserControl.GripperEdgeType.TOP;
        this._GripperEdgeBottom.EdgeType = GripperEdgeUserControl.GripperEdgeType.BOTTOM;
        this._GripperEdgeLeft.EdgeType = GripperEdgeUserControl.GripperEdgeType.LEFT;
        this._GripperEdgeRight.EdgeType = GripperEdgeUserControl.GripperEdgeType.RIGHT;
      }

      // Masks get a translucent fill and a dashed outline. UpdateSelectionState later switches the
      // fill according to tool selection.
      if (this._ShapeRules.Meaning == ROIMeaningType.Mask)
      {
        this._MaskFill.Visibility = Visibility.Visible;
        this._MaskFill.Opacity = ROIConstants.MASK_OPACITY_SELECTED;
        this._ROIShapeEdge.StrokeDashArray = ROIConstants.ROI_MASK_STROKE_DASH;
      }
      else
      {
        this._MaskFill.Visibility = Visibility.Hidden;
      }

      this._ROIShapeGrid.Children.Add(this._Moniker);
      this._Moniker.ShowMeaning(this._ShapeRules.Meaning);
      this._Moniker.SetTitle(this._ToolName);
      // Shape switching is offered only when the ROI is unlocked and the rules list more than one
      // allowed shape. The click handlers check the same count.
      this._Moniker.ShapeSelectorIsVisible = (!this._IsLocked) && (this._ShapeRules.AllowedShapes.Count > 1);

      this._Grippers.SetHitTestOpacityAllGrippers(0);
      // Gives the drag area the same transform group, so it follows the rectangle's position and
      // rotation.
      this._GripperInsideDragArea.TransformGroup = this._TransformGroup;
    }

    /// <summary>
    /// Set the element which parents all the gripper cursors instances.
    /// </summary>
    private void SetCursorGrippersParent(UIElement parentUILement)
    {
      // Only reached with a non-null parent from OnVisualParentChanged, so this throw guards
      // direct calls.
      if (parentUILement == null)
      {
        throw new ArgumentNullException("parentUIElement");
      }

      // Covers the same thirteen handlers that receive GripperEvent subscriptions.
      this._GripperEdgeTop.GripperHandler.SetCursorParent(parentUILement);
      this._GripperEdgeBottom.GripperHandler.SetCursorParent(parentUILement);
      this._GripperEdgeLeft.GripperHandler.SetCursorParent(parentUILement);
      this._GripperEdgeRight.GripperHandler.SetCursorParent(parentUILement);
      this._GripperInsideDragArea.GripperHandler.SetCursorParent(parentUILement);
      this._GripperNW.GripperHandler.SetCursorParent(parentUILement);
      this._GripperNE.GripperHandler.SetCursorParent(parentUILement);
      this._GripperSW.GripperHandler.SetCursorParent(parentUILement);
      this._GripperSE.GripperHandler.SetCursorParent(parentUILement);
      this._Moniker.GripperHandler.SetCursorParent(parentUILement);
      this._Moniker.GripperHandlerPreviousShape.SetCursorParent(parentUILement);
      this._Moniker.GripperHandlerNextShape.SetCursorParent(parentUILement);
      this._Moniker.GripperHandlerAddRemoveIcon.SetCursorParent(parentUILement);
    }

    protected override void UpdateSelectionState()
    {
      // There are three tiers. If the ROI is selected or hovered, it is fully shown. If the tool
      // is selected or the ROI is not hidden, it is shown dimmed with grippers off. Otherwise it
      // is collapsed.
      if (this._IsROISelected || this._IsCursorOver)
      {
        this._ROIShapeGrid.Visibility = Visibility.Visible;
        this._ROIShapeGrid.Opacity = ROIConstants.ROI_OPACITY_SELECTED;

        // When locked, the moniker and drag area are the only interactive parts. The other
        // grippers keep whatever visibility they had.
        if (this._IsLocked)
        {
          this._Moniker.Visibility = Visibility.Visible;
          this._GripperInsideDragArea.Visibility = Visibility.Visible;
        }
        else
        {
          this._Grippers.SetVisibilityAllGrippers(Visibility.Visible);
        }
      }
      else if ((this.IsToolSelected) || (!this._IsHidden))
      {
        this._ROIShapeGrid.Visibility = Visibility.Visible;
        this._ROIShapeGrid.Opacity = ROIConstants.ROI_OPACITY_UNSELECTED;

        if (this._IsLocked)
        {
          this._Grippers.SetVisibilityAllGrippers(Visibility.Collapsed);
          this._GripperInsideDragArea.Visibility = Visibility.Collapsed;
        }
        else
        {
          this._Grippers.SetVisibilityAllGrippers(Visibility.Hidden);
        }

        // Among dimmed ROIs, only Central and Unknown meanings keep their label showing.
        if ((this._ShapeRules.Meaning == ROIMeaningType.Central) || (this._ShapeRules.Meaning == ROIMeaningType.Unknown))
        {
          this._Moniker.Visibility = Visibility.Visible;
        }
      }
      else
      {
        this._ROIShapeGrid.Visibility = Visibility.Collapsed;
        this._Grippers.SetVisibilityAllGrippers(Visibility.Collapsed);
      }

      // Masks and ROIs of unselected tools use the plain line width. Others get the selected scale
      // applied to the zoom's line width.
      if ((this._ShapeRules.Meaning == ROIMeaningType.Mask) || (!this.IsToolSelected))
      {
        this._ROIShapeEdge.StrokeThickness = this._ZoomLevel.LineThickness;
      }
      else
      {
        this._ROIShapeEdge.StrokeThickness = (ROIConstants.ROI_THICKNESS_SCALE_SELECTED * this._ZoomLevel.LineThickness);
      }

      // Overrides the visibility set in ConfigureUIElements: the mask fill shows only while its
      // tool is selected.
      this._MaskFill.Visibility = ((this._ShapeRules.Meaning == ROIMeaningType.Mask) && (this.IsToolSelected)) ? Visibility.Visible : Visibility.Hidden;

      // Applied last, so a TeachPaint ROI of an unselected tool is collapsed whatever the earlier
      // branches decided.
      if (this._ShapeRules.Meaning == ROIMeaningType.TeachPaint)
      {
        if (this.IsToolSelected)
        {
          this._MainGrid.Visibility = Visibility.Visible;
        }
        else
        {
          this._MainGrid.Visibility = Visibility.Collapsed;
          this._Grippers.SetVisibilityAllGrippers(Visibility.Collapsed);
        }
      }
    }

    private void UpdateWorkingAngle(Point cursorPoint, bool cursorReleased = false)
    {
      ROIRectangle updatedRectangle = null;
      XYPoint startingCenter = null;
      double startingDeltaX = 0;
      double startingDeltaY = 0;
      double startingCursorAngle = 0;
      double currentDeltaX = 0;
      double currentDeltaY = 0;
      double currentCursorAngle = 0;
      double deltaAngle = 0;

      // Without a grab there is no start angle to measure from, so the call does nothing.
      if (this._GripperStartingRectangle == null)
      {
        return;
      }

      // Works on a copy of the grab snapshot, so each drag step measures from the grab and errors
      // do not build up between events.
      updatedRectangle = new ROIRectangle(this._GripperStartingRectangle);

      startingCenter = updatedRectangle.Center;

      // Get the angle between the point and the vector to the starting point.
      startingDeltaX = this._GripperStartingCursor.X - startingCenter.X;
      startingDeltaY = this._GripperStartingCursor.Y - startingCenter.Y;

      // Atan2 gives the direction from the centre to the cursor, converted from radians to degrees
      // in the range -180 to 180.
      startingCursorAngle = (180.0d * Math.Atan2(startingDeltaY, startingDeltaX)) / Math.PI;

      // Get the angle between the point and the vector to the current point.
      currentDeltaX = cursorPoint.X - startingCenter.X;
      currentDeltaY = cursorPoint.Y - startingCenter.Y;

      currentCursorAngle = (180.0d * Math.Atan2(currentDeltaY, currentDeltaX)) / Math.PI;

      deltaAngle = currentCursorAngle - startingCursorAngle;

      // Brings the turn into -180..180 so crossing the ±180 line does not spin the rectangle the
      // long way. For example, a start of 170 and a current value of -170 give -340, which becomes
      // +20.
      if (deltaAngle > 180)
      {
        deltaAngle = deltaAngle - 360;
      }
      else if (deltaAngle < -180)
      {
        deltaAngle = deltaAngle + 360;
      }

      // Wraps the resulting angle back into -180..180. For example, 170 + 20 = 190 is stored as
      // -170.
      if ((updatedRectangle.RotationAngle + deltaAngle) > 180)
      {
        updatedRectangle.RotationAngle = updatedRectangle.RotationAngle + deltaAngle - 360;
      }
      else if ((updatedRectangle.RotationAngle + deltaAngle) < -180)
      {
        updatedRectangle.RotationAngle = updatedRectangle.RotationAngle + deltaAngle + 360;
      }
      else
      {
        updatedRectangle.RotationAngle += deltaAngle;
      }

      // Goes through the property setter, which re-syncs and raises PropertyChanged only when the
      // angle actually changed.
      this.WorkingValue = updatedRectangle;

      if (cursorReleased)
      {
        this.FireCursorEvent(ROIElementEventType.Released);
      }
    }

    private void UpdateWorkingValue
    (
      double centerDeltaX,
      double centerDeltaY,
      double deltaWidth,
      double deltaHeight,
      bool cursorReleased = false
    )
    {
      // Drag or release with no prior grab, or after a click cleared the snapshot, is ignored.
      if (this._GripperStartingRectangle == null)
      {
        return;
      }

      // Deltas are applied to the snapshot taken at grab time, not to the current value.
      ROIRectangle rectangle = new ROIRectangle(this._GripperStartingRectangle);

      double rectangleWidth = rectangle.Width + deltaWidth;
      double rectangleHeight = rectangle.Height + deltaHeight;
      // The rules may clamp the raw size. Whenever the result differs, the validated value
      // replaces the raw one.
      double validatedRectangleWidth = this._ShapeRules.ValidateWidth(rectangleWidth);
      double validatedRectangleHeight = this._ShapeRules.ValidateHeight(rectangleHeight);

      if (rectangleWidth != validatedRectangleWidth)
      {
        rectangleWidth = validatedRectangleWidth;
      }

      if (rectangleHeight != validatedRectangleHeight)
      {
        rectangleHeight = validatedRectangleHeight;
      }
      
      XYPoint newCenter = new XYPoint(rectangle.Center.X + centerDeltaX, rectangle.Center.Y + centerDeltaY);

      rectangle.Width = rectangleWidth;
      rectangle.Height = rectangleHeight;
      rectangle.Center = newCenter;

      // Bounds are checked on the unrotated corner and far edges. When resizing, the overshoot is
      // cut from the size. Then the corner is pinned. For example, MinimumX 0, corner X -5 and
      // width 100 give width 95 with corner X 0.
      if (rectangle.Corner.X < this._ShapeRules.MinimumX)
      {
        if (deltaWidth != 0)
        {
          rectangleWidth = this._ShapeRules.ValidateWidth(rectangle.Width - (this._ShapeRules.MinimumX - rectangle.Corner.X));
          rectangle.Width = rectangleWidth;
        }
        rectangle.Corner.X = this._ShapeRules.MinimumX;
      }

      if (rectangle.Corner.Y < this._ShapeRules.MinimumY)
      {
        if (deltaHeight != 0)
        {
          rectangleHeight = this._ShapeRules.ValidateHeight(rectangle.Height - (this._ShapeRules.MinimumY - rectangle.Corner.Y));
          rectangle.Height = rectangleHeight;
        }
        rectangle.Corner.Y = this._ShapeRules.MinimumY;
      }

      // When the right edge passes MaximumX, the width is trimmed if resizing, and the corner then
      // shifts left by whatever overshoot remains. A pure move just slides back inside.
      if (rectangle.Right > this._ShapeRules.MaximumX)
      {
        if (deltaWidth != 0)
        {
          rectangleWidth = this._ShapeRules.ValidateWidth(rectangle.Width - (rectangle.Right - this._ShapeRules.MaximumX));
          rectangle.Width = rectangleWidth;
        }
        rectangle.Corner.X -= rectangle.Right - this._ShapeRules.MaximumX;
      }

      if (rectangle.Bottom > this._ShapeRules.MaximumY)
      {
        if (deltaHeight != 0)
        {
          rectangleHeight = this._ShapeRules.ValidateHeight(rectangle.Height - (rectangle.Bottom - this._ShapeRules.MaximumY));
          rectangle.Height = rectangleHeight;
        }
        rectangle.Corner.Y -= rectangle.Bottom - this._ShapeRules.MaximumY;
      }

      XYPoint validatedCorner = new XYPoint();

      // A final pass through the rules' X and Y validation after the edge corrections.
      validatedCorner.X = this._ShapeRules.ValidateX(rectangle.Corner.X);
      validatedCorner.Y = this._ShapeRules.ValidateY(rectangle.Corner.Y);
      rectangle.Corner.Set(validatedCorner);

      // Assigns the field directly rather than through WorkingValue, so PropertyChanged fires even
      // when the value did not change.
      this._WorkingValue.Set(rectangle);
      this.SynchronizetoWorkingValue();
      this.FirePropertyChanged("WorkingValue");

      if (cursorReleased)
      {
        this.FireCursorEvent(ROIElementEventType.Released);
        // Only on release is the drag area asked to refresh its visible area, not on every drag
        // step.
        this._GripperInsideDragArea.UpdateVisibleArea();
      }
    }

    private void SynchronizetoWorkingValue()
    {
      // Corner drives the translation, while Center and RotationAngle drive the rotation, which
      // TransformGroup applies after the translation.
      this._TranslateTransform.X = this._WorkingValue.Corner.X;
      this._TranslateTransform.Y = this._WorkingValue.Corner.Y;
      this._RotateTransform.CenterX = this._WorkingValue.Center.X;
      this._RotateTransform.CenterY = this._WorkingValue.Center.Y;
      this._RotateTransform.Angle = this._WorkingValue.RotationAngle;
      this._ROIShapeGrid.Width = this._WorkingValue.Width;
      this._ROIShapeGrid.Height = this._WorkingValue.Height;
      // Keeps the delta-conversion anchor at the same angle as the shape.
      this._RotationAnchorTransform.Angle = this._WorkingValue.RotationAngle;

      if (base._IsRotatable)
      {
        // When rotatable, the NE and SW grippers are always drawn as rotators, and the resize
        // glyph branches below leave them alone.
        this._GripperNE.ShowAsRotator(315);
        this._GripperSW.ShowAsRotator(135);
      }

      // Chooses corner glyphs by size. At or below the minimum width or height, single outward
      // triangles are shown. At or above a maximum, single inward triangles are shown. Otherwise
      // double triangles are shown. The minimum check comes first, so it wins if both apply.
      if ((this._WorkingValue.Width <= this._ShapeRules.MinimumWidth) || (this._WorkingValue.Height <= this._ShapeRules.MinimumHeight))
      {
        // _GripperResizeState stops the NW/SE glyphs from being redrawn on every drag step. Only a
        // change of state redraws them.
        if (this._GripperResizeState != GripperResizeState.RESIZE_OUT)
        {
          this._GripperNW.ShowAsSingleTriangle(225);
          this._GripperSE.ShowAsSingleTriangle(45);

          if (!base._IsRotatable)
          {
            this._GripperNE.ShowAsSingleTriangle(315);
            this._GripperSW.ShowAsSingleTriangle(135);
          }

          this._GripperResizeState = GripperResizeState.RESIZE_OUT;
        }
      }
      else if ((this._WorkingValue.Width >= this._ShapeRules.MaximumWidth) || (this._WorkingValue.Height >= this._ShapeRules.MaximumHeight))
      {
        if (this._GripperResizeState != GripperResizeState.RESIZE_IN)
        {
          this._GripperNW.ShowAsSingleTriangle(45);
          this._GripperSE.ShowAsSingleTriangle(225);
          this._GripperResizeState = GripperResizeState.RESIZE_IN;
        }

        // Unlike the RESIZE_OUT branch, non-rotatable NE/SW glyphs here are redrawn on every sync,
        // not only on a change of state.
        if (!base._IsRotatable)
        {
          this._GripperNE.ShowAsSingleTriangle(135);
          this._GripperSW.ShowAsSingleTriangle(315);
        }
      }
      else
      {
        if (this._GripperResizeState != GripperResizeState.RESIZE_BOTH)
        {
          this._GripperNW.ShowAsDualTriangle(225);
          this._GripperSE.ShowAsDualTriangle(45);
          this._GripperResizeState = GripperResizeState.RESIZE_BOTH;
        }

        if (!base._IsRotatable)
        {
          this._GripperNE.ShowAsDualTriangle(315);
          this._GripperSW.ShowAsDualTriangle(135);
        }
      }

      // Places the moniker at half the width. For example, width 200 gives X = 100.
      this._Moniker.X = (this._WorkingValue.Width / 2.0d);
    }

    protected override void UpdatePresentationColors()
    {
      // The ROIConstants is the single manager for changing ROI appearance at the library level.
      // Retrieve the colors from ROIConstants as will.

      Brush textBrush = ROIConstants.ROI_TOOL_TEXT_BRUSH;
      Brush lineBrush;
      
      // TeachPaint ignores pass/fail and always uses the teach brush.
      if (this._ShapeRules.Meaning == ROIMeaningType.TeachPaint)
      {
        lineBrush = ROIConstants.ROI_TOOL_TEACH_BRUSH;
      }
      else
      {
        lineBrush = this._ToolPassFailState ? ROIConstants.ROI_TOOL_PASSED_BRUSH : ROIConstants.ROI_TOOL_FAILED_BRUSH;
      }

      // Tool selection recolours only the moniker and grippers. The outline keeps the pass/fail or
      // teach brush.
      Brush selecteLineBrush = this.IsToolSelected ? ROIConstants.ROI_TOOL_SELECTED_BRUSH : lineBrush;

      this._ROIShapeEdge.Stroke = lineBrush;
      this._Moniker.SetColorScheme(selecteLineBrush, textBrush);
      this._Grippers.SetColorScheme(selecteLineBrush, textBrush);
    }

    protected override void UpdateMoniker()
    {
      // Text comes from the tool name and visibility from _MonikerVisibility. Dispose also calls
      // this.
      this._Moniker._MonikerTextBlock.Text = this._ToolName;
      this._Moniker.Visibility = this._MonikerVisibility;
    }
    #endregion

    #region Event Handlers
    private void OnGripperEvent(object sender, GripperEventArgs args)
    {
      _GripperEventTypes.Clear();
      _GripperEventTypes.Add(args.EventType);

      switch (args.EventType)
      {
        case GripperEventType.CURSOR_OVER:
          {
            ((GripperHandler)sender).UpdateResizeCursor(this._WorkingValue.RotationAngle);

            this._IsCursorOver = true;
            // A selected ROI is already fully shown, so hovering changes nothing in that case.
            if (!this._IsROISelected)
            {
              this.UpdateSelectionState();
            }
          
            this.ShowGripperSymbols(false);
          }
          break;

        case GripperEventType.LOST_FOCUS:
          {
            this._IsCursorOver = false;
            if (!this._IsROISelected)
            {
              this.UpdateSelectionState();
            }
            this.HideGripperSymbols();
          }
          break;

        case GripperEventType.CURSOR_EXIT:
          {
            this._IsCursorOver = false;
            if (!this._IsROISelected)
            {
              this.UpdateSelectionState();
            }

            // Symbols stay visible while the drag area holds keyboard focus after a grab.
            if (!this._GripperInsideDragArea.IsKeyboardFocusWithin)
            {
              this.HideGripperSymbols();
            }
          }
          break;

        case GripperEventType.CURSOR_GRABBED:
          {
            ((GripperHandler)sender).UpdateResizeCursor(this._WorkingValue.RotationAngle);

            // Selects the ROI and moves keyboard focus to the drag area before raising Selected.
            // _IsROIBeingSelected is true only while that event is raised.
            this.IsROISelected = true;
            this.SetKeyboardFocusableElement(this._GripperInsideDragArea);

            this._IsROIBeingSelected = true;
            this.FireCursorEvent(ROIElementEventType.Selected);
            this._IsROIBeingSelected = false;
								        
            // This snapshot of the rectangle and cursor is required by UpdateWorkingValue and
            // UpdateWorkingAngle, which return early without it.
            this._GripperStartingRectangle = new ROIRectangle();

            this._GripperStartingRectangle.Set(this._WorkingValue);
            this._GripperStartingCursor.X = args.CursorPoint.X;
            this._GripperStartingCursor.Y = args.CursorPoint.Y;

            this.ShowGripperSymbols(true);
          }
          break;

        case GripperEventType.CURSOR_DRAGGING:
        case GripperEventType.CURSOR_RELEASED:
          {
            // A locked ROI cannot move or resize. The snapshot is also left in place on release.
            if (this._IsLocked) { break; }

            bool cursorReleased = (args.EventType == GripperEventType.CURSOR_RELEASED);

            this._CursorDelta.X = args.CursorDeltaX;
            this._CursorDelta.Y = args.CursorDeltaY;

            // Converts the screen delta into the rectangle's rotated axes, so X runs along its
            // width and Y along its height.
            Vector rotatedCursorDelta = (Vector)this.TranslatePoint((Point)this._CursorDelta, this.TransRotationAnchor);

            if (sender == this._GripperEdgeLeft.GripperHandler)
            {
              // An edge gripper keeps only the component across its edge. The trimmed vector is
              // mapped back to screen axes for the centre shift. The centre moves half the delta
              // because only one edge moves. For example, dragging the right edge +10 along the
              // width gives width +10 and centre +5, so the left edge stays put.
              rotatedCursorDelta.Y = 0;
              this._CursorDelta = (Vector)this.TransRotationAnchor.TranslatePoint((Point)rotatedCursorDelta, this);
              // On the left or top side the size change is negated: dragging outward gives a
              // negative rotated delta and a positive size change.
              this.UpdateWorkingValue(this._CursorDelta.X / 2, this._CursorDelta.Y / 2, -rotatedCursorDelta.X, -rotatedCursorDelta.Y, cursorReleased);
            }
            else if (sender == this._GripperEdgeRight.GripperHandler)
            {
              rotatedCursorDelta.Y = 0;
              this._CursorDelta = (Vector)this.TransRotationAnchor.TranslatePoint((Point)rotatedCursorDelta, this);
              this.UpdateWorkingValue(this._CursorDelta.X / 2, this._CursorDelta.Y / 2, rotatedCursorDelta.X, rotatedCursorDelta.Y, cursorReleased);
            }
            else if (sender == this._GripperEdgeTop.GripperHandler)
            {
              rotatedCursorDelta.X = 0;
              this._CursorDelta = (Vector)this.TransRotationAnchor.TranslatePoint((Point)rotatedCursorDelta, this);
              this.UpdateWorkingValue(this._CursorDelta.X / 2, this._CursorDelta.Y / 2, -rotatedCursorDelta.X, -rotatedCursorDelta.Y, cursorReleased);
            }
            else if (sender == this._GripperEdgeBottom.GripperHandler)
            {
              rotatedCursorDelta.X = 0;
              this._CursorDelta = (Vector)this.TransRotationAnchor.TranslatePoint((Point)rotatedCursorDelta, this);
              this.UpdateWorkingValue(this._CursorDelta.X / 2, this._CursorDelta.Y / 2, rotatedCursorDelta.X, rotatedCursorDelta.Y, cursorReleased);
            }
            else if (sender == this._GripperNW.GripperHandler)
            {
              // Corner grippers resize both dimensions from the full delta, so neither component
              // is zeroed.
              this.UpdateWorkingValue(this._CursorDelta.X / 2, this._CursorDelta.Y / 2, -rotatedCursorDelta.X, -rotatedCursorDelta.Y, cursorReleased);
            }
            else if (sender == this._GripperSE.GripperHandler)
            {
              this.UpdateWorkingValue(this._CursorDelta.X / 2, this._CursorDelta.Y / 2, rotatedCursorDelta.X, rotatedCursorDelta.Y, cursorReleased);
            }
            else if (sender == this._GripperNE.GripperHandler)
            {
              // When rotatable, NE and SW rotate using the absolute cursor point. Otherwise they
              // resize, with width and height signs chosen so the opposite corner stays fixed.
              if (base._IsRotatable)
              {
                this.UpdateWorkingAngle(args.CursorPoint, cursorReleased);
              }
              else
              {
                this.UpdateWorkingValue(this._CursorDelta.X / 2, this._CursorDelta.Y / 2, rotatedCursorDelta.X, -rotatedCursorDelta.Y, cursorReleased);
              }
            }
            else if (sender == this._GripperSW.GripperHandler)
            {
              if (base._IsRotatable)
              {
                this.UpdateWorkingAngle(args.CursorPoint, cursorReleased);
              }
              else
              {
                this.UpdateWorkingValue(this._CursorDelta.X / 2, this._CursorDelta.Y / 2, -rotatedCursorDelta.X, rotatedCursorDelta.Y, cursorReleased);
              }
            }
            else if ((sender == this._GripperInsideDragArea.GripperHandler) || (sender == this._Moniker.GripperHandler) || (sender == this._Moniker.GripperHandlerPreviousShape) || (sender == this._Moniker.GripperHandlerNextShape) || (sender == this._Moniker.GripperHandlerAddRemoveIcon))
            {
              // The body and the moniker's parts move the whole rectangle: the full screen delta
              // goes to the centre and the size does not change.
              this.UpdateWorkingValue(args.CursorDeltaX, args.CursorDeltaY, 0, 0, cursorReleased);
            }
          
            if (cursorReleased)
            {
              // Release ends the gesture, so the snapshot is cleared and later drags are ignored
              // until the next grab.
              this._GripperStartingRectangle = null;
              this._GripperStartingCursor.X = 0;
              this._GripperStartingCursor.Y = 0;
            }
          }
          break;

        case GripperEventType.CURSOR_CLICKED:
          {
            if (sender == this._Moniker.GripperHandlerPreviousShape)
            {
              // Shape cycling needs more than one allowed shape, which matches the
              // ShapeSelectorIsVisible rule.
              if (this._ShapeRules.AllowedShapes.Count > 1)
              {
                this.FireCursorEvent(ROIElementEventType.PreviousShape);
              }
            }
            else if (sender == this._Moniker.GripperHandlerNextShape)
            {
              if (this._ShapeRules.AllowedShapes.Count > 1)
              {
                this.FireCursorEvent(ROIElementEventType.NextShape);
              }
            }
            else if (sender == this._Moniker.GripperHandlerAddRemoveIcon)
            {
              this.FireCursorEvent(ROIElementEventType.AddRemove);
            }

            // A click ends the gesture, so the grab snapshot is dropped whichever gripper was
            // clicked.
            this._GripperStartingRectangle = null;
            this._GripperStartingCursor.X = 0;
            this._GripperStartingCursor.Y = 0;
          }
          break;
      }
    }

    private void ShowGripperSymbols(bool setOpacity)
    {
      if (!this._IsLocked)
      {
		    this._GripperSE.ShowGripperSymbols(false, setOpacity);
		    // Only NE and SW can act as rotators, so only they receive the rotatable flag. A
		    // locked ROI shows no symbols.
		    this._GripperNE.ShowGripperSymbols(this._IsRotatable, setOpacity);
		    this._GripperNW.ShowGripperSymbols(false, setOpacity);
		    this._GripperSW.ShowGripperSymbols(this._IsRotatable, setOpacity);
      }
    }

    private void HideGripperSymbols()
    {
      if (!this._IsLocked)
      {
		    this._GripperSE.HideGripperSymbols();
		    this._GripperNE.HideGripperSymbols();
		    this._GripperNW.HideGripperSymbols();
		    this._GripperSW.HideGripperSymbols();
      }
    }
    #endregion

    #region Fields
    /// <summary>
    /// Readonly and filled once by Copy in the constructor. Every clamp and limit check reads these
    /// rules.
    /// </summary>
    private readonly ROIShapeRules _ShapeRules = new ROIShapeRules();
    /// <summary>
    /// Changed in place through Set and never replaced. The WorkingValue getter hands out this same
    /// instance.
    /// </summary>
    private ROIRectangle _WorkingValue = new ROIRectangle();
    #endregion
  }
}
