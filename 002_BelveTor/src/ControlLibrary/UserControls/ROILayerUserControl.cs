/*
 * Hosts every ROI proxy of one tool in _MainGrid and moves them together with a
 * translate-then-rotate render transform taken from the tool's TransrotUsed result. The
 * constructor looks up that value and subscribes to tool name, pass/fail, transrot and each
 * proxy's events. It then applies the current values and adds each proxy's UIElement to the grid.
 * A mouse-down from a proxy is re-raised and selects the tool, and ToolSelected updates shape
 * visibility and selection on all proxies. Proxies add or remove their own elements by raising
 * "UIElement" or "UIElementPreRemoval". Dispose only unhooks subscriptions; it does not dispose
 * the proxies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelveTor.Common;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using System.Windows.Controls.Primitives;

namespace BelveTor.ControlLibrary.UserControls
{
    public partial class ROILayerUserControl : UserControl, INotifyPropertyChanged, IToolROIs, IDisposable
    {
        /// <summary>
        /// The caller's list is held as given, and ROIProxys returns this same list. Proxies added
        /// to it after construction are neither subscribed nor placed in the grid.
        /// </summary>
        private readonly List<IROIProxy> _ROIs;
        /// <summary>
        /// Only this proxy gets IsToolSelected = true when the tool is selected. Its events are
        /// handled only if it is also in the list.
        /// </summary>
        private readonly IROIProxy _DefaultROI;
        private readonly Tool _ParentTool;
        private readonly TransrotValue _TransrotValue;
        /// <summary>
        /// The translate is added before the rotate, so WPF applies the offset first and then
        /// rotates about (rotX, rotY). For example, point (10,0) with dx = 5, angle 90 and centre
        /// (0,0) becomes (15,0) and then (0,15).
        /// </summary>
        private readonly TransformGroup _DeviceTransformGroup = new TransformGroup();
        private readonly RotateTransform _DeviceRotateTransform = new RotateTransform();
        private readonly TranslateTransform _DeviceTranslateTransform = new TranslateTransform();
        
        private bool _ToolSelected = false;

        /// <summary>
        /// All three arguments are required, and the tool must expose a TransrotValue under the
        /// TransrotUsed key. Otherwise construction throws.
        /// </summary>
        public ROILayerUserControl(
            Tool parentTool, List<IROIProxy> roiProxys, IROIProxy defaultROIProxy)
        {
            DataValue dataValue = null;

            // Runs before the argument checks because it creates _MainGrid, which the rest of the
            // constructor uses.
            InitializeComponent();

            if (parentTool == null)
            {
                throw new ArgumentNullException("parentTool");
            }

            if (roiProxys == null)
            {
                throw new ArgumentNullException("roiProxys");
            }

            if (defaultROIProxy == null)
            {
                throw new ArgumentNullException("defaultROIProxy");
            }

            _ParentTool = parentTool;

            _ROIs = roiProxys;
            _DefaultROI = defaultROIProxy;

            // The lookup may return null or a different value type, and both are rejected below
            // with distinct messages.
            dataValue = _ParentTool.GetDataValue("Sensor.Inspection.Tools.Base.Results.TransrotUsed");
            if (dataValue == null)
            {
                throw new Exception("TransRot data value not found...");
            }
            if (!(dataValue is TransrotValue))
            {
                throw new Exception("TransRot data value type mismatch...");
            }
            _TransrotValue = dataValue as TransrotValue;

            // Each subscription made here is removed in Dispose, so the tool's values do not keep
            // this layer alive.
            _ParentTool.ToolNameValue.PropertyChanged += OnParentToolNamePropertyChanged;
            _ParentTool.PassFailValue.PropertyChanged += OnParentToolPassFailPropertyChanged;
            _TransrotValue.PropertyChanged += OnParentToolTranrotPropertyChanged;

            // Proxies are subscribed before their elements are added, so later "UIElement" and
            // "UIElementPreRemoval" notifications are handled.
            foreach (IROIProxy roiProxy in _ROIs)
            {
                roiProxy.CursorEvent += OnROIProxyCursorEvent;
                roiProxy.PropertyChanged += OnROIProxyPropertyChanged;
            }

            _DeviceTransformGroup.Children.Add(_DeviceTranslateTransform);
            _DeviceTransformGroup.Children.Add(_DeviceRotateTransform);
            // The grid carries the part move, so every ROI element inside it moves and rotates as
            // one.
            _MainGrid.RenderTransform = _DeviceTransformGroup;

            // The change handlers react only to later notifications, so the current name and
            // pass/fail state are pushed once here.
            UpdateMonikers(_ParentTool.ToolNameValue.ActualValue);
            UpdateToolPassFailStates(_ParentTool.PassFailValue.ActualValue);
            // A tool that has not run yet has no part move to apply.
            if (_TransrotValue.ActualValue != null)
            {
                OnParentToolTranrotPropertyChanged(_TransrotValue, new PropertyChangedEventArgs("ActualValue"));
            }

            // For ROIBeadProxy, the element added here is its ROIProxyUserControl host.
            foreach (IROIProxy roiProxy in _ROIs)
            {
                _MainGrid.Children.Add(roiProxy.UIElement);
            }
        }

        public void Dispose()
        {
            _ParentTool.ToolNameValue.PropertyChanged -= OnParentToolNamePropertyChanged;
            _ParentTool.PassFailValue.PropertyChanged -= OnParentToolPassFailPropertyChanged;
            _TransrotValue.PropertyChanged -= OnParentToolTranrotPropertyChanged;

            foreach (IROIProxy roiProxy in _ROIs)
            {
                roiProxy.CursorEvent -= OnROIProxyCursorEvent;
                roiProxy.PropertyChanged -= OnROIProxyPropertyChanged;
            }
        }

        #region IToolROI Implementation

        public event EventHandler<ROIElementEventArgs> CursorEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reports visible for any region; the layer does no clipping test of its own.
        /// </summary>
        public bool IsVisibleWithinRegion(Rect visibleRegion)
        {
            return true;
        }

        public double LayerOpacity
        {
            set
            {
                this.Opacity = value;
            }

            get
            {
                return this.Opacity;
            }
        }

        public Visibility LayerVisibility
        {
            set
            {
                this.Visibility = value;
            }

            get
            {
                return this.Visibility;
            }
        }

        /// <summary>
        /// Acts only on a change. Selecting makes every shape Visible and selects only the default
        /// ROI. Deselecting clears every proxy's selection and shows a shape only when its
        /// Availability is Visible, otherwise Collapsed. A bead proxy, whose Availability is always
        /// Visible, stays Visible either way.
        /// </summary>
        public bool ToolSelected
        {
            get
            {
                return _ToolSelected;
            }

            set
            {
                if (_ToolSelected != value)
                {
                    _ToolSelected = value;

                    if (_ToolSelected)
                    {
                        foreach (IROIProxy roiProxy in _ROIs)
                        {
                            roiProxy.ShapeVisibility = System.Windows.Visibility.Visible;
                        }

                        _DefaultROI.IsToolSelected = true;
                    }
                    else
                    {
                        foreach (IROIProxy roiProxy in _ROIs)
                        {
                            roiProxy.IsToolSelected = false;

                            if (roiProxy.Availability == ROIAvailabilityType.Visible)
                            {
                                roiProxy.ShapeVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                roiProxy.ShapeVisibility = System.Windows.Visibility.Collapsed;
                            }
                        }
                    }

                    // Raised only when the value actually changed, after every proxy has been
                    // updated.
                    FirePropertyChanged("ToolSelected");
                }
            }
        }

        public List<IROIProxy> ROIProxys
        {
            get
            {
                return _ROIs;
            }
        }

        /// <summary>
        /// True as soon as any proxy reports keyboard focus within it. An empty list gives false.
        /// </summary>
        public bool DoesROIHaveKeyboardFocus()
        {
            foreach (IROIProxy roiProxy in _ROIs)
            {
                if (roiProxy.IsKeyboardFocusWithin())
                {
                    return true;
                }
            }

            return false;
        }
        public System.Windows.UIElement UIElement
        {
            get { return this; }
        }

        #endregion

        protected void FirePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private void FireCursorEvent(ROIElementEventType eventType)
        {
            if (CursorEvent != null)
            {
                CursorEvent(this, new ROIElementEventArgs(eventType));
            }
        }

        private void OnParentToolNamePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PendingValue")
            {
                UpdateMonikers(_ParentTool.ToolNameValue.ActualValue);
            }
        }

        /// <summary>
        /// Only a change of the actual result repaints the proxies' pass/fail state.
        /// </summary>
        private void OnParentToolPassFailPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
            {
                UpdateToolPassFailStates(_ParentTool.PassFailValue.ActualValue);
            }
        }

        /// <summary>
        /// RotateTransform.Angle is in degrees, so dtheta is used as a degree value. The rotation
        /// centre is (rotX, rotY) and the offset is (dx, dy).
        /// </summary>
        private void OnParentToolTranrotPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
            {
                // Applied on change notifications. The constructor also applies the current
                // value once, so the grid starts at the part's offset and rotation.
                _DeviceRotateTransform.Angle = (double)_TransrotValue.ActualValue.dtheta;
                _DeviceRotateTransform.CenterX = (double)_TransrotValue.ActualValue.rotX;
                _DeviceRotateTransform.CenterY = (double)_TransrotValue.ActualValue.rotY;
                _DeviceTranslateTransform.X = (double)_TransrotValue.ActualValue.dx;
                _DeviceTranslateTransform.Y = (double)_TransrotValue.ActualValue.dy;
            }
        }

        /// <summary>
        /// Pushes the name to every proxy, which caches it for its element's moniker.
        /// </summary>
        private void UpdateMonikers(string parentToolName)
        {
            foreach (IROIProxy roiProxy in _ROIs)
            {
                roiProxy.ToolName = parentToolName;
            }
        }

        private void UpdateToolPassFailStates(bool toolPassFailState)
        {
            foreach (IROIProxy roiProxy in _ROIs)
            {
                roiProxy.ToolPassFailState = toolPassFailState;
            }
        }

        /// <summary>
        /// Senders other than IROIProxy throw. The mouse-down is re-raised before ToolSelected is
        /// set, so this layer's listeners see the cursor event before the "ToolSelected" property
        /// change. Event types without a case are ignored.
        /// </summary>
        private void OnROIProxyCursorEvent(object sender, ROIElementEventArgs e)
        {
            if (!(sender is IROIProxy))
            {
                throw new Exception("Expecting sender is IROIProxy");
            }

            switch (e.EventType)
            {
                case ROIElementEventType.DataEntry:
                    {
                        break;
                    }
                case ROIElementEventType.MouseDown:
                    {
                        FireCursorEvent(ROIElementEventType.MouseDown);

                        this.ToolSelected = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Keeps _MainGrid in step with proxies that swap their element. For ROIBeadProxy,
        /// ReleaseActiveElement's "UIElementPreRemoval" removes the host from the grid, and
        /// CreateActiveElement's "UIElement" adds it back. Other property names are ignored.
        /// </summary>
        private void OnROIProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is IROIProxy))
            {
                throw new Exception("Expecting sender is IROIProxy");
            }

            IROIProxy roiProxy = sender as IROIProxy;

            if (e.PropertyName == "UIElementPreRemoval")
            {
                _MainGrid.Children.Remove(roiProxy.UIElement);
            }
            else
            {
                if (e.PropertyName == "UIElement")
                {
                    _MainGrid.Children.Add(roiProxy.UIElement);
                }
            }
        }
    }
}
