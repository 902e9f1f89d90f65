/*
 * Converts one region-of-interest shape into another by first reading any source shape into a
 * shared center, width, height and rotation angle, then building the requested shape from those
 * four values. A null shape, or one already of the requested type, is returned as it is. An
 * unknown source or target type throws ArgumentException.
 */
using System;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.UserControls
{
    /// <summary>
    /// Turns a region of interest into another shape over the same area: same center, the
    /// rectangle's sides as the ellipse's axes, the smaller side as the circle's diameter.
    /// </summary>
    public static class ROIConverter
    {
        public static ROIShape ConvertTo(ROIShape shape, ROIShapeType shapeType)
        {
            // This returns the same instance rather than a new one, so a caller that changes the
            // result also changes its input.
            if (shape == null || shape.ShapeType == shapeType)
                return shape;

            XYPoint center;
            double width, height, angle;
            if (shape is ROIRectangle)
            {
                var r = (ROIRectangle)shape;
                center = r.Center; width = r.Width; height = r.Height; angle = r.RotationAngle;
            }
            else if (shape is ROIEllipse)
            {
                var e = (ROIEllipse)shape;
                center = e.Center; width = e.MajorAxisLength; height = e.MinorAxisLength; angle = e.RotationAngle;
            }
            else if (shape is ROICircle)
            {
                var c = (ROICircle)shape;
                // A circle's width and height are its diameter. For example, a radius of 5 gives a
                // width and height of 10.
                center = c.Center; width = height = 2 * c.Radius; angle = c.RotationAngle;
            }
            else
            {
                throw new ArgumentException("Can't convert a " + shape.ShapeType + " region");
            }

            switch (shapeType)
            {
                case ROIShapeType.Rectangle:
                    var rectangle = new ROIRectangle { Width = width, Height = height, RotationAngle = angle };
                    rectangle.Center = center;
                    return rectangle;
                case ROIShapeType.Ellipse:
                    return new ROIEllipse { Center = new XYPoint(center.X, center.Y), MajorAxisLength = width, MinorAxisLength = height, RotationAngle = angle };
                case ROIShapeType.Circle:
                    // The circle takes the smaller side. A 10 by 4 rectangle gives a radius of 2,
                    // so converting that circle back gives a 4 by 4 square.
                    return new ROICircle { Center = new XYPoint(center.X, center.Y), Radius = Math.Min(width, height) / 2, RotationAngle = angle };
                default:
                    throw new ArgumentException("Can't convert a region to a " + shapeType);
            }
        }
    }
}
