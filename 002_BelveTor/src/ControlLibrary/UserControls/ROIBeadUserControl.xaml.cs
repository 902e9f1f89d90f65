/*
 * Draws and edits a bead-shaped region of interest: a chain of clicked points, joined by spine
 * segments, wrapped in a polygon whose width is the bead span, plus width, rotation, extender and
 * node handles, a moniker label and a delete button. Data enters from BeadROIValue.PendingValue
 * through SynchronizeFromDataValue into the SmoothLineROI working geometry, and UpdateSmoothLine
 * rebuilds the polygon and places the handles from its upper and lower perimeter lists. Drags,
 * rotations and arrow keys first move only the render transform on _UserTransformPanel as a
 * preview. On release, each click is mapped through that transform and written back into
 * SmoothLineROI and the node graphics, the transform is reset, and PushDataToServer sends the
 * clicks, or latches the push while a request is pending. Child i of _NodeGrippersPanel and child
 * i of _ConnectedLinePanel both belong to click i, so every insert and removal changes both panels
 * at the same index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BelveTor.Common;
using BelveTor.ControlLibrary.UserControls.View;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using BelveTor.SensorScreen.ViewModel;
using BelveTor.ViewModel;

namespace BelveTor.ControlLibrary.UserControls
{
    public partial class ROIBeadUserControl : UserControl, IROIVisualElement, IDisposable, INotifyPropertyChanged
    {
        #region class BeadSpineLine

        /// <summary>
        /// One spine segment, ending at a click, made of two lines with shared coordinates: a
        /// visible 2-pixel line and a 10-pixel band at 0.2 opacity that starts hidden. It
        /// implements IGripper so that it can join the owner's gripper group, but most of those
        /// members do nothing.
        /// </summary>
        class BeadSpineLine : UserControl, IGripper
        {
            /// <summary>
            /// Holds both lines and is what the Visual property hands to the gripper group.
            /// </summary>
            Canvas _GripperGrabber = new Canvas();
            readonly GripperHandler _GripperHandler = new GripperHandler();
            Line _line = new Line();
            /// <summary>
            /// Wider copy of the segment; the owner sets its thickness to five times the zoom line
            /// thickness.
            /// </summary>
            Line _line_hidden = new Line();

            public BeadSpineLine(Point pt1, Point pt2)
            {
                _line.Stroke = _LineBrush;
                _line.X1 = pt1.X;
                _line.Y1 = pt1.Y;
                _line.X2 = pt2.X;
                _line.Y2 = pt2.Y;
                _line.HorizontalAlignment = HorizontalAlignment.Left;
                _line.VerticalAlignment = VerticalAlignment.Center;
                _line.StrokeThickness = 2;

                _line_hidden.Stroke = _LineBrush;
                _line_hidden.X1 = pt1.X;
                _line_hidden.Y1 = pt1.Y;
                _line_hidden.X2 = pt2.X;
                _line_hidden.Y2 = pt2.Y;
                _line_hidden.HorizontalAlignment = HorizontalAlignment.Left;
                _line_hidden.VerticalAlignment = VerticalAlignment.Center;
                _line_hidden.StrokeThickness = 10;
                _line_hidden.Opacity = 0.2;
                _line_hidden.Visibility = Visibility.Hidden;

                // The band is added before the thin line so that, on the canvas, the thin line
                // draws on top of it.
                _GripperGrabber.Children.Add(_line_hidden);
                _GripperGrabber.Children.Add(_line);
                AddChild(_GripperGrabber);

                // With hit testing off, the segment passes mouse input through to whatever lies
                // beneath until IsHitTestVisible is set to true.
                IsHitTestVisible = false;
            }

            public Line SpineSegment { get { return _line; } }
            public Line HitSegment { get { return _line_hidden; } }

            /// <summary>
            /// Each coordinate setter writes both lines, so the band always lies exactly under the
            /// visible segment; the getters read only the visible line.
            /// </summary>
            public double X1
            {
                get { return _line.X1; }
                set { _line.X1 = value;
                      _line_hidden.X1 = value;
                    }
            }
            public double X2
            {
                get { return _line.X2; }
                set { _line.X2 = value;
                      _line_hidden.X2 = value;
                    }
            }
            public double Y1
            {
                get { return _line.Y1; }
                set { _line.Y1 = value;
                      _line_hidden.Y1 = value;
                    }
            }
            public double Y2
            {
                get { return _line.Y2; }
                set { _line.Y2 = value;
                      _line_hidden.Y2 = value;
                    }
            }

            #region IGripper members

            public void SetColorScheme(Brush backGroundBrush, Brush textBrush)
            {
            }

            /// <summary>
            /// False collapses the segment instead of hiding it. Reading the value reports true
            /// only while Visibility is Visible.
            /// </summary>
            public bool IsEnabled
            {
                get { return Visibility == Visibility.Visible; }
                set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
            }

            public double HitTestOpacity
            {
                set {}
            }

            /// <summary>
            /// Only rejects null; line thickness for a zoom level is set by the owner in NodeLine
            /// and ZoomEntry, not here.
            /// </summary>
            public ZoomLevels.Entry ZoomLevel
            {
                set
                {
                    if (value.IsNull())
                    {
                        throw new ArgumentNullException("value");
                    }
                }
            }

            /// <summary>
            /// A fixed value of 2, whatever the zoom or the length of the segment.
            /// </summary>
            public double VisibleArea
            {
                get
                {
                    return 2;
                }
            }

            public Visual Visual
            {
                get { return _GripperGrabber; }
            }

            public Rect ViewPortRectangle { set {} }

            public GripperHandler GripperHandler
            {
                get { return _GripperHandler; }
            }

            /// <summary>
            /// Explicit interface member that forwards to the control's own Visibility, the same
            /// property IsEnabled toggles.
            /// </summary>
            Visibility IGripper.Visibility
            {
                get { return Visibility; }
                set { Visibility = value; }
            }

            /// <summary>
            /// No resources of its own to release; the lines go away with the canvas that holds
            /// them.
            /// </summary>
            public void Dispose()
            {

            }
            #endregion
        }

        #endregion

        #region enums

        /// <summary>
        /// Stored in the Tag of the two width grippers to choose whether the first or the last
        /// click is the centre the width is measured from.
        /// </summary>
        private enum WIDTH_GRIPPER_TAG { START, END }

        #endregion

        #region  member variables

        /// <summary>
        /// PendingValue supplies the clicks, width and sample rate that are shown and edited.
        /// ActualValue supplies the clicks used for the rotation centre.
        /// </summary>
        private readonly BeadROIValue _BeadROIValue;
        /// <summary>
        /// Starts at the default entry until ZoomEntry is set; gripper size and line thickness for
        /// every placement come from here.
        /// </summary>
        private ZoomLevels.Entry _ZoomLevel = ZoomLevels.Entries[ZoomLevels.DefaultIndex];
        private string _ToolName = "";

        /// <summary>
        /// May be null; it only controls whether the moniker shows its add icon.
        /// </summary>
        private readonly ROI2DListValue _MasksValue;

        /// <summary>
        /// Working copy of the geometry: clicks, span, limits and the computed upper and lower
        /// perimeters that UpdateSmoothLine draws.
        /// </summary>
        private SmoothLineROI _SmoothLineROI = new SmoothLineROI();

        /// <summary>
        /// Parent of the smooth-line, connected-line, node-gripper and extender panels and of the
        /// delete button. It carries the user transform, so one translate or rotate moves all of
        /// them together during a preview.
        /// </summary>
        private Canvas _UserTransformPanel = new Canvas();
        private Canvas _SmoothLinePanel = new Canvas();
        private Canvas _ConnectedLinePanel = new Canvas();
        private Canvas _NodeGrippersPanel = new Canvas();
        private Canvas _ExtenderPanel = new Canvas();
        /// <summary>
        /// After SelectNode it holds at most one gripper; RemoveSelectedNodes and UnselectAllNodes
        /// drain it from the end.
        /// </summary>
        private List<FrameworkElement> _SelectedGrippers = new List<FrameworkElement>();

        /// <summary>
        /// Set when a push is asked for while a request is still pending. Until
        /// OnROIDataValueClientRequestCompleted clears it, PendingValue updates do not overwrite
        /// the on-screen edit.
        /// </summary>
        private bool _PushToServerLatched;

        private bool _IsToolSelected;
        private bool _IsROISelected;
        /// <summary>
        /// True only while SelectCurrentROI raises HOVER_OVER, so handlers of that event cannot
        /// change IsROISelected.
        /// </summary>
        private bool _IsROIBeingSelected;
        private bool _IsCursorOver;
        private bool _IsBold;
        private bool _IsHidden;
        private bool _IsLocked;
        private static Brush _StrokeHighlighted = ROIConstants.ROI_TOOL_SELECTED_BRUSH;
        private static Brush _LineBrush = ROIConstants.ROI_TOOL_TEACH_BRUSH;
        /// <summary>
        /// Canvas position at mouse down. The release handlers compare against it to tell a click
        /// from a drag, and rotation uses it as the start of the angle.
        /// </summary>
        private Point _CapturedPoint = new Point(0, 0);
        /// <summary>
        /// Pivot for rotation, in canvas coordinates, computed on each rotate press.
        /// </summary>
        private Point _CenterPoint = new Point(0, 0);

        private bool _ToolPassFailState;
        private Visibility _MonikerVisibility;

        protected GlobalVisibilityType _GlobalVisibility;

        GripperDragPolygonUserControl _SmoothLineControl;
        GripperShapeUserControl _WidthGripper_0, _WidthGripper_2;
        GripperShapeUserControl _RotationGripper_1, _RotationGripper_3;
        MonikerUpperUserControl _Moniker;
        /// <summary>
        /// The start and end extenders sit beyond the first and last click; the middle one appears
        /// where a spine segment was clicked. Each Tag holds the index at which a new click is
        /// inserted.
        /// </summary>
        GripperShapeUserControl _Extender_Start, _Extender_End, _Extender_Mid;
        FrameworkElement _DeleteButton;
        /// <summary>
        /// Turned on by the double-click path on an end node. While on, the extender panel is
        /// hidden and releasing an end node appends a new click.
        /// </summary>
        bool _ExtendMode;
        bool _Frosen;
        /// <summary>
        /// Distance between the press point and the handle's reference point. Moves subtract it so
        /// the handle does not jump to the cursor.
        /// </summary>
        Vector _CapturedPointOffset;

        /// <summary>
        /// Every gripper, line, polygon and the moniker is added here so that colour, zoom,
        /// hit-test opacity and visibility can be set for all of them at once.
        /// </summary>
        GripperGroup _Grippers = new GripperGroup();
        /// <summary>
        /// Translate is added before rotate, so a rotation preview turns about the pivot after any
        /// translation.
        /// </summary>
        TransformGroup _UserTransformGroup = new TransformGroup();
        RotateTransform _UserRotateTransform = new RotateTransform();
        TranslateTransform _UserTranslateTransform = new TranslateTransform();
        /// <summary>
        /// Pixels moved per arrow key press, 5, 3 or 1 depending on zoom.
        /// </summary>
        private int _keyPressedMoveLength = 5;
        /// <summary>
        /// Set by an arrow KeyDown so that only a KeyUp after an arrow move commits the
        /// translation.
        /// </summary>
        private bool _keyPressed;
        #endregion

        #region ctor, BeadROICanvasInit(), and SynchronizeFromDataValue()

        /// <summary>
        /// The order matters: the moniker exists before BeadROICanvasInit adds it to a panel, the
        /// limits are in place before the first clicks are loaded, and colours and selection state
        /// are applied last because they use _SmoothLineControl, which BeadROICanvasInit creates.
        /// </summary>
        public ROIBeadUserControl(Tool parentTool, BeadROIValue beadROIValue)
        {
            InitializeComponent();

            if (beadROIValue.IsNull())
            {
                throw new ArgumentNullException("beadROIValue");
            }

            _BeadROIValue = beadROIValue;
            // Both subscriptions are removed again in Dispose.
            _BeadROIValue.PropertyChanged += OnROIDataValuePropertyChanged;
            _BeadROIValue.ClientRequestCompleted += OnROIDataValueClientRequestCompleted;

            _Moniker = Moniker();
            UpdateMoniker();

            _IsLocked = _BeadROIValue.IsLocked;

            // The masks value only decides whether the add icon on the moniker is shown, now and
            // whenever its PendingValue changes.
            _MasksValue = parentTool.MasksDataValue;
            if (_MasksValue.IsNotNull())
            {
                _MasksValue.PropertyChanged += MasksValue_PropertyChanged;
                _Moniker.AddIconIsVisible = _MasksValue.CanAddShape;
            }

            // Every field of the limits struct is filled from BeadRules before the struct is
            // handed to SmoothLineROI.
            SmoothLineROI.DymanicLimits limits;
            limits.NodeCount_Min = _BeadROIValue.BeadRules.MinClickCount;
            limits.NodeCount_Max = _BeadROIValue.BeadRules.MaxClickCount;
            limits.Width_Min = _BeadROIValue.BeadRules.MinWidth;
            limits.Width_Max = _BeadROIValue.BeadRules.MaxWidth;
            limits.PointDistance_Min = _BeadROIValue.BeadRules.MinPointDistance;
            limits.PointDistance_Max = _BeadROIValue.BeadRules.MaxBeadLength;
            limits.CloseLoopDistance = _BeadROIValue.BeadRules.CloseLoopDistance;
            limits.BoundingBox = new Rect
                (
                    _BeadROIValue.BeadRules.MinimumX,
                    _BeadROIValue.BeadRules.MinimumY,
                    _BeadROIValue.BeadRules.MaximumX,
                    _BeadROIValue.BeadRules.MaximumY
                );
            _SmoothLineROI.Limits = limits;

            BeadROICanvasInit();
            SynchronizeFromDataValue();
            UpdatePresentationColors();
            UpdateSelectionState();
        }

        /// <summary>
        /// Does nothing unless DataContext is an ImageAreaViewModel. Otherwise it flags the view
        /// model that focus has just been taken, makes the element focusable and moves keyboard
        /// focus to it, which is how the polygon receives arrow keys.
        /// </summary>
        public void SetKeyboardFocusableElement(IInputElement element)
        {
            ImageAreaViewModel imageAreaViewModel = DataContext as ImageAreaViewModel;
            if (imageAreaViewModel != null)
            {
                imageAreaViewModel.JustGotKeybordFocus = true;
                element.Focusable = true;
                Keyboard.Focus(element);
            }
        }

        public bool IsFocusForKeyboard()
        {
            return this.IsKeyboardFocusWithin;
        }

        /// <summary>
        /// Builds the visual tree once. Children added later draw on top: the polygon and
        /// width/rotation handles lowest, then spine segments, node grippers, extenders and finally
        /// the delete button. The middle extender is created here but added only when a spine
        /// segment is clicked.
        /// </summary>
        public void BeadROICanvasInit()
        {
            _SmoothLineControl = GripperDragPolygonUserControl();
            _SmoothLinePanel.Children.Add(_SmoothLineControl);
            _SmoothLinePanel.Children.Add(_Moniker);

            _WidthGripper_0 = WidthGripper(WIDTH_GRIPPER_TAG.START);
            _WidthGripper_2 = WidthGripper(WIDTH_GRIPPER_TAG.END);
            _RotationGripper_1 = RotateGripper();
            _RotationGripper_3 = RotateGripper();
            _SmoothLinePanel.Children.Add(_WidthGripper_0);
            _SmoothLinePanel.Children.Add(_WidthGripper_2);
            _SmoothLinePanel.Children.Add(_RotationGripper_1);
            _SmoothLinePanel.Children.Add(_RotationGripper_3);

            _UserTransformPanel.Children.Add(_SmoothLinePanel);
            _UserTransformPanel.Children.Add(_ConnectedLinePanel);
            _UserTransformPanel.Children.Add(_NodeGrippersPanel);

            _Extender_Start = Extender();
            _Extender_End = Extender();
            _Extender_Mid = Extender();
            _ExtenderPanel.Children.Add(_Extender_Start);
            _ExtenderPanel.Children.Add(_Extender_End);
            _UserTransformPanel.Children.Add(_ExtenderPanel);

            _DeleteButton = DeleteButton();
            _UserTransformPanel.Children.Add(_DeleteButton);

            _BeadROICanvas.Children.Add(_UserTransformPanel);

            _UserTransformGroup.Children.Add(_UserTranslateTransform);
            _UserTransformGroup.Children.Add(_UserRotateTransform);

            _UserTransformPanel.RenderTransform = _UserTransformGroup;

            // All grippers start with hit-test opacity 0.
            _Grippers.SetHitTestOpacityAllGrippers(0);

            // A locked ROI shows a finger cursor over the polygon and moniker instead of the
            // default drag cursor.
            if (_IsLocked)
            {
                _SmoothLineControl.GripperHandler.CursorShape = GripperHandler.CursorShapeType.FINGER;
                _Moniker.GripperHandler.CursorShape = GripperHandler.CursorShapeType.FINGER;
            }
        }

        /// <summary>
        /// Copies sample rate, width and clicks from PendingValue into SmoothLineROI. InitNodes
        /// then reads the clicks back from SmoothLineROI, so the node graphics match the working
        /// geometry and not the raw data value.
        /// </summary>
        private void SynchronizeFromDataValue()
        {
            _SmoothLineROI.SamplesPerPixel = _BeadROIValue.PendingValue.SampleRate.SingleValue;
            _SmoothLineROI.Span = _BeadROIValue.PendingValue.Width;
            _SmoothLineROI.Clicks.UpdateFrom(_BeadROIValue.PendingValue.Clicks);

            InitNodes(_SmoothLineROI.Clicks);
            UpdateSmoothLine();
        }

        /// <summary>
        /// The polygon outline always shows pass or fail, while the grippers take the selected
        /// brush whenever the tool is selected. Example: a selected tool that failed gets a
        /// failed-coloured outline with selected-coloured grippers.
        /// </summary>
        private void UpdatePresentationColors()
        {
            Brush failedOrPassedBrush = _ToolPassFailState ? ROIConstants.ROI_TOOL_PASSED_BRUSH : ROIConstants.ROI_TOOL_FAILED_BRUSH;
            Brush colorBrush = _IsToolSelected ? ROIConstants.ROI_TOOL_SELECTED_BRUSH : failedOrPassedBrush;
            Brush textBrush = ROIConstants.ROI_TOOL_TEXT_BRUSH;

            _SmoothLineControl.Polygon.Stroke = failedOrPassedBrush;

            _Grippers.SetColorScheme(colorBrush, textBrush);
        }

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        protected void FirePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged.IsNotNull())
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void FireCursorEvent(ROIElementEventType eventType)
        {
            EventHandler<ROIElementEventArgs> eventHandler = CursorEvent;
            if (eventHandler.IsNotNull())
            {
                eventHandler(this, new ROIElementEventArgs(eventType));
            }
        }

        /// <summary>
        /// Only PendingValue changes are handled, and the work is queued through
        /// ViewModelBase.BeginInvoke rather than run in the event.
        /// </summary>
        private void OnROIDataValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PendingValue")
            {
                ViewModelBase.BeginInvoke
                    (
                        new Action(() =>
                        {
                            // While a push is latched the user's edit stays on screen; the
                            // deferred push sends it.
                            if (!_PushToServerLatched)
                            {
                                SynchronizeFromDataValue();
                            }
                            UpdatePresentationColors();
                            UpdateSelectionState();
                        }),
                        null
                    );
            }
        }

        /// <summary>
        /// Clears the latch before pushing, then sends the clicks that were edited while the
        /// earlier request was in flight.
        /// </summary>
        private void OnROIDataValueClientRequestCompleted(object sender, ClientRequestCompletedEventArgs e)
        {
            ViewModelBase.BeginInvoke
                (
                    new Action(() =>
                    {
                        if (_PushToServerLatched)
                        {
                            _PushToServerLatched = false;
                            _BeadROIValue.PendingValue.Clicks.UpdateFrom(_SmoothLineROI.Clicks);
                            _BeadROIValue.PushValueToServer();
                        }
                    }),
                    null
                );
        }
        #endregion

        #region properties, Update_ ... (), and Set_ ... ()

        #region IROIVisualElement members

        public event EventHandler<ROIElementEventArgs> CursorEvent;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The region argument is not used; the answer depends only on whether the polygon gripper
        /// is Visible.
        /// </summary>
        public bool IsVisibleWithinRegion(Rect visibleRegion)
        {
            return _SmoothLineControl.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Null throws; assigning the name already held does nothing.
        /// </summary>
        public string ToolName
        {
            set
            {
                if (value.IsNull())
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
        /// Colours are recomputed only when the state actually changes.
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

        public Visibility ShapeVisibility
        {
            get { return Visibility; }
            set { Visibility = value; ;}
        }

        public Visibility MonikerVisibility
        {
            get { return _MonikerVisibility; }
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
        #endregion

        #region General

        /// <summary>
        /// The ROI is drawn when every ROI is visible, or when only selected ones are and this tool
        /// is selected. Otherwise the polygon panel and all grippers collapse; _IsHidden is weighed
        /// later in UpdateSelectionState.
        /// </summary>
        public void UpdateVisibility()
        {
            if (_GlobalVisibility == GlobalVisibilityType.ALL_ROIS_VISIBLE || (_GlobalVisibility == GlobalVisibilityType.SELECTED_ROIS_VISIBLE && IsToolSelected))
            {
                UpdatePresentationColors();
                UpdateSelectionState();
            }
            else
            {
                _SmoothLinePanel.Visibility = Visibility.Collapsed;
                _Grippers.SetVisibilityAllGrippers(Visibility.Collapsed);
            }
        }

        /// <summary>
        /// A change re-runs the visibility rules before notifying listeners.
        /// </summary>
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
                    UpdateVisibility();
                    FirePropertyChanged("IsToolSelected");
                }
            }
        }

        /// <summary>
        /// Writes are ignored while SelectCurrentROI is raising its event.
        /// </summary>
        public bool IsROISelected
        {
            get
            {
                return _IsROISelected;
            }
            set
            {
                if (_IsROIBeingSelected) return;

                if (_IsROISelected != value)
                {
                    _IsROISelected = value;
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

        /// <summary>
        /// Write-only; only the next UpdateVisibility or UpdateSelectionState pass shows its
        /// effect.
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
        /// Three cases. Selected or hovered: the polygon panel is shown with full spine opacity,
        /// and a locked ROI shows only its moniker and polygon while an unlocked one shows all
        /// grippers. Otherwise, when the tool is selected or the ROI is not hidden: outline and
        /// moniker stay visible, grippers are hidden, or collapsed if locked. Otherwise everything
        /// collapses. Panel opacity, node deselection and stroke thickness then follow from tool
        /// selection.
        /// </summary>
        void UpdateSelectionState()
        {
            // Setting Visibility for the locked ROI
            if (_IsROISelected || _IsCursorOver)
            {
                _SmoothLinePanel.Visibility = Visibility.Visible;
                _ConnectedLinePanel.Opacity = ROIConstants.ROI_OPACITY_SELECTED;
                if (_IsLocked)
                {
                    _Moniker.Visibility = Visibility.Visible;
                    _SmoothLineControl.Visibility = Visibility.Visible;
                }
                else
                {
                    _Grippers.SetVisibilityAllGrippers(Visibility.Visible);
                }
            }
            else
            {
                if (_IsToolSelected || !_IsHidden)
                {
                    _SmoothLinePanel.Visibility = Visibility.Visible;
                    _ConnectedLinePanel.Opacity = ROIConstants.ROI_OPACITY_UNSELECTED;
                    if (_IsLocked)
                    {
                        _Grippers.SetVisibilityAllGrippers(Visibility.Collapsed);
                        _SmoothLineControl.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        _Grippers.SetVisibilityAllGrippers(Visibility.Hidden);
                    }
                    _Moniker.Visibility = Visibility.Visible;
                    _SmoothLineControl.Visibility = Visibility.Visible;
                }
                else
                {
                    _SmoothLinePanel.Visibility = Visibility.Collapsed;
                    _Grippers.SetVisibilityAllGrippers(Visibility.Collapsed);
                }
            }

            double opacity;
            if (_IsToolSelected || _IsCursorOver)
            {
                opacity = ROIConstants.ROI_OPACITY_SELECTED;
            }
            else
            {
                opacity = ROIConstants.ROI_OPACITY_UNSELECTED;
            }
            _SmoothLinePanel.Opacity = opacity;

            // Leaving tool selection drops any node selection and its delete button.
            if (!_IsToolSelected)
            {
                UnselectAllNodes();
            }

            // Example: a LineThickness of 2 draws a 2-pixel outline, or 2 times
            // ROI_THICKNESS_SCALE_SELECTED while the tool is selected.
            _SmoothLineControl.Polygon.StrokeThickness = !_IsToolSelected ? _ZoomLevel.LineThickness : ROIConstants.ROI_THICKNESS_SCALE_SELECTED * _ZoomLevel.LineThickness;
        }
        #endregion

        #region Set ZoomEntry

        /// <summary>
        /// Re-applies the zoom to everything sized by it: grippers, arrow-key step, outline and
        /// spine thickness with a hit band five times wider, perimeter and handles, and node
        /// positions. SetElementLocation offsets each element by half the gripper size, so nodes
        /// have to be re-placed whenever that size changes. UpdateSelectionState at the end
        /// restores the thicker outline of a selected tool.
        /// </summary>
        public ZoomLevels.Entry ZoomEntry
        {
            set
            {
                _ZoomLevel = value;
                _Grippers.SetZoomLevel(value);

                SetKeyMovementDependingOnZoom(_ZoomLevel.ScaleFactor);

                _SmoothLineControl.Polygon.StrokeThickness = value.LineThickness;
                foreach (BeadSpineLine line in _ConnectedLinePanel.Children)
                {
                    line.SpineSegment.StrokeThickness = value.LineThickness;
                    line.HitSegment.StrokeThickness = value.LineThickness * 5;
                }

                UpdateSmoothLine();

                for (int index = 0; index < _BeadROIValue.PendingValue.Clicks.Count; index++)
                {
                    FrameworkElement element = _NodeGrippersPanel.Children[index] as FrameworkElement;
                    Point pt = _BeadROIValue.PendingValue.Clicks[index].Get();
                    SetElementLocation(element, pt);
                }
                UpdateSelectionState();
            }
        }

        /// <summary>
        /// Lower zoom moves more pixels per key press. Example: scale 0.5 or exactly 1 gives 5,
        /// scale 3 or exactly 5 gives 3, scale 8 gives 1.
        /// </summary>
        private void SetKeyMovementDependingOnZoom(double value)
        {
            //scaleLow  
            double zoomValue = value;
            if( zoomValue <= 1 )
            {
                _keyPressedMoveLength = 5;
                return;
            }
            if( zoomValue <= 5)
            {
                _keyPressedMoveLength = 3;
                return;
            }
            //scale high
            _keyPressedMoveLength = 1;
        }
        #endregion

        public UIElement UIElement
        {
            get { return this; }
        }

        /// <summary>
        /// Pushes the current tool name and moniker visibility into the moniker.
        /// </summary>
        private void UpdateMoniker()
        {
            _Moniker._MonikerTextBlock.Text = _ToolName;
            _Moniker.Visibility = _MonikerVisibility;
        }

        /// <summary>
        /// Atan2 returns -180 to 180 degrees, and negatives are shifted into 0 to 360. Example:
        /// from (0,0) to (0,-1), Atan2 gives -90, which becomes 270.
        /// </summary>
        private float GetAngleDegree(Point pt1, Point pt2)
        {
            float angle = (float)(GetAngleRadian(pt1, pt2) * 180 / Math.PI);
            if (angle < 0)
            {
                angle += 360;
            }
            return angle;
        }

        /// <summary>
        /// Returns radians in the -π to π range of Math.Atan2, narrowed to float.
        /// </summary>
        private float GetAngleRadian(Point pt1, Point pt2)
        {
            float angle = (float)Math.Atan2(pt2.Y - pt1.Y, pt2.X - pt1.X);
            return angle;

        }

        /// <summary>
        /// The ROI is marked selected before the HOVER_OVER event, and the guard stops listeners
        /// from changing that selection while the event runs.
        /// </summary>
        private void SelectCurrentROI()
        {
            IsROISelected = true;
            _IsROIBeingSelected = true;
            FireCursorEvent(ROIElementEventType.HOVER_OVER);
            _IsROIBeingSelected = false;
        }
        #endregion

        #region Nodes
        /// <summary>
        /// Brings both node panels in line with the given points. If the panels disagree in count,
        /// both are cleared and rebuilt. Missing entries are then added, each one is moved to its
        /// point, and extras are trimmed from the end. Example: 3 nodes shown and 5 points gives
        /// new entries at 3 and 4; 5 nodes shown and 3 points removes entries 3 and 4 from both
        /// panels.
        /// </summary>
        private void InitNodes(List<XYPointFloat> points)
        {
            //Init case
            if (_ConnectedLinePanel.Children.Count != _NodeGrippersPanel.Children.Count)
            {
                _ConnectedLinePanel.Children.Clear();
                _NodeGrippersPanel.Children.Clear();
            }

            int index = 0;
            for (; index < points.Count; index++)
            {
                //count points greater than node amount
                if (index >= _NodeGrippersPanel.Children.Count)
                {
                    AddNodeGraphics(index, points[index].Get(), true);
                }

                SetNode(index, points[index].Get());
            }

            //cleanup
            if (index < _NodeGrippersPanel.Children.Count)
            {
                _NodeGrippersPanel.Children.RemoveRange(index, _NodeGrippersPanel.Children.Count - index);
            }
            if (index < _ConnectedLinePanel.Children.Count)
            {
                _ConnectedLinePanel.Children.RemoveRange(index, _ConnectedLinePanel.Children.Count - index);
            }
        }

        /// <summary>
        /// Inserts a spine segment and a gripper at index. Segment i runs from click i-1 to click
        /// i, and segment 0 is a zero-length line at click 0. Example: clicks A,B,C and a new P at
        /// 1: the old segment A→B becomes P→B, and the new one starts at P and is pulled back to A,
        /// giving A→A, A→P, P→B, B→C.
        /// </summary>
        private void AddNodeGraphics(int index, Point pt, bool init)
        {
            //finish the line that follows 
            if (index < _ConnectedLinePanel.Children.Count)
            {
                BeadSpineLine line_next = _ConnectedLinePanel.Children[index] as BeadSpineLine;
                line_next.X1 = pt.X;
                line_next.Y1 = pt.Y;
            }

            //start the new line 
            BeadSpineLine line = NodeLine(pt, pt) as BeadSpineLine;

            FrameworkElement gripper = NodeGripper(pt, init);

            if (index > 0)
            {
                line.X1 = (_ConnectedLinePanel.Children[index - 1] as BeadSpineLine).X2;
                line.Y1 = (_ConnectedLinePanel.Children[index - 1] as BeadSpineLine).Y2;
            }

            _ConnectedLinePanel.Children.Insert(index, line);
            _NodeGrippersPanel.Children.Insert(index, gripper);
        }

        /// <summary>
        /// SmoothLineROI must accept the click first, with the negated extend-mode flag as third
        /// argument; only then are graphics added. A refused click changes nothing on screen.
        /// </summary>
        private bool AddNode(int index, Point pt)
        {
            bool addOk;
            if (_SmoothLineROI.pushClick(index, pt, !_ExtendMode) == true)
            {
                AddNodeGraphics(index, pt, false);
                addOk = true;
            }
            else
            {
                addOk = false;
            }
            return addOk;
        }

        /// <summary>
        /// Moves gripper index and the end of segment index to pt, plus the start of the following
        /// segment. For index 0 the start of segment 0 moves too, so it stays zero-length at the
        /// first click.
        /// </summary>
        public void SetNode(int index, Point pt)
        {
            BeadSpineLine line = _ConnectedLinePanel.Children[index] as BeadSpineLine;
            FrameworkElement element = _NodeGrippersPanel.Children[index] as FrameworkElement;
            SetElementLocation(element, pt);
            if (index == 0)
            {
                line.X1 = pt.X;
                line.Y1 = pt.Y;
            }

            line.X2 = pt.X;
            line.Y2 = pt.Y;
            if (index < _ConnectedLinePanel.Children.Count-1 )
            {
                BeadSpineLine line_next = _ConnectedLinePanel.Children[index + 1] as BeadSpineLine;
                line_next.X1 = pt.X;
                line_next.Y1 = pt.Y;
            }
        }

        /// <summary>
        /// Nothing happens with two clicks or fewer. Before removal the following segment is
        /// rejoined: after removing the first click it collapses onto its own end and becomes the
        /// new zero-length first segment; otherwise it starts where the removed segment began.
        /// Example: A→A, A→B, B→C and removing B gives A→A, A→C.
        /// </summary>
        public void RemoveNode(int index)
        {
            if (_SmoothLineROI.Clicks.Count <= 2)
            {
                return;
            }

            FrameworkElement element = (_NodeGrippersPanel.Children[index] as FrameworkElement);
            BeadSpineLine line = (_ConnectedLinePanel.Children[index] as BeadSpineLine);

            if( index < _ConnectedLinePanel.Children.Count -1 )
            {
                BeadSpineLine line_next = (_ConnectedLinePanel.Children[index+1] as BeadSpineLine);

                if (index == 0)
                {
                    line_next.X1 = line_next.X2;
                    line_next.Y1 = line_next.Y2;
                }
                else
                {
                    line_next.X1 = line.X1;
                    line_next.Y1 = line.Y1;
                }
            }


            _ConnectedLinePanel.Children.Remove(line);
            _NodeGrippersPanel.Children.Remove(element);

            _SmoothLineROI.removeClick(index);

            _Grippers.Remove((GripperShapeUserControl)element);
            _Grippers.Remove(line);
        }

        /// <summary>
        /// Looks up each node's current index just before removing it, because every removal shifts
        /// the nodes after it. The perimeter is rebuilt and pushed once, after all removals.
        /// </summary>
        public void RemoveSelectedNodes()
        {
            while (_SelectedGrippers.Count > 0)
            {
                FrameworkElement element = _SelectedGrippers.Last();
                int index = _NodeGrippersPanel.Children.IndexOf(element);
                RemoveNode(index);
                _SelectedGrippers.Remove(element);
            }

            UpdateSmoothLine();
            PushDataToServer();
        }

        /// <summary>
        /// Refused once SmoothLineROI reports the minimum click count, so the delete button never
        /// appears then. Selection is single: earlier grippers are dimmed and dropped. Example:
        /// with gripper size 10 the button is 10 wide and 12 tall, centred 15 above the node.
        /// </summary>
        private void SelectNode(GripperShapeUserControl gripper)
        {
            if (_SmoothLineROI.MinCountLimitReached)
            {
                return;
            }

            gripper.Opacity = ROIConstants.ROI_OPACITY_SELECTED;
            foreach (FrameworkElement element in _SelectedGrippers)
            {
                ((GripperShapeUserControl)element).Opacity = ROIConstants.ROI_OPACITY_UNSELECTED;
            }
            _SelectedGrippers.Clear();
            _SelectedGrippers.Add(gripper);

            _DeleteButton.Visibility = Visibility.Visible;
            Point pt = GetElementLocation(gripper);
            pt.Y -= _ZoomLevel.GripperSize * 1.5;
            SetElementLocation(_DeleteButton, pt);
            _DeleteButton.Width = _ZoomLevel.GripperSize;
            _DeleteButton.Height = _ZoomLevel.GripperSize * 1.2;
        }

        /// <summary>
        /// Hides the delete button even if other grippers remain selected.
        /// </summary>
        private void UnselectNode(FrameworkElement gripper)
        {
            _SelectedGrippers.Remove(gripper);
            _DeleteButton.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Also takes away the middle extender left by a click on a spine segment.
        /// </summary>
        public void UnselectAllNodes()
        {
            while (_SelectedGrippers.Count > 0)
            {
                FrameworkElement element = _SelectedGrippers.Last();
                UnselectNode(element);
            }
            _ExtenderPanel.Children.Remove(_Extender_Mid);
        }

        /// <summary>
        /// The perimeter is rebuilt first so the screen matches what is sent or latched.
        /// </summary>
        private void PushDataToServer()
        {
            UpdateSmoothLine();
            // While a request is in flight the push is only latched.
            // OnROIDataValueClientRequestCompleted then copies the clicks into PendingValue, which
            // the completed request has set to the sensor's reply, and sends it.
            if (_BeadROIValue.IsRequestPending)
            {
                _PushToServerLatched = true;
                return;
            }
            _BeadROIValue.PendingValue.Clicks.UpdateFrom(_SmoothLineROI.Clicks);
            _BeadROIValue.PushValueToServer();
        }

        /// <summary>
        /// Extenders are hidden while extending, since new clicks then come from releasing an end
        /// node.
        /// </summary>
        private void SetExtendMode(bool extendMode)
        {
            _ExtendMode = extendMode;
            _ExtenderPanel.Visibility = extendMode ? Visibility.Hidden : Visibility.Visible;
        }

        #endregion

        #region Line Creation and Manipulation

        /// <summary>
        /// The transparent fill makes the polygon's interior hit-testable, so a press anywhere
        /// inside starts a drag. It is focusable and carries the arrow-key handlers.
        /// </summary>
        private GripperDragPolygonUserControl GripperDragPolygonUserControl()
        {
            GripperDragPolygonUserControl gripper = new GripperDragPolygonUserControl();
            gripper.Polygon.StrokeThickness = ROIConstants.ROI_THICKNESS;
            gripper.Polygon.Fill = Brushes.Transparent;
            gripper.Polygon.HorizontalAlignment = HorizontalAlignment.Left;
            gripper.Polygon.VerticalAlignment = VerticalAlignment.Center;
            gripper.Polygon.FillRule = FillRule.Nonzero;
            gripper.Polygon.MouseEnter += polygon_MouseEnter;
            gripper.Polygon.MouseLeave += polygon_MouseLeave;
            gripper.Polygon.MouseLeftButtonDown += polygon_MouseLeftButtonDown;
            gripper.Polygon.MouseLeftButtonUp += polygon_MouseLeftButtonUp;
            gripper.Polygon.MouseMove += polygon_MouseMove;

            gripper.Polygon.Focusable = true;
            gripper.Polygon.KeyDown += new KeyEventHandler(SmoothLineControl_KeyDown);
            gripper.Polygon.KeyUp += new KeyEventHandler(SmoothLineControl_KeyUp);
            gripper.Polygon.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Polygon_LostKeyboardFocus);

            _Grippers.Add(gripper);
            return gripper;
        }

        /// <summary>
        /// Losing focus hides the handle symbols again; a locked ROI never showed them.
        /// </summary>
        private void Polygon_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if( !_IsLocked)
            {
                _WidthGripper_0.HideGripperSymbols();
                _WidthGripper_2.HideGripperSymbols();
                _RotationGripper_1.HideGripperSymbols();
                _RotationGripper_3.HideGripperSymbols();
                _Extender_Start.HideGripperSymbols();
                _Extender_End.HideGripperSymbols();
                _Extender_Mid.HideGripperSymbols();
            }
       }

        /// <summary>
        /// Commits an arrow-key move: each PendingValue click is mapped through the user transform
        /// into canvas coordinates, stored in SmoothLineROI and the nodes, and pushed. Only after
        /// that is the translation reset to zero, because the nodes now already sit at the moved
        /// positions.
        /// </summary>
        private void SmoothLineControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (_keyPressed)
            {
                if (Key.Up == e.Key || Key.Down == e.Key || Key.Left == e.Key || Key.Right == e.Key)
                {
                    _keyPressed = false;
                    for (int index = 0; index < _BeadROIValue.PendingValue.Clicks.Count; index++)
                    {
                        Point pt = _BeadROIValue.PendingValue.Clicks[index].Get();
                        Point ptNew = _UserTransformPanel.TranslatePoint(pt, _BeadROICanvas);
                        _SmoothLineROI.Clicks[index].X = (float)ptNew.X;
                        _SmoothLineROI.Clicks[index].Y = (float)ptNew.Y;
                        SetNode(index, ptNew);
                    }
                    PushDataToServer();
                    _UserTranslateTransform.X = 0;
                    _UserTranslateTransform.Y = 0;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Arrow keys add one step to the current translation, with Up decreasing Y because canvas
        /// Y grows downward. The candidate offset is passed through VerifyLocation and the returned
        /// vector is applied. Example: step 3 and Right twice from rest give X = 6.
        /// </summary>
        private void SmoothLineControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Key.Up == e.Key || Key.Down == e.Key || Key.Left == e.Key || Key.Right == e.Key)
            {
                _keyPressed = true;
                Boolean transform = false;
                double offsetX = _UserTranslateTransform.X;
                double offsetY = _UserTranslateTransform.Y;
                switch (e.Key)
                {
                    case Key.Right:
                        offsetX = offsetX + _keyPressedMoveLength;
                        transform = true;
                        break;
                    case Key.Left:
                        offsetX = offsetX - _keyPressedMoveLength;
                        transform = true;
                        break;
                    case Key.Up:
                        offsetY = offsetY - _keyPressedMoveLength;
                        transform = true;
                        break;
                    case Key.Down:
                        offsetY = offsetY + _keyPressedMoveLength;
                        transform = true;
                        break;
                }
                if(transform)
                {
                    Vector value = new Vector(offsetX, offsetY);
                    Vector offset = _SmoothLineROI.VerifyLocation(value);
                    _UserTranslateTransform.X = offset.X;
                    _UserTranslateTransform.Y = offset.Y;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Starts as a dual triangle, which UpdateSmoothLine switches to a single one when a width
        /// limit is reached.
        /// </summary>
        private GripperShapeUserControl WidthGripper(WIDTH_GRIPPER_TAG tag)
        {
            GripperShapeUserControl gripper = new GripperShapeUserControl(true);
            gripper.ShowAsDualTriangle(0);
            gripper.HorizontalAlignment = HorizontalAlignment.Left;
            gripper.VerticalAlignment = VerticalAlignment.Center;
            gripper.Tag = tag;
            gripper.MouseLeftButtonDown += width_gripper_MouseLeftButtonDown;
            gripper.MouseLeftButtonUp += width_gripper_MouseLeftButtonUp;
            gripper.MouseEnter += width_gripper_MouseEnter;
            gripper.MouseLeave += width_gripper_MouseLeave;
            gripper.MouseMove += width_gripper_MouseMove;
            _Grippers.Add(gripper);
            return gripper;
        }

        /// <summary>
        /// Both rotation grippers share the same handlers, so either one turns the whole bead.
        /// </summary>
        private GripperShapeUserControl RotateGripper()
        {
            GripperShapeUserControl gripper = new GripperShapeUserControl(true);
            gripper.ShowAsRotator(0);
            gripper.HorizontalAlignment = HorizontalAlignment.Left;
            gripper.VerticalAlignment = VerticalAlignment.Center;
            gripper.MouseLeftButtonDown += rotate_gripper_MouseLeftButtonDown;
            gripper.MouseLeftButtonUp += rotate_gripper_MouseLeftButtonUp;
            gripper.MouseEnter += rotate_gripper_MouseEnter;
            gripper.MouseLeave += rotate_gripper_MouseLeave;
            gripper.MouseMove += rotate_gripper_MouseMove;
            _Grippers.Add(gripper);
            return gripper;
        }

        /// <summary>
        /// Nodes created while loading data (init true) take zoom and colours from the usual update
        /// passes; a node added by the user gets the current zoom, hit-test opacity, visibility and
        /// colours straight away so it matches its neighbours.
        /// </summary>
        private GripperShapeUserControl NodeGripper(Point pt, bool init)
        {
            GripperShapeUserControl gripper = new GripperShapeUserControl(true);
            gripper.ShowAsPoint();
            gripper.HorizontalAlignment = HorizontalAlignment.Left;
            gripper.VerticalAlignment = VerticalAlignment.Center;
            gripper.MouseLeftButtonDown += node_gripper_MouseLeftButtonDown;
            gripper.MouseLeftButtonUp += node_gripper_MouseLeftButtonUp;
            gripper.MouseEnter += node_gripper_MouseEnter;
            gripper.MouseLeave += node_gripper_MouseLeave;
            gripper.MouseMove += node_gripper_MouseMove;
            gripper.HitTestOpacity = 0;
            SetElementLocation(gripper, pt);

            _Grippers.Add(gripper);

            if (!init)
            {
                gripper.ZoomLevel = _ZoomLevel;
                _Grippers.SetHitTestOpacityAllGrippers(0);
                UpdateSelectionState();
                UpdatePresentationColors();
            }

            return gripper;
        }

        /// <summary>
        /// The hit band is five times the line thickness, which makes a thin spine easy to click.
        /// </summary>
        private FrameworkElement NodeLine(Point pt1, Point pt2)
        {
            BeadSpineLine line = new BeadSpineLine(pt1, pt2);
            line.MouseEnter += line_MouseEnter;
            line.MouseLeave += line_MouseLeave;
            line.MouseLeftButtonDown += line_MouseLeftButtonDown;
            line.MouseLeftButtonUp += line_MouseLeftButtonUp;
            line.SpineSegment.StrokeThickness = _ZoomLevel.LineThickness;
            line.HitSegment.StrokeThickness = _ZoomLevel.LineThickness * 5;
            _Grippers.Add(line);
            return line;
        }

        /*
         * Extender Extraordinaire
         */
        private GripperShapeUserControl Extender()
        {
            // Its RotateTransform lets CounterRotate keep the plus sign upright while the bead is
            // being rotated.
            GripperShapeUserControl gripper = new GripperShapeUserControl(true);
            gripper.ShowAsPlus();
            gripper.Focusable = true;
            RotateTransform rotateTransform = new RotateTransform();
            gripper.RenderTransform = rotateTransform;
            gripper.MouseLeftButtonDown += extender_MouseLeftButtonDown;
            gripper.MouseEnter += extender_MouseEnter;
            gripper.MouseLeave += extender_MouseLeave;
            _Grippers.Add(gripper);
            return gripper;
        }

        /// <summary>
        /// A grid holding the delete icon that starts hidden and dim; SelectNode shows and places
        /// it.
        /// </summary>
        private FrameworkElement DeleteButton()
        {
            Image image = new Image();
            image.Source = FindResource("DeleteIcon") as ImageSource;
            image.Margin = new Thickness(1, 3, 1, 3);
            image.Stretch = System.Windows.Media.Stretch.Uniform;

            Grid button = new Grid();
            button.VerticalAlignment = VerticalAlignment.Top;
            button.Visibility = Visibility.Hidden;
            button.Opacity = ROIConstants.ROI_OPACITY_UNSELECTED;
            button.Background = FindResource("BannerDarkGrey") as Brush;

            button.MouseLeftButtonUp += delete_button_MouseLeftButtonUp;
            button.MouseLeftButtonDown += delete_button_MouseLeftButtonDown;
            button.MouseEnter += delete_button_MouseEnter;
            button.MouseLeave += delete_button_MouseLeave;
            button.Children.Add(image);

            return button;
        }

        /// <summary>
        /// Hovering over the moniker counts as hovering over the polygon. Grip events from the
        /// label and from its add/remove icon both go to OnMonikerEvent, which tells them apart by
        /// sender.
        /// </summary>
        private MonikerUpperUserControl Moniker()
        {
            MonikerUpperUserControl moniker = new MonikerUpperUserControl();
            moniker.HorizontalAlignment = HorizontalAlignment.Center;
            moniker.VerticalAlignment = VerticalAlignment.Top;
            moniker.ShowBeadType();
            moniker.MouseEnter += polygon_MouseEnter;
            moniker.MouseLeave += polygon_MouseLeave;
            moniker.GripperHandler.GripperEvent += OnMonikerEvent;
            moniker.GripperHandlerAddRemoveIcon.GripperEvent += OnMonikerEvent;

            moniker.GripperHandler.SetCursorParent(this);

            _Grippers.Add(moniker);
            return moniker;
        }

        /// <summary>
        /// Centres an element of gripper size on pt. Example: size 10 and pt (100,50) give Left 95
        /// and Top 45; GetElementLocation reverses this.
        /// </summary>
        private void SetElementLocation(FrameworkElement element, Point pt)
        {
            Canvas.SetLeft(element, pt.X - _ZoomLevel.GripperSize / 2);
            Canvas.SetTop(element, pt.Y - _ZoomLevel.GripperSize / 2);
        }

        private Point GetElementLocation(FrameworkElement element)
        {
            return new Point(Canvas.GetLeft(element) + _ZoomLevel.GripperSize / 2, Canvas.GetTop(element) + _ZoomLevel.GripperSize / 2);
        }

        private void SetWidthAndRotationGrippersLocation()
        {
            List<Point> upper = _SmoothLineROI.getPerimUpper();
            List<Point> lower = _SmoothLineROI.getPerimLower();

            // start gripper of the stroke 
            float beginRadians = GetAngleRadian(lower.First(), upper.First());
            // end gripper of the stroke 
            float endRadians = GetAngleRadian(lower.Last(), upper.Last());
            double moniker_offset = (_ZoomLevel.GripperSize + _ZoomLevel.LineThickness) / 2;

            Point pt = lower.First();
            pt.Offset(-moniker_offset * Math.Cos(beginRadians), -moniker_offset * Math.Sin(beginRadians));
            SetElementLocation(_WidthGripper_0, pt);

            pt = upper.Last();
            pt.Offset(+moniker_offset * Math.Cos(endRadians), +moniker_offset * Math.Sin(endRadians));
            SetElementLocation(_WidthGripper_2, pt);

            pt = lower.Last();
            pt.Offset(-moniker_offset * Math.Cos(endRadians + Math.PI / 4), -moniker_offset * Math.Sin(endRadians + Math.PI / 4));
            SetElementLocation(_RotationGripper_1, pt);

            pt = upper.First();
            pt.Offset(+moniker_offset * Math.Cos(beginRadians + Math.PI / 4), +moniker_offset * Math.Sin(beginRadians + Math.PI / 4));
            SetElementLocation(_RotationGripper_3, pt);

            // Keeps the delete button over the selected node after the geometry changes.
            if (_SelectedGrippers.Count > 0)
            {
                FrameworkElement element = _SelectedGrippers[0];
                pt = GetElementLocation(element);
                pt.Y -= _ZoomLevel.GripperSize * 1.5;
                SetElementLocation(_DeleteButton, pt);
                _DeleteButton.Width = _ZoomLevel.GripperSize;
                _DeleteButton.Height = _ZoomLevel.GripperSize * 1.2;
            }
        }

        /// <summary>
        /// Chooses a resize cursor that matches the direction between the two points.
        /// </summary>
        private Cursor RotatedCursor(Point pt1, Point pt2)
        {
            return GripperHandler.GetCursor(GripperHandler.GetResizingCursorShape(GetAngleDegree(pt1, pt2)), true, true);
        }

        /// <summary>
        /// Turns each extender by the opposite of the preview angle so the plus signs stay upright.
        /// </summary>
        public void CounterRotate(double angle)
        {
            (_Extender_Start.RenderTransform as RotateTransform).Angle = -angle;
            (_Extender_Mid.RenderTransform as RotateTransform).Angle = -angle;
            (_Extender_End.RenderTransform as RotateTransform).Angle = -angle;
        }

        /// <summary>
        /// The outline is the upper perimeter from start to end followed by the lower one from end
        /// to start, which closes it into a single polygon. Handle shapes, angles and visibility
        /// then follow the geometry. The extender placement reads Clicks[1] and the second-to-last
        /// click, so it needs at least two clicks.
        /// </summary>
        private void UpdateSmoothLine()
        {
            _SmoothLineControl.Polygon.Points.Clear();
            _SmoothLineROI.ComputePerimeter();

            //upper line from start to end
            List<Point> upper = _SmoothLineROI.getPerimUpper();
            for (int indexPoints = 0; indexPoints < upper.Count; indexPoints++)
            {
                _SmoothLineControl.Polygon.Points.Add(upper[indexPoints]);
            }

            //lower line from end to start
            List<Point> lower = _SmoothLineROI.getPerimLower(); 

            for (int indexPoints = lower.Count - 1; indexPoints >= 0; indexPoints--)
            {
                _SmoothLineControl.Polygon.Points.Add(lower[indexPoints]);
            }

            //update grippers
            SetWidthAndRotationGrippersLocation();
            // A single triangle shows that the width can only move one way.
            if (_SmoothLineROI.MaxWidthReached || _SmoothLineROI.MinWidthReached)
            {
                _WidthGripper_0.ShowAsSingleTriangle(0);
                _WidthGripper_2.ShowAsSingleTriangle(0);

            }
            else
            {
                _WidthGripper_0.ShowAsDualTriangle(0);
                _WidthGripper_2.ShowAsDualTriangle(0);
            }
            //width gripper start
            _WidthGripper_0.Rotate(GetAngleDegree(lower.First(), upper.First()), _SmoothLineROI.MinWidthReached);

            //width gripper end
            _WidthGripper_2.Rotate(GetAngleDegree(lower.Last(), upper.Last()), _SmoothLineROI.MinWidthReached);

            // rotation handle end
            _RotationGripper_1.Rotate(GetAngleDegree(lower.Last(), upper.Last()) + 180, false);

            //rotation handle start
            _RotationGripper_3.Rotate(GetAngleDegree(lower.First(), upper.First()), false);

            //closed look should not shows width gripper unsstead looks like seed
            if (_SmoothLineROI.IsClosed())
            {
                _SmoothLinePanel.Children.Remove(_WidthGripper_0);
                _SmoothLinePanel.Children.Remove(_RotationGripper_3);
            }
            else
            {
                if (!_SmoothLinePanel.Children.Contains(_WidthGripper_0))
                {
                    _SmoothLinePanel.Children.Add(_WidthGripper_0);
                }
                if (!_SmoothLinePanel.Children.Contains(_RotationGripper_3))
                {
                    _SmoothLinePanel.Children.Add(_RotationGripper_3);
                }

            }

            //extender positions

            if (_SmoothLineROI.IsClosed() || _SmoothLineROI.MaxCountLimitReached)
            {
                _ExtenderPanel.Children.Remove(_Extender_Start);
                _ExtenderPanel.Children.Remove(_Extender_End);
            }
            else
            {
                if (!_ExtenderPanel.Children.Contains(_Extender_Start))
                {
                    _ExtenderPanel.Children.Add(_Extender_Start);
                }
                if (!_ExtenderPanel.Children.Contains(_Extender_End))
                {
                    _ExtenderPanel.Children.Add(_Extender_End);
                }

                // Extenders sit two gripper sizes beyond the ends along the first and last
                // segments. Example: size 10 and clicks (0,0),(10,0) put the start extender at
                // (-20,0). Their tags, 0 and Count, are the insert positions for a new first or
                // last click.
                double d = _ZoomLevel.GripperSize * 2;
                Point ptExtender = new Point();

                //start
                double beginRadians = Math.Atan2(_SmoothLineROI.Clicks[1].Y - _SmoothLineROI.Clicks[0].Y,
                                                 _SmoothLineROI.Clicks[1].X - _SmoothLineROI.Clicks[0].X);
                ptExtender.X = _SmoothLineROI.Clicks.First().X - d * Math.Cos(beginRadians);
                ptExtender.Y = _SmoothLineROI.Clicks.First().Y - d * Math.Sin(beginRadians);
                SetElementLocation(_Extender_Start, ptExtender);
                _Extender_Start.Tag = 0;

                //end
                int lastClickIndex = _SmoothLineROI.Clicks.Count -1;
                double endRadians = Math.Atan2(_SmoothLineROI.Clicks[lastClickIndex].Y - _SmoothLineROI.Clicks[lastClickIndex - 1].Y,
                                               _SmoothLineROI.Clicks[lastClickIndex].X - _SmoothLineROI.Clicks[lastClickIndex - 1].X);
                ptExtender.X = _SmoothLineROI.Clicks.Last().X + d * Math.Cos(endRadians);
                ptExtender.Y = _SmoothLineROI.Clicks.Last().Y + d * Math.Sin(endRadians);
                SetElementLocation(_Extender_End, ptExtender);
                _Extender_End.Tag = _SmoothLineROI.Clicks.Count;
            }

            //place moniker
            Point ptMoniker = (lower.First().Y < upper.First().Y) ? lower.First() : upper.First();
            // The moniker is placed above whichever first perimeter point is higher on screen,
            // raised by one gripper size.
            _Moniker.X = ptMoniker.X;
            _Moniker.Y = ptMoniker.Y - _ZoomLevel.GripperSize;

            _SmoothLineControl.UpdateVisibleArea();
        }

        /// <summary>
        /// The cursor follows the polygon handler's shape, which is the finger for a locked ROI.
        /// Symbols are shown without changing opacity.
        /// </summary>
        void polygon_MouseEnter(object sender, MouseEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;

            bool firstState = true;
            bool selectState = false;
            element.Cursor = GripperHandler.GetCursor(_SmoothLineControl.GripperHandler.CursorShape, firstState,selectState);

            _IsCursorOver = true;
            UpdateSelectionState();
            ShowGripperSymbols(false);
        }
        private void ShowGripperSymbols(bool setOpacity)
        {
            if (!_IsLocked)
            {
                _WidthGripper_0.ShowGripperSymbols(false, setOpacity);
                _WidthGripper_2.ShowGripperSymbols(false, setOpacity);
                _RotationGripper_1.ShowGripperSymbols(true, setOpacity);
                _RotationGripper_3.ShowGripperSymbols(true, setOpacity);
                if (setOpacity)
                {
                    _Extender_Start._GripperBackground.Opacity = 1;
                    _Extender_End._GripperBackground.Opacity = 1;
                    _Extender_Mid._GripperBackground.Opacity = 1;
                }
            }
        }

        void polygon_MouseLeave(object sender, MouseEventArgs e)
        {
            _IsCursorOver = false;
            UpdateSelectionState();
        }

        /// <summary>
        /// Clears node selection, records the press, captures the mouse and selects the ROI. Focus
        /// moves to the polygon so arrow keys move it next.
        /// </summary>
        void polygon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(_BeadROICanvas);
            FrameworkElement element = sender as FrameworkElement;
            UnselectAllNodes();
            e.Handled = true;
            _Frosen = true;
            _CapturedPoint = pt;
            element.CaptureMouse();
            SelectCurrentROI();
            SetKeyboardFocusableElement(_SmoothLineControl.Polygon);
            ShowGripperSymbols(true);
        }

        /// <summary>
        /// The offset from the press point is passed through VerifyLocation and only previews the
        /// move on the translate transform.
        /// </summary>
        void polygon_MouseMove(object sender, MouseEventArgs e)
        {
            if (_IsLocked)
            {
                return;
            }
            if ((sender as FrameworkElement).IsMouseCaptured)
            {
                Point pt = e.GetPosition(_BeadROICanvas);
                Vector value = new Vector(pt.X - _CapturedPoint.X,
                                            pt.Y - _CapturedPoint.Y);
                Vector offset = _SmoothLineROI.VerifyLocation(value);
                _UserTranslateTransform.X = offset.X;
                _UserTranslateTransform.Y = offset.Y;
            }
        }

        /// <summary>
        /// Commits only if the release point differs from the press point and the ROI is unlocked.
        /// A plain click leaves the geometry untouched.
        /// </summary>
        void polygon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (sender as FrameworkElement).ReleaseMouseCapture();
            if (e.GetPosition(_BeadROICanvas) != _CapturedPoint && !_IsLocked)
            {
                for (int index = 0; index < _BeadROIValue.PendingValue.Clicks.Count; index++)
                {
                    Point pt = _BeadROIValue.PendingValue.Clicks[index].Get();
                    Point ptNew = _UserTransformPanel.TranslatePoint(pt, _BeadROICanvas);
                    _SmoothLineROI.Clicks[index].X = (float)ptNew.X;
                    _SmoothLineROI.Clicks[index].Y = (float)ptNew.Y;
                    SetNode(index, ptNew);
                }
                PushDataToServer();
                _UserTranslateTransform.X = 0;
                _UserTranslateTransform.Y = 0;
            }
            e.Handled = true;
            _Frosen = false;
        }

        /// <summary>
        /// The cursor is turned to the direction from the end click to this gripper, with both
        /// points mapped into this control's coordinates.
        /// </summary>
        void width_gripper_MouseEnter(object sender, MouseEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            WIDTH_GRIPPER_TAG tag = (WIDTH_GRIPPER_TAG)element.Tag;
            Point pt = GetElementLocation(element);
            Point ptOrigin;
            if (tag == WIDTH_GRIPPER_TAG.START)
            {
                ptOrigin = _SmoothLineROI.Clicks.First().Get();
            }
            else
            {
                ptOrigin = _SmoothLineROI.Clicks.Last().Get();
            }
            ptOrigin = _BeadROICanvas.TranslatePoint(ptOrigin, this);
            pt = _BeadROICanvas.TranslatePoint(pt, this);
            element.Cursor = RotatedCursor(ptOrigin, pt);
            _IsCursorOver = true;
            UpdateSelectionState();
        }

        void width_gripper_MouseLeave(object sender, MouseEventArgs e)
        {
            _IsCursorOver = false;
            UpdateSelectionState();
        }

        /// <summary>
        /// The reference point is the perimeter corner the gripper stands beside. Keeping the
        /// offset to it makes the width change only as the mouse moves.
        /// </summary>
        void width_gripper_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            Point pt;
            if ((WIDTH_GRIPPER_TAG)(sender as FrameworkElement).Tag == WIDTH_GRIPPER_TAG.START)
            {
                pt = _SmoothLineROI.getPerimLower().First();
            }
            else
            {
                pt = _SmoothLineROI.getPerimUpper().Last();
            }
            _CapturedPoint = e.GetPosition(_BeadROICanvas);
            _CapturedPointOffset = _CapturedPoint - pt;
            element.CaptureMouse();
            e.Handled = true;
            _Frosen = true;
            SelectCurrentROI();
        }

        /// <summary>
        /// pt is where that corner would now be. The two Atan2 angles point in opposite directions,
        /// so angle2 is ±π and the cosine has magnitude 1, making the width twice the distance from
        /// the end click. Example: 12.25 gives 24.5, and Convert.ToInt32 rounds half to even,
        /// giving 24. PendingValue.Width reads Span back after it is set.
        /// </summary>
        void width_gripper_MouseMove(object sender, MouseEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element.IsMouseCaptured)
            {
                WIDTH_GRIPPER_TAG tag = (WIDTH_GRIPPER_TAG)element.Tag;
                Point pt = e.GetPosition(_BeadROICanvas) - _CapturedPointOffset;
                XYPointFloat ptCenter;
                if (tag == WIDTH_GRIPPER_TAG.START)
                {
                    ptCenter = _SmoothLineROI.Clicks.First();
                }
                else
                {
                    ptCenter = _SmoothLineROI.Clicks.Last();
                }

                Double dX = pt.X - ptCenter.X;
                Double dY = pt.Y - ptCenter.Y;
                double distance = Math.Sqrt(dX * dX + dY * dY);
                double angle = Math.Atan2(dY, dX);
                double angle2 = Math.Atan2(ptCenter.Y - pt.Y, ptCenter.X - pt.X) - angle;
                int newWidth = System.Convert.ToInt32(Math.Abs(2 * distance * Math.Cos(angle2)));
                _SmoothLineROI.Span = newWidth;
                _BeadROIValue.PendingValue.Width = _SmoothLineROI.Span;
                UpdateSmoothLine();
                FirePropertyChanged("Width");
            }
        }
        /// <summary>
        /// The width is pushed only on release; moves change just the local geometry and
        /// PendingValue.Width.
        /// </summary>
        void width_gripper_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (sender as FrameworkElement).ReleaseMouseCapture();
            PushDataToServer();
            e.Handled = true;
            _Frosen = false;
        }

        void rotate_gripper_MouseEnter(object sender, MouseEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            bool firstState = true;
            bool selectState = false;
            element.Cursor = GripperHandler.GetCursor(GripperHandler.CursorShapeType.ROTATE, firstState, selectState);
            _IsCursorOver = true;
            UpdateSelectionState();
        }

        void rotate_gripper_MouseLeave(object sender, MouseEventArgs e)
        {
            _IsCursorOver = false;
            UpdateSelectionState();
        }

        /// <summary>
        /// The pivot is the centre of the bounding box of ActualValue's clicks, mapped into canvas
        /// coordinates. minX of -1 marks that no click has been seen, and the first click sets all
        /// four bounds. Example: clicks (10,20) and (30,60) give centre (20,40).
        /// </summary>
        void rotate_gripper_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(_BeadROICanvas);
            FrameworkElement element = sender as FrameworkElement;
            e.Handled = true;
            _Frosen = true;
            _CapturedPoint = pt;

            // Setting to an aribtrary minmimum float.
            float minX = -1;
            float maxX = 0;
            float minY = 0;
            float maxY = 0;
            foreach (XYPointFloat clicks in _BeadROIValue.ActualValue.Clicks)
            {
                if (minX == -1)
                {
                    minX = maxX = clicks.X;
                    minY = maxY = clicks.Y;
                    continue;
                }

                if (minX > clicks.X)
                {
                    minX = clicks.X;
                }
                if (maxX < clicks.X)
                {
                    maxX = clicks.X;
                }
                if (minY > clicks.Y)
                {
                    minY = clicks.Y;
                }
                if (maxY < clicks.Y)
                {
                    maxY = clicks.Y;
                }
            }

            _CenterPoint.X = (maxX + minX) / 2;
            _CenterPoint.Y = (maxY + minY) / 2;
            _CenterPoint = _UserTransformPanel.TranslatePoint(_CenterPoint, _BeadROICanvas);

            UnselectAllNodes();
            element.CaptureMouse();
            SelectCurrentROI();
        }

        /// <summary>
        /// Vector.AngleBetween gives the signed angle in degrees from the press direction to the
        /// current one, and the remainder keeps its sign. Only the rotate transform and the
        /// extenders change during the drag.
        /// </summary>
        void rotate_gripper_MouseMove(object sender, MouseEventArgs e)
        {
            if ((sender as FrameworkElement).IsMouseCaptured)
            {
                Point pt_mouse = e.GetPosition(_BeadROICanvas);
                Vector startVector = Point.Subtract(_CapturedPoint, _CenterPoint);
                Vector moveVector = Point.Subtract(pt_mouse, _CenterPoint);
                double angle = Vector.AngleBetween(startVector, moveVector);

                // Clip to within (0 to +/-360) degrees
                angle = angle % 360;

                _UserRotateTransform.Angle = angle;
                _UserRotateTransform.CenterX = _CenterPoint.X;
                _UserRotateTransform.CenterY = _CenterPoint.Y;

                CounterRotate(angle);
            }
        }

        /// <summary>
        /// Commits on every release, even with no movement, by mapping each click through the
        /// rotation, then resets the rotation and extender angles to zero.
        /// </summary>
        void rotate_gripper_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (sender as FrameworkElement).ReleaseMouseCapture();

            for (int index = 0; index < _BeadROIValue.PendingValue.Clicks.Count; index++)
            {
                Point pt = _BeadROIValue.PendingValue.Clicks[index].Get();
                Point ptNew = _UserTransformPanel.TranslatePoint(pt, _BeadROICanvas);
                _SmoothLineROI.Clicks[index].X = (float)ptNew.X;
                _SmoothLineROI.Clicks[index].Y = (float)ptNew.Y;
                SetNode(index, ptNew);
            }

            PushDataToServer();
            _UserRotateTransform.Angle = 0;
            CounterRotate(0);
            e.Handled = true;
            _Frosen = false;
        }

        /// <summary>
        /// Only interior nodes also count as entering the polygon and show its handles; the end
        /// nodes do not.
        /// </summary>
        void node_gripper_MouseEnter(object sender, MouseEventArgs e)
        {
            Point pt = e.GetPosition(_BeadROICanvas);
            FrameworkElement element = sender as FrameworkElement;
            bool firstState = true;
            bool selectState = false;
            element.Cursor = GripperHandler.GetCursor(GripperHandler.CursorShapeType.FINGER, firstState, selectState);
            if (_NodeGrippersPanel.Children.IndexOf(element) != 0 && _NodeGrippersPanel.Children.IndexOf(element) != _NodeGrippersPanel.Children.Count - 1)
            {
                polygon_MouseEnter(_SmoothLineControl.Polygon, e);
            }

            _IsCursorOver = true;
            UpdateSelectionState();
        }

        /// <summary>
        /// A Thumb that is not selected goes back to its normal style.
        /// </summary>
        void node_gripper_MouseLeave(object sender, MouseEventArgs e)
        {
            FrameworkElement node = sender as FrameworkElement;

            if (!_SelectedGrippers.Contains(node) && node is Thumb)
            {
                node.Style = _BeadROICanvas.FindResource("ThumbStyle_Normal") as Style;
            }

            _IsCursorOver = false;
            UpdateSelectionState();
        }

        /// <summary>
        /// The offset is taken from the node's centre. In extend mode, a press without Ctrl goes
        /// through node_gripper_MouseDoubleClick, which releases the capture, pushes and leaves
        /// extend mode, so the matching release does nothing.
        /// </summary>
        void node_gripper_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            _CapturedPoint = e.GetPosition(_BeadROICanvas);
            _CapturedPointOffset = _CapturedPoint - GetElementLocation(element);
            element.CaptureMouse();
            _DeleteButton.Visibility = Visibility.Hidden;
            _ExtenderPanel.Children.Remove(_Extender_Mid);
            if (Keyboard.Modifiers != ModifierKeys.Control && _ExtendMode)
            {
                node_gripper_MouseDoubleClick(sender, e);
            }
            e.Handled = true;
            _Frosen = true;
            SelectCurrentROI();
        }

        /// <summary>
        /// The node moves only if SmoothLineROI accepts the change, and it is then placed at the
        /// stored click rather than at the mouse, which may differ.
        /// </summary>
        void node_gripper_MouseMove(object sender, MouseEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element.IsMouseCaptured)
            {
                Point pt = e.GetPosition(_BeadROICanvas) - _CapturedPointOffset;
                int nodeIndex = _NodeGrippersPanel.Children.IndexOf(element);
                if (_SmoothLineROI.changeClick(nodeIndex, pt))
                {
                    Point pt_trans = _SmoothLineROI.Clicks[nodeIndex].Get();
                    SetNode(nodeIndex, pt_trans);
                    UpdateSmoothLine();
                }
            }
        }

        /// <summary>
        /// Outside extend mode, a drag pushes and deselects, and a click toggles selection. In
        /// extend mode, only end nodes act: the first inserts at 0 and the last at Count, with the
        /// release point as the new click. Example: 4 clicks and a release on node 3 add node 4.
        /// The new node captures the mouse, so it can be placed the same way.
        /// </summary>
        void node_gripper_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(_BeadROICanvas);
            GripperShapeUserControl gripper = sender as GripperShapeUserControl;
            if (gripper.IsMouseCaptured)
            {
                gripper.ReleaseMouseCapture();

                if (!_ExtendMode)
                {
                    if (pt != _CapturedPoint)
                    {
                        PushDataToServer();
                        UnselectNode(gripper);
                    }
                    else
                    {
                        if (!_SelectedGrippers.Contains(gripper))
                        {
                            SelectNode(gripper);
                        }
                        else
                        {
                            UnselectNode(gripper);
                        }
                    }
                }
                else
                {
                    int index = _NodeGrippersPanel.Children.IndexOf(sender as GripperShapeUserControl);
                    int newIndex;
                    if (index == 0)
                    {
                        newIndex = index;
                    }
                    else if (index == _SmoothLineROI.Clicks.Count - 1)
                    {
                        newIndex = index + 1;
                    }
                    else
                    {
                        return;
                    }

                    if (AddNode(newIndex, pt))
                    {
                        (_NodeGrippersPanel.Children[newIndex] as FrameworkElement).CaptureMouse();
                        PushDataToServer();
                    }
                }
                e.Handled = true;
                _Frosen = false;
            }
        }

        /// <summary>
        /// Outside extend mode, an end node turns extend mode on and keeps the mouse. Inside extend
        /// mode, it finishes: releases capture, rebuilds and pushes, then leaves the mode.
        /// </summary>
        void node_gripper_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement node = sender as FrameworkElement;
            int index = _NodeGrippersPanel.Children.IndexOf(node);
            UnselectNode(node);
            if (!_ExtendMode)
            {
                if (index == 0 || index == _SmoothLineROI.Clicks.Count - 1)
                {
                    SetExtendMode(true);
                    node.CaptureMouse();
                }
            }
            else
            {
                node.ReleaseMouseCapture();
                UpdateSmoothLine();
                PushDataToServer();
                SetExtendMode(false);
            }
        }

        /// <summary>
        /// The highlight and "new" cursor appear only when a click could be inserted here.
        /// </summary>
        void line_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!_ExtendMode && !_SmoothLineROI.MaxCountLimitReached)
            {
                BeadSpineLine line = sender as BeadSpineLine;
                int index = _ConnectedLinePanel.Children.IndexOf(line);

                XYPointFloat pt = new XYPointFloat(e.GetPosition(_BeadROICanvas));
                line.SpineSegment.Stroke = _StrokeHighlighted;
                bool firstState = true;
                bool selectState = false;
                line.Cursor = GripperHandler.GetCursor(GripperHandler.CursorShapeType.NEW, firstState, selectState);
            }

            _IsCursorOver = true;
            UpdateSelectionState();
        }

        void line_MouseLeave(object sender, MouseEventArgs e)
        {
            BeadSpineLine line = sender as BeadSpineLine;
            // The stroke goes back to the shared teach brush, whatever colour the segment had
            // before the hover.
            line.SpineSegment.Stroke = _LineBrush;
            line.Cursor = Cursors.Arrow;
            _IsCursorOver = false;
            UpdateSelectionState();
        }

        void line_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            SelectCurrentROI();
        }

        /// <summary>
        /// When VerifyLocation returns false for the release point on segment index, the middle
        /// extender appears there with Tag index, so pressing it inserts a click between clicks
        /// index-1 and index.
        /// </summary>
        void line_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_SmoothLineROI.MaxCountLimitReached)
            {
                Point pt = e.GetPosition(_BeadROICanvas);
                BeadSpineLine line = sender as BeadSpineLine;
                int index = _ConnectedLinePanel.Children.IndexOf(line);
                XYPointFloat pt2 = new XYPointFloat(pt);
                if(!_SmoothLineROI.VerifyLocation(pt2,index,true))
                {
                    SetElementLocation(_Extender_Mid, pt);
                    if (!_ExtenderPanel.Children.Contains(_Extender_Mid))
                    {
                        _ExtenderPanel.Children.Add(_Extender_Mid);
                    }
                    _Extender_Mid.Tag = index;
                }
            }
            e.Handled = true;
        }

        void delete_button_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as FrameworkElement).Opacity = ROIConstants.ROI_OPACITY_SELECTED;
        }

        void delete_button_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as FrameworkElement).Opacity = ROIConstants.ROI_OPACITY_UNSELECTED;
        }

        void delete_button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Deletes the selected nodes, pushes once and hides the button.
        /// </summary>
        void delete_button_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RemoveSelectedNodes();
            (sender as FrameworkElement).Visibility = Visibility.Hidden;
            e.Handled = true;
        }

        void extender_MouseEnter(object sender, MouseEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            bool firstState = true;
            bool selectState = false;
            element.Cursor = GripperHandler.GetCursor(GripperHandler.CursorShapeType.NEW, firstState, selectState);
            _IsCursorOver = true;
            UpdateSelectionState();
        }

        void extender_MouseLeave(object sender, MouseEventArgs e)
        {
            _IsCursorOver = false;
            UpdateSelectionState();
        }

        /// <summary>
        /// The middle extender is removed first, since it belongs to one insertion. The new node
        /// captures the mouse so the same drag continues to move it. With Ctrl held, the
        /// double-click path then starts extend mode from that node.
        /// </summary>
        void extender_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(_BeadROICanvas);
            GripperShapeUserControl extender = sender as GripperShapeUserControl;
            if ((sender as GripperShapeUserControl) == _Extender_Mid)
            {
                _ExtenderPanel.Children.Remove(_Extender_Mid);
            }
            int index = (int)extender.Tag;
            if (AddNode(index, pt))
            {
                FrameworkElement node = (_NodeGrippersPanel.Children[index] as FrameworkElement);
                node.CaptureMouse();
                
                if (Keyboard.Modifiers == ModifierKeys.Control && !_ExtendMode)
                {
                    node_gripper_MouseDoubleClick(node, e);
                }
                PushDataToServer();
            }
            e.Handled = true;
            SelectCurrentROI();
        }
        #endregion

        #region event handlers

        /// <summary>
        /// Only a new PendingValue updates the add icon; other property names are ignored.
        /// </summary>
        private void MasksValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_MasksValue.IsNull() == true)
            {
                return;
            }

            if (e.PropertyName == "PendingValue")
            {
                _Moniker.AddIconIsVisible = _MasksValue.CanAddShape;
            }
        }

        /// <summary>
        /// Grab, drag and release on the moniker act like pressing, dragging and releasing the
        /// polygon, using the cursor deltas from the event. A release with zero delta commits
        /// nothing, and only the add/remove icon's click raises CLICK_ADDREMOVE_MASK.
        /// </summary>
        private void OnMonikerEvent(object sender, GripperEventArgs args)
        {
            switch (args.EventType)
            {
                case GripperEventType.CURSOR_CLICKED:
                    if (sender == _Moniker.GripperHandlerAddRemoveIcon)
                    {
                        FireCursorEvent(ROIElementEventType.CLICK_ADDREMOVE_MASK);
                    }
                    break;
                case GripperEventType.CURSOR_GRABBED:
                    UnselectAllNodes();
                    SelectCurrentROI();
                    SetKeyboardFocusableElement(_SmoothLineControl.Polygon);
                    ShowGripperSymbols(true);
                    break;
                case GripperEventType.CURSOR_DRAGGING:
                    if (!_IsLocked)
                    {
                        Vector value = new Vector(args.CursorDeltaX,
                                                    args.CursorDeltaY);
                        Vector offset = _SmoothLineROI.VerifyLocation(value);
                        _UserTranslateTransform.X = offset.X;
                        _UserTranslateTransform.Y = offset.Y;
                    }
                    break;
                case GripperEventType.CURSOR_RELEASED:
                    if (args.CursorDeltaX != 0 || args.CursorDeltaY != 0)
                    {
                        if (!_IsLocked)
                        {
                            for (int index = 0; index < _BeadROIValue.PendingValue.Clicks.Count; index++)
                            {
                                Point pt = _BeadROIValue.PendingValue.Clicks[index].Get();
                                Point ptNew = _UserTransformPanel.TranslatePoint(pt, _BeadROICanvas);
                                _SmoothLineROI.Clicks[index].X = (float)ptNew.X;
                                _SmoothLineROI.Clicks[index].Y = (float)ptNew.Y;
                                SetNode(index, ptNew);
                            }
                            PushDataToServer();
                            _UserTranslateTransform.X = 0;
                            _UserTranslateTransform.Y = 0;
                        }
                    }
                    break;
            }
        }

        #endregion

        #region event handers for the child canvas

        public void Mouse_DoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// A press on the bare canvas clears node selection and the middle extender; the other
        /// canvas handlers here have no effect.
        /// </summary>
        public void Mouse_LeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point imageCoords = e.GetPosition(_BeadROICanvas);

            UnselectAllNodes();
        }

        public void Mouse_LeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point imageCoords = e.GetPosition(_BeadROICanvas);
        }

        public void Mouse_RightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        public void Mouse_Move(object sender, MouseEventArgs e)
        {
            Point imageCoords = e.GetPosition(_BeadROICanvas);
        }
        #endregion

        #region IDispose Members

        /// <summary>
        /// Records the finalizer run in DisposedObjectsTest.
        /// </summary>
        ~ROIBeadUserControl()
        {
            DisposedObjectsTest.Add("~ROIBeadUserControl");
        }

        /// <summary>
        /// Removing both data-value handlers stops the value from holding this control through its
        /// events. The smooth-line panel is emptied and the moniker disposed.
        /// </summary>
        public void Dispose()
        {
            _BeadROIValue.PropertyChanged -= OnROIDataValuePropertyChanged;
            _BeadROIValue.ClientRequestCompleted -= OnROIDataValueClientRequestCompleted;
            _SmoothLinePanel.Children.Clear();
            _Moniker.Dispose();
        }

        #endregion
    }
}
