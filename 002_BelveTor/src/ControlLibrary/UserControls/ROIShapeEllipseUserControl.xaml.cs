/*
 * Displays one editable elliptical region of interest in WPF and lets the user move, resize and
 * rotate it with four corner grippers, an inner drag area and a title moniker. A private
 * ROIEllipse working value is the model. Drags go through UpdateWorkingValue or
 * UpdateWorkingAngle, which rebuild that value from a snapshot taken at grab time and limit it
 * with a copy of the ROIShapeRules. SynchronizetoWorkingValue then pushes the result into the
 * translate and rotate transforms, the grid sizes and the gripper symbols. OnGripperEvent handles
 * all gripper input and raises the CursorEvent notifications, while the selection, tool, hidden
 * and global visibility flags decide visibility, opacity and colours.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using BelveTor.Model.Values;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.SensorScreen.ViewModel;

using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace BelveTor.ControlLibrary.UserControls
{
  /// <summary>
  /// Interaction logic for ROIShapeEllipseUserControl.xaml
  /// </summary>
  public partial class ROIShapeEllipseUserControl : UserControl, IROIShapeElement, IROIVisualElement, IDisposable, INotifyPropertyChanged
  {
    /// <summary>
    /// Raised for grab, release and moniker button clicks, with this control as the sender.
    /// </summary>
    public event EventHandler<ROIElementEventArgs> CursorEvent;
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Which resize symbols the corner grippers currently show; SynchronizetoWorkingValue redraws
    /// them only when this state changes.
    /// </summary>
    private enum GripperResizeState
    {
      RESIZE_NONE = 0,
      RESIZE_BOTH = 1,
      RESIZE_IN = 2,
      RESIZE_OUT = 3,
    }

    #region Private Member Variables

    /// <summary>
    /// The visual parent that the gripper handlers use as their cursor parent; it is refreshed
    /// whenever the control is re-parented.
    /// </summary>
    private System.Windows.UIElement _GripperCursorParent;
    /// <summary>
    /// Copy of the working value taken at CURSOR_GRABBED that every drag update starts from; it is
    /// null after a click, and then drag updates do nothing.
    /// </summary>
    private ROIEllipse _GripperStartingEllipse;
    private bool _ToolPassFailState;
    private bool _IsToolSelected;
    private bool _IsROISelected;
    /// <summary>
    /// True only while CURSOR_GRABBED raises its cursor event; during that time the IsROISelected
    /// setter ignores every assignment.
    /// </summary>
    private bool _IsROIBeingSelected;
    private bool _IsBold;
    private bool _IsHidden;
    private bool _IsCursorOver;
    private bool _IsLocked;
    private Visibility _MonikerVisibility;
    private GripperResizeState _GripperResizeState;
    protected GlobalVisibilityType _GlobalVisibility;

    /// <summary>
    /// Cursor position at grab time, used only by UpdateWorkingAngle as the reference direction for
    /// rotation.
    /// </summary>
    private Point _GripperStartingCursor = new Point(0, 0);

    // Used to Sync the Presentation Layer with the Working Value
    private readonly ROIShapeRules _ShapeRules = new ROIShapeRules();
    /// <summary>
    /// Last gripper delta, reused as a Point when it is mapped into the rotated anchor's coordinate
    /// frame.
    /// </summary>
    private Vector _CursorDelta;
    private GripperGroup _Grippers = new GripperGroup();
    private ROIEllipse _WorkingValue = new ROIEllipse();
    private string _ToolName = "";
    /// <summary>
    /// False when the shape rules allow only one rotation angle; the NE and SW grippers then resize
    /// instead of rotate.
    /// </summary>
    private bool _IsRotatable = true;
    private ZoomLevels.Entry _ZoomLevel = ZoomLevels.Entries[ZoomLevels.DefaultIndex];
    private RotateTransform _RotateTransform = new RotateTransform();
    private TranslateTransform _TranslateTransform = new TranslateTransform();
    private TransformGroup _TransformGroup = new TransformGroup();

    #endregion

    /// <summary>
    /// Rotates TransRotationAnchor by the ellipse angle, so that drag deltas can be expressed along
    /// the ellipse's own axes.
    /// </summary>
    private RotateTransform _RotationAnchorTransform = new RotateTransform();

    /// <summary>
    /// The point at 45 degrees on an ellipse lies at half-axis divided by the square root of two,
    /// so a box of size W/√2 by H/√2 centred on the ellipse has its corners on the outline. For a
    /// 100 x 60 ellipse that box is about 70.7 x 42.4.
    /// </summary>
    private double _GrippersGridScale = Math.Sqrt(2.0);

    #region Constructors

    public ROIShapeEllipseUserControl(ROIShapeRules initialShapeRules, ROIEllipse initialValue, bool isLocked)
    {
      // Must run first, because every step below touches elements named in the XAML.
      InitializeComponent();

      if (initialShapeRules == null) { throw new ArgumentNullException("shapeRules"); }
      if (initialValue == null) { throw new ArgumentNullException("initialValue"); }

      // Translation is added before rotation, so the rotation acts in parent coordinates; this is
      // why its centre is later set to the ellipse centre rather than to half the grid size.
      _TransformGroup.Children.Add(_TranslateTransform);
      _TransformGroup.Children.Add(_RotateTransform);

      _ROIShapeGrid.RenderTransform = _TransformGroup;
      TransRotationAnchor.RenderTransform = _RotationAnchorTransform;
      
      _ShapeRules.Copy(initialShapeRules);
      // Equal minimum and maximum angles, for example 0 and 0, mean the angle is fixed and the NE
      // and SW grippers resize.
      _IsRotatable = (_ShapeRules.MaximumRotationDegrees != _ShapeRules.MinimumRotationDegrees);

      _WorkingValue.Set(initialValue);

      // Must be set before ConfigureUIElements, which reads it for the shape selector and the
      // cursor shapes.
      _IsLocked = isLocked;

      ConfigureUIElements();

      // Non-null from the start, so drag updates before the first grab work from a default ellipse
      // instead of returning early.
      _GripperStartingEllipse = new ROIEllipse();

      // Geometry is synced first, then colours, then grid and gripper visibility, then the moniker
      // text.
      SynchronizetoWorkingValue();
      UpdatePresentationColors();
      UpdateSelectionState();
      UpdateMoniker();
    }

    #endregion

    #region IDisposable Members

    public void SetKeyboardFocusableElement(IInputElement element)
    {

      // Focus is taken only when the DataContext is an ImageAreaViewModel; otherwise nothing
      // changes.
      ImageAreaViewModel im = DataContext as ImageAreaViewModel;

      if (im != null)
      {
       im.JustGotKeybordFocus = true;
      element.Focusable = true;
      Keyboard.Focus(element);
      }
    }

    public bool IsFocusForKeyboard()
    {
      return IsKeyboardFocusWithin;
    }

    public void Dispose()
    {
      // Clearing both events drops all subscribers, so this control no longer holds references to
      // them.
      PropertyChanged = null;
      CursorEvent = null;

      // Detaches the same nine handlers that ConfigureUIElements attached.
      _GripperInsideDragArea.GripperHandler.GripperEvent -= OnGripperEvent;
      _GripperSW.GripperHandler.GripperEvent -= OnGripperEvent;
      _GripperNW.GripperHandler.GripperEvent -= OnGripperEvent;
      _GripperNE.GripperHandler.GripperEvent -= OnGripperEvent;
      _GripperSE.GripperHandler.GripperEvent -= OnGripperEvent;
      _Moniker.GripperHandler.GripperEvent -= OnGripperEvent;
      _Moniker.GripperHandlerPreviousShape.GripperEvent -= OnGripperEvent;
      _Moniker.GripperHandlerNextShape.GripperEvent -= OnGripperEvent;
      _Moniker.GripperHandlerAddRemoveIcon.GripperEvent -= OnGripperEvent;
    }

    #endregion

    // NOTE: OnInitialize does not work for the user control OnVisualParentChanged appears to work just fine
    protected override void OnVisualParentChanged(DependencyObject oldParent)
    {
      // This is null when the control leaves the tree, and the grippers then keep their previous
      // cursor parent.
      _GripperCursorParent = VisualTreeHelper.GetParent(this) as UIElement;

      if (_GripperCursorParent != null)
      {
        // Setup the initial cursor parent
        SetCursorGrippersParent(_GripperCursorParent);
      }

      base.OnVisualParentChanged(oldParent);
    }

    protected void FirePropertyChanged([CallerMemberName] string propertyName = null)
    {
      // Copies the handler to a local so it cannot become null between the check and the call.
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;

      if (propertyChanged != null)
      {
        propertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    private void FireCursorEvent(ROIElementEventType eventType)
    {
      EventHandler<ROIElementEventArgs> cursorEvent = this.CursorEvent;
      if (cursorEvent != null)
      {
        cursorEvent(this, new ROIElementEventArgs(eventType));
      }
    }

    #region IROIShape Implementation

    public bool IsVisibleWithinRegion(Rect visibleRegion)
    {
     
      // Reports every region as visible, whatever rectangle is passed.
      return true;
    }

    public void CounterRotate(double angle)
    {

    }

    public string ToolName
    {
      set
      {
        // A null name throws; an unchanged name skips the moniker refresh.
        if (value == null) { throw new Exception("ToolName value is null"); }
        if (_ToolName != value)
        {
          _ToolName = value;
          UpdateMoniker();
        }
      }
    }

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

    public Visibility ShapeVisibility
    {
      get
      {
        return Visibility;
      }
      set
      {
        // The grippers get the same visibility value as the control itself.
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

    public bool RemoveIconIsVisible
    {
      get { return _Moniker.RemoveIconIsVisible; }
      set { _Moniker.RemoveIconIsVisible = value; }
    }

    public void UpdateVisibility()
    {
      // The control is visible when all ROIs are shown, or when only active ones are shown and
      // this tool is selected; any other combination collapses it. Colours and selection state are
      // refreshed only on the visible path.
      if ((_GlobalVisibility == GlobalVisibilityType.ALL_ROIS) ||
          ((_GlobalVisibility == GlobalVisibilityType.ACTIVE_ROIS) && IsToolSelected))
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

    public bool IsToolSelected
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
          // Deselecting the tool also clears the hover flag, so a stale hover cannot keep the
          // grippers shown in UpdateSelectionState.
          if (!_IsToolSelected) { _IsCursorOver = false; }
          UpdateVisibility();

          FirePropertyChanged("IsToolSelected");
        }
      }
    }

    public bool IsROISelected
    {
      get
      {
        return _IsROISelected;
      }
      set
      {
        // Ignored while the grab event is being raised, so listeners cannot change this ROI's
        // selection in the middle of a grab.
        if (_IsROIBeingSelected) { return; }

        if (_IsROISelected != value)
        {
          _IsROISelected = value;

          if (!_IsROISelected) { _IsCursorOver = false; }

          UpdatePresentationColors();
          UpdateSelectionState();

          FirePropertyChanged("IsROISelected");
        }
      }
    }

    public bool IsBold
    {
      get
      {
        return _IsBold;
      }
      set
      {
        if (_IsBold != value)
        {
          _IsBold = value;
          FirePropertyChanged("IsBold");
        }
      }
    }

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

    public ZoomLevels.Entry ZoomEntry
    {
      set
      {
        _ZoomLevel = value;
        // Offsets each corner gripper by half its size plus a share scaled by √2/2; for
        // GripperSize 10 this gives 10 × (1 + 0.707) / 2 ≈ 8.54.
        double offset = (value.GripperSize * (1.0 + _GrippersGridScale / 2.0)) / 2.0;

        _ROIShapeEdge.StrokeThickness = value.LineThickness;
        _Grippers.SetZoomLevel(value);

        // Negative margins push each corner gripper outward by that offset on its two outer sides.
        _GripperNW.Margin = new Thickness(-offset, -offset, 0, 0);
        _GripperNE.Margin = new Thickness(0, -offset, -offset, 0);
        _GripperSE.Margin = new Thickness(0, 0, -offset, -offset);
        _GripperSW.Margin = new Thickness(-offset, 0, 0, -offset);

        // Lifts the moniker by one line thickness.
        _Moniker.Y = -value.LineThickness;
        UpdateSelectionState();
      }
    }

    public UIElement UIElement
    {
      get { return this; }
    }

    //IROIShapes do not synchronize correctly
    public ROIShape WorkingValue
    {
      get
      {
        return _WorkingValue;
      }
      set
      {
        // A value that is not a ROIEllipse, or that equals the current one, is ignored and raises
        // no event; otherwise its contents are copied into the existing instance.
        ROIEllipse el = value as ROIEllipse;
        //Deep Compare
        if (el != null && !_WorkingValue.Equals(el))
        {
          _WorkingValue.Set(el);
          SynchronizetoWorkingValue();
          FirePropertyChanged("WorkingValue");
        }
      }
    }

    #endregion

    private void ConfigureUIElements()
    {
     

      // Initialize the drag regions
      _Grippers.Add(_GripperSW);
      _Grippers.Add(_GripperNW);
      _Grippers.Add(_GripperNE);
      _Grippers.Add(_GripperSE);
      _Grippers.Add(_GripperInsideDragArea);
      _Grippers.Add(_Moniker);

      // All nine handlers feed OnGripperEvent, which tells them apart by sender; Dispose removes
      // the same list.
      _GripperInsideDragArea.GripperHandler.GripperEvent += OnGripperEvent;
      _GripperSW.GripperHandler.GripperEvent += OnGripperEvent;
      _GripperNW.GripperHandler.GripperEvent += OnGripperEvent;
      _GripperNE.GripperHandler.GripperEvent += OnGripperEvent;
      _GripperSE.GripperHandler.GripperEvent += OnGripperEvent;
      _Moniker.GripperHandler.GripperEvent += OnGripperEvent;
      _Moniker.GripperHandlerPreviousShape.GripperEvent += OnGripperEvent;
      _Moniker.GripperHandlerNextShape.GripperEvent += OnGripperEvent;
      _Moniker.GripperHandlerAddRemoveIcon.GripperEvent += OnGripperEvent;

      // Initialize the mask image
      if (_ShapeRules.Meaning == ROIMeaningType.MASK)
      {
        // Mask ROIs show a fill and a dashed edge; UpdateSelectionState later shows the fill only
        // while the tool is selected.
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
      // Shape switching needs an unlocked ROI and at least two allowed shapes.
      _Moniker.ShapeSelectorIsVisible = (!_IsLocked && _ShapeRules.AllowedShapes.Count > 1);

      _Grippers.SetHitTestOpacityAllGrippers(0.0);

      if (_IsLocked)
      {
        // Locked ROIs can still be hovered, grabbed and clicked, so these two handlers show a
        // finger cursor; OnGripperEvent ignores their drags.
        _GripperInsideDragArea.GripperHandler.CursorShape = GripperHandler.CursorShapeType.FINGER;
        _Moniker.GripperHandler.CursorShape = GripperHandler.CursorShapeType.FINGER;
      }

      _GripperInsideDragArea.TransformGroup = _TransformGroup;
    }

    private void SetCursorGrippersParent(UIElement parentUILement)
    {


      // Precondition: a parent is required, because every handler is pointed at it.
      if (parentUILement == null) { throw new ArgumentNullException("parentUIElement"); }

      _GripperInsideDragArea.GripperHandler.SetCursorParent(parentUILement);
      _GripperSE.GripperHandler.SetCursorParent(parentUILement);
      _GripperNW.GripperHandler.SetCursorParent(parentUILement);
      _GripperSW.GripperHandler.SetCursorParent(parentUILement);
      _GripperNE.GripperHandler.SetCursorParent(parentUILement);
      _Moniker.GripperHandler.SetCursorParent(parentUILement);
      _Moniker.GripperHandlerPreviousShape.SetCursorParent(parentUILement);
      _Moniker.GripperHandlerNextShape.SetCursorParent(parentUILement);
      _Moniker.GripperHandlerAddRemoveIcon.SetCursorParent(parentUILement);
    }

    private void UpdateSelectionState()
    {
      // There are three tiers. A selected or hovered ROI shows at selected opacity; otherwise it
      // stays visible at unselected opacity if the tool is selected or the ROI is not hidden;
      // otherwise the grid is hidden and the grippers are collapsed.
      if (_IsROISelected || _IsCursorOver)
      {
        _ROIShapeGrid.Visibility = Visibility.Visible;
        _ROIShapeGrid.Opacity = ROIConstants.ROI_OPACITY_SELECTED;

        // When locked, only the moniker and the inner drag area are shown, never the resize
        // grippers.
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
      else if (_IsToolSelected || !_IsHidden)
      {
        _ROIShapeGrid.Visibility = Visibility.Visible;
        _ROIShapeGrid.Opacity = ROIConstants.ROI_OPACITY_UNSELECTED;

        if (_IsLocked)
        {
          _Grippers.SetVisibilityAllGrippers(Visibility.Collapsed);
          // The drag area is Hidden rather than Collapsed, so it keeps its layout space while the
          // other grippers collapse.
          _GripperInsideDragArea.Visibility = Visibility.Hidden;
        }
        else
        {
          _Grippers.SetVisibilityAllGrippers(Visibility.Hidden);
        }

        // Batch-teach ROIs keep their moniker visible even when not selected or hovered.
        if (_ShapeRules.Meaning == ROIMeaningType.BATCH_TEACH)
        {
          _Moniker.Visibility = Visibility.Visible;
        }
      }
      else
      {
        _ROIShapeGrid.Visibility = Visibility.Hidden;
        _Grippers.SetVisibilityAllGrippers(Visibility.Collapsed);
      }

      // Masks and unselected tools draw at the zoom's line thickness; selected non-mask tools
      // multiply it by ROI_THICKNESS_SCALE_SELECTED.
      _ROIShapeEdge.StrokeThickness = (_ShapeRules.Meaning == ROIMeaningType.MASK || !_IsToolSelected)
        ? _ZoomLevel.LineThickness
        : ROIConstants.ROI_THICKNESS_SCALE_SELECTED * _ZoomLevel.LineThickness;

      _MaskFill.Visibility = (_ShapeRules.Meaning == ROIMeaningType.MASK && _IsToolSelected)
        ? Visibility.Visible
        : Visibility.Hidden;

      // NOTE: Special Properties for the NFLP/Teach ROI in Teach Mode
      if (_ShapeRules.Meaning == ROIMeaningType.NFLP_TEACH)
      {
        // For NFLP_TEACH, tool selection alone decides grid visibility, overriding the tiers
        // above.
        if (IsToolSelected)
        {
          _ROIShapeGrid.Visibility = Visibility.Visible;
        }
        else
        {
          _ROIShapeGrid.Visibility = Visibility.Collapsed;
          _Grippers.SetVisibilityAllGrippers(Visibility.Collapsed);
        }
      }
    }

    private static List<GripperEventType> _GripperEventTypes = new List<GripperEventType>();

    private void UpdateWorkingAngle(Point cursorPoint, bool cursorReleased = false)
    {
      ROIEllipse ellipse = null;
      XYPoint initialPoint = null;
      double deltaX = 0;
      double deltaY = 0;
      double startingDegrees = 0;
      double cursorDegrees = 0;

      // After a click clears the snapshot, no rotation happens until the next grab.
      if (_GripperStartingEllipse == null) { return; }

      // Works on a copy of the grab snapshot, so each call replaces the previous drag result
      // instead of adding to it.
      ellipse = new ROIEllipse(_GripperStartingEllipse);
      initialPoint = ellipse.Center;

      // Calculate initial angle
      deltaX = _GripperStartingCursor.X - initialPoint.X;
      deltaY = _GripperStartingCursor.Y - initialPoint.Y;
      // Atan2 gives the direction from the centre in degrees within (-180, 180]; a cursor at (+10,
      // 0) relative to the centre gives 0 and one at (0, +10) gives 90.
      startingDegrees = 180.0 * Math.Atan2(deltaY, deltaX) / Math.PI;

      // Calculate angle of cursor drag location
      deltaX = cursorPoint.X - initialPoint.X;
      deltaY = cursorPoint.Y - initialPoint.Y;
      cursorDegrees = 180.0 * Math.Atan2(deltaY, deltaX) / Math.PI;

      // Calculate delta angle
      double a = cursorDegrees - startingDegrees;

      // Takes the shorter way round: starting at 170 with the cursor at -170 gives -340, which
      // becomes +20.
      if (a > 180.0)
      {
        a -= 360;
      }
      else if (a < -180.0)
      {
        a += 360.0;
      }

      //EllipseUC has a rotation problem when mirrored - not updated properly
      if (ellipse.RotationAngle + a > 180.0)
      {
        // Keeps the stored angle within [-180, 180]; for example, 170 plus 20 gives 190, which is
        // stored as -170.
        ellipse.RotationAngle = ellipse.RotationAngle + a - 360.0;
      }
      else if (ellipse.RotationAngle + a < -180.0)
      {
        ellipse.RotationAngle = ellipse.RotationAngle + a + 360.0;
      }
      else
      {
        ellipse.RotationAngle += a;
      }

      // Goes through the WorkingValue setter, so an unchanged angle causes no sync and no
      // notification.
      WorkingValue = ellipse;

      if (cursorReleased)
      {
        FireCursorEvent(ROIElementEventType.CURSOR_RELEASED);
      }
    }

    // NOTE: Cursor points are expected in millimeters (not pixels)
    private void UpdateWorkingValue(double centerDeltaX, double centerDeltaY, double deltaWidth, double deltaHeight, bool cursorReleased = false)
    {
      // Null after a click; moves and resizes wait for the next grab.
      if (_GripperStartingEllipse == null) { return; }

      // Pure moves, where both size deltas are zero, pass through unscaled; any resize multiplies
      // all four deltas by the same factor.
      if (deltaWidth != 0 || deltaHeight != 0)
      {
        double h = 1.2;

        deltaWidth *= h;
        deltaHeight *= h;

        centerDeltaX *= h;
        centerDeltaY *= h;
      }

      // Create a copy of the starting ellipse
      ROIEllipse ellipse = new ROIEllipse(_GripperStartingEllipse);

      // Applies the deltas to the grab snapshot, then passes each axis through the rules' width
      // and height validation.
      XYPoint center = new XYPoint((ellipse.Center.X + centerDeltaX), (ellipse.Center.Y + centerDeltaY));

      double ea = (ellipse.MajorAxisLength + deltaWidth);
      double eb = (ellipse.MinorAxisLength + deltaHeight);

      ea = _ShapeRules.ValidateWidth(ea);
      eb = _ShapeRules.ValidateHeight(eb);

      ellipse.MajorAxisLength = ea;
      ellipse.MinorAxisLength = eb;
      ellipse.Center = center;

      // Move working ellipse if it is outside the shape rules
      if (ellipse.Left < _ShapeRules.MinimumX)
      {
        // When the left edge is past MinimumX, a resize shrinks the major axis by the overflow,
        // while a move keeps the size. Either way the centre is placed half an axis right of
        // MinimumX: an overflow of 5 on a 50-wide ellipse gives 45 and a centre at MinimumX +
        // 22.5.
        if (deltaWidth != 0)
        {
          ea = _ShapeRules.ValidateWidth(ellipse.MajorAxisLength - (_ShapeRules.MinimumX - ellipse.Left));

          ellipse.MajorAxisLength = ea;
        }

        ellipse.Center.X = _ShapeRules.MinimumX + ea * 0.5;
      }

      // Same rule for the top edge against MinimumY, using the minor axis.
      if (ellipse.Top < _ShapeRules.MinimumY)
      {
        if (deltaHeight != 0)
        {
          eb = _ShapeRules.ValidateHeight(ellipse.MinorAxisLength  - (_ShapeRules.MinimumY - ellipse.Top));
          ellipse.MinorAxisLength = eb;
        }

        ellipse.Center.Y = _ShapeRules.MinimumY + eb * 0.5;
      }

      // The right and bottom checks run after the left and top ones, so an ellipse that overflows
      // both sides ends up placed against the maximum side.
      if (ellipse.Right > _ShapeRules.MaximumX)
      {
        if (deltaWidth != 0)
        {
          ea = _ShapeRules.ValidateWidth(ellipse.MajorAxisLength - (ellipse.Right - _ShapeRules.MaximumX));
          ellipse.MajorAxisLength = ea;
        }

        ellipse.Center.X = _ShapeRules.MaximumX - ea * 0.5;
      }

      if (ellipse.Bottom > _ShapeRules.MaximumY)
      {
        if (deltaHeight != 0)
        {
          eb = _ShapeRules.ValidateHeight(ellipse.MinorAxisLength - (ellipse.Bottom - _ShapeRules.MaximumY));
          ellipse.MinorAxisLength = eb;
        }
        ellipse.Center.Y = _ShapeRules.MaximumY - eb * 0.5;
      }

      // Finally the centre coordinates pass the rules' X and Y validation.
      var newCenter = new XYPoint();
      newCenter.X = _ShapeRules.ValidateX(ellipse.Center.X);
      newCenter.Y = _ShapeRules.ValidateY(ellipse.Center.Y);

      ellipse.Center.Set(newCenter);

      // Set the new WorkingValue
      _WorkingValue.Set(ellipse);
      // Copies into the working instance and syncs directly, without the setter's equality check,
      // so PropertyChanged fires on every drag step.
      SynchronizetoWorkingValue();
      FirePropertyChanged("WorkingValue");

      // On release, listeners get CURSOR_RELEASED only after the final value is in place, and the
      // drag area then refreshes its visible area.
      if (cursorReleased)
      {
        FireCursorEvent(ROIElementEventType.CURSOR_RELEASED);
        _GripperInsideDragArea.UpdateVisibleArea();
      }
    }

    private void SynchronizetoWorkingValue()
    {
      // Places the unrotated grid's top-left corner at the ellipse's Left and Top.
      _TranslateTransform.X = _WorkingValue.Left;
      _TranslateTransform.Y = _WorkingValue.Top;

      _RotateTransform.CenterX = _WorkingValue.Center.X;
      _RotateTransform.CenterY = _WorkingValue.Center.Y;
      _RotateTransform.Angle = _WorkingValue.RotationAngle;
      // The anchor rotates with the shape so that later drag deltas map onto the ellipse axes.
      _RotationAnchorTransform.Angle = _WorkingValue.RotationAngle;

      _ROIShapeGrid.Width = _WorkingValue.MajorAxisLength;
      _ROIShapeGrid.Height = _WorkingValue.MinorAxisLength;

      // Keeps the grippers grid at the √2-reduced size of the shape grid.
      _GrippersGrid.Width = _ROIShapeGrid.Width / _GrippersGridScale;
      _GrippersGrid.Height = _ROIShapeGrid.Height / _GrippersGridScale;

      // With rotation allowed, NE and SW always show as rotators, and only NW and SE show resize
      // symbols.
      if (_IsRotatable)
      {
        _GripperNE.ShowAsRotator(315);
        _GripperSW.ShowAsRotator(135);
      }

      // The first matching case wins. Both axes at minimum gives RESIZE_OUT, both at maximum gives
      // RESIZE_IN, only the width or only the height at a limit gives RESIZE_IN with horizontal or
      // vertical symbols, and anything else gives RESIZE_BOTH.
      if (_WorkingValue.MajorAxisLength <= _ShapeRules.MinimumWidth &&
          _WorkingValue.MinorAxisLength <= _ShapeRules.MinimumHeight)
      {
        if (_GripperResizeState != GripperResizeState.RESIZE_OUT)
        {
          _GripperNW.ShowAsSingleTriangle(225);
          _GripperSE.ShowAsSingleTriangle(45);

          if (!_IsRotatable)
          {
            _GripperNE.ShowAsSingleTriangle(315);
            _GripperSW.ShowAsSingleTriangle(135);
          }

          _GripperResizeState = GripperResizeState.RESIZE_OUT;
        }
      }
      else if (_WorkingValue.MajorAxisLength >= _ShapeRules.MaximumWidth && 
               _WorkingValue.MinorAxisLength >= _ShapeRules.MaximumHeight)
      {
        if (_GripperResizeState != GripperResizeState.RESIZE_IN)
        {
          _GripperNW.ShowAsSingleTriangle(45);
          _GripperSE.ShowAsSingleTriangle(315);

          if (!_IsRotatable)
          {
            _GripperNE.ShowAsSingleTriangle(135);
            _GripperSW.ShowAsSingleTriangle(225);
          }

          _GripperResizeState = GripperResizeState.RESIZE_IN;
        }
      }
      else if (_WorkingValue.MajorAxisLength >= _ShapeRules.MaximumWidth ||
               _WorkingValue.MajorAxisLength <= _ShapeRules.MinimumWidth)
      {
        if (_GripperResizeState != GripperResizeState.RESIZE_IN)
        {
          _GripperNW.ShowAsSingleTriangle(180);
          _GripperSE.ShowAsSingleTriangle(0);

          if (!_IsRotatable)
          {
            _GripperNE.ShowAsSingleTriangle(0);
            _GripperSW.ShowAsSingleTriangle(180);
          }

          _GripperResizeState = GripperResizeState.RESIZE_IN;
        }
      }
      else if (_WorkingValue.MinorAxisLength >= _ShapeRules.MaximumHeight ||
               _WorkingValue.MinorAxisLength <= _ShapeRules.MinimumHeight)
      {
        if (_GripperResizeState != GripperResizeState.RESIZE_IN)
        {
          _GripperNW.ShowAsSingleTriangle(270);
          _GripperSE.ShowAsSingleTriangle(90);

          if (!_IsRotatable)
          {
            _GripperNE.ShowAsSingleTriangle(270);
            _GripperSW.ShowAsSingleTriangle(90);
          }

          _GripperResizeState = GripperResizeState.RESIZE_IN;
        }
      }
      else
      {
        if (_GripperResizeState != GripperResizeState.RESIZE_BOTH)
        {
          _GripperNW.ShowAsDualTriangle(225);
          _GripperSE.ShowAsDualTriangle(45);

          if (!_IsRotatable)
          {
            _GripperNE.ShowAsDualTriangle(315);
            _GripperSW.ShowAsDualTriangle(135);
          }

          _GripperResizeState = GripperResizeState.RESIZE_BOTH;
        }
      }

      // Centres the moniker horizontally over the major axis.
      _Moniker.X = _WorkingValue.MajorAxisLength / 2.0;
    }

    private void UpdatePresentationColors()
    {
      Brush textBrush = ROIConstants.ROI_TOOL_TEXT_BRUSH;
      Brush passFailBrush;

      // NFLP_TEACH ROIs always use the teach brush; the others use the passed or failed brush.
      if (_ShapeRules.Meaning == ROIMeaningType.NFLP_TEACH)
      {
        passFailBrush = ROIConstants.ROI_TOOL_TEACH_BRUSH;
      }
      else
      {
        passFailBrush = (_ToolPassFailState)
        ? ROIConstants.ROI_TOOL_PASSED_BRUSH
        : ROIConstants.ROI_TOOL_FAILED_BRUSH;
      }

      // The grippers and moniker take the selection brush while the tool is selected; the edge
      // always keeps the pass/fail or teach brush.
      Brush gripperBrush = (_IsToolSelected)
        ? ROIConstants.ROI_TOOL_SELECTED_BRUSH
        : passFailBrush;

      _ROIShapeEdge.Stroke = passFailBrush;
      _Moniker.SetColorScheme(gripperBrush ,textBrush);
      _Grippers.SetColorScheme(gripperBrush, textBrush);
    }

    private void UpdateMoniker()
    {
      // The visibility comes straight from _MonikerVisibility; UpdateSelectionState may set it
      // again later.
      _Moniker._MonikerTextBlock.Text = _ToolName;
      _Moniker.Visibility = _MonikerVisibility;
    }

    private void OnGripperEvent(object sender, GripperEventArgs args)
    {
      bool cursorReleased = false;

      // This list is static and holds only the latest gripper event, shared by all instances.
      _GripperEventTypes.Clear();
      _GripperEventTypes.Add(args.EventType);

      // Dispatches first by event type, then, for drags and clicks, by which handler sent the
      // event.
      switch (args.EventType)
      {
        case GripperEventType.CURSOR_OVER:
          ((GripperHandler)sender).UpdateResizeCursor(this._WorkingValue.RotationAngle); //Gripper is not being kept with correct cursor once shape has been rotated

          _IsCursorOver = true;

          // A selected ROI already shows its grippers, so hover changes need no refresh.
          if (!_IsROISelected)
          {
            UpdateSelectionState();
          }

          ShowGripperSymbols(false);

          break;

        case GripperEventType.LOST_FOCUS:
          _IsCursorOver = false;

          if (!_IsROISelected)
          {
            UpdateSelectionState();
          }

          HideGripperSymbols();
          break;

        case GripperEventType.CURSOR_EXIT:
          _IsCursorOver = false;

          if (!_IsROISelected)
          {
            UpdateSelectionState();
          }          

          // The symbols stay while the inner drag area holds keyboard focus.
          if (!_GripperInsideDragArea.IsKeyboardFocusWithin)
          {
            HideGripperSymbols();
          }

          break;

        case GripperEventType.CURSOR_GRABBED:
          ((GripperHandler) sender).UpdateResizeCursor(this._WorkingValue.RotationAngle);  //Gripper is not being kept with correct cursor once shape has been rotated
          // Selection is set before _IsROIBeingSelected, so this assignment goes through; the flag
          // then blocks any change while listeners handle the grab.
          IsROISelected = true;

          SetKeyboardFocusableElement(_GripperInsideDragArea);

          _IsROIBeingSelected = true;
          FireCursorEvent(ROIElementEventType.CURSOR_GRABBED);
          _IsROIBeingSelected = false;

          // A fresh snapshot and grab cursor; all drag and rotation math until release is measured
          // from these.
          _GripperStartingEllipse = new ROIEllipse();
          _GripperStartingEllipse.Set(_WorkingValue);
          _GripperStartingCursor.X = args.CursorPoint.X;
          _GripperStartingCursor.Y = args.CursorPoint.Y;

          ShowGripperSymbols(true);
          break;

        case GripperEventType.CURSOR_DRAGGING:
        case GripperEventType.CURSOR_RELEASED:
          // Locked ROIs ignore drag and release; hover, grab and click are still handled.
          if (!_IsLocked)
          {
            cursorReleased = (args.EventType == GripperEventType.CURSOR_RELEASED);

            _CursorDelta.X = args.CursorDeltaX;
            _CursorDelta.Y = args.CursorDeltaY;
            
            // Changing the size of the shape
            Vector trP = (Vector)TranslatePoint((Point)_CursorDelta, TransRotationAnchor);

            // trP is the delta mapped into TransRotationAnchor, whose rotation matches the
            // ellipse, so its X and Y follow the major and minor axes. Each corner negates the
            // components that point away from it, so NW grows when dragged left or up.
            if (sender == _GripperNW.GripperHandler)
            {
              UpdateWorkingValue((_CursorDelta.X / 2.0), (_CursorDelta.Y / 2.0), -trP.X, -trP.Y, cursorReleased);
            }
            else if (sender == _GripperNE.GripperHandler)
            {
              // When rotatable, NE and SW turn the ellipse about its centre instead of resizing
              // it.
              if (_IsRotatable)
              {
                UpdateWorkingAngle(args.CursorPoint, cursorReleased);
              }
              else // Changing the size of the shape
              {
                UpdateWorkingValue((_CursorDelta.X / 2.0), (_CursorDelta.Y / 2.0), trP.X, -trP.Y, cursorReleased);
              }
            }

            else if (sender == _GripperSW.GripperHandler)
            {
              if (_IsRotatable)
              {
                UpdateWorkingAngle(args.CursorPoint, cursorReleased);
              }
              else
              {
                UpdateWorkingValue((_CursorDelta.X / 2.0), (_CursorDelta.Y / 2.0), -trP.X, trP.Y, cursorReleased);
              }
            }
            else if (sender == _GripperSE.GripperHandler)
            {
              // With no rotation, an SE drag of (10, 4) gives axis deltas of 10 and 4 and a centre
              // delta of (5, 2), before scaling in UpdateWorkingValue, so the opposite corner
              // stays where it is.
              UpdateWorkingValue((_CursorDelta.X / 2.0), (_CursorDelta.Y / 2.0), trP.X, trP.Y, cursorReleased);
            }

            // Changing the center position of the shape
            else if ((sender == _GripperInsideDragArea.GripperHandler) ||
                     (sender == _Moniker.GripperHandler) ||
                     (sender == _Moniker.GripperHandlerPreviousShape) ||
                     (sender == _Moniker.GripperHandlerNextShape) ||
                     (sender == _Moniker.GripperHandlerAddRemoveIcon))
            {
              // The inner area and every moniker handler move the whole ellipse by the full delta
              // and leave its size unchanged.
              UpdateWorkingValue(args.CursorDeltaX, args.CursorDeltaY, 0, 0, cursorReleased);
            }

            if (cursorReleased)
            {
              // Resets the grab cursor on release; the snapshot is left for the next grab to
              // replace.
              _GripperStartingCursor.X = 0;
              _GripperStartingCursor.Y = 0;
            }
          }
          break;

        case GripperEventType.CURSOR_CLICKED:
          // NOTE: Perform action here based on handler (sender). No need to handle CURSOR_RELEASED event
          if (sender == _Moniker.GripperHandlerPreviousShape)
          {
            // The previous and next shape buttons act only when at least two shapes are allowed.
            if (_ShapeRules.AllowedShapes.Count > 1)
            {
              FireCursorEvent(ROIElementEventType.MONIKER_PREVIOUS_SHAPE);
            }
          }
          else if (sender == _Moniker.GripperHandlerNextShape)
          {
            if (_ShapeRules.AllowedShapes.Count > 1)
            {
              FireCursorEvent(ROIElementEventType.MONIKER_NEXT_SHAPE);
            }
          }
          else if (sender == _Moniker.GripperHandlerAddRemoveIcon)
          {
            FireCursorEvent(ROIElementEventType.MONIKER_ADD_REMOVE_SHAPE);
          }

          // NOTE: Purposely dropping-thru to clean-up code here
          _GripperStartingEllipse = null;
          // Clearing the snapshot makes later drag events return early until the next grab.
          _GripperStartingCursor.X = 0;
          _GripperStartingCursor.Y = 0;

          break;
      }
    }

    private void ShowGripperSymbols(bool setOpacity)
    {
      // Locked ROIs never show or hide resize symbols.
      if (!_IsLocked)
      {
        _GripperSE.ShowGripperSymbols(false, setOpacity);
        _GripperNE.ShowGripperSymbols(true, setOpacity);
        _GripperNW.ShowGripperSymbols(false, setOpacity);
        _GripperSW.ShowGripperSymbols(true, setOpacity);
      }
    }

    private void HideGripperSymbols()
    {
      if (!_IsLocked)
      {
        _GripperSE.HideGripperSymbols();
        _GripperNE.HideGripperSymbols();
        _GripperNW.HideGripperSymbols();
        _GripperSW.HideGripperSymbols();
      }
    }
  }
}
