using System.Windows;

namespace BelveTor.View
{
	/// <summary>
	/// Interaction logic for TranslationEditor.xaml
	/// </summary>
	public partial class TranslationEditor
	{
		#region PROPERTIES

		/// <summary>
		/// Get current translation
		/// </summary>
		public string Current { get; set; }

		/// <summary>
		/// Get expected translation
		/// </summary>
		public string Expected { get; set; }

		#endregion

		#region CONSTRUCTION & DESTRUCTION IMPLEMENTATION

		/// <summary> Parameterized constructor </summary>
		public TranslationEditor()
		{
			this.InitializeComponent();
			this.CurrentText.Text = this.Current;
			this.ExpectedText.Text = this.Current;
		}

		#endregion

		#region METHOD IMPLEMENTATION

		/// <summary>
		/// Expected is written only here, so a cancelled dialog leaves it as it was.
		/// </summary>
		private void ButtonSave_Click(object sender, RoutedEventArgs e)
		{
			// Save and close the dialog.
			this.Expected = this.ExpectedText.Text;
			// Setting DialogResult makes ShowDialog return true, and it throws if the window was
			// opened with Show instead.
			this.DialogResult = true;
			this.Close();
		}

		/// <summary>
		/// Cancel has IsCancel set, so Escape also arrives here.
		/// </summary>
		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			// Close the dialog, discarding any changes.
			this.DialogResult = false;
			this.Close();
		}
		
		#endregion
	}
}
