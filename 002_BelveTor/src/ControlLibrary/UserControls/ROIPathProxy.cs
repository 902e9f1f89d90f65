/*
 * Binds a path ROI value to one on-screen shape, which is either a line control or an arc control,
 * hosted inside a ROIProxyUserControl. When the value reports a new pending path, the update is
 * queued through ViewModelBase.BeginInvoke. If the shape type changed, the current control is
 * released and the other kind is built; then the control receives the new line or arc. Edits made
 * on the control flow back the other way, from its WorkingValue into PendingLine or PendingArc. A
 * left button release pushes the value to the server, or defers that push until the value's
 * outstanding client request completes. Presentation settings are cached in fields so they can be
 * replayed onto each newly built control.
 */
using System;
using System.ComponentModel;
using System.Windows;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using BelveTor.ViewModel;


namespace BelveTor.ControlLibrary.UserControls
{
    public class ROIPathProxy : IROIProxy, IDisposable
    {
        #region Private Fields

        private readonly PathROIValue _PathROIValue;
        private readonly XYStatusListValue _XYStatusListValue;
        private readonly ROIProxyUserControl _ROIProxyUserControl;
        /// <summary>
        /// Kind of control currently held in _ActiveElement; it is compared against the value's
        /// PendingROIType to detect a line/arc swap, and is only updated after a control is
        /// successfully built.
        /// </summary>
        private ROIShapeType _ActivePathType = ROIShapeType.PATH_LINE;
        /// <summary>
        /// Non-null from the end of construction until Dispose, and only briefly null in between
        /// while a line/arc swap rebuilds it.
        /// </summary>
        private IROIVisualElement _ActiveElement;
        private string _ToolName = "";
        private bool _IsToolSelected;
        private bool _IsROISelected;
        private bool _IsHidden;
        private bool _ToolPassFailState;
        /// <summary>
        /// Set when the mouse is released while a request is still pending; consumed once by
        /// OnROIDataValueClientRequestCompleted.
        /// </summary>
        private bool _PushToServerLatched;
        /// <summary>
        /// Fixed at construction from the parent tool's NumericID and passed only to line controls,
        /// never to arcs.
        /// </summary>
        private bool _IsMiddleLineHidden;
        private ZoomLevels.Entry _ZoomEntry;
        private GlobalVisibilityType _GlobalVisibility;

        #endregion

        #region Constructor

        /// <summary>
        /// Throws ArgumentNullException for a null parentTool or pathROIValue; xyStatusListValue is
        /// not checked and is handed to line controls as given.
        /// </summary>
        public ROIPathProxy(Tool parentTool, PathROIValue pathROIValue, XYStatusListValue xyStatusListValue)
        {
            // Path ROI
            if (parentTool == null)
            {
                throw new ArgumentNullException("parentTool");
            }

            if (pathROIValue == null)
            {
                throw new ArgumentNullException("pathROIValue");
            }

            _PathROIValue = pathROIValue;
            // Subscribing before CreateActiveElement means value changes raised during
            // construction are already queued for handling.
            _PathROIValue.PropertyChanged += OnROIDataValueChanged;
            _PathROIValue.ClientRequestCompleted += OnROIDataValueClientRequestCompleted;

            _XYStatusListValue = xyStatusListValue;

            // For a LocateEx tool whose value TextID ends in SearchROI.PathROI, the value's rules
            // are replaced before the container is built, so the TransrotType read on the next
            // step comes from the replaced rules.
            if (parentTool.ToolType.TextID == "LocateEx" && _PathROIValue.TextID.EndsWith("SearchROI.PathROI"))
            {
                _PathROIValue.PathRules = ROIPathRules.Create2MPRulesLocate();
            }

            _ROIProxyUserControl = new ROIProxyUserControl(parentTool, _PathROIValue.PathRules.TransrotType);

            _IsMiddleLineHidden = (parentTool.ToolType.NumericID == 20);

            // Load in the proper Path ROI Element
            CreateActiveElement();
        }

