/*
 * Shared drawing settings for regions of interest: brushes by tool state, stroke thickness and
 * opacities, and the mask dash pattern. The brushes and the dash are frozen, so one instance can
 * be read from any thread and used by many drawings.
 */
using System.Windows.Media;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// How regions of interest and tool annotations are drawn over the image.
    /// </summary>
    public static class ROIConstants
    {
        public static readonly Brush ROI_TOOL_PASSED_BRUSH = Frozen(Colors.LimeGreen);
        public static readonly Brush ROI_TOOL_FAILED_BRUSH = Frozen(Colors.Red);
        public static readonly Brush ROI_TOOL_SELECTED_BRUSH = Frozen(Colors.DodgerBlue);
        public static readonly Brush ROI_TOOL_TEACH_BRUSH = Frozen(Colors.Yellow);
        public static readonly Brush ROI_TOOL_TEXT_BRUSH = Frozen(Colors.White);

        public static readonly double ROI_THICKNESS = 2d;
        public static readonly double ROI_THICKNESS_SCALE_SELECTED = 1.5d;
        public static readonly double ROI_OPACITY_SELECTED = 1d;
        public static readonly double ROI_OPACITY_UNSELECTED = 0.6d;
        public static readonly double MASK_OPACITY_SELECTED = 0.3d;
        /// <summary>
        /// As a WPF dash array, the values are multiples of the stroke thickness: 4 drawn, then a
        /// gap of 2.
        /// </summary>
        public static readonly DoubleCollection ROI_MASK_STROKE_DASH = FrozenDash(4d, 2d);

        private static Brush Frozen(Color color)
        {
            SolidColorBrush brush = new SolidColorBrush(color);
            // Freezing makes the brush read-only; any later attempt to change it throws.
            brush.Freeze();
            return brush;
        }

        private static DoubleCollection FrozenDash(params double[] dashes)
        {
            DoubleCollection dash = new DoubleCollection(dashes);
            dash.Freeze();
            return dash;
        }
    }
}
