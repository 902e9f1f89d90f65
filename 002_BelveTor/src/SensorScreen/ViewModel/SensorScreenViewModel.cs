using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SensorScreen.ViewModel
{
    /// <summary>
    /// The connected sensor's screen: its image area and its test results summary.
    /// </summary>
    public class SensorScreenViewModel : ViewModelBase
    {
        public SensorScreenViewModel(SensorContext sensorContext)
        {
            SensorController = sensorContext.SensorController;
            ImageAreaVM = new ImageAreaViewModel(sensorContext);
            TestSummaryVM = new TestResulsSummaryViewModel(sensorContext);
        }

        public ISensorController SensorController { get; private set; }

        public ImageAreaViewModel ImageAreaVM { get; private set; }

        public TestResulsSummaryViewModel TestSummaryVM { get; private set; }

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

        protected override void OnDispose()
        {
            ImageAreaVM.Dispose();
            TestSummaryVM.Dispose();
            base.OnDispose();
        }
    }
}
