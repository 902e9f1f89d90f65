/*
 * Holds the limits a shape region's position, size and rotation must keep, and clamps single
 * values into them. Copy takes another rule set's limits into a new list of shapes, so a later
 * edit to one list leaves the other unchanged.
 */
using System;
using System.Collections.Generic;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// What a shape region may be: its shapes, its meaning, the area its position stays in, its
    /// size and its rotation range.
    /// </summary>
    public class ROIShapeRules : ROIAreaRules
    {
        public List<ROIShapeType> AllowedShapes { get; set; } = new List<ROIShapeType>();

        public ROIMeaningType Meaning { get; set; }

        /// <summary>
        /// Width and height start at zero below and unbounded above.
        /// </summary>
        public double MinimumWidth { get; set; }

        public double MaximumWidth { get; set; } = double.MaxValue;

        public double MinimumHeight { get; set; }

        public double MaximumHeight { get; set; } = double.MaxValue;

        /// <summary>
        /// Both rotation bounds start at zero, and no method here clamps rotation.
        /// </summary>
        public double MinimumRotationDegrees { get; set; }

        public double MaximumRotationDegrees { get; set; }

        /// <summary>Takes every rule of the other rules.</summary>
        public void Copy(ROIShapeRules other)
        {
            AllowedShapes = new List<ROIShapeType>(other.AllowedShapes);
            Meaning = other.Meaning;
            CopyArea(other);
            MinimumWidth = other.MinimumWidth;
            MaximumWidth = other.MaximumWidth;
            MinimumHeight = other.MinimumHeight;
            MaximumHeight = other.MaximumHeight;
            MinimumRotationDegrees = other.MinimumRotationDegrees;
            MaximumRotationDegrees = other.MaximumRotationDegrees;
        }

        /// <summary>
        /// Each Validate method clamps one value into its own bounds. With MinimumX 10 and MaximumX
        /// 100, an x of 4 gives 10 and 150 gives 100.
        /// </summary>
        public double ValidateX(double x)
        {
            return Clamp(x, MinimumX, MaximumX);
        }

        public double ValidateY(double y)
        {
            return Clamp(y, MinimumY, MaximumY);
        }

        public double ValidateWidth(double width)
        {
            return Clamp(width, MinimumWidth, MaximumWidth);
        }

        public double ValidateHeight(double height)
        {
            return Clamp(height, MinimumHeight, MaximumHeight);
        }
    }
}
