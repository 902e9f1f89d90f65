/*
 * Connects one bead ROI value of a tool to the screen by building a single ROIBeadUserControl and
 * placing it inside a ROIProxyUserControl host, which is what the outside sees as UIElement.
 * Setters from the layer (tool name, pass/fail state, selection, visibility, zoom) are forwarded
 * to that active element, and some are also cached in fields. Cursor events travel the other way.
 * A mouse-down selects the tool and is re-raised, a mouse-up pushes the bead value to the server,
 * and an add-mask request asks the parent tool for a mask and pushes the masks value. The
 * constructor creates the element, and Dispose unhooks everything and releases it.
 */
using System;
using System.Windows;
using BelveTor.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;

namespace BelveTor.ControlLibrary.UserControls
{
    /// <summary>
    /// Exactly one visual element is bound at a time; CreateActiveElement refuses to bind a second
    /// one until ReleaseActiveElement has cleared the first.
    /// </summary>
    public class ROIBeadProxy : IROIProxy, IDisposable
    {
        private readonly BeadROIValue _BeadROIValue;
        private readonly ROIProxyUserControl _ROIProxyUserControl;
        private readonly Tool _ParentTool;
        /// <summary>
        /// Masks list of the parent tool, captured once so the AddMask cursor event can push it
        /// after the tool accepts a new mask.
        /// </summary>
        private readonly ROI2DListValue _MasksValue;
        /// <summary>
        /// The bound ROIBeadUserControl. It is null only after ReleaseActiveElement, and the
        /// members that use it without a null check assume it is still bound.
        /// </summary>
        private IROIVisualElement _ActiveElement;
        private bool _IsToolSelected = false;
        private bool _IsROISelected = false;
        private bool _IsHidden = false;
        /// <summary>
        /// Name, pass/fail state and tool selection are cached here so CreateActiveElement can
        /// replay them onto a freshly built element.
        /// </summary>
        private string _ToolName = "";
        private bool _ToolPassFailState = false;
        private GlobalVisibilityType _GlobalVisibility;

        /// <summary>
        /// Both arguments are required. The host control must be built before CreateActiveElement
        /// runs, because that method adds the bead control to it.
        /// </summary>
        public ROIBeadProxy(Tool parentTool, BeadROIValue beadROIValue)
        {
            if (parentTool == null)
            {
                throw new ArgumentNullException("parentTool");
            }

            if (beadROIValue == null)
            {
                throw new ArgumentNullException("beadROIValue");
            }

            _ParentTool = parentTool;

            _BeadROIValue = beadROIValue;
            // Removed again in Dispose, so the bead value does not keep a reference to this proxy
            // after disposal.
            _BeadROIValue.PropertyChanged += OnROIDataValueChanged;

            _MasksValue = parentTool.MasksDataValue;
            
            // The host is given the transform/rotation type taken from the bead's rules.
            _ROIProxyUserControl = 
                new ROIProxyUserControl(parentTool, _BeadROIValue.BeadRules.TransrotType);
            
            // Must come last: it needs _ROIProxyUserControl to exist, and it replays cached fields
            // that still hold their defaults at this point.
            CreateActiveElement();
        }

        /// <summary>
        /// Runs only when the finalizer runs, and records the marker string "~ROIBeadProxy" in
        /// DisposedObjectsTest.
        /// </summary>
        ~ROIBeadProxy()
        {
            DisposedObjectsTest.Add("~ROIBeadProxy");
        }

        #region IROIProxy Implementation

        public event EventHandler<ROIElementEventArgs> CursorEvent;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Delegates to the bound element, so this must not be called after Dispose has released
        /// it.
        /// </summary>
        public bool IsKeyboardFocusWithin()
        {
            return _ActiveElement.IsFocusForKeyboard();
        }

        private void OnROIDataValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

        }
        protected void FirePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private void FireCursorEvent(ROIElementEventType eventType)
        {
            if (CursorEvent != null)
            {
                CursorEvent(this, new ROIElementEventArgs(eventType));
            }
        }
        #endregion

        /// <summary>
        /// Listeners are cleared first. The model subscription is removed, the host is disposed,
        /// and then the element is released. Because the events are already null by then, the
        /// "UIElementPreRemoval" raised inside ReleaseActiveElement reaches no subscriber.
        /// </summary>
        public void Dispose()
        {
            PropertyChanged = null;
            CursorEvent = null;

            _BeadROIValue.PropertyChanged -= OnROIDataValueChanged;

            _ROIProxyUserControl.Dispose();

            ReleaseActiveElement();
        }

        /// <summary>
        /// Guarded by the null check, so calling it again after the element has been released does
        /// nothing.
        /// </summary>
        private void ReleaseActiveElement()
        {
            if (_ActiveElement != null)
            {
                // Raised before anything is torn down so a listening layer can still read
                // UIElement and take it out of its grid.
                FirePropertyChanged("UIElementPreRemoval");

                // The cast holds because CreateActiveElement only ever binds a ROIBeadUserControl.
                ROIBeadUserControl userControl = _ActiveElement as ROIBeadUserControl;

                _ROIProxyUserControl.RemoveROIVisualElement(userControl);

                userControl.PropertyChanged -= OnBeadPropertyChanged;
                userControl.CursorEvent -= OnROIVisualElementCursorEvent;
                userControl.Dispose();

                _ActiveElement = null;
            }
        }

