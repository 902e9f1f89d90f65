/*****************************************************************************/
/* INCLUDES                                                                  */
/*****************************************************************************/
#region Using Directives
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WDrawing = System.Drawing;
using WForms = System.Windows.Forms;
using System.Diagnostics;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Events;
using System.Reflection;
using System.IO;
using System.ComponentModel;
using System.Data;
using log4net;
using System.Collections.Generic;
using BelveTor.Model.Inspections;
using BelveTor.Model.Common;
using BelveTor.Common;
using BelveTor.Common.Extensions;
using BelveTor.Converters;
using BelveTor.Languages;
using BelveTor.SensorScreen.ViewModel;
using BelveTor.Services;
#endregion

namespace BelveTor.SensorScreen.View
{
    /// <summary>
    ///     Interaction logic for ImageAreaView.xaml
    /// </summary>
    public partial class ImageAreaView : UserControl, IDisposable, INotifyPropertyChanged
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static readonly DependencyProperty EventAggregatorProperty =
            DependencyProperty.Register("Aggregator", typeof(IEventAggregator), typeof(ImageAreaView));

        public static readonly DependencyProperty SensorContextProperty =
            DependencyProperty.Register("SensorContext", typeof(SensorContext), typeof(ImageAreaView));

        private Point? lastCenterPositionOnTarget;
        private Point? lastMousePositionOnTarget;
        private Point? lastDragPoint;

        private Rect _ViewPortRectangle;
        private static LanguageConverter _languageConverter = new LanguageConverter();

        public ImageAreaView()
        {
            InitializeComponent();

            _ImageZoomSlider.Minimum = 0;

            _ImageZoomSlider.Maximum = ZoomLevels.Entries.Count - 1;
            _ImageZoomSlider.SmallChange = 1;
            _ImageZoomSlider.LargeChange = 1;

            _ImageZoomSlider.Value = ZoomLevels.DefaultIndex;

            _ImageScrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
            _ImageScrollViewer.PreviewMouseWheel += OnPreviewMouseWheel;

            _ImageZoomSlider.ValueChanged += OnSliderValueChanged;

            UpdateZoomValue(ZoomLevels.DefaultIndex);

            this.DataContextChanged += OnImageAreaViewDataContextChanged;

            Focusable = true;
            Keyboard.Focus(this);
        }

        private void OnImageAreaViewDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = (DataContext as ImageAreaViewModel);
            if (viewModel == null)
                return;
            if (viewModel.SensorContext == null)
                return;
            if (viewModel.SensorContext.SensorController == null)
                return;

