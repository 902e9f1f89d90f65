using BelveTor.Helpers;
using BelveTor.InspectionLog.View;
using BelveTor.ViewModel;

namespace BelveTor.InspectionLog.ViewModel
{
    /// <summary>
    /// Tells the user that the inspection logs would take more memory than is left.
    /// </summary>
    public class MemoryWarningWindowViewModel : ViewModelBase
    {
        public static void Show()
        {
            Invoke(() =>
            {
                try
                {
                    PopUpHelper.BlurParent();
                    var window = new MemoryWarningWindowView() { DataContext = new MemoryWarningWindowViewModel(), Owner = System.Windows.Application.Current.MainWindow };
                    window.ShowDialog();
                }
                finally
                {
                    PopUpHelper.UnBlurParent();
                }
            });
        }
    }
}
