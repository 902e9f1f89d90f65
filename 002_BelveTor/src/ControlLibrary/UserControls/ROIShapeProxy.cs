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
    /// <summary>
    /// Proxy for a tool's rectangular region (ROI2D) in the ROI layer. It hosts one rectangle
    /// element in a ROIProxyUserControl, follows the region's value, and sends the region the user
    /// dragged or resized to the sensor when the element is released.
    /// </summary>
    public class ROIShapeProxy : IROIProxy, IDisposable
    {
        private readonly ROIViewModel _ROI;
        private readonly ROI2DValue _ROIValue;
        private readonly ROIProxyUserControl _ROIProxyUserControl;
        private readonly ROIShapeRectangleUserControl _Element;
        private bool _IsToolSelected;
        private GlobalVisibilityType _GlobalVisibility;

        public ROIShapeProxy(Tool parentTool, ROIViewModel roi)
        {
            if (roi == null)
            {
                throw new ArgumentNullException("roi");
            }

            _ROI = roi;
            _ROIValue = (ROI2DValue)roi.Parameter;

            // The layer moves its regions with the part, so the proxy's own control does not.
            _ROIProxyUserControl = new ROIProxyUserControl(parentTool, ROITransrotType.NoApplyTransRot);
            _Element = new ROIShapeRectangleUserControl(new ROIShapeRules(), _ROIValue.PendingValue ?? new ROIRectangle(), _ROIValue.IsLocked);
            _Element.CursorEvent += OnElementCursorEvent;
            _ROIProxyUserControl.AddROIVisualElement(_Element);

            _ROIValue.PropertyChanged += OnROIValueChanged;
        }

        public event EventHandler<ROIElementEventArgs> CursorEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        public UIElement UIElement
        {
            get { return _ROIProxyUserControl; }
        }

        /// <summary>
        /// The layer passes on the tool's name and pass as the sensor sends them, on the session's
        /// threads; the element takes them on the screen's thread.
        /// </summary>
        public string ToolName
        {
            set { ViewModelBase.BeginInvoke(new Action(() => _Element.ToolName = value), null); }
        }

        public bool ToolPassFailState
        {
            set { ViewModelBase.BeginInvoke(new Action(() => _Element.ToolPassFailState = value), null); }
        }

        public Visibility ShapeVisibility
        {
            get { return _Element.ShapeVisibility; }
            set { _Element.ShapeVisibility = value; }
        }

        public bool IsToolSelected
        {
            get { return _IsToolSelected; }
            set
            {
                _IsToolSelected = value;
                _Element.IsToolSelected = value;
            }
        }

        /// <summary>
        /// Shown when its tool is not selected only while the image shows every tool's regions.
        /// </summary>
        public ROIAvailabilityType Availability
        {
            get { return _GlobalVisibility == GlobalVisibilityType.visibleAll ? ROIAvailabilityType.Visible : ROIAvailabilityType.Hidden; }
        }

        public ZoomLevels.Entry ZoomEntry
        {
            set { _Element.ZoomEntry = value; }
        }

        public GlobalVisibilityType GlobalVisibility
        {
            set
            {
                _GlobalVisibility = value;
                _Element.GlobalVisibility = value;
            }
        }

        public bool IsKeyboardFocusWithin()
        {
            return _Element.IsFocusForKeyboard();
        }

        public void Dispose()
        {
            PropertyChanged = null;
            CursorEvent = null;
            _ROIValue.PropertyChanged -= OnROIValueChanged;
            _Element.CursorEvent -= OnElementCursorEvent;
            _ROIProxyUserControl.RemoveROIVisualElement(_Element);
            _ROIProxyUserControl.Dispose();
            _Element.Dispose();
        }

        /// <summary>
        /// The sensor's region (sent back for a push, or changed by the sensor) is drawn on the
        /// screen's thread.
        /// </summary>
        private void OnROIValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "PendingValue")
            {
                return;
            }

            ViewModelBase.BeginInvoke(new Action(() =>
            {
                if (_ROIValue.PendingValue != null)
                {
                    _Element.WorkingValue = _ROIValue.PendingValue;
                }
            }), null);
        }

        private void OnElementCursorEvent(object sender, ROIElementEventArgs e)
        {
            switch (e.EventType)
            {
                case ROIElementEventType.MouseDown:
                    {
                        // The layer selects the tool on this.
                        IsToolSelected = true;
                        EventHandler<ROIElementEventArgs> cursorEvent = CursorEvent;
                        if (cursorEvent != null)
                        {
                            cursorEvent(this, new ROIElementEventArgs(ROIElementEventType.MouseDown));
                        }
                        break;
                    }
                case ROIElementEventType.MouseUp:
                    {
                        // The region as dragged or resized goes to the sensor at once.
                        ROIRectangle region = (ROIRectangle)_Element.WorkingValue;
                        _ROI.UpdateROILocation(region.Corner.X, region.Corner.Y, region.Width, region.Height, region.RotationAngle, false);
                        break;
                    }
            }
        }
    }
}
