/*
 * Resizes an ROI item on a canvas while a thumb is dragged, turning drag deltas into a new
 * position and size that respect the item's rotation and render transform origin, and handing them
 * to the item's ROIViewModel. Drag start caches the hosting ContentControl (the thumb's
 * DataContext), its parent panel, its rotation in radians and its transform origin, and shows a
 * SizeAdorner. Each delta then works from that cached state. Which edges move is chosen by the
 * thumb's own VerticalAlignment and HorizontalAlignment, so a corner thumb changes both
 * dimensions. Drag completion pushes lazily held values and removes the adorner.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Documents;
using log4net;
using BelveTor.ViewModel;
using BelveTor.Adorners;

namespace BelveTor.Thumbs
{
    public class ResizeThumb : Thumb
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private RotateTransform _rotateTransform;
        private double _angle;
        private Point _transformOrigin;
        private ContentControl _roiItem;
        private Panel _panel;
        private Adorner _adorner;

        public ResizeThumb()
        {
            DragStarted += ResizeThumb_DragStarted;
            DragDelta += ResizeThumb_DragDelta;
            DragCompleted += ResizeThumb_DragCompleted;
        }

        private void ResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // The thumb's DataContext is expected to be the ContentControl hosting the ROI; if it
            // is not, _roiItem becomes null and every later delta returns at once.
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

            _transformOrigin = _roiItem.RenderTransformOrigin;
            _rotateTransform = _roiItem.RenderTransform as RotateTransform;
            // Degrees are converted to radians for Math.Sin and Math.Cos, so 90 becomes π/2; a
            // render transform that is not a RotateTransform counts as unrotated.
            _angle = _rotateTransform != null ? _rotateTransform.Angle * Math.PI / 180 : 0;

            // add the SizeAdorner for the current item
            var adornerLayer = AdornerLayer.GetAdornerLayer(_panel);
            if (adornerLayer != null)
            {
                _adorner = new SizeAdorner(_roiItem);
                adornerLayer.Add(_adorner);
            }
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (_roiItem == null)
            {
                return;
            }

            var roiVM = _roiItem.DataContext as ROIViewModel;
            if (roiVM == null)
            {
                Log.Error("ResizeThumb_DragDelta, _roiItem.DataContext is null");
                return;
            }

            if (roiVM.Parameter.IsLocked) return; // ROI is locked, we cannot change anything (move or resize)

            // A zero ScaleFactor would divide by zero, so it counts as 1; every new coordinate and
            // size below is divided by it before reaching the view model.
            var scaleFactor = roiVM.ScaleFactor == 0 ? 1 : roiVM.ScaleFactor;

            double deltaVertical, deltaHorizontal, newX, newY, newWidth, newHeight;

            switch (VerticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    // For the bottom edge, dragging down gives a negative deltaVertical, which
                    // grows the height. Min caps shrinking at MinHeight: with ActualHeight 100,
                    // MinHeight 20 and a 90-pixel drag up, deltaVertical is 80.
                    deltaVertical = Math.Min(-e.VerticalChange, _roiItem.ActualHeight - _roiItem.MinHeight);
                    // With no rotation, cos is 1 and sin is 0, so newY and newX stay at the
                    // current Top and Left. Under rotation, the top-left corner shifts so that the
                    // rotated top edge stays in place around the transform origin.
                    newY = (Canvas.GetTop(_roiItem) + _transformOrigin.Y * deltaVertical * (1 - Math.Cos(-_angle))) / scaleFactor;
                    newX = (Canvas.GetLeft(_roiItem) - deltaVertical * _transformOrigin.Y * Math.Sin(-_angle)) / scaleFactor;
                    newHeight = (_roiItem.Height - deltaVertical) / scaleFactor;
                    if (newHeight > 0)
                    {
                        // Only the height and position change; width and rotation are passed back
                        // unchanged, and LazyUpdateROI is forwarded as the update mode.
                        roiVM.UpdateROILocation(newX, newY, roiVM.ROIWidth, newHeight, roiVM.RotationAngle, ROIViewModel.LazyUpdateROI);
                    }
                    break;
                case VerticalAlignment.Top:
                    // For the top edge the sign is reversed, so dragging down shrinks the item,
                    // again capped at MinHeight.
                    deltaVertical = Math.Min(e.VerticalChange, _roiItem.ActualHeight - _roiItem.MinHeight);
                    // The top edge moves along the rotated vertical axis. At angle 0 this reduces
                    // to newY = Top + deltaVertical with newX unchanged, so a 10-pixel drag down
                    // moves the top by 10 and removes 10 from the height.
                    newY = (Canvas.GetTop(_roiItem) + deltaVertical * Math.Cos(-_angle) + _transformOrigin.Y * deltaVertical * (1 - Math.Cos(-_angle))) / scaleFactor;
                    newX = (Canvas.GetLeft(_roiItem) + deltaVertical * Math.Sin(-_angle) - _transformOrigin.Y * deltaVertical * Math.Sin(-_angle)) / scaleFactor;
                    newHeight = (_roiItem.Height - deltaVertical) / scaleFactor;
                    if (newHeight > 0)
                    {
                        roiVM.UpdateROILocation(newX, newY, roiVM.ROIWidth, newHeight, roiVM.RotationAngle, ROIViewModel.LazyUpdateROI);
                    }
                    break;
            }

            // The horizontal switch runs after the vertical one, so a corner thumb issues two
            // updates per delta, one per dimension.
            switch (HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    // For the left edge, dragging right shrinks the item. At angle 0, newX = Left
                    // + deltaHorizontal and newY is unchanged.
                    deltaHorizontal = Math.Min(e.HorizontalChange, _roiItem.ActualWidth - _roiItem.MinWidth);
                    newY = (Canvas.GetTop(_roiItem) + deltaHorizontal * Math.Sin(_angle) - _transformOrigin.X * deltaHorizontal * Math.Sin(_angle)) / scaleFactor;
                    newX = (Canvas.GetLeft(_roiItem) + deltaHorizontal * Math.Cos(_angle) + _transformOrigin.X * deltaHorizontal * (1 - Math.Cos(_angle))) / scaleFactor;
                    newWidth = (_roiItem.Width - deltaHorizontal) / scaleFactor;
                    if (newWidth > 0)
                    {
                        roiVM.UpdateROILocation(newX, newY, newWidth, roiVM.ROIHeight, roiVM.RotationAngle, ROIViewModel.LazyUpdateROI);
                    }
                    break;
                case HorizontalAlignment.Right:
                    // For the right edge, dragging right gives a negative delta and a wider item.
                    // At angle 0 the position stays the same.
                    deltaHorizontal = Math.Min(-e.HorizontalChange, _roiItem.ActualWidth - _roiItem.MinWidth);
                    newY = (Canvas.GetTop(_roiItem) - _transformOrigin.X * deltaHorizontal * Math.Sin(_angle)) / scaleFactor;
                    newX = (Canvas.GetLeft(_roiItem) + deltaHorizontal * _transformOrigin.X * (1 - Math.Cos(_angle))) / scaleFactor;
                    newWidth = (_roiItem.Width - deltaHorizontal) / scaleFactor;
                    if (newWidth > 0)
                    {
                        roiVM.UpdateROILocation(newX, newY, newWidth, roiVM.ROIHeight, roiVM.RotationAngle, ROIViewModel.LazyUpdateROI);
                    }
                    break;
            }

            e.Handled = true;
        }

        private void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // In lazy mode the deltas update only locally, so the final value is pushed once here.
            // As in the delta handler, locked ROIs are left alone.
            if (ROIViewModel.LazyUpdateROI && _roiItem != null)
            {
                var roiVM = _roiItem.DataContext as ROIViewModel;
                if (roiVM == null)
                {
                    Log.Error("ResizeThumb_DragCompleted, _roiItem.DataContext is null");
                    return;
                }

                if (!roiVM.Parameter.IsLocked) // ROI is locked, we cannot change anything 
                {
                    roiVM.PushValue();
                }
            }

            // remove the SizeAdorner for the current item
            if (_adorner == null)
            {
                return;
            }

            // The adorner layer is looked up again from the panel cached at drag start, because
            // that is where the adorner was added.
            var adornerLayer = AdornerLayer.GetAdornerLayer(_panel);
            if (adornerLayer != null)
            {
                adornerLayer.Remove(_adorner);
            }

            // Clearing the field stops a later completion without a new adorner from trying to
            // remove this one again.
            _adorner = null;
        }
    }
}
