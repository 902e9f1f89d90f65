using System.Windows;
using System.Windows.Input;

namespace BelveTor.View
{
	/// <summary> Interaction logic for SensorConnectionStatusDialogView.xaml </summary>
	public partial class SensorConnectionStatusDialogView
	{
		#region CONSTRUCTION & DESTRUCTION IMPLEMENTATION
		/// <summary> Parameterized constructor </summary>
		public SensorConnectionStatusDialogView()
		{
			this.InitializeComponent();

			// Only the channel details start open; the other expanders keep their collapsed
			// default so the dialog opens compact.
			this._ConnectionDetailsExpander.IsExpanded = true;
		}
		#endregion

		#region METHOD IMPLEMENTATION
		private void Window_KeyUp(object sender, KeyEventArgs e)
		{
			// Intercept the Key input (CTRL + F4) not handled by the NavigationService.
			// Close the window.

			if ((e.Key == Key.F4) && (Keyboard.Modifiers == ModifierKeys.Control))
			{
				// Marking the key handled stops the Ctrl+F4 press from routing further once this
				// window closes.
				e.Handled = true;

				this.Close();
			}
		}
		#endregion
	}
}
