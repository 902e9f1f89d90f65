using BelveTor.ViewModel;

namespace BelveTor.ControlLibrary.UserControls.ViewModel
{
    /// <summary>
    /// The viewer of the images the sensor of the given context exports.
    /// </summary>
    public class BannerImageExportViewerControlViewModel : ViewModelBase
    {
        public BannerImageExportViewerControlViewModel(SensorContext sensorContext)
        {
        }
    }
}
