/*
 * Abstract base for ROI shape controls. It keeps selection, visibility, pass/fail and name state,
 * and turns changes into calls to the abstract update hooks that a derived control implements.
 * Setters run those hooks and raise PropertyChanged, while FireCursorEvent lets derived controls
 * raise CursorEvent. Visibility comes from the global visibility mode together with tool
 * selection, and is applied to the control and its grippers at the same time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using BelveTor.ControlLibrary.UserControls.View;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Values;
using BelveTor.SensorScreen.ViewModel;
namespace BelveTor.ControlLibrary.UserControls {
    public abstract class ROIBaseUserControl : UserControl, IROIVisualElement, IDisposable, System.ComponentModel.INotifyPropertyChanged {
        protected GlobalVisibilityType _GlobalVisibility;
        protected bool _IsROISelected;
        protected bool _IsROIBeingSelected;
        protected bool _IsBold;
        protected Visibility _MonikerVisibility = Visibility.Visible;
        protected bool _IsHidden;
        protected bool _IsCursorOver;
        protected bool _IsLocked;
        protected ROIBaseUserControl.GripperResizeState _GripperResizeState = GripperResizeState.RESIZE_NONE;
        protected bool _ToolPassFailState;
        /// <summary>
        /// Nullable, so the first assignment, even false, counts as a change and runs
        /// UpdateVisibility.
        /// </summary>
        protected bool? _IsToolSelected = null;
        protected Vector _CursorDelta;
        protected string _ToolName = "";
        protected bool _IsRotatable = true;
        /// <summary>
        /// Starts at the entry that ZoomLevels marks as its default.
        /// </summary>
        protected ZoomLevels.Entry _ZoomLevel = ZoomLevels.Entries[ZoomLevels.DefaultIndex];
        protected RotateTransform     _RotateTransform = new RotateTransform();
        protected RotateTransform     _CounterRotateTransform = new RotateTransform();
        protected TranslateTransform  _TranslateTransform = new TranslateTransform();
        protected TransformGroup      _TransformGroup = new TransformGroup();
        protected RotateTransform _RotationAnchorTransform = new RotateTransform();
        protected GripperGroup _Grippers = new GripperGroup();
        protected MonikerUpperUserControl _Moniker = new MonikerUpperUserControl();
        protected abstract void UpdatePresentationColors();
        protected abstract void UpdateSelectionState();
        protected abstract void UpdateMoniker();
        public abstract void CounterRotate(double angle);
        public event EventHandler<ROIElementEventArgs> CursorEvent;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public abstract ZoomLevels.Entry ZoomEntry {set;}
        public abstract bool AddIconIsVisible { get; set; }

        public ROIBaseUserControl()
        {
        }

        /// <summary>
        /// Does nothing unless the DataContext is an ImageAreaViewModel. Otherwise it sets the view
        /// model's flag first, then makes the element focusable and moves keyboard focus to it.
        /// </summary>
        public void SetKeyboardFocusableElement(IInputElement element) 
        {
            var viewModel = DataContext as ImageAreaViewModel;
            if (viewModel != null)
            {
                viewModel.JustGotKeybordFocus = true;
                element.Focusable = true;
                Keyboard.Focus(element);
            }

        }
        public bool IsFocusForKeyboard()
        {
            return this.IsKeyboardFocusWithin;
        }

        protected void FirePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            var propertyChanged = PropertyChanged;

            if (propertyChanged != null)
            {
                propertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));;
            }
        }
        protected void FireCursorEvent(ROIElementEventType eventType)
        {
            var cursorEvent = CursorEvent;
            if (cursorEvent != null)
            {
                cursorEvent.Invoke(this, new ROIElementEventArgs(eventType));
            }
        }
        /// <summary>
        /// Write-only. A null value throws, and the moniker is redrawn only when the name actually
        /// changes.
        /// </summary>
        public string ToolName
        {
            set
            {
                if (null == value)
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
        public bool ToolPassFailState
        {
            set
            {
                if (_ToolPassFailState != value)
                {
                    _ToolPassFailState = value;
                    // Colors are refreshed only on an actual change of state.
                    UpdatePresentationColors();
                }
            }
        }
        /// <summary>
        /// The setter also passes the value to _Grippers, so the shape and its grippers appear and
        /// disappear together.
        /// </summary>
        public Visibility ShapeVisibility
        {
            get
            {
                return Visibility;
            }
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
            set
            {
                _MonikerVisibility = value;
                UpdateMoniker();
            }
        }
        public bool IsToolSelected
        {
            get
            {
                // Comparing with true maps the initial null to false.
                return (true == _IsToolSelected);
            }
            set
            {
                if (_IsToolSelected != value)
                {
                    _IsToolSelected = value;
                    if (false == _IsToolSelected)
                    {
                        // Deselecting also clears the hover flag.
                        _IsCursorOver = false;
                    }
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
                // While a selection is in progress, assignments are ignored. Otherwise there is no
                // equality check, so each assignment redraws the control and raises IsROISelected.
                if (_IsROIBeingSelected)
                {
                    return;
                }
                _IsROISelected = value;
                if (!_IsROISelected)
                {
                    _IsCursorOver = false;
                }
                UpdatePresentationColors();
                UpdateSelectionState();
                FirePropertyChanged("IsROISelected");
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
            }
        }
        /// <summary>
        /// Returns true for any region.
        /// </summary>
        public bool IsVisibleWithinRegion(Rect visibleRegion)
        {
            return true;
        }
        public GlobalVisibilityType GlobalVisibility
        {
            set
            {
                _GlobalVisibility = value;
                UpdateVisibility();
            }
        }
        public void UpdateVisibility()
        {
            // The control is shown when all tools are visible, or when only the selected tool is
            // shown and this one is selected; a shown control also refreshes its colors and
            // selection. Any other mode collapses the control and, through ShapeVisibility, its
            // grippers.
            if (GlobalVisibilityType.SHOW_ALL_TOOLS == _GlobalVisibility || (GlobalVisibilityType.SHOW_SELECTED_TOOL == _GlobalVisibility && IsToolSelected))
            {
                // turn us on
                ShapeVisibility = Visibility.Visible;
                UpdatePresentationColors();
                UpdateSelectionState();
            }
            else
            {
                // turn us off
                ShapeVisibility = Visibility.Collapsed;
            }
        }
        public UIElement UIElement
        {
            get
            {
                return this;
            }
        }
        /// <summary>
        /// Clears both events so that no subscriber is called after disposal. The method is virtual
        /// so derived controls can add their own cleanup.
        /// </summary>
        public virtual void Dispose()
        {
            PropertyChanged = null;
            CursorEvent = null;
        }
        /// <summary>
        /// Resize modes for the grippers, held in _GripperResizeState, which starts at RESIZE_NONE.
        /// </summary>
        protected enum GripperResizeState
        {
            RESIZE_NONE,
            RESIZE_BOTH,
            RESIZE_IN,
            RESIZE_OUT
        }
    }
}
