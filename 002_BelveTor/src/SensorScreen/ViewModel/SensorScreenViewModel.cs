using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BelveTor.Events;
using BelveTor.Model.Image;
using BelveTor.Model.MemoryCore;
using BelveTor.Services;
using BelveTor.ViewModel;
using Microsoft.Practices.Prism.PubSubEvents;

namespace BelveTor.SensorScreen.ViewModel
{
    /// <summary>
    /// The connected sensor's screen: its image area, tool area, inspection results, device status
    /// and test results summary. Each inspection load gives the image area and the tool area a
    /// view model of each of the inspection's tools, and each captured inspection is shown.
    /// </summary>
    public class SensorScreenViewModel : ViewModelBase
    {
        private readonly SensorContext _sensorContext;
        private readonly SensorSessionService _session;
        private readonly SubscriptionToken _inspectionLoadedToken;
        private List<ToolViewModel> _toolVMs = new List<ToolViewModel>();
        private CapturedInspection _processedInspection;
        private DisplayImage _liveImage;

        public SensorScreenViewModel(SensorContext sensorContext)
        {
            _sensorContext = sensorContext;
            SensorController = sensorContext.SensorController;
            // Subscribed before the view models below, so that the tools are given to the image
            // and tool areas before the test summary and the tool results hear of a load.
            _inspectionLoadedToken = sensorContext.EventAggregator.GetEvent<InspectionLoadedEvent>().Subscribe(OnInspectionLoaded);
            ImageAreaVM = new ImageAreaViewModel(sensorContext);
            TestSummaryVM = new TestResulsSummaryViewModel(sensorContext);
            ToolAreaVM = new ToolAreaViewModel(sensorContext, _toolVMs);
            InspectionResultsVM = new InspectionResultsViewModel(sensorContext);
            if (SensorController != null)
                DeviceStatusVM = new DeviceStatusViewModel(SensorController);
            _session = sensorContext.InspectionNotifier as SensorSessionService;
            if (_session != null)
                _session.CapturedInspectionReceived += Session_CapturedInspectionReceived;
        }

        public ISensorController SensorController { get; private set; }

        public ImageAreaViewModel ImageAreaVM { get; private set; }

        public TestResulsSummaryViewModel TestSummaryVM { get; private set; }

        public ToolAreaViewModel ToolAreaVM { get; private set; }

        public InspectionResultsViewModel InspectionResultsVM { get; private set; }

        /// <summary>Null for a sensor that can't be controlled.</summary>
        public DeviceStatusViewModel DeviceStatusVM { get; private set; }

        /// <summary>
        /// Set while the camera adjusts its exposure; the screen then keeps its layout.
        /// </summary>
        public bool IsAutoExposing
        {
            get { return ImageAreaVM.IsAutoExposing; }
        }

        /// <summary>
        /// Has the sensor take an image now.
        /// </summary>
        public void Snap()
        {
            SensorController.Snap();
        }

        /// <summary>
        /// The inspection's tools (a new set after each reload) get new view models, which replace
        /// the image area's and the tool area's.
        /// </summary>
        private void OnInspectionLoaded(IInspectionNotifier notifier)
        {
            if (notifier.Sensor == null)
                return;
            foreach (ToolViewModel old in _toolVMs)
                old.Dispose();
            _toolVMs = notifier.Sensor.Inspection.Tools.Select(tool => new ToolViewModel(_sensorContext, tool)).ToList();
            ImageAreaVM.ToolsVMCollection = new ObservableCollection<ToolViewModel>(_toolVMs);
            ToolAreaVM.Tools = new ObservableCollection<ToolViewModel>(_toolVMs);
            ImageAreaVM.InitializeInspectionStatusCapture();
            // Giving the image area its tools drops its image; the last one is shown again.
            if (_liveImage != null)
                ImageAreaVM.DisplayImageSource = _liveImage.DisplayBitmap;
        }

        private void Session_CapturedInspectionReceived(object sender, EventArgs e)
        {
            BeginInvoke(new Action(ShowNextCapturedInspection));
        }

        /// <summary>
        /// Takes the next captured inspection, handing back the one shown before; its results are
        /// then the inspection's, and its image is drawn into the inspection's live image.
        /// </summary>
        private void ShowNextCapturedInspection()
        {
            bool inputsChanged = false;
            CapturedInspection next = _session.GetNextPendingCapturedInspection(_processedInspection, ref inputsChanged);
            if (next == null || _session.Sensor == null)
                return;
            _processedInspection = next;
            CapturedImageBuffer image = next.CapturedImageBuffer;
            if (image == null)
                return;
            ObservableCollection<DisplayImage> images = _session.Sensor.Inspection.DisplayableImages;
            if (_liveImage == null || _liveImage.Width != image.Width || _liveImage.Height != image.Height)
            {
                _liveImage = new DisplayImage(image.Width, image.Height, 0, 0);
                images.Clear();
                images.Add(_liveImage);
            }
            _liveImage.CreateThumbnailImage(image);
            ImageAreaVM.DisplayImageSource = _liveImage.DisplayBitmap;
        }

        protected override void OnDispose()
        {
            if (_session != null)
                _session.CapturedInspectionReceived -= Session_CapturedInspectionReceived;
            _sensorContext.EventAggregator.GetEvent<InspectionLoadedEvent>().Unsubscribe(_inspectionLoadedToken);
            foreach (ToolViewModel toolVM in _toolVMs)
                toolVM.Dispose();
            ImageAreaVM.Dispose();
            TestSummaryVM.Dispose();
            ToolAreaVM.Dispose();
            InspectionResultsVM.Dispose();
            DeviceStatusVM?.Dispose();
            base.OnDispose();
        }
    }
}
