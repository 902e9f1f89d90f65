using System;
using System.ComponentModel;
using System.Windows;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Values;

namespace BelveTor.ControlLibrary.UserControls
{
    /// <summary>
    /// Stands for one region value of a tool in the ROI layer and binds the element that draws it.
    /// </summary>
    public interface IROIProxy : INotifyPropertyChanged
    {
        event EventHandler<ROIElementEventArgs> CursorEvent;

        UIElement UIElement { get; }

        string ToolName { set; }

        bool ToolPassFailState { set; }

        Visibility ShapeVisibility { get; set; }

        bool IsToolSelected { get; set; }

        ROIAvailabilityType Availability { get; }

        ZoomLevels.Entry ZoomEntry { set; }

        GlobalVisibilityType GlobalVisibility { set; }

        bool IsKeyboardFocusWithin();
    }
}
