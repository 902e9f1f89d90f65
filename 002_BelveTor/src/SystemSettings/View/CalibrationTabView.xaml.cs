using System.Windows;
using System.Windows.Controls;


namespace BelveTor.SystemSettings.View
{
	/// <summary>
	/// Interaction logic for CalibrationTabView.xaml
	/// </summary>
	public partial class CalibrationTabView : UserControl
	{
		
		public CalibrationTabView()
		{
			// Creates the tab control and its scale-unit tab from the XAML.
			this.InitializeComponent();

		}
	}
}
