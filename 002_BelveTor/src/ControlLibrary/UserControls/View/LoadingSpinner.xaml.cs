/*
 * Code-behind for a UserControl that builds its XAML-defined content and then subscribes a handler
 * to its own Loaded event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BelveTor.ControlLibrary.UserControls.View
{
	public partial class LoadingSpinner : UserControl
	{
		public LoadingSpinner()
		{
			InitializeComponent();

			Loaded += LoadingSpinner_Loaded;
		}

		private void LoadingSpinner_Loaded(object sender, RoutedEventArgs e)
		{
			return;
		}
	}
}
