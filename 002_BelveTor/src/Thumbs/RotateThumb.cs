/*
 * Rotates an ROI item while a thumb is dragged. Drag start records the item's rotation centre in
 * panel coordinates, the vector from that centre to the mouse, and the view model's current angle.
 * Each delta measures the signed angle between that start vector and the current mouse vector,
 * then sets the rotation to the start angle plus that amount, keeping position and size. Drag
 * completion pushes the value when lazy updating is on.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using log4net;
using BelveTor.ViewModel;

namespace BelveTor.Thumbs
{
    public class RotateThumb : Thumb
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private double _initialAngle;
        private Vector _startVector;
        private Point _centerPoint;
        private ContentControl _roiItem;
        private Panel _panel;
        private ROIViewModel _roiVM;

        public RotateThumb()
        {
            DragDelta += RotateThumb_DragDelta;
            DragStarted += RotateThumb_DragStarted;
            DragCompleted += RotateThumb_DragCompleted;
        }

        private void RotateThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            _roiItem = DataContext as ContentControl;
            if (_roiItem == null)
            {
                return;
            }

            _panel = VisualTreeHelper.GetParent(_roiItem) as Panel;
            if (_panel == null)
            {
                return;
            }

            _roiVM = _roiItem.DataContext as ROIViewModel;
            if (_roiVM == null)
            {
                Log.Error("RotateThumb_DragStarted, _roiItem.DataContext is null");
                return;
            }

            // The centre is the item's Width and Height scaled by RenderTransformOrigin, then
            // translated to panel coordinates; origin (0.5, 0.5) on a 100×40 item gives local
            // point (50, 20).
            _centerPoint = _roiItem.TranslatePoint(
                new Point(_roiItem.Width * _roiItem.RenderTransformOrigin.X,
                    _roiItem.Height * _roiItem.RenderTransformOrigin.Y), _panel);

            // The absolute mouse position is used rather than the drag offsets, because the angle
            // depends on where the pointer lies relative to the centre.
            var startPoint = Mouse.GetPosition(_panel);
            _startVector = Point.Subtract(startPoint, _centerPoint);

            _initialAngle = _roiVM.RotationAngle;
        }

        private void RotateThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // A failed lookup at drag start leaves one of these null, and then deltas do nothing.
            if (_roiItem == null || _panel == null || _roiVM == null)
            {
                return;
            }

            var currentPoint = Mouse.GetPosition(_panel);
            var thumbVector = Point.Subtract(currentPoint, _centerPoint);

            // AngleBetween gives signed degrees in the range -180 to 180, rounded here to whole
            // degrees.
            var angle = Vector.AngleBetween(_startVector, thumbVector);
            var rotationAngle = _initialAngle + Math.Round(angle, 0);
            // C# remainder keeps the dividend's sign, so 350 plus 20 gives 10, while -10 stays
            // -10.
            rotationAngle %= 360;

            _roiVM.UpdateROILocation(_roiVM.X, _roiVM.Y, _roiVM.ROIWidth, _roiVM.ROIHeight, rotationAngle, ROIViewModel.LazyUpdateROI);
            // This forces a new layout pass for the item after the rotation change.
            _roiItem.InvalidateMeasure();
        }

        private void RotateThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (ROIViewModel.LazyUpdateROI && _roiItem != null)
            {
                var roiVM = _roiItem.DataContext as ROIViewModel;
                if (roiVM == null)
                {
                    Log.Error("RotateThumb_DragCompleted, _roiItem.DataContext is null");
                    return;
                }

                roiVM.PushValue();
            }
        }
    }
}
