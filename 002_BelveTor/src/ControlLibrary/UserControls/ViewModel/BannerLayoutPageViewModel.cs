using BelveTor.Model.Layouts;
using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.ControlLibrary.UserControls.ViewModel
{
    /// <summary>
    /// One page of a sensor's layout dictionary (the data export formatter's page) with the sensor
    /// whose values its items show.
    /// </summary>
    public class BannerLayoutPageViewModel : ViewModelBase
    {
        public BannerLayoutPageViewModel(LayoutPage page, Sensor sensor)
        {
            Page = page;
            Sensor = sensor;
        }

        public LayoutPage Page { get; private set; }
        public Sensor Sensor { get; private set; }
    }
}
