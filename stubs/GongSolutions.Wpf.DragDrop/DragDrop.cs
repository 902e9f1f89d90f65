// Stand-in for the DragDrop attached properties of gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop; not served by NuGet).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Lets the items of an ItemsControl be dragged (IsDragSource) and dropped onto an ItemsControl
    /// (IsDropTarget) whose DropHandler decides what a drop does.
    /// </summary>
    public static class DragDrop
    {
        private const string DataFormat = "GongSolutions.Wpf.DragDrop";
        private static Point _dragStart;
        private static DragInfo _pendingDrag;
        private static Adorner _adorner;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target) { return (bool)target.GetValue(IsDragSourceProperty); }

        public static void SetIsDragSource(UIElement target, bool value) { target.SetValue(IsDragSourceProperty, value); }

        public static bool GetIsDropTarget(UIElement target) { return (bool)target.GetValue(IsDropTargetProperty); }

        public static void SetIsDropTarget(UIElement target, bool value) { target.SetValue(IsDropTargetProperty, value); }

        public static IDropTarget GetDropHandler(UIElement target) { return (IDropTarget)target.GetValue(DropHandlerProperty); }

        public static void SetDropHandler(UIElement target, IDropTarget value) { target.SetValue(DropHandlerProperty, value); }

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.PreviewDragOver -= DropTarget_PreviewDragOver;
            element.PreviewDragLeave -= DropTarget_PreviewDragLeave;
            element.PreviewDrop -= DropTarget_PreviewDrop;
            if ((bool)e.NewValue)
            {
                element.PreviewDragOver += DropTarget_PreviewDragOver;
                element.PreviewDragLeave += DropTarget_PreviewDragLeave;
                element.PreviewDrop += DropTarget_PreviewDrop;
            }
        }

        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The cast makes every drag source in this stub an ItemsControl, and any other element
            // throws; gong-wpf-dragdrop also lets a plain element be dragged, carrying its
            // DataContext.
            ItemsControl itemsControl = (ItemsControl)sender;
            _pendingDrag = null;
            DependencyObject container = itemsControl.ContainerFromElement((DependencyObject)e.OriginalSource);
            if (container == null)
                return;
            _dragStart = e.GetPosition(itemsControl);
            _pendingDrag = new DragInfo(itemsControl.ItemContainerGenerator.ItemFromContainer(container),
                itemsControl.ItemContainerGenerator.IndexFromContainer(container));
        }

        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            ItemsControl itemsControl = (ItemsControl)sender;
            if (_pendingDrag == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector moved = e.GetPosition(itemsControl) - _dragStart;
            if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            DragInfo dragInfo = _pendingDrag;
            _pendingDrag = null;
            System.Windows.DragDrop.DoDragDrop(itemsControl, new DataObject(DataFormat, dragInfo), DragDropEffects.Move | DragDropEffects.Copy);
        }

        /// <summary>The drop under way, or null where the drag didn't start from an IsDragSource list or the list has no DropHandler.</summary>
        private static DropInfo CreateDropInfo(object sender, DragEventArgs e, out IDropTarget handler)
        {
            ItemsControl itemsControl = sender as ItemsControl;
            // A list with no DropHandler gets no DropInfo here, so it refuses every drop;
            // gong-wpf-dragdrop falls back to its default drop handler instead.
            handler = itemsControl == null ? null : GetDropHandler(itemsControl);
            // This stub accepts only data dragged from an IsDragSource list; gong-wpf-dragdrop
            // also passes drops from outside, such as files, to the handler with no DragInfo.
            DragInfo dragInfo = e.Data.GetData(DataFormat) as DragInfo;
            if (handler == null || dragInfo == null)
                return null;
            return new DropInfo(itemsControl, dragInfo, e);
        }

        private static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            IDropTarget handler;
            DropInfo dropInfo = CreateDropInfo(sender, e, out handler);
            RemoveAdorner();
            e.Effects = DragDropEffects.None;
            e.Handled = true;
            if (dropInfo == null)
                return;
            handler.DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            if (dropInfo.Effects != DragDropEffects.None && dropInfo.DropTargetAdorner == DropTargetAdorners.Insert)
            {
                ItemsControl itemsControl = (ItemsControl)sender;
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(itemsControl);
                if (layer != null)
                {
                    _adorner = new DropTargetInsertionAdorner(itemsControl, dropInfo.InsertIndex);
                    layer.Add(_adorner);
                }
            }
        }

        private static void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
        }

        private static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            IDropTarget handler;
            DropInfo dropInfo = CreateDropInfo(sender, e, out handler);
            if (dropInfo == null)
                return;
            e.Handled = true;
            handler.Drop(dropInfo);
        }

        private static void RemoveAdorner()
        {
            if (_adorner == null)
                return;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(_adorner.AdornedElement);
            if (layer != null)
                layer.Remove(_adorner);
            _adorner = null;
        }
    }
}
