// Stand-in for the insertion adorner of gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop; not served by NuGet).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Draws a line across the target list where a dragged item would be inserted.</summary>
    internal class DropTargetInsertionAdorner : Adorner
    {
        private static readonly Pen LinePen = CreatePen();
        private readonly ItemsControl _itemsControl;
        private readonly int _insertIndex;

        public DropTargetInsertionAdorner(ItemsControl itemsControl, int insertIndex)
            : base(itemsControl)
        {
            _itemsControl = itemsControl;
            _insertIndex = insertIndex;
            IsHitTestVisible = false;
        }

        private static Pen CreatePen()
        {
            Pen pen = new Pen(Brushes.Gray, 2);
            pen.Freeze();
            return pen;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            int count = _itemsControl.Items.Count;
            if (count == 0)
                return;
            // The line runs along the top of the item at the index, or the bottom of the last item.
            bool after = _insertIndex >= count;
            FrameworkElement container = _itemsControl.ItemContainerGenerator.ContainerFromIndex(after ? count - 1 : _insertIndex) as FrameworkElement;
            if (container == null)
                return;
            Point origin = container.TranslatePoint(new Point(0, after ? container.ActualHeight : 0), _itemsControl);
            drawingContext.DrawLine(LinePen, origin, new Point(origin.X + container.ActualWidth, origin.Y));
        }
    }
}
