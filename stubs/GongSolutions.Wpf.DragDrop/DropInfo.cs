// Stand-in for IDropTarget, IDropInfo, IDragInfo and DropTargetAdorners of gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop; not served by NuGet).
using System;
using System.Windows;
using System.Windows.Controls;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Decides, while an item is dragged over a list, whether and how it may be dropped.</summary>
    public interface IDropTarget
    {
        /// <summary>Sets Effects (and DropTargetAdorner) to accept the drop; leaving Effects at None refuses it.</summary>
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    /// <summary>The item being dragged and where it came from.</summary>
    public interface IDragInfo
    {
        int SourceIndex { get; }
    }

    /// <summary>Where a dragged item is over the target list.</summary>
    public interface IDropInfo
    {
        object Data { get; }

        IDragInfo DragInfo { get; }

        /// <summary>The item the drop is onto (the mouse over its middle half); null for a drop between items or in the list's empty space.</summary>
        object TargetItem { get; }

        /// <summary>Where the item would go: before the item under the mouse, after it when the mouse is on its lower half, or at the end.</summary>
        int InsertIndex { get; }

        Type DropTargetAdorner { get; set; }

        DragDropEffects Effects { get; set; }
    }

    public static class DropTargetAdorners
    {
        public static Type Insert
        {
            get { return typeof(DropTargetInsertionAdorner); }
        }
    }

    internal class DragInfo : IDragInfo
    {
        public DragInfo(object sourceItem, int sourceIndex)
        {
            SourceItem = sourceItem;
            SourceIndex = sourceIndex;
        }

        public object SourceItem { get; private set; }

        public int SourceIndex { get; private set; }
    }

    internal class DropInfo : IDropInfo
    {
        public DropInfo(ItemsControl itemsControl, DragInfo dragInfo, DragEventArgs e)
        {
            DragInfo = dragInfo;
            Data = dragInfo.SourceItem;
            InsertIndex = itemsControl.Items.Count;
            FrameworkElement container = itemsControl.ContainerFromElement((DependencyObject)e.OriginalSource) as FrameworkElement;
            if (container != null)
            {
                VisualTargetItem = container;
                InsertIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                double y = e.GetPosition(container).Y;
                if (y > container.ActualHeight / 2)
                    InsertIndex++;
                // Over the item's middle half the drop is onto the item; near its top or bottom
                // edge it goes between items and carries no TargetItem.
                if (y > container.ActualHeight / 4 && y < container.ActualHeight * 3 / 4)
                    TargetItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            }
        }

        public object Data { get; private set; }

        public IDragInfo DragInfo { get; private set; }

        public object TargetItem { get; private set; }

        internal FrameworkElement VisualTargetItem { get; private set; }

        public int InsertIndex { get; private set; }

        public Type DropTargetAdorner { get; set; }

        public DragDropEffects Effects { get; set; }
    }
}
