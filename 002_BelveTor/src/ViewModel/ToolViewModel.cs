using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BelveTor.Common;
using BelveTor.ControlLibrary.UserControls;
using BelveTor.Events;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Inspections;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;
using Microsoft.Practices.Prism.PubSubEvents;

namespace BelveTor.ViewModel
{
    /// <summary>
    /// The view model of one tool of the inspection on the sensor screen: its regions of
    /// interest, its selection, its reminder, and the tool commands (copy, delete).
    /// </summary>
    public class ToolViewModel : ViewModelBase
    {
        private readonly SensorContext _sensorContext;
        private readonly Tool _tool;
        private readonly List<ROIViewModel> _regionsOfInterest;

        private bool _isToolSelected;
        private bool _reminderIconActive;
        private TextKey _reminderText;
        private ZoomLevels.Entry _zoomEntry;
        private GlobalVisibilityType _globalVisibility;
        private readonly SubscriptionToken _calibrationListToken;
        private readonly SubscriptionToken _selectedToolToken;
        private IToolROIs _toolROIs;

        /// <summary>
        /// Raised when the camera tool's calibration list changes; CalibrationListUpdatedEventInformation
        /// holds the new list.
        /// </summary>
        public event EventHandler CalibrationListChangeEvent;

        public ToolViewModel(SensorContext sensorContext, Tool tool)
        {
            if (sensorContext == null)
                throw new ArgumentNullException("sensorContext");
            if (tool == null)
                throw new ArgumentNullException("tool");

            _sensorContext = sensorContext;
            _tool = tool;

            if (sensorContext.SensorController != null)
                transformSettings = sensorContext.SensorController.CalibrationSettings;

            _regionsOfInterest = tool.Values.OfType<ROI2DValue>().Select(v => new ROIViewModel(v, this)).ToList();

            if (tool.ToolStatusValue != null)
                tool.ToolStatusValue.PropertyChanged += ToolStatusValue_PropertyChanged;

            _calibrationListToken = sensorContext.EventAggregator.GetEvent<CalibrationListUpdatedEvent>().Subscribe(OnCalibrationListUpdated);
            _selectedToolToken = sensorContext.EventAggregator.GetEvent<SelectedToolChangedEvent>().Subscribe(selected => IsToolSelected = selected == _tool);
        }

        public Tool Tool
        {
            get { return _tool; }
        }

        public SensorContext SensorContext
        {
            get { return _sensorContext; }
        }

        /// <summary>
        /// The layer that draws this tool's regions of interest, made when the image area first
        /// asks for it; null for a tool without one.
        /// </summary>
        public IToolROIs ToolROIs
        {
            get { return _toolROIs ?? (_toolROIs = CreateROILayer(_tool, this)); }
        }

        /// <summary>
        /// The layer drawing the tool's rectangles and bead regions, each through its proxy, the
        /// first one selected with the tool (and selecting the tool when picked on the image); null
        /// for a tool without them or without a part offset value.
        /// </summary>
        private static IToolROIs CreateROILayer(Tool tool, ToolViewModel toolVM)
        {
            if (!(tool.GetDataValue("Sensor.Inspection.Tools.Base.Results.TransrotUsed") is TransrotValue))
                return null;
            List<IROIProxy> proxies = toolVM._regionsOfInterest.Select(roi => (IROIProxy)new ROIShapeProxy(tool, roi))
                .Concat(tool.Values.OfType<BeadROIValue>().Select(v => (IROIProxy)new ROIBeadProxy(tool, v))).ToList();
            if (proxies.Count == 0)
                return null;
            return CreateROILayer(tool, proxies, toolVM);
        }

        private static IToolROIs CreateROILayer(Tool tool, List<IROIProxy> proxies, ToolViewModel toolVM)
        {
            ROILayerUserControl layer = new ROILayerUserControl(tool, proxies, proxies[0]);
            layer.PropertyChanged += toolVM.ROILayer_PropertyChanged;
            return layer;
        }

        /// <summary>
        /// A region picked on the image selects its tool on the whole screen.
        /// </summary>
        private void ROILayer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ToolSelected" && ((ROILayerUserControl)sender).ToolSelected && !_isToolSelected)
                _sensorContext.EventAggregator.GetEvent<SelectedToolChangedEvent>().Publish(_tool);
        }

        private IEnumerable<IROIProxy> ROIProxys
        {
            get { return _toolROIs is ROILayerUserControl layer ? layer.ROIProxys : Enumerable.Empty<IROIProxy>(); }
        }

        /// <summary>
        /// The tool's parameter pages: the pages of the layout set named after its type, each
        /// with an editor for every value it shows; made when first shown, none when the sensor's
        /// layout has no set for the type.
        /// </summary>
        public IEnumerable<ToolPageViewModel> Pages
        {
            get
            {
                if (_pages == null)
                {
                    LayoutSet layoutSet = _sensorContext.InspectionNotifier.Sensor.LayoutDictionary.LookupLayoutSet(_tool.ToolTypeString);
                    _pages = layoutSet == null ? new List<ToolPageViewModel>() : layoutSet.Pages.Select(page => new ToolPageViewModel(_tool, this, page)).ToList();
                }
                return _pages;
            }
        }

