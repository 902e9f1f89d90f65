/*
 * Builds one inspection log entry. It shows the inspection and frame numbers as zero-padded text,
 * colors the border and label shapes green for a pass or red for a failure, and displays a
 * thumbnail rendered from the captured image buffer.
 */
using System.Windows.Controls;
using System.Windows.Media;
using BelveTor.Model.Image;
using ImageBuffer = BelveTor.Model.MemoryCore.CapturedImageBuffer;

namespace BelveTor.ControlLibrary.UserControls.View {
	/// <summary>
	/// Interaction logic for InspectionLogEntryUserControl.xaml
	/// </summary>
	public partial class InspectionLogEntryUserControl : UserControl {

		/// <summary>
		/// These static brushes are shared by every entry, so all entries use the same color
		/// objects.
		/// </summary>
		public static readonly SolidColorBrush INSPECTION_PASSED_BORDER_BRUSH = new SolidColorBrush(Color.FromArgb(
            255, 0, 192, 0));

        public static readonly SolidColorBrush INSPECTION_FAILED_BORDER_BRUSH = new SolidColorBrush(Color.FromArgb(
            255, 192, 0, 0));

        public static readonly SolidColorBrush INSPECTION_PASSED_BACKGROUND_BRUSH = new SolidColorBrush(
            Color.FromArgb(255, 0, 192, 0));

        public static readonly SolidColorBrush INSPECTION_FAILED_BACKGROUND_BRUSH = new SolidColorBrush(
            Color.FromArgb(255, 192, 0, 0));

        private DisplayImage _ThumbnailImage;

        public InspectionLogEntryUserControl(ushort inspectionNumber, uint frameNumber,
            bool pass, ImageBuffer imageBuffer) {
            // This must run first, because the named XAML elements are only created here.
            InitializeComponent();

            // For example, 7 becomes "I007". Values above 999 print in full.
            _SlotNumberTextBlock.Text = string.Format("I{0:000}", inspectionNumber);
            // For example, 1234 becomes "00001234".
            _FrameNumberTextBlock.Text = string.Format("{0:00000000}", frameNumber);

            if (pass) {
                // The border and both label shapes get the same brush, so the whole entry shows
                // one color.
                _MainBorder.BorderBrush = INSPECTION_PASSED_BACKGROUND_BRUSH;
                _LabelBackgroundPolygon.Fill = INSPECTION_PASSED_BACKGROUND_BRUSH;
                _LabelBackgroundRectangle.Fill = INSPECTION_PASSED_BACKGROUND_BRUSH;
            }
            else {
                _MainBorder.BorderBrush = INSPECTION_FAILED_BACKGROUND_BRUSH;
                _LabelBackgroundPolygon.Fill = INSPECTION_FAILED_BACKGROUND_BRUSH;
                _LabelBackgroundRectangle.Fill = INSPECTION_FAILED_BACKGROUND_BRUSH;
            }

            _ThumbnailImage = new DisplayImage(96, 72, 0, 0);
            _ThumbnailImage.CreateThumbnailImage(imageBuffer);

            _LogThumbnailImage.Source = _ThumbnailImage.DisplayBitmap;
		}
	}
}
