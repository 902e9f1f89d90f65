/*
 * Chooses which gripper a pointer lands on by replacing the canvas's own hit testing. HitTestCore
 * hit-tests each child, and GetGripper maps each hit shape to the IGripper that holds it. The
 * gripper with the smallest visible area wins. ViewPortRectangle holds the viewport handed to
 * every gripper examined, so set it before hit testing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelveTor.ControlLibrary.UserControls;

namespace BelveTor.SensorScreen.View
{
    public class InspectionROIsHolder : Canvas
    {
        private Rect _ViewPortRectangle;

        public Rect ViewPortRectangle
        {
            set
            {
                _ViewPortRectangle = value;
            }
        }
        /// <summary>
        /// Only hits on Shape elements count. The walk follows logical Parent links, starting at
        /// the shape itself, and returns null if no IGripper turns up before the chain ends.
        /// </summary>
        IGripper GetGripper(Visual visual)
        {
            if (null == visual)
            {
                return null;
            }

            var shape = visual as System.Windows.Shapes.Shape;
            if (null == shape)
            {
                return null;
            }

            FrameworkElement FrameworkparentAsFrameworkElement = shape;
            var gripper = FrameworkparentAsFrameworkElement as IGripper;
            while (null != FrameworkparentAsFrameworkElement && (null == gripper))
            {
                FrameworkparentAsFrameworkElement = FrameworkparentAsFrameworkElement.Parent as FrameworkElement;
                gripper = FrameworkparentAsFrameworkElement as IGripper;
            }
            return gripper;
        }
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            IGripper smallest = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(this); i++)
            {
                VisualTreeHelper.HitTest(VisualTreeHelper.GetChild(this, i) as Visual, null,
                    result =>
                    {
                        var visual = result.VisualHit as Visual;
                        IGripper gripper = GetGripper(visual);

                        if (gripper != null && gripper.Visibility != Visibility.Collapsed)
                        {
                            // The viewport is pushed in before VisibleArea is read, so the area
                            // matches the current view. Negative areas are skipped.
                            gripper.ViewPortRectangle = _ViewPortRectangle;
                            if (gripper.VisibleArea >= 0)
                            {
                                // A candidate within 1% of the current smallest also replaces it.
                                // With a current area of 100, a candidate of 99.5 or 100.5 differs
                                // by 0.5 < 1 and wins, while 150 does not.
                                if (null == smallest ||
                                    smallest.VisibleArea * 0.01 > System.Math.Abs(smallest.VisibleArea - gripper.VisibleArea) ||
                                    smallest.VisibleArea > gripper.VisibleArea)
                                {
                                    smallest = gripper;
                                }
                                // Stop only ends the walk over this child. Later children still
                                // run, but a zero area can't be displaced.
                                if (smallest.VisibleArea == 0)
                                {
                                    return HitTestResultBehavior.Stop;
                                }
                            }
                        }
                        return HitTestResultBehavior.Continue;
                    }, hitTestParameters);
            }
            // With no gripper hit, null means the canvas itself never registers a hit.
            if (null != smallest)
                return new PointHitTestResult(smallest.Visual, hitTestParameters.HitPoint);
            else
                return null;
        }
    }
}