            // The FOV size is read only when the full chain of view model, context and controller
            // is present. Otherwise the 1280x1024 defaults stay in place.
            _FOVMaximumWidth  = viewModel.SensorContext.SensorController.FOVMaximumWidth;
            _FOVMaximumHeight = viewModel.SensorContext.SensorController.FOVMaximumHeight;
            viewModel.ResetZoomValueBaseOnFOV(_FOVMaximumWidth, _FOVMaximumHeight);
        }

        ~ImageAreaView()
        {
            DisposedObjectsTest.Add("~ImageAreaView");
        }

        public void Dispose()
        {
            this.DataContextChanged -= OnImageAreaViewDataContextChanged;

            _ImageScrollViewer.ScrollChanged -= OnScrollViewerScrollChanged;
            _ImageScrollViewer.PreviewMouseWheel -= OnPreviewMouseWheel;

            _ImageZoomSlider.ValueChanged -= OnSliderValueChanged;

            _ImageScrollArea.MouseMove -= ImageScrollArea_MouseMove;

            // The timer is stopped and its handler removed so that a disposed view receives no
            // further ticks.
            _ImageXYTimer.IsEnabled = false; //okay to set it off because we are disposing the view
            _ImageXYTimer.Tick -= ImageXYTimer_Tick;
        }


        /// <summary>
        /// Completely eat the event
        /// Prevents automatic panning of ROI once ROIs are part of a Zoom/ScrollViewer
        /// once ROIs are added to an auto-panning scrollviewer
        /// </summary>
        private void ROIRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var wb = _DisplayImage.Source as WriteableBitmap;
            if (wb == null)
                return;
            // The clone is taken before the modal dialog opens, so a frame that arrives while the
            // dialog is up does not change what gets saved.
            var inspectionBmp = wb.Clone();

            WForms.SaveFileDialog saveFileDialog = new WForms.SaveFileDialog();
            saveFileDialog.CheckFileExists = false;
            saveFileDialog.CheckPathExists = false;
            saveFileDialog.FileName = "Image.bmp";
            saveFileDialog.Filter = "Bitmap Image|*.bmp";

            if (saveFileDialog.ShowDialog() != WForms.DialogResult.OK)
                return;

            var path = new FileInfo(saveFileDialog.FileName);
            SaveGray8Bitmap(inspectionBmp, path);

        }

        /// <summary>
        /// Writes a Gray8 bitmap as a BMP. The encoder is used only to produce the header and
        /// palette; its pixel area is then overwritten in place. Throws for null input and for any
        /// format other than Gray8.
        /// </summary>
        public static void SaveGray8Bitmap(BitmapSource bitmap, FileInfo fileInfo)
        {
            if (bitmap == null)
                throw new ArgumentNullException("bitmap");
            if (bitmap.Format != PixelFormats.Gray8)
                throw new NotSupportedException("only needs to work work with bitmaps already in Gray8");

            // Rows are flipped here because the encoder's own pixel block is overwritten below
            // with this data, and the flipped layout is what ends up in the file.
            var tempPixelData = PixelDataRetrieveInverted(bitmap);
            using (MemoryStream header = new MemoryStream())
            {
                //write header
                BmpBitmapEncoder encoder = new BmpBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                encoder.Save(header);
                // BMP rows are stored bottom-up, so the encoder output ends with the pixel block;
                // its start is the total length minus the pixel bytes. Example: 640x480 Gray8
                // gives 307200 pixel bytes, so the block starts 307200 bytes before the end. This
                // assumes the encoder writes no row padding, which holds when the width is a
                // multiple of 4.
                int pixelDataOffset = (int)header.Length - tempPixelData.Length;

                //write pixel data to the header
                header.Position = pixelDataOffset;
                header.Write(tempPixelData, 0, tempPixelData.Length);

                //write final stream to disk
                using (FileStream fSt = new FileStream(fileInfo.FullName, FileMode.Create))
                {
                    header.Position = 0;
                    header.CopyTo(fSt);
                }
            }

        }
        /// <summary>
        /// OnLoad caching reads the whole file during EndInit, so the file is not held open
        /// afterwards. IgnoreImageCache makes a rewritten file on the same path load fresh instead
        /// of coming from the WPF cache. PreservePixelFormat keeps Gray8 as Gray8.
        /// </summary>
        public static BitmapSource ReadBitmap(FileInfo fileName)
        {
            //this fixed the OutOfMemoryException when I wanted to read the bitmap into memory so I could write it without having it locked.
            BitmapImage throwAwayimgSrc = new BitmapImage();
            BitmapImage imgSrc = new BitmapImage();

            imgSrc.BeginInit();
            imgSrc.UriSource = new Uri(fileName.FullName);
            imgSrc.CacheOption = BitmapCacheOption.OnLoad;
            imgSrc.CreateOptions = BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreImageCache;
            imgSrc.EndInit();

            return imgSrc;
        }
        /// <summary>
        /// Returns the pixels with the row order reversed (last row first). Stride is packed width
        /// times bytes per pixel, so for a 100x50 Gray8 image the stride is 100 and the result
        /// holds 5000 bytes. Row 0 lands at offset 49*100.
        /// </summary>
        public static byte[] PixelDataRetrieveInverted(BitmapSource bitmap)
        {
            //access the pixels of the Bitmap
            int bytesPerPixel = (bitmap.Format.BitsPerPixel + 7) / 8;
            int stride = bitmap.PixelWidth * bytesPerPixel;
            byte[] tempPixelData = new byte[bitmap.PixelWidth * bitmap.PixelHeight * bytesPerPixel];
            bitmap.CopyPixels(new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight), tempPixelData, stride, 0);

            //Line-by-line invert the bitmap
            byte[] tempInvertedPixelData = new byte[tempPixelData.Length];
            for (int lineCount = 0; lineCount < bitmap.PixelHeight; lineCount++)
            {
                // Destination row index: row 0 goes to PixelHeight-1 and the last row goes to 0.
                int invertedPixelCount = bitmap.PixelHeight - lineCount - 1;
                Array.Copy(tempPixelData, lineCount * stride, tempInvertedPixelData, invertedPixelCount * stride, stride);
            }
            return tempInvertedPixelData;
        }

 
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (lastDragPoint.HasValue)
            {
                Point posNow = e.GetPosition(_ImageScrollViewer);

                double dX = posNow.X - lastDragPoint.Value.X;
                double dY = posNow.Y - lastDragPoint.Value.Y;

                lastDragPoint = posNow;

                _ImageScrollViewer.ScrollToHorizontalOffset(_ImageScrollViewer.HorizontalOffset - dX);
                _ImageScrollViewer.ScrollToVerticalOffset(_ImageScrollViewer.VerticalOffset - dY);
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_FullImageViewButton.IsChecked != true)
            {
                Aggregator.GetEvent<SelectedToolChangedEvent>().Publish(null);
            }
        }

        private readonly Point _OriginPoint = new Point(0, 0);

        /// <summary>
        /// Each wheel notch steps the slider by one zoom level. The slider clamps to its own range,
        /// and marking the event handled stops the ScrollViewer from scrolling as well.
        /// </summary>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Recorded before the slider changes, because the resulting ScrollChanged uses this as
            // the point to keep under the cursor.
            lastMousePositionOnTarget = Mouse.GetPosition(_ImageScrollArea);

            if (e.Delta > 0)
            {
                _ImageZoomSlider.Value++;
            }
            if (e.Delta < 0)
            {
                _ImageZoomSlider.Value--;
            }

            e.Handled = true;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _ImageScrollViewer.Cursor = Cursors.Arrow;
            _ImageScrollViewer.ReleaseMouseCapture();
            lastDragPoint = null;
        }

        /// <summary>
        /// Out-of-range indices are ignored. The centre is captured after the scale is set but
        /// before layout runs, so it is still in pre-zoom image coordinates, which ScrollChanged
        /// then uses as the anchor.
        /// </summary>
        private void UpdateZoomValue(int zoomIndex)
        {
            if (zoomIndex < 0 || zoomIndex >= ZoomLevels.Entries.Count)
                return;

            _ImageZoomPercent.Text = ZoomLevels.Entries[zoomIndex].ScaleFactorText;

            scaleTransform.ScaleX = ZoomLevels.Entries[zoomIndex].ScaleFactor;
            scaleTransform.ScaleY = ZoomLevels.Entries[zoomIndex].ScaleFactor;

            Point scrollViewerCenter = new Point(_ImageScrollViewer.ViewportWidth / 2, _ImageScrollViewer.ViewportHeight / 2);

            lastCenterPositionOnTarget = _ImageScrollViewer.TranslatePoint(scrollViewerCenter, _ImageScrollArea);

            var imageAreaVM = this.DataContext as ImageAreaViewModel;
            if (imageAreaVM != null)
            {
                imageAreaVM.ZoomEntry = ZoomLevels.Entries[zoomIndex];
            }
            // Above 100% zoom, nearest-neighbor keeps each sensor pixel a sharp block. At 100% or
            // below, high-quality filtering reduces aliasing. The mode is set only when it
            // changes, and all three image layers use the same mode so annotations stay aligned.
            BitmapScalingMode scalingMode = ZoomLevels.Entries[zoomIndex].ScaleFactor > 1 ? BitmapScalingMode.NearestNeighbor : BitmapScalingMode.HighQuality;
            if (RenderOptions.GetBitmapScalingMode(_DisplayImage) != scalingMode)
            {
                RenderOptions.SetBitmapScalingMode(_DisplayImage, scalingMode);
                RenderOptions.SetBitmapScalingMode(_SingleToolPixelAnnotationsImage, scalingMode);
                RenderOptions.SetBitmapScalingMode(_MasterPixelAnnotationsImage, scalingMode);
            }
            UpdateViewPortRectangle();
        }

        private void UpdateViewPortRectangle()
        {

            // ItemsHost is not public, so reflection is used to reach the panel created from the
            // ItemsPanelTemplate. It is null until that panel has been generated.
            InspectionROIsHolder inspectionROIsHolder =
                (InspectionROIsHolder)
                    typeof(ItemsControl).InvokeMember("ItemsHost", BindingFlags.NonPublic | BindingFlags.Instance |
                                                                   BindingFlags.GetProperty,
                        null, _InspectionROIsItemsControl, null);

            if (inspectionROIsHolder != null)
            {
                Point tl = TranslatePoint(_OriginPoint, _DisplayImage);
                _ViewPortRectangle.X = tl.X;
                _ViewPortRectangle.Y = tl.Y;

                // Viewport size divided by the zoom scale gives the visible area in image units.
                // Example: a 600-wide viewport at 2x zoom covers 300 units.
                _ViewPortRectangle.Width = _ImageScrollViewer.ViewportWidth / scaleTransform.ScaleX;
                _ViewPortRectangle.Height = _ImageScrollViewer.ViewportHeight / scaleTransform.ScaleY;

                inspectionROIsHolder.ViewPortRectangle = _ViewPortRectangle;
            }

        }

        private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateZoomValue(Convert.ToInt32(e.NewValue));
        }

        private int _FOVMaximumWidth = 1280;
        private int _FOVMaximumHeight = 1024;

        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ImageAreaViewModel currentViewModel = (DataContext as ImageAreaViewModel);

            // A keyboard focus change can make the ScrollViewer scroll the focused element into
            // view. The change is undone by subtracting it from the offset, and the flag is
            // cleared so this happens once per focus gain.
            if (currentViewModel != null && currentViewModel.JustGotKeybordFocus)
            {
                //Don't let the scroll + zoom logic touch this.  Just move the scrollbar back so the image has
                //not actually scrolled.
                _ImageScrollViewer.ScrollToHorizontalOffset(-e.HorizontalChange + e.HorizontalOffset);
                _ImageScrollViewer.ScrollToVerticalOffset(-e.VerticalChange + e.VerticalOffset);
                currentViewModel.JustGotKeybordFocus = false;
                return;
            }
            else
            {
                // Only a change of extent, meaning a zoom, re-anchors the view. Plain scrolls skip
                // this and just refresh the viewport rectangle.
                if (e.ExtentHeightChange != 0 || e.ExtentWidthChange != 0)
                {
                    Point? targetBefore = null;
                    Point? targetNow = null;

                    //lastCenterPositionOnTarget is for the non-mouse wheel and zoom slider.
                    //lastMousePositionOnTarget is for mousewheel.

                    if (!lastMousePositionOnTarget.HasValue)
                    {
                        if (lastCenterPositionOnTarget != null)
                        {
                            Point scrollViewerCenter = new Point(_ImageScrollViewer.ViewportWidth / 2,
                                _ImageScrollViewer.ViewportHeight / 2);

                            Point centerOfViewport = _ImageScrollViewer.TranslatePoint(scrollViewerCenter,
                                _ImageScrollArea);
                            targetBefore = lastCenterPositionOnTarget;
                            targetNow = centerOfViewport;
                        }
                    }
                    else
                    {
                        targetBefore = lastMousePositionOnTarget;
                        targetNow = Mouse.GetPosition(_ImageScrollArea);

                        lastMousePositionOnTarget = null;
                    }

                    if (targetBefore.HasValue)
                    {
                        double dXInTargetPixels = targetNow.Value.X - targetBefore.Value.X;
                        double dYInTargetPixels = targetNow.Value.Y - targetBefore.Value.Y;

                        // Converts movement in unscaled image units into scroll offset units.
                        // Example: extent 2560 over area width 1280 gives 2, so a 10-unit drift
                        // shifts the offset by 20.
                        double multiplicatorX = e.ExtentWidth / _ImageScrollArea.Width;
                        double multiplicatorY = e.ExtentHeight / _ImageScrollArea.Height;

                        double newOffsetX = _ImageScrollViewer.HorizontalOffset - dXInTargetPixels * multiplicatorX;
                        double newOffsetY = _ImageScrollViewer.VerticalOffset - dYInTargetPixels * multiplicatorY;

                        // NaN appears when the scroll area has no explicit Width or Height, since
                        // Width stays NaN by default. In that case scrolling is skipped entirely.
                        if (Double.IsNaN(newOffsetX) || Double.IsNaN(newOffsetY))
                        {
                            return;
                        }

                        _ImageScrollViewer.ScrollToHorizontalOffset(newOffsetX);
                        _ImageScrollViewer.ScrollToVerticalOffset(newOffsetY);
                    }

                }
            }

            UpdateViewPortRectangle();
        }

        private void OnFileDropped(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var fileList = (string[])e.Data.GetData(DataFormats.FileDrop);
                // Pushing files to the sensor runs off the UI thread so the drop does not freeze
                // the view. The file list is captured by the closure.
                Task.Run(() =>
                        {
                            ApplicationService.Instance.VESensorSessionService.PushImagesToSensor(fileList, true);
                        }
                    );
            }
        }


        #region ImageTracking

        private void ImageScrollArea_MouseEnter(object sender, MouseEventArgs e)
        {
            Log.Debug("ImageScrollArea_MouseEnter");
            // MouseMove is subscribed only while the cursor is inside the area and removed on
            // leave. The timer re-reads the last position every 300 ms so the gray value refreshes
            // even when the mouse stands still while new images arrive.
            _ImageScrollArea.MouseMove += ImageScrollArea_MouseMove;
            _XYCoordLabel.Opacity = 1;
            _LastMousePosition = null;
            _ImageXYTimer.Interval = TimeSpan.FromMilliseconds(300);
            _ImageXYTimer.IsEnabled = true;
            // Enter and leave are expected to pair up. An enter without a leave would attach this
            // Tick handler twice.
            _ImageXYTimer.Tick += ImageXYTimer_Tick;
        }
        private void ImageScrollArea_MouseLeave(object sender, MouseEventArgs e)
        {
            Log.Debug("ImageScrollArea_MouseLeave");
            _ImageScrollArea.MouseMove -= ImageScrollArea_MouseMove;
            _XYCoordLabel.Opacity = 0;
            _XYCoordLabel.Text = "";
            _LastMousePosition = null;
            _ImageXYTimer.IsEnabled = false;
            _ImageXYTimer.Tick -= ImageXYTimer_Tick;
        }

        DispatcherTimer _ImageXYTimer = new DispatcherTimer();
        private void ImageXYTimer_Tick(object sender, EventArgs e)
        {
            if (!_LastMousePosition.HasValue)
                return;
            UpdateXYCoords();
            Log.DebugFormat("ImageXYTimer_Tick x:{0:0} y:{1:0}", _LastMousePosition.HasValue ? _LastMousePosition.Value.X : 0, _LastMousePosition.HasValue ? _LastMousePosition.Value.Y : 0);
        }
        private void ImageScrollArea_MouseMove(object sender, MouseEventArgs e)
        {
            var mouse = e.GetPosition(_DisplayImage);
            Log.DebugFormat("ImageScrollArea_MouseMove x:{0:0} y:{1:0}", mouse.X, mouse.Y);
            _LastMousePosition = mouse;
            UpdateXYCoords();
        }
        private Point? _LastMousePosition;
        private void UpdateXYCoords()
        {
            if (_DisplayImage.Source == null)
                return;
            var pos = _LastMousePosition;
            _XYCoordLabel.Visibility = pos.HasValue ? Visibility.Visible : Visibility.Collapsed;

            if (_XYCoordLabel.Visibility != Visibility.Visible)
                return;

            Point mousePos = pos.Value;
            WriteableBitmap writeableBitmap = _DisplayImage.Source as WriteableBitmap;

            // Scales the display position to bitmap pixels, so any difference between display size
            // and pixel size is absorbed. The checks below reject positions off the bitmap before
            // CopyPixels, which would throw for a rectangle out of bounds.
            double _previewX = (mousePos.X / _DisplayImage.ActualWidth) * (writeableBitmap.PixelWidth);
            double _previewY = (mousePos.Y / _DisplayImage.ActualHeight) * (writeableBitmap.PixelHeight);

            if (_previewX < 0 || _previewX >= writeableBitmap.PixelWidth)
            {
                _XYCoordLabel.Text = "";
                return;
            }
            if (_previewY < 0 || _previewY >= writeableBitmap.PixelHeight)
            {
                _XYCoordLabel.Text = "";
                return;
            }

            //get the pixel color at _previewX, _previewY
            byte[] pixel = new byte[1];
            Int32Rect rect = new Int32Rect((int)_previewX, (int)_previewY, 1, 1);
            int bytesPerPixel = (writeableBitmap.Format.BitsPerPixel + 7) / 8;
            int stride = writeableBitmap.PixelWidth * bytesPerPixel;
            writeableBitmap.CopyPixels(rect, pixel, stride, 0);

            byte gray = pixel[0];

            // The fallback format is used when no translation exists. Its placeholders are X, Y,
            // units text and gray value.
            string XYCoordFormatString = _languageConverter.Convert(TextKey.XYCoord, typeof(String), null, System.Threading.Thread.CurrentThread.CurrentUICulture) as string ?? "X:{0} Y:{1} {2} Gray:{3}"; 
            bool useTransformResults = true;
            var imageAreaVM = this.DataContext as ImageAreaViewModel;
            if (imageAreaVM != null && imageAreaVM.CalibrationSettings != null)
            {
                var transform = imageAreaVM.CalibrationSettings;
                if (transform.TransformMode != TransformModeType.None)
                {
                    useTransformResults = false;
                    var str = _languageConverter.Convert(UnitTextKey(transform.UnitsSpatial), typeof(String), null, System.Threading.Thread.CurrentThread.CurrentUICulture) as string;
                    string unitsName = "";
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        unitsName = string.Format("({0})", str);
                    }

                    // The calibration transform is given fractional pixel coordinates. The
                    // real-world values are shown with the calibration's decimal precision, and
                    // without group separators.
                    var proj = transform.ForwardTransformRWCPosition(new XYPoint(_previewX, _previewY));
                    _XYCoordLabel.Text = string.Format(XYCoordFormatString, 
                                                       ((float)proj.X).ToStringForDisplay(GroupSeparator.DoNotUse, (int)transform.PrecisionDecimalDigits), 
                                                       ((float)proj.Y).ToStringForDisplay(GroupSeparator.DoNotUse, (int)transform.PrecisionDecimalDigits),
                                                        unitsName,
                                                       (int)gray);
                }
            }

            if (useTransformResults)
            {
                // Without calibration the coordinates are truncated to whole pixels and the units
                // slot is left empty.
                _XYCoordLabel.Text = string.Format(XYCoordFormatString, (int)_previewX, (int)_previewY, "", (int)gray);
            }
        }

        /// <summary>
        /// Maps a unit to its translation key. Any unit not listed falls back to pixels.
        /// </summary>
        private TextKey UnitTextKey(UnitsType SelectedUnitType)
        {

            switch (SelectedUnitType)
            {
                case UnitsType.pixels:
                    return TextKey.UNIT_TEXT_PIXELS;

                case UnitsType.inches:
                    return TextKey.UNIT_TEXT_INCHES;

                case UnitsType.mils:
                    return TextKey.UNIT_TEXT_MILS;

                case UnitsType.microns:
                    return TextKey.UNIT_TEXT_MICRONS;

                case UnitsType.millimeters:
                    return TextKey.UNIT_TEXT_MILLIMETERS;

                case UnitsType.centimeters:
                    return TextKey.UNIT_TEXT_CENTIMETERS;

                case UnitsType.meters:
                    return TextKey.UNIT_TEXT_METERS;

                case UnitsType.feet:
                    return TextKey.UNIT_TEXT_FEET;

                case UnitsType.kilometers:
                    return TextKey.UNIT_TEXT_KILOMETERS;

                default:
                    return TextKey.UNIT_TEXT_PIXELS;
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void FirePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Dependency Properties

        public bool DoesHaveKeyboardFocus()
        {
            return IsKeyboardFocusWithin;
        }

        public IEventAggregator Aggregator
        {
            get { return (IEventAggregator)GetValue(EventAggregatorProperty); }
            set { SetValue(EventAggregatorProperty, value); }
        }

        public SensorContext SensorContext
        {
            get { return (SensorContext)GetValue(SensorContextProperty); }
            set { SetValue(SensorContextProperty, value); }
        }

        #endregion

        private void _TopBarPanel_LayoutUpdated(object sender, EventArgs e)
        {
            //at runtime at first we get stackPanel.ActualWidth != 119 (what it is at runtime) and tb.ActualWidth = 0
            //so the Math.Max() part also is a wise check to me, in order to ensure no negative(or 0) fixed width is assigned to the text block
            _FullScreenInspectionName.MaxWidth = Math.Max((_TopBarPanel.ActualWidth - _InspectonStatusPanel.ActualWidth) / 2, 30);
        }


    }




}
