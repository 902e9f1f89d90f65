using System;
using System.Windows;
using System.Windows.Media;
using BelveTor.Model.Common;

namespace BelveTor.ControlLibrary.UserControls
{
    /// <summary>
    /// A handle on a region of interest that the user drags; grippers are grouped in a GripperGroup
    /// and hit-tested by the area they show within the view port.
    /// </summary>
    public interface IGripper : IDisposable
    {
        GripperHandler GripperHandler { get; }

        /// <summary>The grabber's opacity, from 0 to 1.</summary>
        double HitTestOpacity { set; }

        ZoomLevels.Entry ZoomLevel { set; }

        /// <summary>The view port that VisibleArea is measured against.</summary>
        Rect ViewPortRectangle { set; }

        /// <summary>The gripper's area within the view port; -1 when it covers the whole view port.</summary>
        double VisibleArea { get; }

        Visibility Visibility { get; set; }

        /// <summary>The visual a hit on the gripper is reported on.</summary>
        Visual Visual { get; }

        void SetColorScheme(Brush backGroundBrush, Brush textBrush);
    }
}
