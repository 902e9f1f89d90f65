using System.Windows.Controls;

namespace BelveTor.ControlLibrary.UserControls.View
{
    /// <summary>
    /// A tab of the settings screens' tab controls.
    /// </summary>
    public class BannerTabItemControl : TabItem
    {
    }
}