        #endregion

        #region Keyboard Focus

        public bool IsKeyboardFocusWithin()
        {
            // Relies on _ActiveElement being set, which holds from construction until Dispose.
            return _ActiveElement.IsFocusForKeyboard();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Tears down the current control; it returns without doing anything when none is bound, so
        /// calling it twice is harmless.
        /// </summary>
        private void ReleaseActiveElement()
        {
            // Path ROI
            if (_ActiveElement == null)
            {
                return;
            }

            // Raised before removal so listeners can act while the old control is still in the
            // container.
            FirePropertyChanged("UIElementPreRemoval");

            var activePathType = _ActivePathType;

            // Switches on the type the control was built as, not the pending type, so the cast
            // matches the real control even mid-swap.
            switch (activePathType)
            {
                case ROIShapeType.PATH_LINE:
                {
                    var line = _ActiveElement as ROIPathLineUserControl;
                    _ROIProxyUserControl.RemoveROIVisualElement(line);
                    line.PropertyChanged -= OnPathLinePropertyChanged;
                    line.CursorEvent -= OnROIVisualElementCursorEvent;
                    line.Dispose();
                    break;
                }
                case ROIShapeType.PATH_ARC:
                {
                    var arc = _ActiveElement as ROIPathArcUserControl;
                    _ROIProxyUserControl.RemoveROIVisualElement(arc);
                    arc.PropertyChanged -= OnPathLinePropertyChanged;
                    arc.CursorEvent -= OnROIVisualElementCursorEvent;
                    arc.Dispose();
                    break;
                }
                default:
                {
                    // Reached only if _ActivePathType holds a shape kind other than line or arc;
                    // the control is then neither removed nor cleared.
                    throw new Exception("Unsupported Path ROI Type");
                }
            }

            // Clearing the field lets the guard in CreateActiveElement pass on the next rebuild.
            _ActiveElement = null;
        }

        /// <summary>
        /// Builds a control for the value's PendingROIType, wires its events, adds it to the
        /// container and replays cached state; callers must release any existing control first or
        /// it throws.
        /// </summary>
        private void CreateActiveElement()
        {
            // Path ROI
            if (_ActiveElement != null)
            {
                throw new Exception("Attempt to bind Path ROI Element when already bound");
            }

            var pendingROIType = _PathROIValue.PendingROIType;

            switch (pendingROIType)
            {
                case ROIShapeType.PATH_LINE:
                {
                    // Only line controls receive the XY status list and the middle-line flag; the
                    // arc constructor takes neither.
                    var line = new ROIPathLineUserControl(_PathROIValue.PathRules, _PathROIValue.PendingLine, _XYStatusListValue, _PathROIValue.IsLocked, _IsMiddleLineHidden);

                    line.PropertyChanged += OnPathLinePropertyChanged;
                    line.CursorEvent += OnROIVisualElementCursorEvent;
                    _ActiveElement = line;
                    _ROIProxyUserControl.AddROIVisualElement(line);

                    break;
                }
                case ROIShapeType.PATH_ARC:
                {
                    var arc = new ROIPathArcUserControl(_PathROIValue.PathRules, _PathROIValue.PendingArc, _PathROIValue.IsLocked);

                    arc.PropertyChanged += OnPathLinePropertyChanged;
                    arc.CursorEvent += OnROIVisualElementCursorEvent;
                    _ActiveElement = arc;
                    _ROIProxyUserControl.AddROIVisualElement(arc);
                    break;
                }
                default:
                {
                    throw new Exception("Unsupported Path ROI Type");
                }
            
            }

            _ActivePathType = _PathROIValue.PendingROIType;
            // Replay the proxy's cached state onto the new element so a line/arc swap keeps the
            // tool name, pass/fail, tool and ROI selection, hidden state, global visibility and zoom.
            _ActiveElement.ToolName = _ToolName;
            _ActiveElement.ToolPassFailState = _ToolPassFailState;
            _ActiveElement.IsToolSelected = _IsToolSelected;
            _ActiveElement.IsROISelected = _IsROISelected;
            _ActiveElement.IsHidden = _IsHidden;
            _ActiveElement.GlobalVisibility = _GlobalVisibility;

            // A null cached zoom is not applied, so the control keeps its own zoom until ZoomEntry
            // is first set.
            if (_ZoomEntry != null)
            {
                _ActiveElement.ZoomEntry = _ZoomEntry;
            }

            // Tells listeners a new control is in place, pairing with the UIElementPreRemoval
            // notice from ReleaseActiveElement.
            FirePropertyChanged("UIElement");
        }

        private void OnROIDataValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Work is queued rather than run inline, so it executes later on the dispatcher thread
            // and may run after Dispose.
            ViewModelBase.BeginInvoke(new Action(() =>
            {
                // The proxy may have been disposed before this queued action ran.
                if (_ActiveElement == null)
                {
                    return;
                }

                // Only the PendingPath notification is handled; all other property names are
                // ignored.
                if (e.PropertyName == "PendingPath")
                {
                    // Path ROI
                    // Check to see if the current type is correct
                    if (_ActivePathType != _PathROIValue.PendingROIType)
                    {
                        ReleaseActiveElement();
                        CreateActiveElement();
                    }

                    var activePathType = _ActivePathType;

                    switch (activePathType)
                    {
                        case ROIShapeType.PATH_LINE:
                        {
                            var line = _ActiveElement as ROIPathLineUserControl;
                            line.UpdateValue(_PathROIValue.PendingLine, _PathROIValue.PathRules);
                            break;
                        }
                        case ROIShapeType.PATH_ARC:
                        {
                            var arc = _ActiveElement as ROIPathArcUserControl;
                            arc.UpdateValue(_PathROIValue.PendingArc, _PathROIValue.PathRules);
                            break;
                        }
                        default:
                        {
                            throw new Exception("Unsupported Path ROI Type");
                        }
                    }
                }
            }));
        }

