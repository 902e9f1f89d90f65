/*
 * Draws one draggable calibration point on a canvas as a circle with a crosshair and a label above
 * it, and keeps its position two-way bound to a CalibrationRWCPointViewModel's ImagePointPixelX
 * and ImagePointPixelY. Any change to PointX or PointY, whether from the view model or from a
 * drag, calls DrawControl, which lays out every shape from PointX, PointY and CircleRadius. A drag
 * needs three steps in order: SubscribeMouseEvents attaches the move handler, a mouse down records
 * the start point and captures the mouse, and each move shifts the point by the distance since the
 * previous event. IsSelected only switches the label colour.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BelveTor.SystemSettings.ViewModel;

namespace BelveTor.SystemSettings.View
{
    /// <summary>
    /// Interaction logic for CalibrationManualControl.xaml
    /// </summary>
    public partial class CalibrationManualControl : UserControl
    {
        /// <summary>
        /// These defaults must stay declared above the registrations that use them, because static
        /// field initializers run in textual order and a later declaration would register the
        /// metadata with 0.0.
        /// </summary>
        private static double Default_Radius = 10.0;
        private static double Default_Pixel = 15.0;
        /// <summary>
        /// Last canvas position seen during a drag; set on mouse down and moved forward on each
        /// move so every move applies only the distance since the previous event.
        /// </summary>
        private Point capturedPoint;
        public CalibrationRWCPointViewModel ViewModel { get; set; }

        public static readonly DependencyProperty PointNameProperty = DependencyProperty.Register(
            "PointName", typeof(string), typeof(CalibrationManualControl), new FrameworkPropertyMetadata("P", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string PointName
        {
            get { return (string)GetValue(PointNameProperty); }
            set { SetValue(PointNameProperty, value); }
        }

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof(Boolean), typeof(CalibrationManualControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnIsSelectedPropertyChanged)));

        public Boolean IsSelected
        {
            get { return (Boolean)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Selected points get BannerTangerineBrush and the rest get BannerROIGreen, each applied
        /// to both the label pointer and the label rectangle; the circle and crosshair keep their
        /// colours.
        /// </summary>
        private static void OnIsSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            CalibrationManualControl d2d = (CalibrationManualControl)d;

            if (d2d != null)
            {
                if (eventArgs.Property == IsSelectedProperty)
                {
                    if (d2d.IsSelected == true)
                    {
                        var aBrush = d2d.FindResource("BannerTangerineBrush") as Brush;
                        d2d.labelPointer.Fill = aBrush;
                        d2d.labelRectangle.Fill = aBrush;
                    }
                    else
                    {
                        var aBrush = d2d.FindResource("BannerROIGreen") as Brush;
                        d2d.labelPointer.Fill = aBrush;
                        d2d.labelRectangle.Fill = aBrush;
                    }
                }
            }
        }

        public static readonly DependencyProperty CircleThicknessProperty = DependencyProperty.Register(
            "CircleThickness", typeof(int), typeof(CalibrationManualControl), new FrameworkPropertyMetadata(2, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public int CircleThickness
        {
            get { return (int)GetValue(CircleThicknessProperty); }
            set { SetValue(CircleThicknessProperty, value); }
        }

        public static readonly DependencyProperty CrosshairWidthProperty = DependencyProperty.Register(
            "CrosshairWidth", typeof(int), typeof(CalibrationManualControl), new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public int CrosshairWidth
        {
            get { return (int)GetValue(CrosshairWidthProperty); }
            set { SetValue(CrosshairWidthProperty, value); }
        }

        /// <summary>
        /// CircleRadius has no change callback, so a new radius shows only at the next DrawControl,
        /// run by a PointX or PointY change, UpdateDataContext or the loaded handler.
        /// </summary>
        public static readonly DependencyProperty CircleRadiusProperty = DependencyProperty.Register(
           "CircleRadius", typeof(double), typeof(CalibrationManualControl), new FrameworkPropertyMetadata(Default_Radius, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public double CircleRadius
        {
            get { return (double)GetValue(CircleRadiusProperty); }
            set { SetValue(CircleRadiusProperty, value); }
        }

        public static readonly DependencyProperty PointXProperty = DependencyProperty.Register(
            "PointX", typeof(double), typeof(CalibrationManualControl), new FrameworkPropertyMetadata(Default_Pixel, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnPointXPropertyChanged)));


        public double PointX
        {
            get { return (double)GetValue(PointXProperty); }
            set { SetValue(PointXProperty, value); }
        }

        /// <summary>
        /// Setting PointX and then PointY during a drag runs this callback and the PointY one, so
        /// the shapes are laid out more than once for a single move.
        /// </summary>
        private static void OnPointXPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            CalibrationManualControl d2d = (CalibrationManualControl)d;

            if (d2d != null)
            {
                if (eventArgs.Property == PointXProperty)
                {
                    d2d.DrawControl();
                }
            }
        }

        public static readonly DependencyProperty PointYProperty = DependencyProperty.Register(
            "PointY", typeof(double), typeof(CalibrationManualControl), new FrameworkPropertyMetadata(Default_Pixel, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnPointYPropertyChanged)));

        public double PointY
        {
            get { return (double)GetValue(PointYProperty); }
            set { SetValue(PointYProperty, value); }
        }

        private static void OnPointYPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            CalibrationManualControl d2d = (CalibrationManualControl)d;

            if (d2d != null)
            {
                if (eventArgs.Property == PointYProperty)
                {
                    d2d.DrawControl();
                }
            }
        }

        #region Constructor
        /// <summary>
        /// The bindings set no Source, so they resolve against whatever DataContext the parent
        /// assigns later; PointX and PointY write back to the view model, so a drag moves the view
        /// model's point.
        /// </summary>
        public CalibrationManualControl()
        {
            InitializeComponent();

            this.SetBinding(PointXProperty,
                new Binding() { Path = new PropertyPath("ImagePointPixelX"), Mode = BindingMode.TwoWay });

            this.SetBinding(PointYProperty,
                new Binding() { Path = new PropertyPath("ImagePointPixelY"), Mode = BindingMode.TwoWay });

            this.SetBinding(PointNameProperty,
                new Binding() { Path = new PropertyPath("PointId") });

            // Mouse down and up stay attached for the control's lifetime, but dragging also needs
            // the MouseMove handler, which is attached only by SubscribeMouseEvents.
            this.canvas.MouseDown += new MouseButtonEventHandler(canvas_MouseDown);
            this.canvas.MouseUp += new MouseButtonEventHandler(canvas_MouseUp);
        }

        #endregion

        #region Draw Control
        /// <summary>
        /// Every shape is placed relative to the point as centre: with CircleRadius 10 and the
        /// point at (15, 15), the circle is 20 by 20 at (5, 5), the crosshair lines run from 5 to
        /// 25 through 15, and the label panel is 20 by 20.
        /// </summary>
        private void DrawControl()
        {
            double twoRadius = CircleRadius * 2;
            double left = PointX - CircleRadius;
            double top = PointY - CircleRadius;
            double right = PointX + CircleRadius;
            double bottom = PointY + CircleRadius;

            Circle.Height = bottom - top;
            Circle.Width = right - left;
            Canvas.SetTop(Circle, top);
            Canvas.SetLeft(Circle, left);

            labelStackPanel.Height = twoRadius;
            labelStackPanel.Width = twoRadius;
            // The font grows with the radius: a radius of 10 gives 10 - 4 = 6.
            LabelText.FontSize = (twoRadius / 2) - 4;
            labelGrid.Height = CircleRadius;
            labelPointer.Height = CircleRadius;
            // The label sits above the circle: its top margin is the circle's top less radius plus
            // 10, so with top 5 and radius 10 the margin is (5, -15).
            labelStackPanel.Margin = new Thickness(PointX - CircleRadius, top - (CircleRadius + 10), 0, 0);

            HorizontalLine.X1 = left;
            HorizontalLine.Y1 = PointY;
            HorizontalLine.X2 = right;
            HorizontalLine.Y2 = PointY;

            VerticalLine.X1 = PointX;
            VerticalLine.Y1 = top;
            VerticalLine.X2 = PointX;
            VerticalLine.Y2 = bottom;

            Circle.StrokeThickness = CircleThickness;
            VerticalLine.StrokeThickness = CrosshairWidth;
            HorizontalLine.StrokeThickness = CrosshairWidth;
        }
        #endregion  

        #region Subscribe/Unsubscribe Mouse events      
        /// <summary>
        /// Removing first leaves exactly one handler however often this is called, because a new
        /// delegate for the same method and instance compares equal and removes the existing one.
        /// </summary>
        public void SubscribeMouseEvents()
        {
            this.canvas.MouseMove -= new MouseEventHandler(canvas_MouseMove);
            this.canvas.MouseMove += new MouseEventHandler(canvas_MouseMove);
        }
        public void UnsubscribeMouseEvents()
        {
            this.canvas.MouseMove -= new MouseEventHandler(canvas_MouseMove);
        }

        #endregion
      
        #region Event Handlers

        /// <summary>
        /// Draws only when the DataContext is a CalibrationRWCPointViewModel; otherwise ViewModel
        /// stays null and the XAML layout is left as it is.
        /// </summary>
        private void canvas_Loaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel = this.DataContext as CalibrationRWCPointViewModel;

            if (this.ViewModel != null)
            {
                DrawControl();
            }
        }

        /// <summary>
        /// Setting the DataContext makes the bindings read the new point, and the explicit draw
        /// also applies radius and stroke changes when the position is unchanged.
        /// </summary>
        public void UpdateDataContext(CalibrationRWCPointViewModel viewModel)
        {
            this.DataContext = this.ViewModel = viewModel;
            DrawControl();
        }

        /// <summary>
        /// Capturing the mouse keeps move events coming to the canvas when the cursor leaves it,
        /// and recording the position here makes the first move's delta start from the click
        /// instead of an earlier drag.
        /// </summary>
        void canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            capturedPoint = e.MouseDevice.GetPosition(canvas);
            this.canvas.CaptureMouse();

            if (this.ViewModel != null)
            {
                this.ViewModel.SelectRow();
            }          
        }
       
        void canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            canvas.ReleaseMouseCapture();
        }

        void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Both checks are needed: capture alone could outlast the button press, and the button
            // alone could be pressed over another element.
            if (Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed && canvas.IsMouseCaptured)
            {
                Point mousePos = e.MouseDevice.GetPosition(canvas);

                if (this.ViewModel != null)
                {
                    this.ViewModel.IsImagePointModified = true;
                }
                // With the captured point at (100, 50) and the mouse at (104, 47), the delta is
                // (4, -3), so the point moves 4 right and 3 up.
                Vector delta = mousePos - capturedPoint;
                PointX += delta.X;
                PointY += delta.Y;
                capturedPoint = mousePos;
                DrawControl();
            }
        }
        #endregion

        /// <summary>
        /// The handlers are removed with new delegates, which match the attached ones because they
        /// name the same method on the same instance.
        /// </summary>
        public void Dispose()
        {
            this.canvas.MouseDown -= new MouseButtonEventHandler(canvas_MouseDown);
            this.canvas.MouseUp -= new MouseButtonEventHandler(canvas_MouseUp);
            UnsubscribeMouseEvents();
        }
    }
}