        /// <summary>
        /// Throws if an element is already bound. Recreating therefore requires
        /// ReleaseActiveElement first.
        /// </summary>
        private void CreateActiveElement()
        {
            if (_ActiveElement != null)
            {
                throw new Exception("Attempt to bind Bead ROI Element when already bound");
            }

            ROIBeadUserControl beadUserControl = new ROIBeadUserControl(_ParentTool, _BeadROIValue);
            beadUserControl.PropertyChanged += OnBeadPropertyChanged;
            beadUserControl.CursorEvent += OnROIVisualElementCursorEvent;
            _ActiveElement = beadUserControl;

            // The element joins the host before the cached values are replayed onto it.
            _ROIProxyUserControl.AddROIVisualElement(beadUserControl);
            
            _ActiveElement.ToolName = _ToolName;
            _ActiveElement.ToolPassFailState = _ToolPassFailState;
            _ActiveElement.IsToolSelected = _IsToolSelected;

            // ROILayerUserControl reacts to this name by adding this proxy's UIElement to its
            // grid. When called from the constructor, nobody is subscribed yet.
            FirePropertyChanged("UIElement");
        }

        private void OnBeadPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Width")
            {
                int width = _BeadROIValue.PendingValue.Width;
            }
        }

        #region IROIProxy Members

        /// <summary>
        /// Write-only. Because it is cached before being forwarded, an element recreated later gets
        /// the same name.
        /// </summary>
        public string ToolName
        {
            set
            {
                _ToolName = value;
                _ActiveElement.ToolName = value;
            }
        }

        public bool ToolPassFailState 
        {
            set
            {
                _ToolPassFailState = value;
                _ActiveElement.ToolPassFailState = value;
            }
        }

        /// <summary>
        /// Not cached: the visibility value lives only on the active element.
        /// </summary>
        public Visibility ShapeVisibility
        {
            get
            {
                return _ActiveElement.ShapeVisibility;
            }
            set
            {
                _ActiveElement.ShapeVisibility = value;
            }
        }

        public Visibility MonikerVisibility
        {
            get
            {
                return _ActiveElement.MonikerVisibility;
            }
            set
            {
                _ActiveElement.MonikerVisibility = value;
            }
        }

        /// <summary>
        /// A bead ROI is never a mask.
        /// </summary>
        public bool IsMask
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Always Visible. When ROILayerUserControl deselects its tool, it therefore keeps this
        /// proxy's shape Visible rather than Collapsed.
        /// </summary>
        public ROIAvailabilityType Availability
        {
            get { return ROIAvailabilityType.Visible; }
        }


        /// <summary>
        /// Forwards only on an actual change. The null check lets it be set while no element is
        /// bound, and the value is replayed on the next bind.
        /// </summary>
        public bool IsToolSelected
        {
            get
            {
                return _IsToolSelected;
            }
            set
            {
                if (value != _IsToolSelected)
                {
                    _IsToolSelected = value;

                    if (_ActiveElement != null)
                    {
                        _ActiveElement.IsToolSelected = value;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike IsToolSelected, this forwards on every set, even when the value has not changed.
        /// </summary>
        public bool IsROISelected
        {
            get
            {
                return _IsROISelected;
            }
            set
            {
                _IsROISelected = value;

                if (_ActiveElement != null)
                {
                    _ActiveElement.IsROISelected = value;
                }
            }
        }

        public bool IsHidden
        {
            set
            {
                _IsHidden = value;

                if (_ActiveElement != null)
                {
                    _ActiveElement.IsHidden = value;
                }
            }
        }

        public GlobalVisibilityType GlobalVisibility
        {
            set
            {
                _GlobalVisibility = value;
                if (_ActiveElement != null)
                {
                    _ActiveElement.GlobalVisibility = value;
                }
            }
        }

        /// <summary>
        /// Returns the host control, not the bead control, so the layer's grid holds the host while
        /// bead controls can be swapped inside it.
        /// </summary>
        public System.Windows.UIElement UIElement
        {
            get { return _ROIProxyUserControl; }
        }

        public BelveTor.Model.Common.ZoomLevels.Entry ZoomEntry
        {
            set
            {
                if (_ActiveElement != null)
                {
                    _ActiveElement.ZoomEntry = value;
                }
            }
        }

        #endregion

        public bool IsVisibleWithinRegion(Rect visibleRegion)
        {
            return _ActiveElement.IsVisibleWithinRegion(visibleRegion);
        }

        /// <summary>
        /// Handles cursor events coming from the bound element. Any sender that is not an
        /// IROIVisualElement throws, and event types without a case are ignored.
        /// </summary>
        private void OnROIVisualElementCursorEvent(object sender, ROIElementEventArgs e)
        {
            if (!(sender is IROIVisualElement))
            {
                throw new Exception("Expecting sender is IROIVisualElement");
            }

            switch (e.EventType)
            {
                case ROIElementEventType.DataEntry:
                    {
                        break;
                    }
                case ROIElementEventType.MouseDown:
                    {
                        // Selects the element before re-raising. ROILayerUserControl then
                        // re-raises the mouse-down and sets its own ToolSelected.
                        IsToolSelected = true;
                        FireCursorEvent(ROIElementEventType.MouseDown);
                        break;
                    }
                case ROIElementEventType.MouseUp:
                    {
                        // The release at the end of an interaction is what commits the pending
                        // bead value to the server.
                        _BeadROIValue.PushValueToServer();
                        break;
                    }
                case ROIElementEventType.AddMask:
                    {
                        // If the parent tool refuses the mask, the masks value is not pushed.
                        if (!_ParentTool.AddMask())
                        {
                            break;
                        }

                        _MasksValue.PushValueToServer();
                        break;
                    }
            }
        }
    }
}