        private List<ToolPageViewModel> _pages;

        public IEnumerable<ROIViewModel> RegionsOfInterest
        {
            get { return _regionsOfInterest; }
        }

        public bool IsToolSelected
        {
            get { return _isToolSelected; }
            set
            {
                if (Set(ref _isToolSelected, value) && _toolROIs != null)
                    SelectLayer(value);
            }
        }

        private void SelectLayer(bool selected)
        {
            ((ROILayerUserControl)_toolROIs).ToolSelected = selected;
        }

        /// <summary>
        /// True until the tool reports its first status.
        /// </summary>
        public bool IsUnInitialized
        {
            get { return _tool.ToolStatusValue == null || _tool.ToolStatusValue.DataValueState == DataValueState.Uninitialized; }
        }

        /// <summary>
        /// Shows the reminder icon beside the tool, with ReminderText as its text.
        /// </summary>
        public bool ReminderIconActive
        {
            get { return _reminderIconActive; }
            set { Set(ref _reminderIconActive, value); }
        }

        public TextKey ReminderText
        {
            get { return _reminderText; }
            set { Set(ref _reminderText, value); }
        }

        /// <summary>
        /// The camera tool shown in the calibration screen: its name can't be edited there.
        /// </summary>
        public bool ToolNameReadyOnly { get; set; }

        public bool IsCameraCalibrationTool { get; set; }

        public CalibrationListUpdatedEventInfo CalibrationListUpdatedEventInformation { get; private set; }

        /// <summary>
        /// The zoom of the image the tool's regions of interest are drawn on.
        /// </summary>
        public ZoomLevels.Entry ZoomEntry
        {
            get { return _zoomEntry; }
            set
            {
                if (Set(ref _zoomEntry, value) && value != null)
                {
                    foreach (ROIViewModel roi in _regionsOfInterest)
                        roi.ScaleFactor = value.ScaleFactor;
                    foreach (IROIProxy proxy in ROIProxys)
                        proxy.ZoomEntry = value;
                }
            }
        }

        public GlobalVisibilityType GlobalVisibility
        {
            get { return _globalVisibility; }
            set
            {
                Set(ref _globalVisibility, value);
                foreach (IROIProxy proxy in ROIProxys)
                    proxy.GlobalVisibility = value;
            }
        }

        /// <summary>
        /// The result picked in the results list, to be marked on the tool's graph: the span
        /// pathX1..pathX2 along the tool's path and the edge polarity; clearGraph removes the mark.
        /// </summary>
        public LayoutResultHighlight LayoutResultHighlight { get; private set; }

        public void HighlightToolLayoutResult(float pathX1, float pathX2, uint polarity, bool clearGraph)
        {
            LayoutResultHighlight = clearGraph ? null : new LayoutResultHighlight(pathX1, pathX2, polarity);
            NotifyPropertyChanged("LayoutResultHighlight");
        }

        /// <summary>
        /// Deletes the tool at the (1-based) tool index from the inspection.
        /// </summary>
        public void OnDeleteTool(int toolIndex)
        {
            if (_sensorContext.SensorController != null)
                _sensorContext.SensorController.RemoveTool(toolIndex);
        }

        public void OnCopyTool(int toolIndex)
        {
            if (_sensorContext.SensorController != null)
                _sensorContext.SensorController.CopyTool(toolIndex);
        }

        /// <summary>
        /// Deletes the tool at the tool index and every tool after it.
        /// </summary>
        public void OnDeleteAllToolsFrom(int toolIndex)
        {
            if (_sensorContext.SensorController != null)
                _sensorContext.SensorController.RemoveAllToolsFrom(toolIndex);
        }

        private void OnCalibrationListUpdated(CalibrationListUpdatedEventInfo info)
        {
            CalibrationListUpdatedEventInformation = info;
            CalibrationListChangeEvent?.Invoke(this, EventArgs.Empty);
        }

        private void ToolStatusValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("IsUnInitialized");
        }

        protected override void OnDispose()
        {
            _sensorContext.EventAggregator.GetEvent<CalibrationListUpdatedEvent>().Unsubscribe(_calibrationListToken);
            _sensorContext.EventAggregator.GetEvent<SelectedToolChangedEvent>().Unsubscribe(_selectedToolToken);
            if (_tool.ToolStatusValue != null)
                _tool.ToolStatusValue.PropertyChanged -= ToolStatusValue_PropertyChanged;
            foreach (ROIViewModel roi in _regionsOfInterest)
                roi.Dispose();
            if (_pages != null)
            {
                foreach (ToolPageViewModel page in _pages)
                    page.Dispose();
            }
            foreach (IDisposable proxy in ROIProxys.OfType<IDisposable>())
                proxy.Dispose();
            base.OnDispose();
        }
    }

    /// <summary>
    /// A span of a tool's path marked on its graph.
    /// </summary>
    public class LayoutResultHighlight
    {
        public LayoutResultHighlight(float pathX1, float pathX2, uint polarity)
        {
            PathX1 = pathX1;
            PathX2 = pathX2;
            Polarity = polarity;
        }

        public float PathX1 { get; private set; }

        public float PathX2 { get; private set; }

        public uint Polarity { get; private set; }
    }
}
