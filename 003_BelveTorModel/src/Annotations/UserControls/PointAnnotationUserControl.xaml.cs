/*
 * Shows a point marker whose brushes come from AnnotationElement. The marker is hidden when built,
 * and each call to Show moves it to the entry's point.
 */
using System;
using System.Windows.Controls;

namespace BelveTor.Model.Annotations.UserControls
{
    public partial class PointAnnotationUserControl : UserControl
    {
        public PointAnnotationUserControl(AnnotationEntryPoint annotationEntryPoint)
        {
            if (annotationEntryPoint == null)
            {
                throw new ArgumentNullException("annotationEntryString");
            }

            this.InitializeComponent();

            this._HorizontalRectangle.Fill = AnnotationElement.SHAPE_STATE_BRUSH_POINT;
            this._VerticalRectangle.Fill = AnnotationElement.SHAPE_STATE_BRUSH_POINT;

            this.Hide();
        }

        public void Show(AnnotationEntryPoint annotationEntryPoint)
        {
            // The top-left margin sits 5 units up and left of the point, so (20, 30) gives a
            // margin of (15, 25, 0, 0).
            this.Margin = new System.Windows.Thickness(annotationEntryPoint.Point.X - 5, annotationEntryPoint.Point.Y - 5, 0, 0);
            this.Visibility = System.Windows.Visibility.Visible;

        }
        public void Hide()
        {
            // Hidden, unlike Collapsed, keeps the control's layout space while it is invisible.
            this.Visibility = System.Windows.Visibility.Hidden;
        }

    }
}