        private void OnROIDataValueClientRequestCompleted(object sender, ClientRequestCompletedEventArgs e)
        {
            // Marshalled like OnROIDataValueChanged; a latched push is sent once after the
            // blocking request finishes.
            ViewModelBase.BeginInvoke(new Action(() =>
            {
                if (_PushToServerLatched)
                {
                    // The latch is cleared before pushing so that one release produces exactly one
                    // push.
                    _PushToServerLatched = false;
                    _PathROIValue.PushValueToServer();
                }
            }));
        }

        /// <summary>
        /// Copies the control's edited WorkingValue into the value's pending line or arc; other
        /// property names, and shape kinds without a case, are ignored.
        /// </summary>
        private void OnPathLinePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Path ROI
            if (e.PropertyName == "WorkingValue")
            {
                var activePathType = _ActivePathType;

                switch (activePathType)
                {
                    case ROIShapeType.PATH_LINE:
                    {
                        var line = _ActiveElement as ROIPathLineUserControl;
                        _PathROIValue.PendingLine = line.WorkingValue;
                        break;
                    }
                    case ROIShapeType.PATH_ARC:
                    {
                        var arc = _ActiveElement as ROIPathArcUserControl;
                        // Converted with as, so a WorkingValue that is not a ROIArc is written as
                        // null.
                        _PathROIValue.PendingArc = arc.WorkingValue as ROIArc;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Translates mouse events from the hosted control into selection changes and server
        /// pushes; event types other than left button down and up are ignored.
        /// </summary>
        private void OnROIVisualElementCursorEvent(object sender, ROIElementEventArgs e)
        {
            // Ensure the sender was a IROIVisualElement
            if (sender as IROIVisualElement == null)
            {
                throw new Exception("Expecting sender is IROIVisualElement");
            }

            switch (e.EventType)
            {
                case ROIElementEventType.LeftButtonDown:
                {
                    // Selects the tool before forwarding the event, so listeners see the proxy
                    // already selected.
                    IsToolSelected = true;
                    FireCursorEvent(ROIElementEventType.LeftButtonDown);
                }
                    break;

                case ROIElementEventType.LeftButtonUp:
                {
                    // While a request is outstanding, the push is deferred through the latch
                    // instead of being sent concurrently.
                    if (_PathROIValue.IsRequestPending)
                    {
                        _PushToServerLatched = true;
                    }
                    else
                    {
                        _PathROIValue.PushValueToServer();
                    }
                }
                    break;
            }
        }

        #endregion

        #region IROIProxy Members

        public event EventHandler<ROIElementEventArgs> CursorEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void FirePropertyChanged(string propertyName)
        {
            // The handler is read into a local before the null check so an unsubscribe between the
            // check and the call cannot null it.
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

        public bool IsVisibleWithinRegion(Rect visibleRegion)
        {
            return _ActiveElement.IsVisibleWithinRegion(visibleRegion);
        }

        /// <summary>
        /// Write-only setters such as this cache the value first, so CreateActiveElement can replay
        /// it onto a rebuilt control, then forward it if a control exists.
        /// </summary>
        public string ToolName
        {
            set
            {
                _ToolName = value;
                if (_ActiveElement != null)
                {
                    _ActiveElement.ToolName = value;
                }
            }
        }

        public bool ToolPassFailState
        {
            set
            {
                _ToolPassFailState = value;
                if (_ActiveElement != null)
                {
                    _ActiveElement.ToolPassFailState = value;
                }
            }
        }

        /// <summary>
        /// Unlike the cached settings, this and MonikerVisibility are not stored, so a line/arc
        /// swap does not carry them over; the getter requires a control.
        /// </summary>
        public Visibility ShapeVisibility
        {
            get { return _ActiveElement.ShapeVisibility; }
            set
            {
                if (_ActiveElement != null)
                {
                    _ActiveElement.ShapeVisibility = value;
                }
            }
        }

        public Visibility MonikerVisibility
        {
            get { return _ActiveElement.MonikerVisibility; }
            set
            {
                if (_ActiveElement != null)
                {
                    _ActiveElement.MonikerVisibility = value;
                }
            }
        }

        /// <summary>
        /// Path ROIs are never masks.
        /// </summary>
        public bool IsMask
        {
            get { return false; }
        }

        public ROIAvailabilityType Availability
        {
            get
            {
                return _PathROIValue.PathRules.Availability;
            }
        }

        public bool IsToolSelected
        {
            get { return _IsToolSelected; }
            // Forwards only on an actual change, whereas IsROISelected forwards every assignment.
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

        public bool IsROISelected
        {
            get { return _IsROISelected; }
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

        public ZoomLevels.Entry ZoomEntry
        {
            set
            {
                _ZoomEntry = value;
                if (_ActiveElement != null)
                {
                    _ActiveElement.ZoomEntry = value;
                }
            }
        }

        /// <summary>
        /// Returns the container, which stays the same object across line/arc swaps; only its child
        /// control changes.
        /// </summary>
        public UIElement UIElement
        {
            get { return _ROIProxyUserControl; }
        }

        #endregion


        #region IDisposable Members

        /// <summary>
        /// Cleanup the proxy
        /// </summary>
        public void Dispose()
        {
            // Clearing handlers first means the UIElementPreRemoval notice raised during
            // ReleaseActiveElement reaches no listener.
            PropertyChanged = null;

            CursorEvent = null;

            // Detaching stops new notifications, but actions already queued through BeginInvoke
            // can still run afterwards.
            _PathROIValue.PropertyChanged -= OnROIDataValueChanged;
            _PathROIValue.ClientRequestCompleted -= OnROIDataValueClientRequestCompleted;

            _ROIProxyUserControl.Dispose();
            ReleaseActiveElement();
        }

        #endregion
    }
}
