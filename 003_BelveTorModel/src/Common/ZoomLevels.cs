using System.Collections.Generic;
using System.Globalization;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// The zoom steps of the image area, smallest first. Grippers and ROI lines keep their size on
    /// screen: in image units they shrink as the zoom grows, and grow with the imager's resolution
    /// and the gripper size the user chose.
    /// </summary>
    public static class ZoomLevels
    {
        private const double GRIPPER_SIZE = 10d;
        private const double FONT_SIZE = 20d;

        private static readonly double[] SCALE_FACTORS =
            { 0.1, 0.2, 0.25, 0.33, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1.0, 1.25, 1.33, 1.5, 2.0, 3.0, 4.0 };

        private static readonly List<Entry> _Entries = CreateEntries();

        static ZoomLevels()
        {
            ImagerResolutionScaleFactor = 1d;
            UserAdjustedScaleFactor = 1d;
        }

        /// <summary>The step shown first (60%).</summary>
        public static int DefaultIndex
        {
            get { return 6; }
        }

        public static List<Entry> Entries
        {
            get { return _Entries; }
        }

        /// <summary>Scales grippers and lines for the imager's resolution; set from the sensor's field of view.</summary>
        public static double ImagerResolutionScaleFactor { get; set; }

        /// <summary>The gripper size the user chose in the settings (1 = normal).</summary>
        public static double UserAdjustedScaleFactor { get; set; }

        private static List<Entry> CreateEntries()
        {
            List<Entry> entries = new List<Entry>();
            foreach (double scaleFactor in SCALE_FACTORS)
            {
                entries.Add(new Entry(scaleFactor));
            }
            return entries;
        }

        public class Entry
        {
            private readonly double _ScaleFactor;

            public Entry(double scaleFactor)
            {
                _ScaleFactor = scaleFactor;
            }

            public double ScaleFactor
            {
                get { return _ScaleFactor; }
            }

            public string ScaleFactorText
            {
                get { return (_ScaleFactor * 100).ToString("0", CultureInfo.InvariantCulture) + "%"; }
            }

            public double GripperSize
            {
                get { return GRIPPER_SIZE * ImagerResolutionScaleFactor * UserAdjustedScaleFactor / _ScaleFactor; }
            }

            /// <summary>The label font size that shows as 20 on screen at this zoom.</summary>
            public double FontSize
            {
                get { return FONT_SIZE * ImagerResolutionScaleFactor / _ScaleFactor; }
            }

            public double LineThickness
            {
                get { return ROIConstants.ROI_THICKNESS * ImagerResolutionScaleFactor / _ScaleFactor; }
            }
        }
    }
}
