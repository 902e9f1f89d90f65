/*
 * One bar in a pass/fail trend strip. A static constructor builds brushes and sizes shared by
 * every instance and freezes the brushes. The instance constructor shifts the bar right according
 * to its index in the strip. Each Set method restyles the rectangle's fill and outline, the bar
 * size and the tick mark for one state. SetHidden hides the bar without clearing its style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelveTor.ControlLibrary.UserControls.View
{ 
	/// <summary>
	/// Interaction logic for PassFailTrendEntryUserControl.xaml
	/// </summary>
	public partial class PassFailTrendEntryUserControl : UserControl
	{
		#region Internal Class Members
		/// <summary>
		/// Static brushes shared by all entries; each is frozen in the static constructor, so none
		/// can be modified afterwards.
		/// </summary>
		public static SolidColorBrush _ENTRY_UNKNOWN_EDGE_BRUSH;
		public static SolidColorBrush _ENTRY_UNKNOWN_FILL_BRUSH;

		public static SolidColorBrush _ENTRY_PASSED_EDGE_BRUSH;
		public static SolidColorBrush _ENTRY_PASSED_FILL_BRUSH;

		public static SolidColorBrush _ENTRY_FAILED_EDGE_BRUSH;
		public static SolidColorBrush _ENTRY_FAILED_FILL_BRUSH;

		public static SolidColorBrush _ENTRY_MODIFIED_EDGE_BRUSH;
		public static SolidColorBrush _ENTRY_MODIFIED_FILL_BRUSH;

		public static SolidColorBrush _ENTRY_SWAPPED_EDGE_BRUSH;
		public static SolidColorBrush _ENTRY_SWAPPED_FILL_BRUSH;

		/// <summary>
		/// Passed, failed and unknown entries use the normal 24-high size. Modified and
		/// product-changed entries use the 32-high oversized size. Both sizes are 10 wide.
		/// </summary>
		public static double _NORMAL_HEIGHT;
		public static double _NORMAL_WIDTH;

		public static double _OVERSIZED_HEIGHT;
		public static double _OVERSIZED_WIDTH;

		#endregion

		#region Constructor
		/// <summary>
		/// Runs once, before the first entry is created. Each brush is frozen only after all fields
		/// are assigned.
		/// </summary>
		static PassFailTrendEntryUserControl()
		{
			_ENTRY_UNKNOWN_EDGE_BRUSH = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
			_ENTRY_UNKNOWN_FILL_BRUSH = new SolidColorBrush(Color.FromArgb(255, 196, 196, 196));

			_ENTRY_PASSED_EDGE_BRUSH = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
			_ENTRY_PASSED_FILL_BRUSH = new SolidColorBrush(Color.FromArgb(255, 0, 196, 0));

			_ENTRY_FAILED_EDGE_BRUSH = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
			_ENTRY_FAILED_FILL_BRUSH = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));

			_ENTRY_MODIFIED_EDGE_BRUSH = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
			_ENTRY_MODIFIED_FILL_BRUSH = new SolidColorBrush(Color.FromArgb(255, 0, 0, 196));

			_ENTRY_SWAPPED_EDGE_BRUSH = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
			_ENTRY_SWAPPED_FILL_BRUSH = new SolidColorBrush(Color.FromArgb(255, 240, 0, 240));

			_NORMAL_HEIGHT = 24.0;
			_NORMAL_WIDTH = 10.0;

			_OVERSIZED_HEIGHT = 32.0;
			_OVERSIZED_WIDTH = 10.0;

			_ENTRY_UNKNOWN_EDGE_BRUSH.Freeze();
			_ENTRY_UNKNOWN_FILL_BRUSH.Freeze();

			_ENTRY_PASSED_EDGE_BRUSH.Freeze();
			_ENTRY_PASSED_FILL_BRUSH.Freeze();

			_ENTRY_FAILED_EDGE_BRUSH.Freeze();
			_ENTRY_FAILED_FILL_BRUSH.Freeze();

			_ENTRY_MODIFIED_EDGE_BRUSH.Freeze();
			_ENTRY_MODIFIED_FILL_BRUSH.Freeze();

			_ENTRY_SWAPPED_EDGE_BRUSH.Freeze();
			_ENTRY_SWAPPED_FILL_BRUSH.Freeze();
		}
		public PassFailTrendEntryUserControl(int index)
		{
			InitializeComponent();
			// Offsets each entry by 3 units per index plus a 4-unit bottom margin. For example,
			// index 5 gives a left margin of 15.
			this._EntryGrid.Margin = new Thickness((double)(3 * index), 0.0, 0.0, 4.0);
		}
		#endregion

		#region Set
		public void SetUnknown()
		{

			// Unknown entries have no fill, so only the black outline is drawn.
			_EntryRectangle.Fill = null;
			_EntryRectangle.Stroke = _ENTRY_UNKNOWN_EDGE_BRUSH;

			_EntryGrid.Visibility = Visibility.Visible;
			_EntryGrid.Height = _NORMAL_HEIGHT;
			_EntryGrid.Width = _NORMAL_WIDTH;

			_EntryTick.Visibility = Visibility.Hidden;
		}
		public void SetPassed(int frameNumber, bool showTick)
		{
			_EntryRectangle.Fill = _ENTRY_PASSED_FILL_BRUSH;
			_EntryRectangle.Stroke = _ENTRY_PASSED_EDGE_BRUSH;

			_EntryGrid.Visibility = Visibility.Visible;
			_EntryGrid.Height = _NORMAL_HEIGHT;
			_EntryGrid.Width = _NORMAL_WIDTH;

			// When showTick is false the tick is Collapsed, while the unknown, modified and
			// product-changed states use Hidden.
			_EntryTick.Visibility = showTick ? Visibility.Visible : Visibility.Collapsed;
		}
		public void SetFailed(int frameNumber, bool showTick)
		{
			_EntryRectangle.Fill = _ENTRY_FAILED_FILL_BRUSH;
			_EntryRectangle.Stroke = _ENTRY_FAILED_EDGE_BRUSH;

			_EntryGrid.Visibility = Visibility.Visible;
			_EntryGrid.Height = _NORMAL_HEIGHT;
			_EntryGrid.Width = _NORMAL_WIDTH;

			_EntryTick.Visibility = showTick ? Visibility.Visible : Visibility.Collapsed;
		}
		public void SetModified()
		{
			_EntryRectangle.Fill = _ENTRY_MODIFIED_FILL_BRUSH;
			_EntryRectangle.Stroke = _ENTRY_MODIFIED_EDGE_BRUSH;

			_EntryGrid.Visibility = Visibility.Visible;
			_EntryGrid.Height = _OVERSIZED_HEIGHT;
			_EntryGrid.Width = _OVERSIZED_WIDTH;

			_EntryTick.Visibility = Visibility.Hidden;
		}

		public void SetProductChanged( int slotNumber)
		{
			_EntryRectangle.Fill = _ENTRY_SWAPPED_FILL_BRUSH;
			_EntryRectangle.Stroke = _ENTRY_SWAPPED_EDGE_BRUSH;

			_EntryGrid.Visibility = Visibility.Visible;
			_EntryGrid.Height = _OVERSIZED_HEIGHT;
			_EntryGrid.Width = _OVERSIZED_WIDTH;

			_EntryTick.Visibility = Visibility.Hidden;
		}

		public void SetHidden()
		{
			// Only the grid is hidden; the rectangle's brushes stay set, and any later Set call
			// makes the entry visible again.
			_EntryGrid.Visibility = Visibility.Hidden;
		}
		#endregion
	}

}
