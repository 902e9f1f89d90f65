/*
 * Turns one blob's measured figures into display strings for a row of a blob list. The base class
 * calls SetValue with a blob record, or ClearValue to blank the row. SetValue formats nine shape
 * figures through Show, using the precision of the transform settings given to the constructor,
 * and keeps the streak start and count as raw numbers. ClearValue puts the base's OmittedString
 * into all nineteen text properties.
 */
using BelveTor.Common.Extensions;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// One row of a blob list: the shape figures of one blob (or of the smallest/largest over all
    /// blobs), as display text.
    /// </summary>
    public class AreaBlob : ResultsListItemViewModel<AreaResultValue.AreaBlob_T>
    {
        /// <summary>
        /// Without settings, transformSettings stays null and Show falls back to 2 decimal digits.
        /// </summary>
        public AreaBlob()
        {
        }

        /// <summary>
        /// The settings' PrecisionDecimalDigits sets the decimal digits of every figure Show
        /// formats.
        /// </summary>
        public AreaBlob(TransformSettings settings)
        {
            transformSettings = settings;
        }

        /// <summary>
        /// Each setter names its property as a string, which must match the property exactly for
        /// the change notice to reach bindings. Renaming a property means changing its string as
        /// well.
        /// </summary>
        private string _PixelArea;
        public string PixelArea
        {
            get { return _PixelArea; }
            set { Set(ref _PixelArea, value, "PixelArea"); }
        }

        private string _Perimeter;
        public string Perimeter
        {
            get { return _Perimeter; }
            set { Set(ref _Perimeter, value, "Perimeter"); }
        }

        private string _Compactness;
        public string Compactness
        {
            get { return _Compactness; }
            set { Set(ref _Compactness, value, "Compactness"); }
        }

        private string _MajorAxisLength;
        public string MajorAxisLength
        {
            get { return _MajorAxisLength; }
            set { Set(ref _MajorAxisLength, value, "MajorAxisLength"); }
        }

        private string _MinorAxisLength;
        public string MinorAxisLength
        {
            get { return _MinorAxisLength; }
            set { Set(ref _MinorAxisLength, value, "MinorAxisLength"); }
        }

        private string _MajorAxisAngle;
        public string MajorAxisAngle
        {
            get { return _MajorAxisAngle; }
            set { Set(ref _MajorAxisAngle, value, "MajorAxisAngle"); }
        }

        private string _Eccentricity;
        public string Eccentricity
        {
            get { return _Eccentricity; }
            set { Set(ref _Eccentricity, value, "Eccentricity"); }
        }

        private string _RadiusRangeLower;
        public string RadiusRangeLower
        {
            get { return _RadiusRangeLower; }
            set { Set(ref _RadiusRangeLower, value, "RadiusRangeLower"); }
        }

        private string _RadiusRangeUpper;
        public string RadiusRangeUpper
        {
            get { return _RadiusRangeUpper; }
            set { Set(ref _RadiusRangeUpper, value, "RadiusRangeUpper"); }
        }

        private string _CentroidX;
        public string CentroidX
        {
            get { return _CentroidX; }
            set { Set(ref _CentroidX, value, "CentroidX"); }
        }

        private string _CentroidY;
        public string CentroidY
        {
            get { return _CentroidY; }
            set { Set(ref _CentroidY, value, "CentroidY"); }
        }

        /// <summary>
        /// The centers of the minimum and maximum radius have an X and a Y string each, and
        /// ClearValue blanks them together with the rest.
        /// </summary>
        private string _MinimumRadiusCenterX;
        public string MinimumRadiusCenterX
        {
            get { return _MinimumRadiusCenterX; }
            set { Set(ref _MinimumRadiusCenterX, value, "MinimumRadiusCenterX"); }
        }

        private string _MinimumRadiusCenterY;
        public string MinimumRadiusCenterY
        {
            get { return _MinimumRadiusCenterY; }
            set { Set(ref _MinimumRadiusCenterY, value, "MinimumRadiusCenterY"); }
        }

        private string _MaximumRadiusCenterX;
        public string MaximumRadiusCenterX
        {
            get { return _MaximumRadiusCenterX; }
            set { Set(ref _MaximumRadiusCenterX, value, "MaximumRadiusCenterX"); }
        }

        private string _MaximumRadiusCenterY;
        public string MaximumRadiusCenterY
        {
            get { return _MaximumRadiusCenterY; }
            set { Set(ref _MaximumRadiusCenterY, value, "MaximumRadiusCenterY"); }
        }

        /// <summary>
        /// The four bounding-box edges are kept as separate strings, so each can sit in its own
        /// column.
        /// </summary>
        private string _BoundingBoxLeftX;
        public string BoundingBoxLeftX
        {
            get { return _BoundingBoxLeftX; }
            set { Set(ref _BoundingBoxLeftX, value, "BoundingBoxLeftX"); }
        }

        private string _BoundingBoxTopY;
        public string BoundingBoxTopY
        {
            get { return _BoundingBoxTopY; }
            set { Set(ref _BoundingBoxTopY, value, "BoundingBoxTopY"); }
        }

        private string _BoundingBoxRightX;
        public string BoundingBoxRightX
        {
            get { return _BoundingBoxRightX; }
            set { Set(ref _BoundingBoxRightX, value, "BoundingBoxRightX"); }
        }

        private string _BoundingBoxBottomY;
        public string BoundingBoxBottomY
        {
            get { return _BoundingBoxBottomY; }
            set { Set(ref _BoundingBoxBottomY, value, "BoundingBoxBottomY"); }
        }

        /// <summary>
        /// The streak figures stay floats and are not formatted. ClearValue leaves them at their
        /// last values.
        /// </summary>
        public float StreakStartIndex { get; private set; }

        public float StreakCount { get; private set; }

        /// <summary>
        /// Example: with settings whose PrecisionDecimalDigits is 3, a pixel area of 12.5 is
        /// formatted with 3 decimals and group separators. With no settings, the same value gets 2
        /// decimals.
        /// </summary>
        private string Show(float value)
        {
            // GroupSeparator.Yes always asks for digit grouping. Only the decimal digit count
            // varies with the settings.
            return value.ToStringForDisplay(GroupSeparator.Yes, transformSettings == null ? 2 : transformSettings.PrecisionDecimalDigits);
        }

        /// <summary>
        /// Called with the blob's record. Each figure goes through Show, so all nine share one
        /// precision.
        /// </summary>
        protected override void SetValue(AreaResultValue.AreaBlob_T value)
        {
            StreakStartIndex = value.StreakStartIndex;
            StreakCount = value.StreakCount;
            PixelArea = Show(value.PixelArea);
            Perimeter = Show(value.Perimeter);
            Compactness = Show(value.Compactness);
            MajorAxisLength = Show(value.MajorAxisLength);
            MinorAxisLength = Show(value.MinorAxisLength);
            MajorAxisAngle = Show(value.MajorAxisAngle);
            Eccentricity = Show(value.Eccentricity);
            RadiusRangeLower = Show(value.RadiusRangeLower);
            RadiusRangeUpper = Show(value.RadiusRangeUpper);
        }

        /// <summary>
        /// Blanks every text column, including the centroid, radius-center and bounding-box ones. A
        /// cleared row then shows OmittedString throughout, and no earlier numbers remain.
        /// </summary>
        protected override void ClearValue()
        {
            PixelArea = OmittedString;
            Perimeter = OmittedString;
            Compactness = OmittedString;
            MajorAxisLength = OmittedString;
            MinorAxisLength = OmittedString;
            MajorAxisAngle = OmittedString;
            Eccentricity = OmittedString;
            RadiusRangeLower = OmittedString;
            RadiusRangeUpper = OmittedString;
            CentroidX = OmittedString;
            CentroidY = OmittedString;
            MinimumRadiusCenterX = OmittedString;
            MinimumRadiusCenterY = OmittedString;
            MaximumRadiusCenterX = OmittedString;
            MaximumRadiusCenterY = OmittedString;
            BoundingBoxLeftX = OmittedString;
            BoundingBoxTopY = OmittedString;
            BoundingBoxRightX = OmittedString;
            BoundingBoxBottomY = OmittedString;
        }
    }
}
