using System;
using System.Windows;
using BelveTor.Model.Common;
using BelveTor.Model.Values;

namespace BelveTor.ControlLibrary.UserControls
{
    /// <summary>
    /// One drawn region (shape, path or bead) as its proxy and the ROI layer drive it.
    /// </summary>
    public interface IROIVisualElement
    {
        event EventHandler<ROIElementEventArgs> CursorEvent;

        UIElement UIElement { get; }

        string ToolName { set; }

        bool ToolPassFailState { set; }

        Visibility ShapeVisibility { get; set; }

        Visibility MonikerVisibility { get; set; }

        bool IsToolSelected { set; }

        bool IsROISelected { set; }

        bool IsHidden { set; }

        GlobalVisibilityType GlobalVisibility { set; }

        ZoomLevels.Entry ZoomEntry { set; }

        bool IsFocusForKeyboard();

        bool IsVisibleWithinRegion(Rect visibleRegion);

        void CounterRotate(double angle);
    }
}
