using System.Windows;
using System.Windows.Controls;
using BelveTor.Common;


namespace BelveTor.SystemSettings.View
{
	/// <summary>
	/// Interaction logic for CalibrationSummaryView.xaml
    /// </summary>
    public partial class CalibrationSummaryView : UserControl
	{
        #region constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public CalibrationSummaryView()
        {
            // Builds the Expander declared in the XAML; StatusExpander is null until this runs.
            InitializeComponent();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CalibrationSummaryView()
        {
            // Runs only when the garbage collector finalizes this view, so an entry here shows the
            // instance was actually released and not held by a lingering reference.
            DisposedObjectsTest.Add("~CalibrationSummaryView");
        }

        /// <summary>
        /// Releases the view; there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
    }
}
