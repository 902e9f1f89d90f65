using System.Windows.Controls;

namespace BelveTor.SystemDebugLog
{
    /// <summary>
    /// The sensor's system debug log as it comes in; it shows a LiveViewModel.
    /// </summary>
    public partial class LiveView : UserControl
    {
        public LiveView()
        {
            InitializeComponent();
        }
    }
}
